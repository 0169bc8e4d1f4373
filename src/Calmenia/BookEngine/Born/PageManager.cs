using System;
using System.IO;
using LitJson;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// The book's link to its launch: finds this launch's parameters object by the names the
	/// engine stashed, reads the book config from the book data folder, names the pages and the
	/// scene change videos, builds the asset bundle urls, and passes the book's events on to the
	/// engine client while the book was launched from the reader.
	/// </summary>
	public class PageManager
	{
		public enum LanguageVersion
		{
			ENGLISH,
			CHINESE,
			GERMAN,
			THAI
		}

		private const string BOOK_CONFIG_FILE_NAME = "BrimeNia_book_config.json";
		private const string LEVEL_ASSET_BUNDLE_FILE_NAME = "levels.unity3d";
		private const string RESOURCE_ASSET_BUNDLE_FILE_NAME = "resources.unity3d";
		private const string SAMPLE_VERSION_STRING = "sample";

		private static PageManager m_instance;

		public string bookParameterGameObjectName;
		public string bookParameterComponentName;
		public bool isLoadedFromUI;

		public BookConfig bookConfig;

		/// <summary>
		/// Set when the reader pressed start on the cover before the personalization was complete:
		/// the personalization page then goes on into the book instead of back to the cover.
		/// </summary>
		public bool IsStartBookIntent;

		private BrimeNiaBookParameters m_parameters;

		public static PageManager Instance
		{
			get {
				if (m_instance == null) {
					m_instance = new PageManager();
				}
				return m_instance;
			}
		}

		public IBookEngineClient bookEngineClient
		{
			get { return m_parameters != null ? m_parameters.bookEngineClient : null; }
		}

		/// <summary>
		/// A URL ending with a slash.
		/// </summary>
		private string bookDataDir
		{
			get { return m_parameters.bookDataDir.TrimEnd('/') + "/"; }
		}

		/// <summary>
		/// A file system path without the closing slash: the pages append "/" and a file name.
		/// </summary>
		public string userDataDir
		{
			get { return new Uri(m_parameters.userDataDir).LocalPath.TrimEnd('/'); }
		}

		public string LevelAssetBundleURL
		{
			get { return bookDataDir + LEVEL_ASSET_BUNDLE_FILE_NAME; }
		}

		public string ResourceAssetBundleURL
		{
			get { return bookDataDir + RESOURCE_ASSET_BUNDLE_FILE_NAME; }
		}

		/// <summary>
		/// Picks up this launch's parameters and reads its book config.
		/// </summary>
		public void OnBookEngineLaunch()
		{
			m_parameters = GameObject.Find(bookParameterGameObjectName).GetComponent(bookParameterComponentName) as BrimeNiaBookParameters;
			string config_path = Path.Combine(new Uri(bookDataDir).LocalPath, BOOK_CONFIG_FILE_NAME);
			bookConfig = JsonMapper.ToObject<BookConfig>(File.ReadAllText(config_path));
		}

		/// <summary>
		/// A sample revision names itself in the config's version_string.
		/// </summary>
		public bool isSampleVersion()
		{
			return bookConfig.book.version_string == SAMPLE_VERSION_STRING;
		}

		/// <summary>
		/// Index of the page with this id in the config, -1 if none.
		/// </summary>
		public int IndexOfPage(string page_id)
		{
			return bookConfig.book.pages.FindIndex(page => page.id == page_id);
		}

		public string NameOfPage(int page_index)
		{
			return bookConfig.book.pages[page_index].id;
		}

		/// <summary>
		/// The video played when leaving a page through the dock, and the one played when arriving
		/// at a page; both lie in the book data folder.
		/// </summary>
		public string DepartureVideoName(int page_index)
		{
			return Path.Combine(new Uri(bookDataDir).LocalPath, "BrimeNiaPage" + page_index.ToString("00") + "_departure.mp4");
		}

		public string LandingVideoName(int page_index)
		{
			return Path.Combine(new Uri(bookDataDir).LocalPath, "BrimeNiaPage" + page_index.ToString("00") + "_landing.mp4");
		}

		/// <summary>
		/// The user's preferences are the personalization the reader set up in an earlier launch.
		/// </summary>
		public void LoadUserPreference()
		{
			PersonalizationData.Instance.LoadLatestData();
		}

		public void OnCanAttach()
		{
			if (isLoadedFromUI) bookEngineClient.OnCanAttach();
		}

		public void OnLaunched()
		{
			if (isLoadedFromUI) bookEngineClient.OnLaunched();
		}

		public void OnApplicationFocus(bool focusStatus)
		{
			if (isLoadedFromUI) bookEngineClient.OnBookEngineActiveChanged(focusStatus);
		}

		public void OnApplicationPause(bool pause)
		{
			if (isLoadedFromUI) bookEngineClient.OnBookEngineActiveChanged(!pause);
		}

		public void OnUserActivity()
		{
			if (isLoadedFromUI) bookEngineClient.OnUserActivity();
		}

		/// <summary>
		/// Reports the exit once; the book is no longer attached to the reader afterwards.
		/// </summary>
		public void OnBookEngineExit(string reason)
		{
			if (!isLoadedFromUI) return;
			isLoadedFromUI = false;
			bookEngineClient.OnExit(reason);
		}
	}
}
