using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// The book's link to its launch: finds this launch's parameters object by the names the
	/// engine stashed, holds the book config and the reading state (language, transition styles),
	/// shows each page's text and narration in the current language, keeps the user preferences in
	/// the user data folder, and passes the book's events on to the engine client while the book
	/// was launched from the reader.
	/// </summary>
	public class PageManager
	{
		public enum LanguageVersion
		{
			ENGLISH,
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

		private const string LEVEL_ASSET_BUNDLE_FILE_NAME = "levels.unity3d";
		private const string RESOURCE_ASSET_BUNDLE_FILE_NAME = "resources.unity3d";
		private const string USER_PREFERENCE_FILE_NAME = "DalviZaTeddyNight_user_preference.json";
		private const string SAMPLE_VERSION_STRING = "sample";

		private static PageManager m_instance;

		public string bookParameterGameObjectName;
		public string bookParameterComponentName;
		public bool isLoadedFromUI;

		public BookConfig bookConfig;
		public AUSceneTransition.TransitionType prevPageTransitionStyle;
		public AUSceneTransition.TransitionType nextPageTransitionStyle;
		public LanguageVersion languageVersion;

		private DalviZaTeddyNightBookParameters m_parameters;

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

		public void OnBookEngineLaunch()
		{
			m_parameters = GameObject.Find(bookParameterGameObjectName).GetComponent(bookParameterComponentName) as DalviZaTeddyNightBookParameters;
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

		/// <summary>
		/// Shows the page's text in the current language, one text block per text object (on its
		/// TextMesh), and with play_audio loads its narration into the audio source, plays it and
		/// calls back with the clip. A page without text in that language is left as it is.
		/// </summary>
		public void SetText(CoroutineManager coroutine_manager, int page_index, GameObject[] text_gos, AudioSource audio_source, bool play_audio, Action<UnityEngine.Object> callback)
		{
			List<Text> texts = bookConfig.book.pages[page_index].texts;
			Text text = texts == null ? null : texts.Find(t => new Language(t.language).val == languageVersion);
			if (text == null) {
				Debug.LogWarning("No text for page " + page_index + " in " + languageVersion);
				return;
			}
			for (int i = 0; i < text_gos.Length && text.text_blocks != null && i < text.text_blocks.Count; i++) {
				TextMesh text_mesh = text_gos[i] ? text_gos[i].GetComponent<TextMesh>() : null;
				if (text_mesh) text_mesh.text = text.text_blocks[i].text_lines;
			}
			if (!play_audio) return;
			AUAssetLoader.LoadResources(coroutine_manager, ResourceAssetBundleURL, 1, text.text_audio, (UnityEngine.Object val) => {
				audio_source.clip = (AudioClip)val;
				audio_source.Play();
				if (callback != null) callback(val);
			});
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

		/// <summary>
		/// Keeps the language for the next launch.
		/// </summary>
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

		public void OnUserActivity()
		{
			if (isLoadedFromUI) bookEngineClient.OnUserActivity();
		}

		/// <summary>
		/// Reports the page as read; pages count from 0, the cover.
		/// </summary>
		public void OnPageRead(int page_index)
		{
			if (!isLoadedFromUI) return;
			Dictionary<string, string> detail = new Dictionary<string, string>();
			detail.Add("currentPage", Convert.ToString(page_index));
			detail.Add("currentPhase", Convert.ToString(0));
			bookEngineClient.AddAnalyticsEvent("bookPageRead", detail);
		}

		/// <summary>
		/// Saves the user preferences and reports the exit once; the book is no longer attached to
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
