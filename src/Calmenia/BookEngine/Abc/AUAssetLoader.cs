using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// Loads the level and assets out of the book's asset bundles, which sit in the book data folder
	/// the engine put on the args holder. Each bundle url is fetched once; later calls share that fetch.
	/// </summary>
	public static class AUAssetLoader
	{
		private const string LEVEL_ASSET_BUNDLE_FILE_NAME = "levels.unity3d";
		private const string PREFAB_ASSET_BUNDLE_FILE_NAME = "prefabs.unity3d";

		private static Dictionary<string, WWW> m_asset_bundle_downloads = new Dictionary<string, WWW>();

		public static string LevelAssetBundleURL
		{
			get { return BookDataDir + LEVEL_ASSET_BUNDLE_FILE_NAME; }
		}

		public static string PrefabAssetBundleURL
		{
			get { return BookDataDir + PREFAB_ASSET_BUNDLE_FILE_NAME; }
		}

		private static string BookDataDir
		{
			get {
				AbcBookEngineArgs args = GameObject.Find(AbcBookEngine.ARGS_HOLDER_NAME).GetComponent<AbcBookEngineArgs>();
				return args.BookDataDir.TrimEnd('/') + "/";
			}
		}

		private static IEnumerator DownloadAssetBundle(string url)
		{
			WWW www;
			if (!m_asset_bundle_downloads.TryGetValue(url, out www)) {
				www = new WWW(url);
				m_asset_bundle_downloads[url] = www;
			}
			while (!www.isDone) {
				yield return null;
			}
			// A failed fetch is forgotten so the next call tries again.
			if (www.error != null) {
				Debug.LogError("Could not load asset bundle " + url + ": " + www.error);
				m_asset_bundle_downloads.Remove(url);
			}
		}

		private static IEnumerator LoadLevelCoroutine(CoroutineManager coroutine_manager, string url, string level_name)
		{
			yield return coroutine_manager.StartCoroutine(DownloadAssetBundle(url));
			Application.LoadLevel(level_name);
		}

		public static void LoadLevel(CoroutineManager coroutine_manager, string url, int version, string level_name)
		{
			coroutine_manager.StartCoroutine(LoadLevelCoroutine(coroutine_manager, url, level_name));
		}

		private static IEnumerator LoadResourcesCoroutine(CoroutineManager coroutine_manager, string url, string resources_name, Action<UnityEngine.Object> callback)
		{
			yield return coroutine_manager.StartCoroutine(DownloadAssetBundle(url));
			WWW www;
			AssetBundle asset_bundle = m_asset_bundle_downloads.TryGetValue(url, out www) ? www.assetBundle : null;
			UnityEngine.Object obj = asset_bundle != null ? asset_bundle.Load(resources_name) : null;
			if (obj == null) {
				Debug.LogError("Asset not found at path: " + resources_name);
			}
			callback(obj);
		}

		public static void LoadResources(CoroutineManager coroutine_manager, string url, int version, string resources_name, Action<UnityEngine.Object> callback)
		{
			coroutine_manager.StartCoroutine(LoadResourcesCoroutine(coroutine_manager, url, resources_name, callback));
		}

		/// <summary>
		/// Drops both bundles when the book is left, keeping the objects already loaded from them.
		/// </summary>
		public static void UnLoadAllAssetBundles(string level_url, string prefab_url, int version)
		{
			foreach (string url in new string[] { level_url, prefab_url }) {
				WWW www;
				if (m_asset_bundle_downloads.TryGetValue(url, out www)) {
					if (www.isDone && www.assetBundle != null) www.assetBundle.Unload(false);
					m_asset_bundle_downloads.Remove(url);
				}
			}
		}
	}
}
