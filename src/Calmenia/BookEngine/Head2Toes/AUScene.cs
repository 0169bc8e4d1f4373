using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Head2Toes
{
	/// <summary>
	/// &lt;summary&gt;
	///  This class handles smooth world-to-world transitions with camera motions.
	///  Every scene is supposed to have a scene holder object with on AULayer on it.
	///  It has a list of listeners for the convenience of specifying functions to run when the scene transition ends or 
	/// specifying functions to run before starting the next scene.
	/// &lt;/summary&gt;
	/// @see AUSceneListener
	/// @see AULayer
	/// @see AUSceneTransition
	[AddComponentMenu("Calmenia/AU Scene")]
	[RequireComponent(typeof(AULayer))]
	public class AUScene : AUListenableMonoBehaviour<AUSceneListener>, AUBasicAnimListener
	{
		private const string PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
		private const string PREVIOUS_SCENE_CAMERA_NAME = "PREVIOUS_SCENE_CAMERA";
		/// <summary>
		/// The offset is applied along Z to the old scene and its camera together.
		/// </summary>
		private const float PREVIOUS_SCENE_Z_OFFSET = -100000f;
		private const float DEFAULT_TRANSITION_SPEED = .8f;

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
		private bool _hasStarBackground = false;
		[SerializeField]
		private bool _hasOptionMenu = true;

		public GameObject _dock;

		private CoroutineManager coroutineManager;
		private AUSceneTransition _scene_transition = new AUSceneTransition();

		/// <summary>
		/// Gets or sets the name of the target scene.
		/// </summary>
		/// <value>The name of the target scene.</value>
		public string targetScene
		{
			get { return _targetScene; }
			set { _targetScene = value; }
		}

		/// <summary>
		/// Gets or sets the type of the transition.
		/// </summary>
		/// <value>The type of the transition.</value>
		public AUSceneTransition.TransitionType transitionType
		{
			get { return _transitionType; }
			set { _transitionType = value; }
		}

		/// <summary>
		/// Gets or sets the speed of the scene transition.
		/// </summary>
		/// <value>The transition speed.</value>
		public float transitionSpeed
		{
			get { return _transitionSpeed; }
			set { _transitionSpeed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is animating.
		/// When keepAnimting is true, all Universal BasicAnim components should keep animating
		/// no matter their keepAnimating is true or false.
		/// </summary>
		/// <value><c>true</c> if keep animating; otherwise, <c>false</c>.</value>
		public bool keepAnimating
		{
			get { return _keepAnimating; }
			set { _keepAnimating = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has dock.
		/// There are menu buttons when this option is true.
		/// </summary>
		/// <value><c>true</c> if has dock; otherwise, <c>false</c>.</value>
		public bool hasDock
		{
			get { return _hasDock; }
			set { _hasDock = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has star background.
		/// </summary>
		/// <value><c>true</c> if has star background; otherwise, <c>false</c>.</value>
		public bool hasStarBackground
		{
			get { return _hasStarBackground; }
			set { _hasStarBackground = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has option menu.
		/// </summary>
		/// <value><c>true</c> if has option menu; otherwise, <c>false</c>.</value>
		public bool hasOptionMenu
		{
			get { return _hasOptionMenu; }
			set { _hasOptionMenu = value; }
		}

		/// <summary>
		/// Gets or sets the scene transition of the scene.
		/// </summary>
		/// <value>The scene transition.</value>
		public AUSceneTransition sceneTransition
		{
			get{ return _scene_transition; }
			set { _scene_transition = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is currently playing transition.
		/// </summary>
		/// <value><c>true</c> if this instance is playing transition; otherwise, <c>false</c>.</value>
		public static bool isPlayingTransition
		{
			get { return AUSceneTransition.isPlayingTransition; }
		}

		public CoroutineManager CoroutineManager
		{
			get { return coroutineManager; }
		}

		/// <summary>
		/// When a basic animation finishes, the transition is stopped.
		/// </summary>
		public void OnBasicAnimEnded (AUBasicAnim anim)
		{
			_scene_transition.StopTransition ();
		}

		#region optimized parameters
		private static List<AUScene> _sceneComponents = new List<AUScene>();
		private static string _current_level_name = string.Empty;
		private static Texture2D _pre_page_render_texture = null;
		private static bool _is_preparing_transition = false;
		#endregion

		/// <summary>
		///  Gets the name of the current level.
		/// </summary>
		/// <value>The name of the current level.</value>
		public static string currentLevelName
		{
			get { return _current_level_name; }
			set { _current_level_name = value; }
		}

		/// <summary>
		/// Called when the transition comes to rest.
		/// Restores the dock and notifies the listeners.
		/// </summary>
		public void StopTransition()
		{
			Debug.Log("call StopTransition");
			if (_hasDock) {
				ResetDock (true);
			}
			foreach (AUSceneListener listener in listeners)
			{
				listener.OnSceneTransitionEnded (this);
			}
		}

		public virtual void ResetDock(bool active)
		{
			Debug.Log("call AUScene::ResetDock");
		}

		public virtual void InitDock(bool active)
		{
			Debug.Log("call AUScene::InitDock");
		}

		public virtual void InitStarBackground()
		{
			Debug.Log("call AUScene::InitStarBackground");
		}

		public virtual void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name, bool is_from_empty)
		{

		}

		/// <summary>
		/// Changes the scene.
		/// </summary>
		/// <param name="sceneName">Scene name.</param>
		/// <param name="type">Type.</param>
		public static void ChangeScene(string sceneName, AUSceneTransition.TransitionType type)
		{
			// Only one transition can run at a time; a second request during a transition is
			// dropped and not queued.
			if (AUSceneTransition.isPlayingTransition || _is_preparing_transition)
			{
				Debug.LogWarning ("Can not change scene since the scene is currently playing transition.");
				return;
			}
			// Exactly one AUScene must exist; with zero or two or more it is not clear which scene
			// to leave, so nothing happens.
			var level_scenes = FindObjectsOfType(typeof(AUScene));
			if (level_scenes.Length >= 2)
			{
				Debug.LogError ("Can not change scene since there were multiple scene layers.");
				return;
			}else if(level_scenes.Length==0){
				Debug.LogWarning ("Can not change scene since there was no scene layer.");
				return;
			}
			var level_scene = (AUScene)level_scenes[0];
			Camera cam = Camera.main;
			if (!cam)
			{
				Debug.LogWarning ("Unable to do transition since there was no main camera.");
				return;
			}
			// Settings from the Inspector take priority; the arguments fill in only a Default
			// transition type and an empty target name.
			if (level_scene.transitionType == AUSceneTransition.TransitionType.Default)
			{
				level_scene.transitionType = type;
			}
			if (level_scene.targetScene == string.Empty)
			{
				level_scene.targetScene= sceneName;
			}
			level_scene.sceneTransition.transitionType = level_scene.transitionType;
			level_scene.sceneTransition.transitionSpeed = level_scene.transitionSpeed;
			level_scene.sceneTransition.keepAnimating = level_scene.keepAnimating;
			// With TransitionType.None the screenshot and the kept-alive old scene are skipped and
			// targetScene is loaded directly.
			if (level_scene.sceneTransition.transitionType == AUSceneTransition.TransitionType.None)
			{
				foreach (AUSceneListener listener in level_scene.listeners)
				{
					listener.OnSceneWillChange (level_scene);
				}
				Resources.UnloadUnusedAssets ();
				level_scene.LoadScene(true, level_scene.CoroutineManager, level_scene.targetScene, false);
			}
			else
			{
				// When transitioning, the target must be set by the Inspector or by sceneName; an
				// empty name at this point stops the change.
				if (level_scene.targetScene == string.Empty)
				{
					Debug.LogError ("The name of next scene was not specified.");
					return;
				}
				_is_preparing_transition = true;
				level_scene.StartCoroutine (level_scene.PrepareTransition ());
			}
		}

		private IEnumerator PrepareTransition()
		{
			Debug.Log("call PrepareTransition");
			if (_hasDock) {
				// The 1.5 second wait happens before the dock is hidden and listeners are told;
				// any transition with a dock therefore starts 1.5 seconds late.
				yield return new WaitForSeconds (1.5f);
				ResetDock (false);
			}

			// Touches are cancelled before the change so no input reaches the page that is about
			// to leave.
			AULayer.CancelAllTouches ();
			foreach (AUSceneListener listener in listeners)
			{
				listener.OnSceneWillChange (this);
			}

			// The screenshot is taken at the end of the frame so that the finished frame is the
			// one captured.
			yield return new WaitForEndOfFrame();

			// The screenshot is stored in a static field because this component is moved aside and
			// the next scene's Awake reads the texture from there.
			_pre_page_render_texture = _scene_transition.CreatePrevSceenShot(Camera.main.gameObject);

			// The next scene's Awake finds the old scene and camera by these fixed names, so
			// renaming either one here breaks the hand-off.
			gameObject.name = PREVIOUS_SCENE_NAME;
			// The old scene and camera are both shifted by the same large Z offset, which keeps
			// the old page out of the new camera's view while the old camera still sees it as
			// before.
			transform.position += new Vector3 (0f, 0f, PREVIOUS_SCENE_Z_OFFSET);
			AUSceneTransition.isPlayingTransition = true;
			_is_preparing_transition = false;
			// manualZ is set so that AULayer does not overwrite the Z offset just applied.
			GetComponent<AULayer> ().manualZ = true;
			// The old scene and camera survive the level load so the transition can blend from
			// them into the new page.
			DontDestroyOnLoad (gameObject);

			Camera cam = Camera.main;
			cam.gameObject.name = PREVIOUS_SCENE_CAMERA_NAME;
			cam.transform.position += new Vector3(0f, 0f, PREVIOUS_SCENE_Z_OFFSET);
			DontDestroyOnLoad(cam.gameObject);

			Resources.UnloadUnusedAssets ();

			_current_level_name = targetScene;

			LoadScene (_keepAnimating, coroutineManager, targetScene, false);
		}

		void Awake ()
		{
			coroutineManager = new CoroutineManager (this);
			_sceneComponents.Add (this);

			GameObject previous_scene = GameObject.Find (PREVIOUS_SCENE_NAME);
			// Both markers must exist for a transition; finding only one means the hand-off did
			// not complete, so any leftover is destroyed below.
			GameObject previous_scene_camera = GameObject.Find (PREVIOUS_SCENE_CAMERA_NAME);

			if (previous_scene && previous_scene_camera)
			{
				_scene_transition.Scene = this;
				_scene_transition.ConfigTransition (previous_scene, previous_scene_camera, _pre_page_render_texture);

				// The old camera's AudioListener is removed so that the old and new cameras do not
				// both have one active.
				AudioListener listener = previous_scene_camera.GetComponent<AudioListener> ();
				if (listener)
				{
					Destroy (listener);
				}

				if (_hasDock) {
					InitDock (true);
				} else {
					InitDock (false);
				}

				if (_hasStarBackground) {
					InitStarBackground ();
				}
			}
			else
			{
				// Without a complete hand-off this is a direct load, so the transition flag is
				// cleared and listeners are told the change has already ended.
				AUSceneTransition.isPlayingTransition = false;
				_is_preparing_transition = false;
				if (previous_scene)
				{
					Destroy (previous_scene);
				}
				if (previous_scene_camera)
				{
					Destroy (previous_scene_camera);
				}
				if (_hasDock) {
					InitDock (true);
				} else {
					InitDock (false);
				}

				if (_hasStarBackground) {
					InitStarBackground ();
				}
				foreach (AUSceneListener listener in listeners)
				{
					listener.OnSceneTransitionEnded (this);
				}
			}
		}
		
		void Update ()
		{
			_scene_transition.Update ();
		}

		void OnDisable ()
		{
			// The component turns itself back on whenever it is disabled, so Update keeps driving
			// the transition.
			this.enabled = true;
		}

		void OnDestroy ()
		{
			_sceneComponents.Remove (this);
		}

		void OnLevelWasLoaded ()
		{
			// After a level loads, the static list is emptied, which drops any entries kept from
			// the level before.
			_sceneComponents.Clear ();
		}
	}
}
