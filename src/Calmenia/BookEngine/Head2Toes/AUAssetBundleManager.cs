using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes {
	/// <summary>
	/// Keeps each downloaded asset bundle by url and version. A failed download is logged and
	/// leaves no bundle, so getAssetBundle keeps answering null for it.
	/// </summary>
	public static class AUAssetBundleManager
	{
		static Dictionary<string, AssetBundle> m_bundles = new Dictionary<string, AssetBundle>();

		public static IEnumerator downloadAssetBundle(string url, int version)
		{
			WWW www = new WWW(url);
			yield return www;
			if (www.error == null) {
				m_bundles[url + "#" + version] = www.assetBundle;
			} else {
				Debug.LogError("Could not download asset bundle " + url + ": " + www.error);
			}
			www.Dispose();
		}

		public static AssetBundle getAssetBundle(string url, int version)
		{
			AssetBundle bundle;
			m_bundles.TryGetValue(url + "#" + version, out bundle);
			return bundle;
		}

		public static void Unload(string url, int version, bool unloadAllLoadedObjects)
		{
			AssetBundle bundle = getAssetBundle(url, version);
			if (bundle != null) {
				bundle.Unload(unloadAllLoadedObjects);
				m_bundles.Remove(url + "#" + version);
			}
		}
	}
}
