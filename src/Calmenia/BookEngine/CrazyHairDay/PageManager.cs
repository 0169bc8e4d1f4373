using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/// <summary>
	/// The book's link to its launch: finds this launch's parameters object by the names the
	/// engine stashed, reads the book config from the book data folder, holds the reading state
	/// (language, transition styles, hint timing), keeps the user preference in the user data
	/// folder, and passes the book's events on to the engine client while the book was launched
	/// from the reader.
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

		/// <summary>
		/// What LoadUserPreference reads back: the last language chosen.
		/// </summary>
		public class UserPreference
		{
			public int language;
		}

		public const string BOOK_CONFIG_FILE_NAME = "DalviZaCrazyHairDay_book_config.json";
		private const string LEVEL_ASSET_BUNDLE_FILE_NAME = "levels.unity3d";
		private const string RESOURCE_ASSET_BUNDLE_FILE_NAME = "resources.unity3d";
		private const string USER_PREFERENCE_FILE_NAME = "DalviZaCrazyHairDay_user_preference.json";
		private const string SAMPLE_VERSION_STRING = "sample";

		private static PageManager m_instance;

		public string bookParameterGameObjectName;
		public string bookParameterComponentName;
		public bool isLoadedFromUI;

		public BookConfig bookConfig;
		public AUSceneTransition.TransitionType prevPageTransitionStyle;
		public AUSceneTransition.TransitionType nextPageTransitionStyle;
		public LanguageVersion languageVersion;

		/// <summary>
		/// Seconds a page's hint takes to fade in and out, and between two hints.
		/// </summary>
		public float HintsFadeInTime = 1.0f;
		public float HintsFadeOutTime = 1.0f;
		public float IntervalInHintsDisplay = 5.0f;

		private bool m_is_sample_version;
		private DalviZaCrazyHairDayBookParameters m_parameters;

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
		/// A URL ending with a slash: the pages append file names to it.
		/// </summary>
		public string bookDataDir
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
		/// The videos lie in the book data folder; the player takes a file system path.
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

		public string CurrentPageName
		{
			get { return AUScene.currentLevelName; }
		}

		/// <summary>
		/// Finds this launch's parameters and reads the book config out of the book data folder,
		/// with the config's default language and transition styles.
		/// </summary>
		public void OnBookEngineLaunch()
		{
			m_parameters = GameObject.Find(bookParameterGameObjectName).GetComponent(bookParameterComponentName) as DalviZaCrazyHairDayBookParameters;
			bookConfig = JsonMapper.ToObject<BookConfig>(File.ReadAllText(new Uri(bookDataDir + BOOK_CONFIG_FILE_NAME).LocalPath));
			languageVersion = new Language(bookConfig.book.default_language).val;
			prevPageTransitionStyle = new PageTransitionStyle(bookConfig.book.prev_page_transition_style).val;
			nextPageTransitionStyle = new PageTransitionStyle(bookConfig.book.next_page_transition_style).val;
		}

		/// <summary>
		/// A sample revision names itself in the config's version_string.
		/// </summary>
		public void LoadVersionConfig()
		{
			m_is_sample_version = bookConfig.book.version_string == SAMPLE_VERSION_STRING;
		}

		public bool isSampleVersion()
		{
			return m_is_sample_version;
		}

		/// <summary>
		/// Index of the page with this id in the config, -1 if none.
		/// </summary>
		public int IndexOfPage(string page_id)
		{
			return bookConfig.book.pages.FindIndex(page => page.id == page_id);
		}

		/// <summary>
		/// The pages next to the current level; the first and last pages stay where they are.
		/// </summary>
		public string nextPage
		{
			get { return PageAt(IndexOfPage(AUScene.currentLevelName) + 1); }
		}

		public string previousPage
		{
			get { return PageAt(IndexOfPage(AUScene.currentLevelName) - 1); }
		}

		private string PageAt(int index)
		{
			List<Page> pages = bookConfig.book.pages;
			return pages[Mathf.Clamp(index, 0, pages.Count - 1)].id;
		}

		private string UserPreferencePath
		{
			get { return Path.Combine(userDataDir, USER_PREFERENCE_FILE_NAME); }
		}

		/// <summary>
		/// Without a saved preference the config's default language stays.
		/// </summary>
		public void LoadUserPreference()
		{
			if (!File.Exists(UserPreferencePath)) return;
			languageVersion = (LanguageVersion)JsonMapper.ToObject<UserPreference>(File.ReadAllText(UserPreferencePath)).language;
		}

		private void SaveUserPreference()
		{
			File.WriteAllText(UserPreferencePath, JsonMapper.ToJson(new UserPreference { language = (int)languageVersion }));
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
		/// Saves the user preference and reports the exit once; the book is no longer attached to
		/// the reader afterwards.
		/// </summary>
		public void OnBookEngineExit(string reason)
		{
			if (!isLoadedFromUI) return;
			isLoadedFromUI = false;
			SaveUserPreference();
			bookEngineClient.OnExit(reason);
		}
	}
}
