/*
 * Loads scenes and assets from asset bundles obtained through AUAssetBundleManager, running
 * downloads as coroutines on a CoroutineManager. Each public level loader first asks the manager
 * for a bundle by URL and version. If there is none, it starts a coroutine that downloads, reads
 * the bundle back and then calls the matching Application load method; otherwise it loads the
 * level at once. LoadResources reduces a path to its last segment and hands it to a LoadHelper,
 * which downloads if needed and fetches the object before the caller's callback runs. The static
 * m_asset_bundle is reassigned by nearly every call.
 */
using UnityEngine;
using System.Collections;


namespace Calmenia.BookEngine.LittleMermaid
{
    public static class AUAssetLoader
    {
        /// <summary>
        /// Shared by all static methods below and overwritten by each, so it holds whichever bundle
        /// was fetched last.
        /// </summary>
        private static AssetBundle m_asset_bundle;

        /// <summary>
        /// Waits for the manager's download coroutine to finish, then asks the manager again for
        /// the bundle by the same URL and version.
        /// </summary>
        private static IEnumerator DownloadAssetBundle(CoroutineManager coroutine_manager, string url, int version) {
            yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
        }


        /// <summary>
        /// The level load happens only after the download coroutine completes, so the bundle has
        /// been fetched before Application.LoadLevel runs.
        /// </summary>
        private static IEnumerator DownloadAssetBundleAndLoadLevel(CoroutineManager coroutine_manager, string url, int version, string level_name) {
            yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            Application.LoadLevel(level_name);
        }

        private static IEnumerator DownloadAssetBundleAndLoadLevelAsync(CoroutineManager coroutine_manager, string url, int version, string level_name) {
            yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            Application.LoadLevelAsync(level_name);
        }


        private static IEnumerator DownloadAssetBundleAndLoadLevelAdditive(CoroutineManager coroutine_manager, string url, int version, string level_name) {
            yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            Application.LoadLevelAdditive(level_name);
        }

        private static IEnumerator DownloadAssetBundleAndLoadLevelAdditiveAsync(CoroutineManager coroutine_manager, string url, int version, string level_name) {
            yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            Application.LoadLevelAdditiveAsync(level_name);
        }

        /// <summary>
        /// The bundle test uses Unity's implicit bool, which is false for null or destroyed
        /// objects. With a bundle present the level loads before this returns; otherwise it loads
        /// later, after the download, so callers cannot assume the level is loaded on return.
        /// </summary>
        public static void LoadLevel(CoroutineManager coroutine_manager, string url, int version, string level_name) {
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            if (!m_asset_bundle) {
                coroutine_manager.StartCoroutine(DownloadAssetBundleAndLoadLevel(coroutine_manager, url, version, level_name));
            } else {
                Application.LoadLevel(level_name);
            }
        }

        /// <summary>
        /// Same flow as LoadLevel, ending in Application.LoadLevelAsync.
        /// </summary>
        public static void LoadLevelAsync(CoroutineManager coroutine_manager, string url, int version, string level_name) {
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            if (!m_asset_bundle) {
                coroutine_manager.StartCoroutine(DownloadAssetBundleAndLoadLevelAsync(coroutine_manager, url, version, level_name));
            } else {
                Application.LoadLevelAsync(level_name);
            }
        }

        /// <summary>
        /// Same flow as LoadLevel, ending in Application.LoadLevelAdditive.
        /// </summary>
        public static void LoadLevelAdditive(CoroutineManager coroutine_manager, string url, int version, string level_name) {
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            if (!m_asset_bundle) {
                coroutine_manager.StartCoroutine(DownloadAssetBundleAndLoadLevelAdditive(coroutine_manager, url, version, level_name));
            } else {
                Application.LoadLevelAdditive(level_name);
            }
        }

        /// <summary>
        /// Same flow as LoadLevel, ending in Application.LoadLevelAdditiveAsync.
        /// </summary>
        public static void LoadLevelAdditiveAsync(CoroutineManager coroutine_manager, string url, int version, string level_name) {
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            if (!m_asset_bundle) {
                coroutine_manager.StartCoroutine(DownloadAssetBundleAndLoadLevelAdditiveAsync(coroutine_manager, url, version, level_name));
            } else {
                Application.LoadLevelAdditiveAsync(level_name);
            }
        }


        private static ImprovedCoroutineWithReturn<UnityEngine.Object> ResourceLoad(CoroutineManager coroutine_manager, string url, int version, string resources_name) {
            return coroutine_manager.StartImprovedCoroutineWithReturn<UnityEngine.Object>(ResourceLoadEnumerator(coroutine_manager, url, version, resources_name));
        }

        /// <summary>
        /// Builds a new CoroutineManager around the MonoBehaviour on every call, then delegates to
        /// the overload above.
        /// </summary>
        private static ImprovedCoroutineWithReturn<UnityEngine.Object> ResourceLoad(MonoBehaviour monoBehaviour , string url, int version, string resources_name) {
            CoroutineManager coroutine_manager = new CoroutineManager(monoBehaviour);
            return ResourceLoad(coroutine_manager, url, version, resources_name);
        }


        /// <summary>
        /// Downloads only when the manager has no bundle. An empty or null name selects the
        /// bundle's main asset; any other name is loaded as a GameObject. The final yield passes
        /// the object out as the coroutine's result.
        /// </summary>
        private static IEnumerator ResourceLoadEnumerator(CoroutineManager coroutine_manager, string url, int version, string resources_name) {
            UnityEngine.Object loaded_obj = null;
            m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            if (!m_asset_bundle) {
                yield return coroutine_manager.StartCoroutine(DownloadAssetBundle(coroutine_manager, url, version));
            }

            if (resources_name == string.Empty || resources_name == null) {
                loaded_obj = m_asset_bundle.mainAsset;
            } else {
                loaded_obj = m_asset_bundle.Load(resources_name , typeof(GameObject));
            }

            yield return loaded_obj;
        }


        /// <summary>
        /// Runs LoadBundle to completion before reading helper.asset. When nothing was found it
        /// logs an error but still invokes the callback, with null, so callbacks must accept null.
        /// </summary>
        private static IEnumerator LoadResourcesCoroutine(CoroutineManager coroutine_manager, string url, int version, string resources_name, System.Action<UnityEngine.Object> callback) {
            LoadHelper helper = new LoadHelper(coroutine_manager);
            // The bundle is requested with the caller's version.
            yield return coroutine_manager.StartCoroutine(helper.LoadBundle<GameObject>(url, version, resources_name));
            UnityEngine.Object obj = helper.asset;
			if(obj == null)
				Debug.LogError("Asset not found at path: " + resources_name);
            callback(obj);
        }


        /// <summary>
        /// Only the last path segment is used: "ui/sounds/click" becomes "click", and
        /// RemoveEmptyEntries drops edge slashes, so "/a/b/" becomes "b". An empty or all-slash
        /// name leaves no tokens, and indexing the last one throws IndexOutOfRangeException.
        /// </summary>
        public static void LoadResources(CoroutineManager coroutine_manager, string url, int version, string resources_name, System.Action<UnityEngine.Object> callback) {
            string [] delimiters = { "/" };
            string [] tokens = resources_name.Split(delimiters,System.StringSplitOptions.RemoveEmptyEntries);
            resources_name = tokens[tokens.Length - 1];
            coroutine_manager.StartCoroutine(LoadResourcesCoroutine(coroutine_manager, url, version, resources_name, callback));
        }


        /// <summary>
        /// Fetches the scene bundle and then the resource bundle, one after the other, each only if
        /// the manager has none. The callback always receives null and only signals completion.
        /// </summary>
        private static IEnumerator LoadAllAssetBundlesCoroutine(CoroutineManager coroutine_manager, string scene_url, string resource_url, int version, System.Action<UnityEngine.Object> callback) {
            AssetBundle scene_asset_bundle = AUAssetBundleManager.getAssetBundle(scene_url, version);
            if (!scene_asset_bundle) {
                yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(scene_url, version));
            }

            AssetBundle resource_asset_bundle = AUAssetBundleManager.getAssetBundle(resource_url, version);
            if (!resource_asset_bundle) {
                yield return coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(resource_url, version));
            }
            callback(null);
        }

        public static void LoadAllAssetBundles(CoroutineManager coroutine_manager, string scene_url, string resource_url, int version, System.Action<UnityEngine.Object> callback) {
            coroutine_manager.StartCoroutine(LoadAllAssetBundlesCoroutine(coroutine_manager, scene_url, resource_url, version, callback));
        }

        /// <summary>
        /// Releases both bundles with the same URLs and version used by LoadAllAssetBundles,
        /// passing false as the third argument.
        /// </summary>
        public static void UnLoadAllAssetBundles(string scene_url, string resource_url, int version) {
            AUAssetBundleManager.Unload(scene_url, version, false);
            AUAssetBundleManager.Unload(resource_url, version, false);
        }



        /// <summary>
        /// Keeps its own bundle and result fields, so the value read through asset after LoadBundle
        /// finishes belongs to this helper and not to the shared static field.
        /// </summary>
        public class LoadHelper {
            private UnityEngine.Object m_obj;
            private CoroutineManager m_coroutine_manager;
            private AssetBundle m_asset_bundle;


            public LoadHelper(CoroutineManager coroutine_manager) {
                m_coroutine_manager = coroutine_manager;
            }

            public UnityEngine.Object asset {
                get {
                    return m_obj;
                }
            }

            private IEnumerator DownloadAssetBundle(string url, int version) {
                yield return m_coroutine_manager.StartCoroutine(AUAssetBundleManager.downloadAssetBundle(url, version));
                m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
            }

            public IEnumerator LoadBundle< T >(string url , int version, string resources_name) where T : UnityEngine.Object {
  					
                // Reset first, so asset stays null when the download yields no bundle and the
                // early exit below is taken.
                m_obj = null;

                m_asset_bundle = AUAssetBundleManager.getAssetBundle(url, version);
                if (!m_asset_bundle) {
                    yield return m_coroutine_manager.StartCoroutine(DownloadAssetBundle(url, version));
                }

                // Second check: even after downloading, the manager may still have no bundle, and
                // the coroutine then ends with asset null.
                if (!m_asset_bundle) {
                    yield break;
                }

                if (resources_name == string.Empty || resources_name == null) {
                    m_obj = m_asset_bundle.mainAsset;
                } else {
                    Debug.Log("call load asset:" + resources_name);
                    // Loads by name with no type filter; the type argument T plays no part in the
                    // lookup. The Contains check that follows only writes log output.
                    m_obj = m_asset_bundle.Load(resources_name);
					if(m_asset_bundle.Contains(resources_name))
	                    Debug.Log("contain: " + resources_name);
					else
	                    Debug.Log("no contain: " + resources_name);
                }
            }

        }


    }

}
