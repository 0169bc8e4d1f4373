using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	/// <summary>
	/// The book's link to its launch: finds this launch's parameters object by the names the
	/// engine stashed, builds the asset bundle urls inside the book data folder, and passes the
	/// book's events on to the engine client while the book was launched from the reader.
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

		private CalmeniaBkEngChalkboxParameters m_parameters;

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

		public string LevelAssetBundleURL
		{
			get { return m_parameters.bookDataDir.TrimEnd('/') + "/" + LEVEL_ASSET_BUNDLE_FILE_NAME; }
		}

		public string ResourceAssetBundleURL
		{
			get { return m_parameters.bookDataDir.TrimEnd('/') + "/" + RESOURCE_ASSET_BUNDLE_FILE_NAME; }
		}

		public void OnBookEngineLaunch()
		{
			m_parameters = GameObject.Find(bookParameterGameObjectName).GetComponent(bookParameterComponentName) as CalmeniaBkEngChalkboxParameters;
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
