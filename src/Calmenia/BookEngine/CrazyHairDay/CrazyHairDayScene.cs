/*
 * Loads book pages through the asset loader, switches scenes without a transition, and sets up a
 * dock that hangs from the main camera. ChangeScene and ChangeSceneFromEmptyScene find the single
 * AUScene in the hierarchy and copy its transition settings into its sceneTransition. They then
 * warn its listeners and call LoadScene on it, which records the level name. InitDock reads that
 * recorded name to choose the page index the dock shows, reusing an existing dock or loading a new
 * one. Unity's focus, pause and quit messages are passed on to PageManager.
 */
using System;
using UnityEngine;
using Calmenia.BasicEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{	
		
	public class CrazyHairDayScene : AUScene
	{
		public CrazyHairDayScene ()
		{
		}
		
		/// <summary>
		/// Both branches store scene_name in currentLevelName, which InitDock later uses to map the
		/// level to a dock page index.
		/// </summary>
		public override void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name, bool is_from_empty)
		{
			if (keep_animating == true)
			{
				// We load this asynchronously so animations will not be interrupted.
				AUAssetLoader.LoadLevelAsync(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
				currentLevelName = scene_name;		
			}
			else
			{
				// Synchronous path, used when animations are allowed to stop during the load.
				AUAssetLoader.LoadLevel(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
				currentLevelName = scene_name;
			}
		}
		
		/// <summary>
		/// Only logs and returns while a transition is playing, or when the hierarchy holds zero or
		/// two or more AUScene objects; exactly one is needed. The transition type is forced to
		/// None, and LoadScene is always called with keep_animating true, so the asynchronous path
		/// is taken.
		/// </summary>
		public static void ChangeSceneFromEmptyScene(string sceneName, bool isFromEmpty) {
			if (AUSceneTransition.isPlayingTransition) {
				Debug.LogWarning("Can not change scene since the scene is currently playing transition.");
				return;
			}
			
			AUScene[] scenes = (AUScene[])GameObject.FindObjectsOfType(typeof(AUScene));
			
			if (scenes.Length >= 2) {
				Debug.LogError("Can not change scene since there were multiple scene layers.");
				return;
			}
			if (scenes.Length == 0) {
				Debug.LogWarning("Can not change scene since there was no scene layer.");
				return;
			}
			
			AUScene scene = scenes[0];
			scene.transitionType = AUSceneTransition.TransitionType.None;
			scene.targetScene = sceneName;
			scene.sceneTransition.transitionType = scene.transitionType;
			scene.sceneTransition.transitionSpeed = scene.transitionSpeed;
			scene.sceneTransition.keepAnimating = scene.keepAnimating;
				
			// Listeners hear about the change before loading starts.
			foreach (AUSceneListener listener in scene.listeners)
				listener.OnSceneWillChange(scene);

			scene.LoadScene(true, scene.CoroutineManager, sceneName, isFromEmpty);
		}
		
		public static void ChangeScene(string sceneName)
		{
            ChangeSceneFromEmptyScene(sceneName, false);
		}
		
		// We will override this, because this scene will have a dock navigation
        GameObject _dock = null;
		/// <summary>
		/// When active is false and no dock exists, it returns without loading, so a hide request
		/// never creates a dock. A missing dock is loaded asynchronously: InitDock returns before
		/// the callback runs, and _dock stays null until then. An existing dock is found by the
		/// "(Clone)" suffix that Unity's Instantiate adds to copies.
		/// </summary>
		public override void InitDock(bool active)
		{
            Debug.Log("call CrazyHairDayScene::InitDock");
            
			string cloneSuffix = "(Clone)";
			string dockName = "DalviZaCrazyHairDayDockPrefab";
            if (PageManager.Instance.isSampleVersion())
            { 
                dockName = "DalviZaCrazyHairDayDockSamplePrefab";
            }
            GameObject dock = GameObject.Find (dockName + cloneSuffix);
            if (dock == null)
            {
                if (!active)
                    return;
                
                AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, dockName,
                    delegate (UnityEngine.Object val){
                    dock = (GameObject)Instantiate(val);
                    GameObject main = Camera.main.gameObject;
                    dock.transform.parent = main.transform;
                    float near = main.camera.near;
                    float far = main.camera.far;
                    dock.GetComponent<AULayer>().manualZ = true;
                    // Fixed offset under the main camera, with z set to a tenth of the camera
                    // depth range; for example near 0.3 and far 1000 give z 99.97. manualZ is set
                    // before the position.
                    dock.transform.localPosition = new Vector3(-683, -384, (far - near) / 10);
                    // Falls back to Unity's loaded level name when LoadScene has not recorded one;
                    // only the loading path does this.
                    if (currentLevelName == string.Empty)
                    {
                        currentLevelName = Application.loadedLevelName;
                    }
                    CrazyHairDayDock cdock = dock.GetComponent<CrazyHairDayDock>();
                    // The maze game level maps to Page06's index and the sample page to index 0;
                    // any other level uses its own page index.
                    if (currentLevelName == "DalviZaCrazyHairDay_MazeGame")
                    {
                        cdock.currentPageIdx = PageManager.Instance.IndexOfPage("DalviZaCrazyHairDay_Page06");
                    }
                    else if (currentLevelName == DalviZaCrazyHairDayPageNavigationHelper._SAMPLE_PAGE_NAME)
                    {
                        cdock.currentPageIdx = 0;
                    }
                    else
                    {
                        cdock.currentPageIdx = PageManager.Instance.IndexOfPage(currentLevelName);
                    }
                    _dock = dock;
                    dock.SetActive(active);
                }
                );
                
            }
            else
            {
                GameObject main = Camera.main.gameObject;
                dock.transform.parent = main.transform;
                float near = main.camera.near;
                float far = main.camera.far;
                dock.GetComponent<AULayer>().manualZ = true;
                dock.transform.localPosition = new Vector3(-683, -384, (far - near) / 10);
                
                CrazyHairDayDock cdock = dock.GetComponent<CrazyHairDayDock>();

                if (currentLevelName == "DalviZaCrazyHairDay_MazeGame")
                {
                    cdock.currentPageIdx = PageManager.Instance.IndexOfPage("DalviZaCrazyHairDay_Page06");
                }
                else if (currentLevelName == DalviZaCrazyHairDayPageNavigationHelper._SAMPLE_PAGE_NAME)
                { 
                    // An existing dock on the sample page keeps the index it already has.
                    cdock.currentPageIdx = cdock.currentPageIdx;
                }
                else
                {
                    cdock.currentPageIdx = PageManager.Instance.IndexOfPage(currentLevelName);
                }

                dock.SetActive(active);
                _dock = dock;
            }
        }

        /// <summary>
        /// Unity application messages are forwarded to PageManager; quitting reports "ExitBook".
        /// </summary>
        private void OnApplicationFocus(bool focusStatus)
        {
            PageManager.Instance.OnApplicationFocus(focusStatus);
        }

        private void OnApplicationQuit()
        {
            PageManager.Instance.OnBookEngineExit("ExitBook");
        }

        private void OnApplicationPause(bool pause)
        {
            PageManager.Instance.OnApplicationPause(pause);
        }
    }
}
