/*
 * Holds a book data directory, a user data directory and an IBookEngineClient as settable
 * properties on a MonoBehaviour. It applies no defaults or checks, so each value is null until
 * assigned.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaBookParameters : MonoBehaviour
	{
		
		#region members
		string m_book_data_dir;
		string m_user_data_dir;
		IBookEngineClient m_book_engine_client;
		#endregion
		
		#region properties
		public string bookDataDir {
			set{ m_book_data_dir=value;} 
			get{ return m_book_data_dir;}
		}
		
		public string userDataDir {
			set{ m_user_data_dir=value;} 
			get{ return m_user_data_dir;}
		}	
		
		public IBookEngineClient bookEngineClient {
			set{m_book_engine_client=value;}
			get{return m_book_engine_client;}
		}
		#endregion
	}
}
