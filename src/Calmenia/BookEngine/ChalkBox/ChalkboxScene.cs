/*
 * Scene class for the chalkbox book. LoadScene chooses an asynchronous load when animation should
 * continue and a blocking load otherwise, both from PageManager's level bundle URL. Focus changes
 * and application quit are forwarded to the PageManager singleton.
 */
using BookEngine.Ads;
using UnityEngine;
using Calmenia.BookEngine.ChalkBox;

namespace Calmenia.BookEngine.ChalkBox
{
	public class ChalkboxScene : AUScene
	{
	    public override void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name)
	    {
	        if (keep_animating)
	        {
	            AUAssetLoader.LoadLevelAsync(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
	        }
	        else
	        {
	            AUAssetLoader.LoadLevel(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
	        }
	    }

	    void OnDestroy()
	    {
	    }
	    void OnApplicationFocus(bool focusStatus)
	    {
	        PageManager.Instance.OnApplicationFocus(focusStatus);
	    }

	    void OnApplicationQuit()
	    {
	        // The quit notification passes the fixed reason "ExitBook".
	        PageManager.Instance.OnBookEngineExit("ExitBook");
	    }
	}
}
