using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.ChalkBox {
	[AddComponentMenu("Calmenia/AU Scene")]

	/// <summary>
	/// AUScene is a class which represents the scene entity in Chalk Box.
	///  Defining which scene is the next scene.
	/// </summary>
	[RequireComponent(typeof(AULayer))]
	public class AUScene : AUListenableMonoBehaviour<AUSceneListener>, AUBasicAnimListener {
		
		private const string PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
		
		private const string PREVIOUS_SCENE_CAMERA_NAME = "PREVIOUS_SCENE_CAMERA";
		
		private const float PREVIOUS_SCENE_Z_OFFSET = -100000;

		/// <summary>
		/// The default speed of 0.8 applies to transitions whose speed can be set, such as
		/// Dissolve.
		/// </summary>
		private const float DEFAULT_TRANSITION_SPEED = 0.8f;
		
		[SerializeField]
		
		private string _targetScene = string.Empty;
		
		[SerializeField]
		
		private AUSceneTransition.TransitionType _transitionType;
		
		[SerializeField]
		
		private float _transitionSpeed = DEFAULT_TRANSITION_SPEED;
		
		[SerializeField]
		
		private bool _keepAnimating = true;
		
		[SerializeField]
		
		private bool _hasDock = true;
		
		[SerializeField]
		
		private bool _hasOptionMenu = true;
		
		public GameObject _dock;
		
		private AUSceneTransition _scene_transition = new AUSceneTransition();
		
		private bool _isPreparingTransition = false;
		
		private CoroutineManager coroutineManager;
		
		private static List<AUScene> _sceneComponents = new List<AUScene>();
		
		private static string _current_level_name = string.Empty;

		private static Texture2D _pre_page_render_texture = null;
		
		//Attributes

		/// <summary>
		/// The name of the next scene
		/// </summary>
		/// <value>The name of the next scene</value>
		public string targetScene {
			get { return this._targetScene;	}
			set { this._targetScene = value; }
		}
		
		/// <summary>
		/// Gets or sets the transition animation type to the next scene.
		/// </summary>
		/// <value>The type of the transition.</value>
		public AUSceneTransition.TransitionType transitionType {
			get { return this._transitionType;	}
			set { this._transitionType = value; }
		}
		
		/// <summary>
		/// Gets or sets the transition animation speed. Available, when the can be defined transition animation speed, e.g. Dissolve.
		/// </summary>
		/// <value>The transition speed.</value>
		public float transitionSpeed {
			get { return this._transitionSpeed;	}
			set { this._transitionSpeed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this scene should be animating.
		/// </summary>
		/// <value><c>true</c> if keep animating; otherwise, <c>false</c>.</value>
		public bool keepAnimating {
			get { return this._keepAnimating;	}
			set { this._keepAnimating = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this AUScene has a dock.
		/// </summary>
		/// <value><c>true</c> if has dock; otherwise, <c>false</c>.</value>
		public bool hasDock {
			get { return this._hasDock;	}
			set { this._hasDock = value; }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether this AUScene has option menu.
		/// </summary>
		/// <value><c>true</c> if has option menu; otherwise, <c>false</c>.</value>
		public bool hasOptionMenu {
			get { return this._hasOptionMenu;	}
			set { this._hasOptionMenu = value; }
		}

		/// <summary>
		/// The AUSceneTransition instance used internally
		/// </summary>
		/// <value>The AUSceneTransition</value>
		public AUSceneTransition sceneTransition {
			get { return this._scene_transition; }
			set { this._scene_transition = value; }
		}

		/// <summary>
		/// Gets a value indicating whether is playing transition.
		/// </summary>
		/// <value><c>true</c> if is playing transition; otherwise, <c>false</c>.</value>
		public static bool isPlayingTransition {
			get { return AUSceneTransition.isPlayingTransition; }
		}

		/// <summary>
		/// Gets the coroutine manager.
		/// </summary>
		/// <value>The coroutine manager.</value>
		public CoroutineManager CoroutineManager {
			get { return coroutineManager; }
		}

		/// <summary>
		/// The end of the transition animation ends the scene transition.
		/// </summary>
		public void OnBasicAnimEnded (AUBasicAnim anim) {
			this._scene_transition.StopTransition();
		}
		
		/// <summary>
		/// Gets or sets the name of the current level. This name is used to attach the two scenes playing transition. If you set target scene manually, you should set current level name as well.
		/// </summary>
		/// <value>The name of the current level.</value>
		public static string currentLevelName {
			get { return _current_level_name; }
			set { _current_level_name = value; } 
		}
		
		/// <summary>
		/// Called when the transition finishes; shows the dock again and tells listeners the change
		/// has ended.
		/// </summary>
		public void StopTransition () {
			if (this._hasDock) {
				ResetDock (true);
			}
			foreach (AUSceneListener listener in listeners) {
				listener.OnSceneTransitionEnded (this);
			}
		}
		

		public virtual void ResetDock(bool active) {
			
			Debug.Log ("call AUScene::ResetDock");
			
		}

		public virtual void InitDock (bool active) {
			
			Debug.Log ("call AUScene::InitDock");
			
		}
		
		public virtual void LoadScene (bool keep_animating, CoroutineManager coroutine_manager, string scene_name) {
			
		}
		
		/// <summary>
		/// Change the scenes to the scene name (sceneName) with the transition type (type) in the MainCamera's scene
		/// </summary>
		/// <param name="sceneName">Scene name.</param>
		/// <param name="type">Type of using transition.</param>
		public static void ChangeScene(string sceneName, AUSceneTransition.TransitionType type = AUSceneTransition.TransitionType.None) {
			// do not change scene while the scene is playing transition.
			if (AUSceneTransition.isPlayingTransition ) {
				Debug.LogWarning ("Can not change scene since the scene is currently playing transition.");
				return;
			}
			var sceneLayers = (AUScene[])FindObjectsOfType(typeof(AUScene));
			// Exactly one AUScene must exist; zero or several leave the scene unchanged.
			if (sceneLayers.Length >= 2) {
				Debug.LogError("Can not change scene since there were multiple scene layers.");
				return;
			} else if (sceneLayers.Length == 0) {
				Debug.LogWarning("Can not change scene since there was no scene layer.");
				return;
			}
			var sceneLayer = sceneLayers[0]; // Get the layer object (SceneLayer)
			if (sceneLayer._isPreparingTransition) {
				Debug.LogWarning ("Can not change scene since the scene is currently preparing transition.");
				return;
			}
			var mainCamera = Camera.main;
			if (!mainCamera) {
				Debug.LogWarning("Unable to do transition since there was no main camera.");
				return;
			}
			// If the transition type was not defined in editor, apply type took from arguments.
			if (sceneLayer.transitionType == AUSceneTransition.TransitionType.None) {
				sceneLayer.transitionType = type;
			}
			// Once set, targetScene stays on this component, so a later call with another
			// sceneName still uses the old target.
			if (sceneLayer.targetScene == string.Empty) {
				sceneLayer.targetScene = sceneName;
			}
			// Set properties
			sceneLayer.sceneTransition.transitionType = sceneLayer.transitionType;
			sceneLayer.sceneTransition.transitionSpeed = sceneLayer.transitionSpeed;
			sceneLayer.sceneTransition.keepAnimating = sceneLayer.keepAnimating;
			// Load scene directly if transion type was none
			if (sceneLayer.sceneTransition.transitionType == AUSceneTransition.TransitionType.None) {
				foreach (AUSceneListener listener in sceneLayer.listeners) {
					listener.OnSceneWillChange(sceneLayer);
				}
				Resources.UnloadUnusedAssets();
				sceneLayer.LoadScene(true, sceneLayer.CoroutineManager, sceneLayer.targetScene);
			} else {
				if (sceneLayer.targetScene == string.Empty) {
					Debug.LogError("The name of next scene was not specified.");
					return;
				}
				sceneLayer._isPreparingTransition = true;
				sceneLayer.StartCoroutine(sceneLayer.PrepareTransition());
			}
		}

		/// <summary>
		/// Runs as a coroutine so the dock can finish its own transition and the frame can finish
		/// rendering before the snapshot is taken. The old scene is kept alive across the load,
		/// renamed and pushed back in depth, so the new scene's Awake can find it.
		/// </summary>
		private IEnumerator PrepareTransition() {
			if (this._hasDock) {
				// The 1.5-second wait applies only when a dock is present.
				yield return new WaitForSeconds(1.5f);	// delay for transition of dock.
				ResetDock (false);
			}
			AULayer.CancelAllTouches();
			foreach (AUSceneListener listener in listeners) {
				listener.OnSceneWillChange(this);
			}
			// The screenshot must be taken after rendering ends, or it would capture an incomplete
			// frame of the old page.
			yield return new WaitForEndOfFrame();
			AUScene._pre_page_render_texture = _scene_transition.CreatePrevSceenShot (Camera.main.gameObject); 
			// Awake finds the old scene and camera by these names, so the names here and the
			// lookups there must stay equal.
			gameObject.name = PREVIOUS_SCENE_NAME;
			// Pushing the old page and its camera back by the same offset keeps their relative
			// view unchanged while keeping them out of the way of the new scene's objects.
			transform.position = transform.position + new Vector3(0, 0, PREVIOUS_SCENE_Z_OFFSET);
			// Set before loading so that ChangeScene refuses any new request until the transition
			// is stopped.
			AUSceneTransition.isPlayingTransition = true;
			GetComponent<AULayer>().manualZ = true;
			// Without DontDestroyOnLoad the old scene and camera would be destroyed by the load
			// and the transition would have nothing to animate from.
			DontDestroyOnLoad(gameObject);

			var cam = Camera.main;
			cam.gameObject.name = PREVIOUS_SCENE_CAMERA_NAME;
			cam.transform.position = cam.transform.position + new Vector3(0, 0, PREVIOUS_SCENE_Z_OFFSET);
			DontDestroyOnLoad(cam.gameObject);
			
			Resources.UnloadUnusedAssets();
			AUScene.currentLevelName = targetScene;
			LoadScene(this._keepAnimating, coroutineManager, targetScene);
		}
		
		/// <summary>
		/// A transition is configured only when both the renamed old scene and old camera survived
		/// the load. If only one of them is found, it is destroyed and the scene starts at once,
		/// with the dock shown and listeners told the change has ended.
		/// </summary>
		private void Awake() {
			coroutineManager = new CoroutineManager(this);
			_sceneComponents.Add(this);
			GameObject previousScene = GameObject.Find(PREVIOUS_SCENE_NAME);
			GameObject previousCamera = GameObject.Find(PREVIOUS_SCENE_CAMERA_NAME);
			if (previousScene && previousCamera) {
				_scene_transition.Scene = this;
				_scene_transition.ConfigTransition(previousScene, previousCamera, AUScene._pre_page_render_texture);
				// remove camera audio listener if exists
				var audioListener = previousCamera.GetComponent<AudioListener>();
				if (audioListener) {
					Destroy(audioListener);
				}
				if (this._hasDock) {
					// The dock starts hidden while the transition plays and is reset to active in
					// StopTransition.
					InitDock (false);
				}
			} else {
				// Cleared here too, so a failed or direct load never leaves ChangeScene blocked.
				AUSceneTransition.isPlayingTransition = false;
				if (previousScene) {
					Destroy(previousScene);
				}
				if (previousCamera) {
					Destroy(previousCamera);
				}
				
				if (this._hasDock) {
					InitDock (true);
				}
				foreach(AUSceneListener listener in listeners){
					listener.OnSceneTransitionEnded(this);
				}
			}
		}

		// Update is called once per frame
		void Update () {
			_scene_transition.Update();
		}

		/// <summary>
		/// Re-enables this component whenever it is disabled, so Update keeps driving the
		/// transition.
		/// </summary>
		void OnDisable () {
			this.enabled = true;
		}

		void OnDestroy() {
			_sceneComponents.Remove(this);
		}
		
		/// <summary>
		/// The static list is emptied on every level load.
		/// </summary>
		void OnLevelWasLoaded() {
			_sceneComponents.Clear();
		}
	}
}
