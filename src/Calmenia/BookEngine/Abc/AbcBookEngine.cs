using System;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	public class AbcBookEngine : IBookEngine
	{
		private const int MIN_VERSION = 1;
		private const int MAX_VERSION = 1;
		/// <summary>
		/// The book's one scene: the cover, the flipping pages and the alphabet game all live in it.
		/// </summary>
		private const string BOOKENGINE_START_SCENE_NAME = "AbcScene";
		public const string ARGS_HOLDER_NAME = "AbcBookEngineArgsHolder";
		/// <summary>
		/// A sample revision's book data folder holds a file of this name.
		/// </summary>
		private const string SAMPLE_MARKER_FILE_NAME = "sample";

		public string BookEngineId {
			get { return "ABC_UNITY"; }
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

			// A holder left from an earlier launch survives scene loads; it goes first so Find
			// locates this launch's one.
			GameObject old = GameObject.Find(ARGS_HOLDER_NAME);
			if (old != null) GameObject.DestroyImmediate(old);

			GameObject holder = new GameObject(ARGS_HOLDER_NAME);
			GameObject.DontDestroyOnLoad(holder);
			AbcBookEngineArgs args = holder.AddComponent<AbcBookEngineArgs>();
			args.BookDataDir = bookDataDir;
			args.UserDataDir = userDataDir;
			args.BookEngineClient = bookEngineClient;
			args.SampleMode = File.Exists(Path.Combine(new Uri(bookDataDir).LocalPath, SAMPLE_MARKER_FILE_NAME));
			// The sample mode is read once per helper; a new launch reads it afresh.
			AbcSampleModeHelper.Reset();

			// The scene comes out of the level bundle, fetched first; the fetch runs on the kept holder.
			AUAssetLoader.LoadLevel(new CoroutineManager(args), AUAssetLoader.LevelAssetBundleURL, 1, BOOKENGINE_START_SCENE_NAME);
		}
	}
}
