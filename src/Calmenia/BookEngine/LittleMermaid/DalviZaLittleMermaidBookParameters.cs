/*
 * Holds the book data directory, user data directory and book engine client as plain settable
 * properties with no checks or side effects.
 */
using UnityEngine;


namespace Calmenia.BookEngine.LittleMermaid{
public class DalviZaLittleMermaidBookParameters : MonoBehaviour
{
	
	private string m_book_data_dir;
	private string m_user_data_dir;
	private IBookEngineClient m_book_engine_client;
	
	public  string bookDataDir{
		get
		{
			return m_book_data_dir;
		}
		set
		{
			m_book_data_dir = value;
		}
	}
	
	public  string userDataDir{
		get
		{
			return m_user_data_dir;
		}
		set
		{
			m_user_data_dir = value;
		}
	}
	public IBookEngineClient bookEngineClient{
		get
		{
			return m_book_engine_client;
		}
		set
		{
			m_book_engine_client = value;
		}
	}
}
}
