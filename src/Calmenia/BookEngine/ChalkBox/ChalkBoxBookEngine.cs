using System;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class ChalkBoxBookEngine : IBookEngine
	{
		/// <summary>
		/// MIN_VERSION and MAX_VERSION bound the book data format versions treated as current; a
		/// version equal to both is reported as up to date.
		/// </summary>
		private const int MIN_VERSION 						= 1;
		private const int MAX_VERSION 						= 1;
		private const string BOOKENGINE_LOADING_PAGE_NAME		= "CalmeniaBkEngChalkboxCoverpage";
		public const string BOOKENGINE_PARAMETER_GAMEOBJECT_NAME = "DalviZaChalkboxParameterGO";
		private const string BOOKENGINE_PARAMETER_COMPONENT_NAME = "CalmeniaBkEngChalkboxParameters";
			
		/// <summary>
		/// Identifier the host library uses to pick this engine for a book.
		/// </summary>
		public string BookEngineId{
      		get { return "CHALKBOX_UNITY"; }
    	}
    	
    	
    	/// <summary>
    	/// IsBookDataFormatVersionSupported:          
		/// 
		/// Parameter : int version
		/// 
		/// 	Takes the book data format version
		/// 
		/// Returns : int
		/// 		return 1 to say the book data is coming from a combination of new + old format
		/// 		return -1 to say the book data is coming from an old format
		/// 		return 0 to say the book data is in an absolutely up to date format  
    	/// </summary>
    	public int IsBookDataFormatVersionSupported(int version)
    	{
			// Result for the version given: above MAX_VERSION returns 1, below MIN_VERSION returns
			// -1, otherwise 0. With both bounds at 1, only version 1 returns 0.
			if (Debug.isDebugBuild) Debug.Log("Got request for version "+version);
			
    		if (version > MAX_VERSION)
    		{
    			return 1; // coming from a combination of old and new format
    		}
    		
    		if (version < MIN_VERSION)
    		{
    			return -1; // coming from an old format
    		}

			return 0;
    	}
    	
        public bool CanLaunchBook(string bookDataDir){ return true; }
        public void LaunchBook(string bookDataDir, string userDataDir, IBookEngineClient bookEngineClient)
        {
        	if (Debug.isDebugBuild) Debug.Log("launchBook: bookDataDir:"+bookDataDir+", userDataDir:"+userDataDir);

        	// Any parameter object left from an earlier launch is destroyed at once. Because it
        	// survives scene loads, this keeps a single object under this name for Find to locate.
        	if (GameObject.Find(BOOKENGINE_PARAMETER_GAMEOBJECT_NAME) != null) {
        		if (Debug.isDebugBuild) Debug.Log("BOOKENGINE_PARAMETER_GAMEOBJECT_NAME DalviZaChalkboxParameterGO is not null");
        		GameObject.DestroyImmediate(GameObject.Find(BOOKENGINE_PARAMETER_GAMEOBJECT_NAME));
        	} else {
        		if (Debug.isDebugBuild) Debug.Log("BOOKENGINE_PARAMETER_GAMEOBJECT_NAME DalviZaChalkboxParameterGO is null");
        	}
        	
        	GameObject parameterGO = new GameObject(BOOKENGINE_PARAMETER_GAMEOBJECT_NAME);
        	// Kept across scene loads so the pages loaded next can still read this launch's
        	// directories and client.
        	GameObject.DontDestroyOnLoad(parameterGO);
			CalmeniaBkEngChalkboxParameters componentParameter = parameterGO.AddComponent(BOOKENGINE_PARAMETER_COMPONENT_NAME) as CalmeniaBkEngChalkboxParameters;
			
			//Stash away this book's parameters
			componentParameter.bookDataDir = bookDataDir;
			componentParameter.userDataDir = userDataDir;
			componentParameter.bookEngineClient = bookEngineClient;
			
			//Stash away this book's PARAMETER_GAMEOBJECT_NAME
			PageManager.Instance.bookParameterGameObjectName = BOOKENGINE_PARAMETER_GAMEOBJECT_NAME;
			PageManager.Instance.bookParameterComponentName = BOOKENGINE_PARAMETER_COMPONENT_NAME;
			PageManager.Instance.isLoadedFromUI = true;
			PageManager.Instance.OnBookEngineLaunch();
			
			// userDataDir comes in as a URI; LocalPath turns it into a file system path that
			// Directory.Exists and CreateDirectory accept.
			Uri u = new Uri(userDataDir); // This was done because of the System.IO.Directory.Exists with the IOS 5.0 fix
			string user_data_dir = u.LocalPath; // This was done because of the System.IO.Directory.Exists with the IOS 5.0 fix
			
			if (Debug.isDebugBuild) Debug.Log("launchBook: Auser_data_dir: "+user_data_dir);
			
			if (!Directory.Exists(user_data_dir))
			{
				if (Directory.CreateDirectory(user_data_dir) == null) {Debug.LogError("Could not create Directory at "+user_data_dir);}
			}
			
			// Coroutines for the asynchronous load run on the persistent parameter component, so
			// they outlive the scene change the load causes.
			CoroutineManager cm = new CoroutineManager(componentParameter);
			
			if (Debug.isDebugBuild) Debug.Log("launchBook: AUAssetLoader.LoadLevelAsync: "+PageManager.Instance.LevelAssetBundleURL);
			AUAssetLoader.LoadLevelAsync(cm, PageManager.Instance.LevelAssetBundleURL, 1,
										BOOKENGINE_LOADING_PAGE_NAME);
        }
    }
}
