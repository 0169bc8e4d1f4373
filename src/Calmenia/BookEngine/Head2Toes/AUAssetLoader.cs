/*
 * Loads scenes and assets out of asset bundles held by AUAssetBundleManager, keyed by URL and
 * version, and downloads a bundle through a coroutine only when the manager has none yet. Each
 * public level loader first asks the manager for the bundle. If the bundle is there, it loads the
 * level at once; otherwise it starts a coroutine that downloads, records the bundle in the shared
 * static m_asset_bundle and then loads. LoadResources runs a LoadHelper coroutine and hands the
 * found object, or null, to a callback. LoadAllAssetBundles only makes sure two bundles are
 * fetched before it calls back. Every coroutine runs on the CoroutineManager it is given.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
public static class AUAssetLoader
{
	/// <summary>
	/// Holds the last bundle looked up or fetched by any method of this class; it is shared by all
	/// callers, so overlapping loads overwrite it.
	/// </summary>
	static AssetBundle m_asset_bundle = null;

	#region Level loading
    static IEnumerator DownloadAssetBundle( CoroutineManager coroutine_manager, string url, int version )
    {
        // Waits for the download coroutine to finish before asking the manager again, so
        // getAssetBundle can return the freshly fetched bundle.
        yield return coroutine_manager.StartCoroutine( AUAssetBundleManager.downloadAssetBundle( url, version ) );
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
    }
    
	static IEnumerator DownloadAssetBundleAndLoadLevel( CoroutineManager coroutine_manager, string url, int version, string level_name )
    {
        yield return coroutine_manager.StartCoroutine( AUAssetBundleManager.downloadAssetBundle( url, version ) );
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
        // The level is loaded by name only; the bundle is kept in m_asset_bundle but is not passed
        // to the load.
        Application.LoadLevel( level_name );
    }

    static IEnumerator DownloadAssetBundleAndLoadLevelAsync( CoroutineManager coroutine_manager, string url, int version, string level_name )
    {
        yield return coroutine_manager.StartCoroutine( AUAssetBundleManager.downloadAssetBundle( url, version ) );
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
        Application.LoadLevelAsync( level_name );
    }

    static IEnumerator DownloadAssetBundleAndLoadLevelAdditive( CoroutineManager coroutine_manager, string url, int version, string level_name )
    {
        yield return coroutine_manager.StartCoroutine( AUAssetBundleManager.downloadAssetBundle( url, version ) );
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
        Application.LoadLevelAdditive( level_name );
    }

    static IEnumerator DownloadAssetBundleAndLoadLevelAdditiveAsync( CoroutineManager coroutine_manager, string url, int version, string level_name )
    {
        yield return coroutine_manager.StartCoroutine( AUAssetBundleManager.downloadAssetBundle( url, version ) );
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
        Application.LoadLevelAdditiveAsync( level_name );
    }
   
	public static void LoadLevel( CoroutineManager coroutine_manager, string url, int version, string level_name )
	{
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
        // Unity objects test as false when null or destroyed, so this branch handles a bundle the
        // manager does not have.
        if ( ! m_asset_bundle )
        {
            coroutine_manager.StartCoroutine( DownloadAssetBundleAndLoadLevel( coroutine_manager, url, version, level_name ) );
        }
        else
        {
            Application.LoadLevel( level_name );
        }
	}

	public static void LoadLevelAsync( CoroutineManager coroutine_manager, string url, int version, string level_name )
	{
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
        if ( ! m_asset_bundle )
        {
            coroutine_manager.StartCoroutine( DownloadAssetBundleAndLoadLevelAsync( coroutine_manager, url, version, level_name ) );
        }
        else
        {
            Application.LoadLevelAsync( level_name );
        }
	}

	public static void LoadLevelAdditive( CoroutineManager coroutine_manager, string url, int version, string level_name )
	{
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
        if ( ! m_asset_bundle )
        {
            coroutine_manager.StartCoroutine( DownloadAssetBundleAndLoadLevelAdditive( coroutine_manager, url, version, level_name ) );
        }
        else
        {
            Application.LoadLevelAdditive( level_name );
        }
	}

	public static void LoadLevelAdditiveAsync( CoroutineManager coroutine_manager, string url, int version, string level_name )
	{
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
        if ( ! m_asset_bundle )
        {
            coroutine_manager.StartCoroutine( DownloadAssetBundleAndLoadLevelAdditiveAsync( coroutine_manager, url, version, level_name ) );
        }
        else
        {
            Application.LoadLevelAdditiveAsync( level_name );
        }
	}
	#endregion

	#region Resource loading
	/// <summary>
	/// Starts ResourceLoadEnumerator through the manager's returning-coroutine helper; the value
	/// the enumerator yields last is the loaded asset.
	/// </summary>
	static ImprovedCoroutineWithReturn<UnityEngine.Object> ResourceLoad( CoroutineManager coroutine_manager, string url, int version, string resources_name )
	{	
		return coroutine_manager.StartImprovedCoroutineWithReturn<UnityEngine.Object>( ResourceLoadEnumerator( coroutine_manager, url, version, resources_name ) );
	}

	static ImprovedCoroutineWithReturn<UnityEngine.Object> ResourceLoad( MonoBehaviour monoBehaviour, string url, int version, string resources_name )
	{

		// Builds a new CoroutineManager over the given MonoBehaviour on every call.
		return ResourceLoad( new CoroutineManager( monoBehaviour ), url, version, resources_name );
	}

	static IEnumerator ResourceLoadEnumerator( CoroutineManager coroutine_manager, string url, int version, string resources_name )
	{
		UnityEngine.Object loaded_obj = null;
                
        m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
        
        if ( ! m_asset_bundle )
        {
            // DownloadAssetBundle assigns m_asset_bundle when it finishes, so the lines below read
            // the downloaded bundle.
            yield return coroutine_manager.StartCoroutine( DownloadAssetBundle( coroutine_manager, url, version ) );
        }
        
        // A null or empty name selects the bundle's main asset; any other name is loaded with the
        // GameObject type filter.
        if ( resources_name == string.Empty || resources_name == null)
        {
            loaded_obj = m_asset_bundle.mainAsset;
        }
        else
        {
            loaded_obj = m_asset_bundle.Load( resources_name, typeof ( GameObject ) );
        }
        
        // The loaded object is yielded last, and that is how the result leaves the enumerator.
        yield return loaded_obj;
    }
    
    
    static IEnumerator LoadResourcesCoroutine( CoroutineManager coroutine_manager, string url, int version, string resources_name, Action<UnityEngine.Object> callback )
    {
        LoadHelper helper = new LoadHelper( coroutine_manager );
        // The version passed here is the version given to LoadResources.
        yield return coroutine_manager.StartCoroutine( helper.LoadBundle<GameObject>( url, version, resources_name ) );
        UnityEngine.Object val = helper.asset;
        
        // helper.asset is null when the bundle could not be obtained or holds no asset by that
        // name; the callback still runs, with null.
        if ( val == null )
        {
            Debug.LogError( "Asset not found at path: " + resources_name );
        }
        
        callback( val );
    }
    
    public static void LoadResources( CoroutineManager coroutine_manager, string url, int version, string resources_name, Action<UnityEngine.Object> callback )
	{
        string[] str_split = new string[] { "/" };
        // Only the part after the last slash is kept, so "ui/sounds/click" becomes "click". Empty
        // entries are dropped, so a trailing slash does not produce an empty name.
        string[] result = resources_name.Split( str_split, StringSplitOptions.RemoveEmptyEntries);
        resources_name = result[result.Length-1];
        
        coroutine_manager.StartCoroutine( LoadResourcesCoroutine( coroutine_manager, url, version, resources_name, callback ) );
	}
	#endregion
    
    #region Loading with callback 
    /// <summary>
    /// Checks the scene bundle and then the resource bundle, downloading each one the manager
    /// lacks, one after the other, with the same version for both.
    /// </summary>
    static IEnumerator LoadAllAssetBundlesCoroutine( CoroutineManager coroutine_manager, string scene_url, string resource_url, int version, Action<UnityEngine.Object> callback )
    {
        AssetBundle scene_asset_bundle = AUAssetBundleManager.getAssetBundle( scene_url, version );
        if ( ! scene_asset_bundle )
        {
            yield return coroutine_manager.StartCoroutine( AUAssetBundleManager.downloadAssetBundle( scene_url, version ) );
        }
        
        AssetBundle resource_asset_bundle = AUAssetBundleManager.getAssetBundle( resource_url, version );
        if ( ! resource_asset_bundle )
        {
            yield return coroutine_manager.StartCoroutine( AUAssetBundleManager.downloadAssetBundle( resource_url, version ) );
        }
        
        // The callback gets null; the call only signals that both bundles are now in place.
        callback( null );
    }
    
    public static void LoadAllAssetBundles( CoroutineManager coroutine_manager, string scene_url, string resource_url, int version, Action<UnityEngine.Object> callback )
	{
        coroutine_manager.StartCoroutine( LoadAllAssetBundlesCoroutine( coroutine_manager, scene_url, resource_url, version, callback ) );
	}
    #endregion
    
    #region unloading
    public static void UnLoadAllAssetBundles( string scene_url, string resource_url, int version )
    {
        AUAssetBundleManager.Unload( scene_url,     version, false );
        AUAssetBundleManager.Unload( resource_url,  version, false );
    }
    #endregion
    
    /// <summary>
    /// Keeps its own bundle reference and result, which shadow the outer static field, so each
    /// helper's asset belongs to the load that helper ran.
    /// </summary>
    public class LoadHelper
    {
        UnityEngine.Object m_obj;
        CoroutineManager m_coroutine_manager;
        AssetBundle m_asset_bundle;
        
        public LoadHelper( CoroutineManager coroutine_manager )
        {
            m_coroutine_manager = coroutine_manager;
        }
        
        public UnityEngine.Object asset
        {
            get { 
            return m_obj; 
            }
        }
        
        IEnumerator DownloadAssetBundle( string url, int version )
        {
            yield return m_coroutine_manager.StartCoroutine( AUAssetBundleManager.downloadAssetBundle( url, version ) );
            m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );            
        }
        
        public IEnumerator LoadBundle<T>( string url, int version, string resources_name ) where T : UnityEngine.Object
        {       
            // Cleared first, so a failed lookup leaves asset null instead of a previous result.
            m_obj = null;
            
            m_asset_bundle = AUAssetBundleManager.getAssetBundle( url, version );
            
            if ( ! m_asset_bundle )
            {
                yield return m_coroutine_manager.StartCoroutine( DownloadAssetBundle( url, version ) );
                // If the download produced no bundle, the coroutine ends with asset still null.
                if ( ! m_asset_bundle )
                {
                    yield break;
                }
            }
        
            if ( resources_name == string.Empty || resources_name == null)
            {
                m_obj = m_asset_bundle.mainAsset;
            }
            else
            {
                Debug.Log( "call load asset:" + resources_name );
                // The asset is loaded by name with no type filter; the Contains check after it
                // only logs whether the bundle lists that name.
                m_obj = m_asset_bundle.Load( resources_name);
                
                if ( m_asset_bundle.Contains( resources_name ) )
                {
                    Debug.Log( "contain: " + resources_name );
                }
                else
                {
                    Debug.Log( "no contain: " + resources_name );
                }
            }
        }
    }
}
}
