using UnityEngine;
using System.Collections.Generic;
using Calmenia.BookEngine.QuickBook;

namespace Calmenia.BookEngine.QuickBook
{
	[RequireComponent (typeof (AULayer))]
	[AddComponentMenu ("Calmenia/AU Scene")]
	/// <summary>
	/// AUScene represents a page of a book.
	/// </summary>
	public class AUScene : AUListenableMonoBehaviour<AUSceneListener>, AUBasicAnimListener
	{
		/// <summary>
	    /// The default speed of the transition.
		/// </summary>
		const float DEFAULT_TRANSITION_SPEED = 0.8f;

		const string PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
		const string PREVIOUS_SCENE_CAMERA_NAME = "PREVIOUS_SCENE_CAMERA";
		const float PREVIOUS_SCENE_Z_OFFSET = -100000;
		
		[SerializeField] string _targetScene = string.Empty;
		
		[SerializeField] AUSceneTransition.TransitionType _transitionType;
		

		[SerializeField] float _transitionSpeed = DEFAULT_TRANSITION_SPEED;
		[SerializeField] bool _keepAnimating = true;
		
		[SerializeField] bool _hasDock = true;
		[SerializeField] bool _hasOptionMenu = true;



		public GameObject _dock;
		CoroutineManager coroutineManager;
		AUSceneTransition _scene_transition = new AUSceneTransition();

		/// <summary>
		/// Gets or sets the name of next scene.
		/// </summary>
		/// <value>The name of the next scene.</value>
		public string targetScene {
			get { return _targetScene; }
			set { _targetScene = value; }
		}
		
		/// <summary>
		/// Gets or sets the type of the transition.
		/// </summary>
		/// <value>The type of the transition.</value>
		public AUSceneTransition.TransitionType transitionType {
			get { return _transitionType; }
			set { _transitionType = value; }
		}
		
		/// <summary>
		/// Gets or sets the speed of the transition.
		/// </summary>
		/// <value>The speed of the transition.</value>
		public float transitionSpeed {
			get { return _transitionSpeed; }
			set { _transitionSpeed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the scene will keep on animating.
		/// </summary>
		/// <value><c>true</c> if it is still animating; otherwise, <c>false</c>.</value>
		public bool keepAnimating {
			get { return _keepAnimating; }
			set { _keepAnimating = value; }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the scene has dock.
		/// </summary>
		/// <value><c>true</c> if it has dock; otherwise, <c>false</c>.</value>
		public bool hasDock {
			get { return _hasDock; }
			set { _hasDock = value; }
		}
		
		public bool hasOptionMenu {
			get { return _hasOptionMenu; }
			set { _hasOptionMenu = value; }
		}

		public AUSceneTransition SceneTransition {
			get { return _scene_transition; }
			set { _scene_transition = value; }
		}

		/// <summary>
		/// Determines whether current scene is playing the transition.
		/// </summary>
		/// <returns><c>true</c> if current scene is playing the transition; otherwise, <c>false</c>.</returns>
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
		
		#region AUBasicAnimListener implementation
		
		/// <summary>
		/// Raises the event when the animation is ended.
		/// </summary>
		/// <param name="anim">Animation.</param>
		public void OnBasicAnimEnded (AUBasicAnim anim)
		{
			_scene_transition.StopTransition ();
		}
		
		#endregion
		
		private static List<AUScene> _sceneComponents = new List<AUScene> ();
		private static string _current_level_name = string.Empty;

		public static string currentLevelName {
			get {
				return _current_level_name;
			}
			set {
				_current_level_name = value;
			}
		}

		/// <summary>
		/// Changes the current scene of the game.
		/// </summary>
		/// <param name="sceneName">Scene name.</param>
		/// <param name="type">The type of changing scene.</param>
		public static void ChangeScene (string sceneName, AUSceneTransition.TransitionType type)
		{
			// A second change while a transition runs is refused, because the previous page
			// objects are still held under their fixed names.
			if (isPlayingTransition) {
				UnityEngine.Debug.LogWarning ("Can not change scene since the scene is currently playing transition.");
				return;
			}

			// FindObjectsOfType returns every active AUScene, so exactly one page must be loaded;
			// two or more pages, or none, leave the current page as it is.
			AUScene[] sceneComponents = (AUScene [])FindObjectsOfType (typeof(AUScene));
			if (sceneComponents.Length >= 2) {
				UnityEngine.Debug.LogError ("Can not change scene since there were multiple scene layers.");
				return;
			} else if (sceneComponents.Length == 0) {
				UnityEngine.Debug.LogWarning ("Can not change scene since there was no scene layer.");
				return;
			}
			
			AUScene sceneComponent = sceneComponents [0];
			Camera camera = Camera.main;
			
			if (camera == null) {
				UnityEngine.Debug.LogWarning ("Unable to do transition since there was no main camera.");
				return;
			}
			
			// Values set on the component win over the arguments: the given type is used only when
			// the component's own type is none, and the given name only when its own target is
			// empty.
			if (sceneComponent.transitionType == AUSceneTransition.TransitionType.None) {
				sceneComponent.transitionType = type;
			}
			
			if (sceneComponent.targetScene == string.Empty) {
				sceneComponent.targetScene = sceneName;
			}

			// The transition object gets a copy of the component's settings here, so later edits
			// to the component do not change a transition already set up.
			sceneComponent.SceneTransition.transitionType = sceneComponent.transitionType;
			sceneComponent.SceneTransition.transitionSpeed = sceneComponent.transitionSpeed;
			sceneComponent.SceneTransition.keepAnimating = sceneComponent.keepAnimating;

			
			// With no transition, listeners are told before the load, but the old page is not
			// kept, so it is replaced right away.
			if (sceneComponent.SceneTransition.transitionType == AUSceneTransition.TransitionType.None) {
				foreach (AUSceneListener listener in sceneComponent.listeners) {
					listener.OnSceneWillChange (sceneComponent);
				}
				Resources.UnloadUnusedAssets ();
				// This name is later written as the bookmark once the level has loaded.
				_current_level_name = sceneComponent.targetScene;
				UnityEngine.Debug.Log ("load scene 0: " + sceneComponent.targetScene);
				AUAssetLoader.LoadLevelAsync (sceneComponent.CoroutineManager, PageManager.LevelAssetBundleURL, 1, sceneComponent.targetScene);
			} else {
				//we do not support transition to an anonymous scene
				if (sceneComponent.targetScene == string.Empty) {
					UnityEngine.Debug.LogError ("The name of next scene was not specified.");
					return;
				}
				
				sceneComponent.PrepareTransition ();
			}
		}

		/// <summary>
		/// Stops the transition.
		/// </summary>
		public void StopTransition ()
		{
			UnityEngine.Debug.Log ("call StopTransition");
			if (_hasDock) {
				ResetDock (true);
			}
			foreach (AUSceneListener listener in listeners) {
				listener.OnSceneTransitionEnded (this);
			}
		}

		/// <summary>
		/// Resets the dock manually on load scene.
		/// </summary>
		public virtual void ResetDock (bool active)
		{
			UnityEngine.Debug.Log ("call AUScene::ResetDock");
		}

		public virtual void InitDock (bool active)
		{
			UnityEngine.Debug.Log ("call AUScene::InitDock");
		}

		/// <summary>
		/// Prepares the transition.
		/// </summary>
		void PrepareTransition ()
		{
			AULayer.CancelAllTouches ();

            //reposition the current scene camera
			name = PREVIOUS_SCENE_NAME;
			// The old page and its camera are moved back by 100000 on z and renamed, so the next
			// page's Awake can find them by name and draw them apart from the new page.
			transform.position += new Vector3 (0, 0, PREVIOUS_SCENE_Z_OFFSET);
			// This flag is set before the load starts, so ChangeScene refuses any new change until
			// Awake of the next page or the transition end.
			AUSceneTransition.isPlayingTransition = true;
			// The z offset above is kept because manualZ is set on the layer.
			GetComponent<AULayer> ().manualZ = true;
			// Both objects must survive the load, or nothing would be left on screen while the new
			// page loads.
			DontDestroyOnLoad (gameObject);
			Camera previous_camera = Camera.main;
			previous_camera.name = PREVIOUS_SCENE_CAMERA_NAME;
			previous_camera.transform.position += new Vector3 (0, 0, PREVIOUS_SCENE_Z_OFFSET);
			DontDestroyOnLoad (previous_camera.gameObject);
			
			foreach (AUSceneListener listener in listeners) {
				listener.OnSceneWillChange (this);
			}
			Resources.UnloadUnusedAssets ();
			// This name is later written as the bookmark once the level has loaded.
			_current_level_name = targetScene;
			//load the next scene
			if (keepAnimating) {
				UnityEngine.Debug.Log ("load scene 1: " + targetScene);
				AUAssetLoader.LoadLevelAsync (coroutineManager, PageManager.LevelAssetBundleURL, 1, targetScene);
			} else {
				UnityEngine.Debug.Log ("load scene 2: " + targetScene);
				AUAssetLoader.LoadLevel (coroutineManager, PageManager.LevelAssetBundleURL, 1, targetScene);
			}
		}

		/// <summary>
		/// Raises the Awake event.
		/// </summary>
		private void Awake ()
		{
			coroutineManager = new CoroutineManager (this);
			UnityEngine.Debug.Log ("Awake: _current_level_name:" + _current_level_name);
			

			_sceneComponents.Add (this);
			GameObject previous_scene = GameObject.Find (PREVIOUS_SCENE_NAME);
			GameObject previous_camera = GameObject.Find (PREVIOUS_SCENE_CAMERA_NAME);

			// A transition is set up only when both the old page and its camera survived; if just
			// one is found, it is destroyed and the page starts with no transition.
			if (previous_scene && previous_camera) {
				_scene_transition.Scene = this;
				_scene_transition.ConfigTransition (previous_scene, previous_camera);
				// The old camera's AudioListener is removed, since the new page brings its own
				// camera and two listeners would be active.
				AudioListener camera_audio = previous_camera.GetComponent<AudioListener> ();
				if (camera_audio) {
					Destroy (camera_audio);
				}
				if (_hasDock) {
					// During a transition the dock starts inactive; StopTransition turns it on
					// when the transition ends.
					InitDock (false);
				}
			} else {
				AUSceneTransition.isPlayingTransition = false;
				if (previous_scene) {
					Destroy (previous_scene);
				}
				if (previous_camera) {
					Destroy (previous_camera);
				}
				if (_hasDock) {
					InitDock (true);
				}

				// With no transition, listeners get the end event right away, the same event
				// StopTransition sends.
				foreach (AUSceneListener listener in listeners) {
					listener.OnSceneTransitionEnded (this);
				}
			}
		}
		
		/// <summary>
		/// Raises the update event.
		/// </summary>
		private void Update ()
		{
			_scene_transition.Update ();
		}

		void OnDisable ()
		{
			// This turns the component back on at once, so Update keeps driving the transition.
			enabled = true; //for edit and continue
		}

		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		private void OnDestroy ()
		{
			_sceneComponents.Remove (this);
		}

		void OnLevelWasLoaded () {
			// The static list is emptied on each level load; pages added by Awake in the new level
			// can be cleared here as well, since Unity may call Awake before this event.
			_sceneComponents.Clear ();
			PlayerPrefs.SetString ("BookmarkedPage", _current_level_name);
		}
	}
}
