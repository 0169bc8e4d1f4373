using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// The kind of file a resource load asks for.
	/// </summary>
	public enum ResourceFileType
	{
		Audio
	}

	/// <summary>
	/// Loads levels and assets out of the book's asset bundles. Each bundle url is fetched once;
	/// later calls, and calls made while the fetch is still running, share that fetch.
	/// </summary>
	public static class AUAssetLoader
	{
		private static Dictionary<string, WWW> m_asset_bundle_downloads = new Dictionary<string, WWW>();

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

		private static AssetBundle GetAssetBundle(string url)
		{
			WWW www;
			if (m_asset_bundle_downloads.TryGetValue(url, out www) && www.isDone && www.error == null) {
				return www.assetBundle;
			}
			return null;
		}

		private static IEnumerator LoadLevelCoroutine(CoroutineManager coroutine_manager, string url, string level_name, bool async, bool additive)
		{
			yield return coroutine_manager.StartCoroutine(DownloadAssetBundle(url));
			if (additive) {
				if (async) {
					Application.LoadLevelAdditiveAsync(level_name);
				} else {
					Application.LoadLevelAdditive(level_name);
				}
			} else if (async) {
				Application.LoadLevelAsync(level_name);
			} else {
				Application.LoadLevel(level_name);
			}
		}

		public static void LoadLevel(CoroutineManager coroutine_manager, string url, int version, string level_name)
		{
			coroutine_manager.StartCoroutine(LoadLevelCoroutine(coroutine_manager, url, level_name, false, false));
		}

		public static void LoadLevelAsync(CoroutineManager coroutine_manager, string url, int version, string level_name)
		{
			coroutine_manager.StartCoroutine(LoadLevelCoroutine(coroutine_manager, url, level_name, true, false));
		}

		public static void LoadLevelAdditive(CoroutineManager coroutine_manager, string url, int version, string level_name)
		{
			coroutine_manager.StartCoroutine(LoadLevelCoroutine(coroutine_manager, url, level_name, false, true));
		}

		public static void LoadLevelAdditiveAsync(CoroutineManager coroutine_manager, string url, int version, string level_name)
		{
			coroutine_manager.StartCoroutine(LoadLevelCoroutine(coroutine_manager, url, level_name, true, true));
		}

		private static IEnumerator LoadAllAssetBundlesCoroutine(CoroutineManager coroutine_manager, string level_url, string resource_url, Action<UnityEngine.Object> callback)
		{
			yield return coroutine_manager.StartCoroutine(DownloadAssetBundle(level_url));
			yield return coroutine_manager.StartCoroutine(DownloadAssetBundle(resource_url));
			callback(null);
		}

		/// <summary>
		/// Fetches the level and the resource bundles, then calls back (with no object).
		/// </summary>
		public static void LoadAllAssetBundles(CoroutineManager coroutine_manager, string level_url, string resource_url, int version, Action<UnityEngine.Object> callback)
		{
			coroutine_manager.StartCoroutine(LoadAllAssetBundlesCoroutine(coroutine_manager, level_url, resource_url, callback));
		}

		private static IEnumerator LoadResourcesCoroutine(CoroutineManager coroutine_manager, string url, string resources_name, Action<UnityEngine.Object> callback)
		{
			yield return coroutine_manager.StartCoroutine(DownloadAssetBundle(url));
			AssetBundle asset_bundle = GetAssetBundle(url);
			UnityEngine.Object obj = asset_bundle != null ? asset_bundle.Load(resources_name) : null;
			if (obj == null) {
				Debug.LogError("Asset not found at path: " + resources_name);
			}
			callback(obj);
		}

		/// <summary>
		/// Only the text after the last slash names the asset in the bundle: "Audio/ball_R" loads
		/// "ball_R".
		/// </summary>
		public static void LoadResources(CoroutineManager coroutine_manager, string url, int version, string resources_name, Action<UnityEngine.Object> callback)
		{
			string[] tokens = resources_name.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
			coroutine_manager.StartCoroutine(LoadResourcesCoroutine(coroutine_manager, url, tokens[tokens.Length - 1], callback));
		}
	}
}
