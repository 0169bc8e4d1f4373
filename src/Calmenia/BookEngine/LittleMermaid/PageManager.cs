using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	/// <summary>
	/// The book's link to its launch: finds this launch's parameters object by the names the
	/// engine stashed, holds the book config and the reading state (language, audio, transition
	/// styles), keeps the user preferences in the user data folder, and passes the book's events
	/// on to the engine client while the book was launched from the reader.
	/// </summary>
	public class PageManager
	{
		public enum LanguageVersion
		{
			ENGLISH,
			CHINESE,
			GERMAN,
			THAI,
			KOREAN,
			TRADITIONAL_CHINESE
		}

		/// <summary>
		/// What LoadUserPreference reads back: the last language and audio setting.
		/// </summary>
		public class UserPreference
		{
			public int language;
			public bool is_audio_on;
		}

		private const string LEVEL_ASSET_BUNDLE_FILE_NAME = "levels.unity3d";
		private const string RESOURCE_ASSET_BUNDLE_FILE_NAME = "resources.unity3d";
		private const string USER_PREFERENCE_FILE_NAME = "DalviZaLittleMermaid_user_preference.json";
		private const string SAMPLE_VERSION_STRING = "sample";

		private static PageManager m_instance;

		public string bookParameterGameObjectName;
		public string bookParameterComponentName;
		public bool isLoadedFromUI;

		public BookConfig bookConfig;
		public AUSceneTransition.TransitionType prevPageTransitionStyle;
		public AUSceneTransition.TransitionType nextPageTransitionStyle;
		public RenderTextureFormat effectRenderTextureFormat = RenderTextureFormat.ARGB32;
		public LanguageVersion languageVersion;
		public bool isAudioOn = true;

		private DalviZaLittleMermaidBookParameters m_parameters;
		private bool m_is_sample_version;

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
		/// Ends with a slash: the pages append file names to it.
		/// </summary>
		public string bookDataDir
		{
			get { return m_parameters.bookDataDir.TrimEnd('/') + "/"; }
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
			m_parameters = GameObject.Find(bookParameterGameObjectName).GetComponent(bookParameterComponentName) as DalviZaLittleMermaidBookParameters;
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

		/// <summary>
		/// Loads the narration of the page in the current language into the audio source, plays it
		/// when the audio is on, then calls back with the clip. A page without narration in that
		/// language leaves the source as it is.
		/// </summary>
		public void SetAudio(CoroutineManager coroutine_manager, int page_index, AudioSource audio_source, Action<UnityEngine.Object> callback)
		{
			List<Text> texts = bookConfig.book.pages[page_index].texts;
			Text text = texts == null ? null : texts.Find(t => new Language(t.language).val == languageVersion);
			if (text == null) {
				Debug.LogWarning("No narration for page " + page_index + " in " + languageVersion);
				return;
			}
			AUAssetLoader.LoadResources(coroutine_manager, ResourceAssetBundleURL, 1, text.text_audio, (UnityEngine.Object val) => {
				audio_source.clip = (AudioClip)val;
				if (isAudioOn) audio_source.Play();
				callback(val);
			});
		}

		private string UserPreferencePath
		{
			get { return Path.Combine(new Uri(m_parameters.userDataDir).LocalPath, USER_PREFERENCE_FILE_NAME); }
		}

		/// <summary>
		/// Without a saved preference the config's default language and the audio on stay.
		/// </summary>
		public void LoadUserPreference()
		{
			if (!File.Exists(UserPreferencePath)) return;
			UserPreference preference = JsonMapper.ToObject<UserPreference>(File.ReadAllText(UserPreferencePath));
			languageVersion = (LanguageVersion)preference.language;
			isAudioOn = preference.is_audio_on;
		}

		/// <summary>
		/// Keeps the language and audio setting for the next launch.
		/// </summary>
		private void SaveUserPreference()
		{
			UserPreference preference = new UserPreference { language = (int)languageVersion, is_audio_on = isAudioOn };
			File.WriteAllText(UserPreferencePath, JsonMapper.ToJson(preference));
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
