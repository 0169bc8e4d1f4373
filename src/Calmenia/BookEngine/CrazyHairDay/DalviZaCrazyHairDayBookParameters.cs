/*
 * Stores the book data directory, the user data directory and a book engine client as read/write
 * properties on a Unity component, with no logic of its own.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDayBookParameters : MonoBehaviour
	{

		private string m_book_data_dir;
		
		private string m_user_data_dir;
		
		private IBookEngineClient m_book_engine_client;
		
		public string bookDataDir
		{
			get{
				return m_book_data_dir;
			}
			set{
				m_book_data_dir = value;
			}
		}

		public string userDataDir
		{
			get{
				return m_user_data_dir;
			}
			set{
				m_user_data_dir = value;
			}
		}
		
		public IBookEngineClient bookEngineClient
		{
			get{
				return m_book_engine_client;
			}
			set{
				m_book_engine_client = value;
			}
		}
	}
}
