using System;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	/// <summary>
	/// The book's link to its launch: finds this launch's parameters object by the names the
	/// engine stashed, gives the pages the asset bundle urls and the video and user data folders,
	/// and passes the book's events on to the engine client while the book was launched from the
	/// reader.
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

		private const string LEVEL_ASSET_BUNDLE_FILE_NAME = "levels.unity3d";
		private const string RESOURCE_ASSET_BUNDLE_FILE_NAME = "resources.unity3d";

		private static PageManager m_instance;

		public string bookParameterGameObjectName;
		public string bookParameterComponentName;
		public bool isLoadedFromUI;

		private DalviZaHead2ToesBookParameters m_parameters;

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

		/// <summary>
		/// The videos lie in the book data folder; the player takes a file system path ending with
		/// a slash.
		/// </summary>
		public string videoFileDir
		{
			get { return new Uri(bookDataDir).LocalPath; }
		}

		public string LevelAssetBundleURL
		{
			get { return bookDataDir + LEVEL_ASSET_BUNDLE_FILE_NAME; }
		}

		public string ResourceAssetBundleURL
		{
			get { return bookDataDir + RESOURCE_ASSET_BUNDLE_FILE_NAME; }
		}

		public void OnBookEngineLaunch()
		{
			m_parameters = GameObject.Find(bookParameterGameObjectName).GetComponent(bookParameterComponentName) as DalviZaHead2ToesBookParameters;
		}

		/// <summary>
		/// This book keeps no preference of its own: the main page starts in English each time and
		/// finds the user's recordings (one per language) in the user data folder itself.
		/// </summary>
		public void LoadUserPreference()
		{
		}

		public void OnCanAttach()
		{
			if (isLoadedFromUI) bookEngineClient.OnCanAttach();
		}

		public void OnLaunched()
		{
			if (isLoadedFromUI) bookEngineClient.OnLaunched();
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
