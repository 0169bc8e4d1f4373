/*
 * Fetches asset bundles through AUAssetBundleManager, then loads a level or an asset once a bundle
 * is present. Every entry point first asks the manager for a bundle by url and version. If it gets
 * none, it runs the manager's download as a coroutine on the given CoroutineManager, asks again
 * and only then goes on. The static bundle field is shared by all the static methods and
 * overwritten on each call. LoadHelper keeps its own bundle and result, and LoadResources makes a
 * new one per request.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
public static class AUAssetLoader
{
	/// <summary>
	/// Holds the bundle most recently looked up by any static method; concurrent calls overwrite
	/// each other's value.
	/// </summary>
	static AssetBundle m_asset_bundle;
	
	#region LoaderHelper
	/// <summary>
	/// Carries one load's bundle and result across coroutine steps; callers read asset after
	/// LoadBundle's coroutine completes.
	/// </summary>
	public class LoadHelper
	{
		UnityEngine.Object m_obj;
		CoroutineManager m_coroutine_manager;
		AssetBundle m_asset_bundle;

		public LoadHelper(CoroutineManager coroutine_manager)
		{
			m_coroutine_manager = coroutine_manager;
		}
		
		public UnityEngine.Object asset {
			get { return m_obj; }
		}

		private IEnumerator DownloadAssetBundle(string url, int version)
		{
			yield return m_coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
			
			m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
			
			yield break;
		}
		
		public IEnumerator LoadBundle<T>(string url, int version, string resources_name) where T: UnityEngine.Object
		{
			// Cleared first so that a failed or bundle-less load leaves asset null rather than a
			// previous result.
			m_obj = null;
			
			m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
			
			// After a download, m_asset_bundle stays null if the bundle manager has no bundle, and
			// the asset is then left null.
			if(!m_asset_bundle)
			{
				yield return m_coroutine_manager.StartCoroutine(DownloadAssetBundle(url, version));
			}
			
			if(!m_asset_bundle)
			{
				yield break;
			}
			
			
			// An empty or null name selects the bundle's main asset; any other name loads the
			// named asset with no type filter.
			if(resources_name == string.Empty || resources_name == null)
			{
				m_obj = m_asset_bundle.mainAsset;
			}
			else
			{
				Debug.Log("call load asset:" + resources_name);
				m_obj = m_asset_bundle.Load(resources_name);
				// The Contains check runs only for the log message and does not affect m_obj.
				if(m_asset_bundle.Contains(resources_name))
					Debug.Log("contain: " + resources_name);
				else
					Debug.Log("no contain: " + resources_name);
			}
			
			yield break;
		}
	}
	#endregion
	
	private static IEnumerator DownloadAssetBundle(CoroutineManager coroutine_manager, string url, int version)
	{
		yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
		
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
		
		yield break;
	}

	/// <summary>
	/// The level is loaded by name after the download whether or not the second lookup found a
	/// bundle.
	/// </summary>
	private static IEnumerator DownloadAssetBundleAndLoadLevel(CoroutineManager coroutine_manager, string url, int version, string level_name)
	{
		yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
		
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);

		Application.LoadLevel(level_name);
	}

	private static IEnumerator DownloadAssetBundleAndLoadLevelAsync(CoroutineManager coroutine_manager, string url, int version, string level_name)
	{
		yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
		
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
		
		Application.LoadLevelAsync(level_name);
	}

	private static IEnumerator DownloadAssetBundleAndLoadLevelAdditive(CoroutineManager coroutine_manager, string url, int version, string level_name)
	{
		yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
		
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
		
		Application.LoadLevelAdditive(level_name);
	}

	private static IEnumerator DownloadAssetBundleAndLoadLevelAdditiveAsync(CoroutineManager coroutine_manager, string url, int version, string level_name)
	{
		yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
		
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
		
		Application.LoadLevelAdditiveAsync(level_name);
	}

	/// <summary>
	/// With a bundle already available, the level loads at once within this call; otherwise loading
	/// waits until the download coroutine finishes. The three variants below follow the same
	/// pattern and differ only in the Application load call.
	/// </summary>
	public static void LoadLevel(CoroutineManager coroutine_manager, string url, int version, string level_name)
	{
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
		
		if(!m_asset_bundle)
		{
			coroutine_manager.StartCoroutine(DownloadAssetBundleAndLoadLevel(coroutine_manager, url, version, level_name));
		}
		else
		{
			Application.LoadLevel(level_name);
		}
	}

	public static void LoadLevelAsync(CoroutineManager coroutine_manager, string url, int version, string level_name)
	{
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
		
		if(!m_asset_bundle)
		{
			coroutine_manager.StartCoroutine(DownloadAssetBundleAndLoadLevelAsync(coroutine_manager, url, version, level_name));
		}
		else
		{
			Application.LoadLevelAsync(level_name);
		}
	}

	public static void LoadLevelAdditive(CoroutineManager coroutine_manager, string url, int version, string level_name)
	{
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
		
		if(!m_asset_bundle)
		{
			coroutine_manager.StartCoroutine(DownloadAssetBundleAndLoadLevelAdditive(coroutine_manager, url, version, level_name));
		}
		else
		{
			Application.LoadLevelAdditive(level_name);
		}
	}

	public static void LoadLevelAdditiveAsync(CoroutineManager coroutine_manager, string url, int version, string level_name)
	{
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
		
		if(!m_asset_bundle)
		{
			coroutine_manager.StartCoroutine(DownloadAssetBundleAndLoadLevelAdditiveAsync(coroutine_manager, url, version, level_name));
		}
		else
		{
			Application.LoadLevelAdditiveAsync(level_name);
		}
	}

	/// <summary>
	/// Wraps ResourceLoadEnumerator in a coroutine that returns a value; the MonoBehaviour overload
	/// builds a new CoroutineManager around the behaviour first.
	/// </summary>
	static ImprovedCoroutineWithReturn<UnityEngine.Object> ResourceLoad(CoroutineManager coroutine_manager, string url, int version, string resources_name)
	{
		return coroutine_manager.StartImprovedCoroutineWithReturn<UnityEngine.Object>(ResourceLoadEnumerator(coroutine_manager, url, version, resources_name));
	}
	
	static ImprovedCoroutineWithReturn<UnityEngine.Object> ResourceLoad(MonoBehaviour monoBehaviour, string url, int version, string resources_name)
	{
		CoroutineManager manager = new CoroutineManager(monoBehaviour);
		return ResourceLoad(manager, url, version, resources_name);
	}
	
	static IEnumerator ResourceLoadEnumerator(CoroutineManager coroutine_manager, string url, int version, string resources_name)
	{
		UnityEngine.Object loaded_obj = null;
		
		m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
		
		if(!m_asset_bundle)
		{
			yield return coroutine_manager.StartCoroutine(DownloadAssetBundle(coroutine_manager, url, version));
		}
		
		if(resources_name == string.Empty || resources_name == null)
		{
			loaded_obj = m_asset_bundle.mainAsset;
		}
		else
		{
			// Named loads here are restricted to GameObject, unlike LoadHelper, which loads
			// without a type.
			loaded_obj = m_asset_bundle.Load(resources_name, typeof(GameObject));
		}
		
		// The loaded object is yielded as the enumerator's final value, which is how the result
		// leaves this coroutine.
		yield return loaded_obj;
	}

	#region MultipleLoadResource
	private static IEnumerator LoadResourcesCoroutine(CoroutineManager coroutine_manager, string url, int version, string resources_name, Action<UnityEngine.Object> callback)
	{
		LoadHelper helper = new AUAssetLoader.LoadHelper(coroutine_manager);
		
		// The bundle is fetched with the version passed in.
		yield return coroutine_manager.StartCoroutine(helper.LoadBundle<UnityEngine.GameObject>(url, version, resources_name));

		UnityEngine.Object val = helper.asset;
		
		// A missing asset is only logged; the callback below still runs and receives null.
		if(val == null) {
			Debug.LogError("Asset not found at path: " + resources_name);
		}
		
		callback(val);
	}

	public static void LoadResources(CoroutineManager coroutine_manager, string url, int version, string resources_name, Action<UnityEngine.Object> callback)
	{
		char[] _patterns = new char[] { '/' };
		// Only the last non-empty path segment is used as the asset name, so "ui/sounds/click" is
		// looked up as "click".
		string[] splited = resources_name.Split(_patterns, System.StringSplitOptions.RemoveEmptyEntries);
		resources_name = splited[splited.Length - 1];

		coroutine_manager.StartCoroutine(LoadResourcesCoroutine(coroutine_manager, url, version, resources_name, callback));
	}
	#endregion
}
}
