using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaBookEngine : IBookEngine
	{
		private const int MIN_VERSION = 1;
		private const int MAX_VERSION = 1;
		private const string BOOKENGINE_LOADING_PAGE_NAME = "BrimeNiaLoadingPage";
		public const string BOOKENGINE_PARAMETER_GAMEOBJECT_NAME = "BrimeNiaParameterGO";
		private const string BOOKENGINE_PARAMETER_COMPONENT_NAME = "BrimeNiaBookParameters";

		public string BookEngineId {
			get { return "BORN_UNITY"; }
		}

		/// <summary>
		/// 1 for a version above MAX_VERSION, -1 below MIN_VERSION, otherwise 0 (up to date).
		/// </summary>
		public int IsBookDataFormatVersionSupported(int version)
		{
			if (version > MAX_VERSION) return 1;
			if (version < MIN_VERSION) return -1;
			return 0;
		}

		public bool CanLaunchBook(string bookDataDir) { return true; }

		public void LaunchBook(string bookDataDir, string userDataDir, IBookEngineClient bookEngineClient)
		{
			Debug.Log("launchBook: bookDataDir:" + bookDataDir + ", userDataDir:" + userDataDir);

			// A parameter object left from an earlier launch survives scene loads; it goes first so
			// Find locates this launch's one.
			GameObject old = GameObject.Find(BOOKENGINE_PARAMETER_GAMEOBJECT_NAME);
			if (old != null) GameObject.DestroyImmediate(old);

			GameObject parameterGO = new GameObject(BOOKENGINE_PARAMETER_GAMEOBJECT_NAME);
			GameObject.DontDestroyOnLoad(parameterGO);
			BrimeNiaBookParameters parameters = parameterGO.AddComponent(BOOKENGINE_PARAMETER_COMPONENT_NAME) as BrimeNiaBookParameters;
			parameters.bookDataDir = bookDataDir;
			parameters.userDataDir = userDataDir;
			parameters.bookEngineClient = bookEngineClient;

			PageManager.Instance.bookParameterGameObjectName = BOOKENGINE_PARAMETER_GAMEOBJECT_NAME;
			PageManager.Instance.bookParameterComponentName = BOOKENGINE_PARAMETER_COMPONENT_NAME;
			PageManager.Instance.isLoadedFromUI = true;
			PageManager.Instance.OnBookEngineLaunch();

			// The personalization, recordings and scrapbook are kept in the user data folder.
			Directory.CreateDirectory(PageManager.Instance.userDataDir);

			Application.LoadLevel(BOOKENGINE_LOADING_PAGE_NAME);
		}
	}
}
