using System;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	public class DalviZaHead2ToesBookEngine : IBookEngine
	{
		private const int MIN_VERSION = 1;
		private const int MAX_VERSION = 1;
		private const string BOOKENGINE_LOADING_PAGE_NAME = "DalviZaHead2ToesLoadingPage";
		public const string BOOKENGINE_PARAMETER_GAMEOBJECT_NAME = "DalviZaHead2ToesParameterGO";
		private const string BOOKENGINE_PARAMETER_COMPONENT_NAME = "DalviZaHead2ToesBookParameters";

		public string BookEngineId {
			get { return "HEAD2TOES_UNITY"; }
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
			DalviZaHead2ToesBookParameters parameters = parameterGO.AddComponent(BOOKENGINE_PARAMETER_COMPONENT_NAME) as DalviZaHead2ToesBookParameters;
			parameters.bookDataDir = bookDataDir;
			parameters.userDataDir = userDataDir;
			parameters.bookEngineClient = bookEngineClient;

			PageManager.Instance.bookParameterGameObjectName = BOOKENGINE_PARAMETER_GAMEOBJECT_NAME;
			PageManager.Instance.bookParameterComponentName = BOOKENGINE_PARAMETER_COMPONENT_NAME;
			PageManager.Instance.isLoadedFromUI = true;
			PageManager.Instance.OnBookEngineLaunch();

			// userDataDir comes in as a URI; the recordings are saved in that folder.
			string user_data_dir = new Uri(userDataDir).LocalPath;
			if (!Directory.Exists(user_data_dir)) Directory.CreateDirectory(user_data_dir);

			Application.LoadLevel(BOOKENGINE_LOADING_PAGE_NAME);
		}
	}
}
