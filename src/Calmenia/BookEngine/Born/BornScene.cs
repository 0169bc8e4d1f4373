/*
 * Scene controller that places a shared dock prefab on the main camera, adds a star background,
 * and loads levels from asset bundles. It forwards application events to PageManager and language
 * changes to a registered callback. InitDock loads the dock once and reuses it when it already
 * exists in the scene, and LoadScene reactivates it before loading. ChangeSceneFromEmptyScene
 * requires exactly one AUScene, notifies its listeners, and then loads the target with animation
 * kept running, optionally on top of an empty base level.
 */
namespace Calmenia.BookEngine.Born {
	using UnityEngine;

	using Calmenia.BookEngine.Facade;

	public class BornScene : AUScene, BornLanguageChangeListener {
		public delegate void LanguageChangeFunc(PageManager.LanguageVersion language);
		private LanguageChangeFunc _languageChangeFunc;

		public LanguageChangeFunc languageChangeFunc {
			get { return _languageChangeFunc; }
			set { _languageChangeFunc = value; }
		}

		public override void ResetDock(bool active) {
		}

		/// <summary>
		/// Returns the dock's x offset: the right edge of the visible part of the design area,
		/// minus fixed margins. For a 1366x768 design on a 4:3 screen, vw = min(1366, 768*1.333) =
		/// 1024, vx = 171 and the right edge is 1195, giving 1195 - 798 = 397.
		/// </summary>
		private float ComputeDockPosition(float design_width, float design_height) {
			float screen_width;
			float screen_height;
			float vw;
			float vh;
			float vx;
			float design_right;

			screen_width  =  (float)Screen.width ;
			screen_height =  (float)Screen.height ;

			float design_aspect =  design_width/design_height ;
			float screen_aspect =  screen_width/screen_height ;

			// Landscape designs keep their full height and limit the visible width to the screen
			// aspect. Portrait designs keep their full width and limit the visible height instead.
			if (design_aspect > 1.0f) {
				vh = design_height;
				vw = Mathf.Min(design_width, design_height * screen_aspect);
			} else {
				vw = design_width;
				vh = Mathf.Min(design_height, design_width / screen_aspect);
			}
			vx = ((design_width  - vw) / 2.0f) ;

			design_right = vx + vw;
			
			return (design_right - 115f - 683f);
		}

		public override void InitDock(bool active) {
			// These two levels get no dock.
			if (AUScene.currentLevelName == "Scrapbook" || AUScene.currentLevelName == "Personalization1") {
				return ;
			}

			Debug.Log("call BornScene::InitDock");

			// A dock left over from an earlier scene is found by its instantiated clone name.
			GameObject dock = GameObject.Find("BrimeNiaDockPrefab(Clone)");
			if (dock == null) {
				if (!active) {
					return ;
				}

				// Loading is asynchronous, so _dock is set only when this callback runs and stays
				// unset until then.
				AUAssetLoader.LoadResources(
					new CoroutineManager(this),
					PageManager.Instance.ResourceAssetBundleURL,
					1,
					"BrimeNiaDockPrefab",
					(Object val) => {
						dock = (GameObject)GameObject.Instantiate(val);

						GameObject cameraObject = (Camera.main).gameObject;
						dock.transform.parent = cameraObject.transform;
						float camera_near = cameraObject.camera.near;
						float camera_far = cameraObject.camera.far;

						dock.GetComponent<AULayer>().manualZ = true;
						// The dock is parented to the camera so it moves with the view. z places
						// it a tenth of the near-to-far span along the camera's forward axis.
						dock.transform.localPosition = new Vector3(ComputeDockPosition(1366.0f, 768.0f), -384.0f, (camera_far-camera_near)/10);

						if (AUScene.currentLevelName == string.Empty) {
							AUScene.currentLevelName = Application.loadedLevelName;
						}

						dock.GetComponent<BrimeNiaDock>().SetInitPage(PageManager.Instance.IndexOfPage(AUScene.currentLevelName));
						_dock = dock;
					}
				);
			}
			else {
				GameObject cameraObject = (Camera.main).gameObject;
				dock.transform.parent = cameraObject.transform;
				float camera_near = cameraObject.camera.near;
				float camera_far = cameraObject.camera.far;
				
				dock.GetComponent<AULayer>().manualZ = true;
				dock.transform.localPosition = new Vector3(ComputeDockPosition(1366.0f, 768.0f), -384.0f, (camera_far-camera_near)/10);
			
				BrimeNiaDock dockScript = dock.GetComponent<BrimeNiaDock>();

				int init_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
				// For page index 14 the dock keeps its current page instead of being reset.
				if (init_page_index != 14) {
					dockScript.SetInitPage(init_page_index);
				}
				if (!active) {
					dock.SetActive(false);
				}
				else {
					dock.SetActive(true);
					dockScript.EnableTouch();
				}
				_dock = dock;
			}
		}

		public override void InitStarBackground() {
			Debug.Log("call BornScene::InitStarBackground");

			if (hasStarBackground) {
				GameObject backgroundObj = GameObject.Find("Background");
				if (backgroundObj != null) {
					AULayer bg = backgroundObj.GetComponent<AULayer>();
					// The star prefab is inserted at index 0 of the background's first child
					// layer, and only when that child exists.
					if (bg.childCount > 0) {
						AUAssetLoader.LoadResources(
							new CoroutineManager(this),
							PageManager.Instance.ResourceAssetBundleURL,
							1,
							"BrimeNiaStarBgPrefab",
							(Object val) => {
								GameObject starBg = (GameObject)GameObject.Instantiate(val);
								bg.GetChild(0).AddChildAt(starBg.GetComponent<AULayer>(), 0);
							}
						);
					}
				}
			}
		}

		public override void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name, bool is_from_empty) {
			// InitDock(false) may have deactivated the dock, so it is shown again before any level
			// loads.
			if (_dock != null && !_dock.activeSelf) {
				_dock.SetActive(true);
			}
			
			if (keep_animating) {
				// When coming from empty, the empty base level loads first and the target level is
				// added on top of it.
				if (is_from_empty) {
					AUAssetLoader.LoadLevelAsync(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, "BrimeNiaEmptyScene");
					AUAssetLoader.LoadLevelAdditiveAsync(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
				}
				else {
					AUAssetLoader.LoadLevelAsync(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
				}
				AUScene.currentLevelName = scene_name;
			}
			else {
				if (is_from_empty) {
					AUAssetLoader.LoadLevel(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, "BrimeNiaEmptyScene");
					AUAssetLoader.LoadLevelAdditive(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
				}
				else {
					AUAssetLoader.LoadLevel(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
				}
				AUScene.currentLevelName = scene_name;
			}
		}


		public static void ChangeSceneFromEmptyScene(string sceneName, bool isFromEmpty) {
			if (AUSceneTransition.isPlayingTransition) {
				Debug.LogWarning("Can not change scene since the scene is currently playing transition.");
				return;
			}
			
			AUScene[] scenes = (AUScene[])FindObjectsOfType(typeof(AUScene));
			// Exactly one AUScene must exist; in every other case the method logs and changes
			// nothing.
			if (scenes.Length >= 2) {
				Debug.LogError("Can not change scene since there were multiple scene layers.");
				return;
			}
			if (scenes.Length == 0) {
				Debug.LogWarning("Can not change scene since there was no scene layer.");
				return;
			}
			
			AUScene scene = scenes[0];
			// The transition type is forced to None and copied to the transition object together
			// with speed and keepAnimating.
			scene.transitionType = AUSceneTransition.TransitionType.None;
			scene.targetScene = sceneName;
			scene.sceneTransition.transitionType = scene.transitionType;
			scene.sceneTransition.transitionSpeed = scene.transitionSpeed;
			scene.sceneTransition.keepAnimating = scene.keepAnimating;
			
			foreach (AUSceneListener listener in scene.listeners) {
				listener.OnSceneWillChange(scene);
			}
			
			// This always uses the asynchronous path with keep_animating true, whatever
			// scene.keepAnimating holds.
			scene.LoadScene(true, scene.CoroutineManager, sceneName, isFromEmpty);
		}
		
		public static void ChangeScene(string sceneName) {
			ChangeSceneFromEmptyScene(sceneName, false);
		}

		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			Debug.Log("call OnLanguageChanged: " + language.ToString());
			if (languageChangeFunc != null) {
				languageChangeFunc(language);
			}
		}

		private void OnDestroy() {
			languageChangeFunc = null;
		}

		private void OnApplicationFocus(bool focusStatus) {
			PageManager.Instance.OnApplicationFocus(focusStatus);
		}

		private void OnApplicationQuit() {
			PageManager.Instance.OnBookEngineExit("ExitBook");
		}

		private void OnApplicationPause(bool pause) {
			PageManager.Instance.OnApplicationPause(pause);
		}
	}
}
