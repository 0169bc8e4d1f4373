/*
 * Holds three values set from outside: the book data directory, the user data directory and the
 * IBookEngineClient. They are exposed as plain get and set properties with no checks, on a
 * MonoBehaviour.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngChalkboxParameters : MonoBehaviour 
	{
		private string m_book_data_dir;

		private string m_user_data_dir;

		private IBookEngineClient m_book_engine_client;


		public string bookDataDir
		{
			get { return m_book_data_dir; }
			set { m_book_data_dir = value; }
		}

		public string userDataDir
		{
			get { return m_user_data_dir; }
			set { m_user_data_dir = value; }
		}

		public IBookEngineClient bookEngineClient
		{
			get { return m_book_engine_client; }
			set { m_book_engine_client = value; }
		}
	}
}
