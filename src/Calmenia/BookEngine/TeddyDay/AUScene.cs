/*
 * Changes from one scene to the next, either by loading directly or through an animated transition
 * between the old and new views. ChangeScene finds the single AUScene in the loaded scene and
 * copies its settings into its AUSceneTransition. It then either loads at once or starts
 * PrepareTransition, which screenshots the current view, renames the old scene and its camera,
 * shifts them back along z and keeps them alive through the load. When the next scene's AUScene
 * wakes, it finds those renamed objects by name and hands them to its own transition, which Update
 * then advances. The static AUSceneTransition.isPlayingTransition flag blocks overlapping changes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyDay
{
	[AddComponentMenu("Calmenia/AU Scene")]
	[RequireComponent(typeof(AULayer))]
	public class AUScene : AUListenableMonoBehaviour<AUSceneListener>, AUBasicAnimListener
	{
		#region Constant
		/// <summary>
		/// Awake in the next scene finds the kept-alive objects by these two names, so renaming and
		/// lookup must use the same strings.
		/// </summary>
		private const string PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
		private const string PREVIOUS_SCENE_CAMERA_NAME = "PREVIOUS_SCENE_CAMERA";
		/// <summary>
		/// Moves the old scene and camera 100000 units back on z so they sit apart from the newly
		/// loaded content during the transition.
		/// </summary>
		private const float PREVIOUS_SCENE_Z_OFFSET = -100000f;
		private const float DEFAULT_TRANSITION_SPEED = 0.8f;
		#endregion
		
		[SerializeField] private string _targetScene = string.Empty;
		[SerializeField] private AUSceneTransition.TransitionType _transitionType;
		[SerializeField] private float _transitionSpeed = DEFAULT_TRANSITION_SPEED;
		[SerializeField] private bool _keepAnimating = true;
		[SerializeField] private bool _hasDock = true;
		[SerializeField] private bool _hasOptionMenu = true;
		/// <summary>
		/// Its Scene is set to this component in Awake, and only when old-scene objects are found
		/// there.
		/// </summary>
		private AUSceneTransition _scene_transition = new AUSceneTransition(); 
		public GameObject _dock;
		
		#region Public Properties
		public string targetScene
		{
			get
			{
				return _targetScene;
			}
			set
			{
				_targetScene = value;
			}
		}
		
		public AUSceneTransition.TransitionType transitionType
		{
			get
			{
				return _transitionType;
			}
			set
			{
				_transitionType = value;
			}
		}
		
		public float transitionSpeed
		{
			get
			{
				return _transitionSpeed;
			}
			set
			{
				_transitionSpeed = value;
			}
		}
		
		public bool keepAnimating { get { return _keepAnimating; } set { _keepAnimating = value; } }
		
		public bool hasDock
		{
			get { return _hasDock; }
			set { _hasDock = value; }
		}
		
		public bool hasOptionMenu
		{
			get { return _hasOptionMenu; }
			set { _hasOptionMenu = value; }
		}
		
		public AUSceneTransition sceneTransition { get { return _scene_transition; } set { _scene_transition = value; } }
		
		public static bool isPlayingTransition { get { return AUSceneTransition.isPlayingTransition; } }
		
		private CoroutineManager coroutineManager;
		public CoroutineManager CoroutineManager
		{
			get { return coroutineManager; }
		}
		
		/// <summary>
		/// Callback for an AUBasicAnim this scene listens to: when the animation ends, the running
		/// transition is stopped.
		/// </summary>
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			_scene_transition.StopTransition();
		}
		
		#endregion
		
		#region Private Properties
		private static List<AUScene> _sceneComponents = new List<AUScene>();
		private static string _current_level_name = string.Empty;
		/// <summary>
		/// Static, so it survives the load: PrepareTransition stores the screenshot here, and the
		/// next scene's Awake passes it to ConfigTransition.
		/// </summary>
		private static Texture2D _pre_page_render_texture = null;
		#endregion

        public static string currentLevelName { get { return _current_level_name; } set { _current_level_name = value; } }

        /// <summary>
        /// Restores the dock to active when the scene has one, then tells every listener that the
        /// transition is over.
        /// </summary>
        public void StopTransition()
        {
            Debug.Log("call StopTransition");
            if (_hasDock)
            {
                ResetDock(true);
            }
            
            foreach (var listener in listeners)
            {
                listener.OnSceneTransitionEnded(this);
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
        
        /// <summary>
        /// The base body is empty, so a scene only actually loads when a subclass overrides this.
        /// </summary>
        public virtual void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name)
        {
            
        }
        
        
        /// <summary>
        /// Gives up with a log message if a transition is running, if there are zero or several
        /// AUScene objects, or if there is no main camera. The scene's own settings win: type and
        /// sceneName only fill in fields left at None or empty. For example, a scene set up with
        /// target "A" loads "A" even on ChangeScene("B"). The filled-in values are written into the
        /// scene and stay there.
        /// </summary>
        public static void ChangeScene(string sceneName, AUSceneTransition.TransitionType type = AUSceneTransition.TransitionType.None)
        {
            if (AUSceneTransition.isPlayingTransition == true)
            {
                Debug.LogWarning("Can not change scene since the scene is currently playing transition.");
                return;
            }

            AUScene[] scenes = ((AUScene[])FindObjectsOfType(typeof(AUScene)));
            if (2 <= scenes.Length)
            {
                Debug.LogError("Can not change scene since there were multiple scene layers.");
                return;
            }

            if (scenes.Length == 0)
            {
                Debug.LogWarning("Can not change scene since there was no scene layer.");
                return;
            }

            AUScene scene = scenes[0];

            Camera cam = Camera.main;
            if (cam == null)
            {
                Debug.LogWarning("Unable to do transition since there was no main camera.");
                return;
            }
            
            if (scene.transitionType == AUSceneTransition.TransitionType.None)
            {
                scene.transitionType = type;
            }
            
            if (scene.targetScene == string.Empty)
            {
                scene.targetScene = sceneName;
            }
            
            scene.sceneTransition.transitionType = scene.transitionType;
            scene.sceneTransition.transitionSpeed = scene.transitionSpeed;
            scene.sceneTransition.keepAnimating = scene.keepAnimating;

            // Without a transition, listeners are told and the load starts right away, always with
            // keep_animating true, whatever keepAnimating says.
            if (scene.sceneTransition.transitionType == AUSceneTransition.TransitionType.None)
            {
                foreach (var listener in scene.listeners)
                {
                    listener.OnSceneWillChange(scene);
                }
                
                Resources.UnloadUnusedAssets();
                _current_level_name = scene.targetScene;
                scene.LoadScene(true, scene.CoroutineManager, scene.targetScene);
            }
            else
            {
                if (scene.targetScene == string.Empty)
                {
                    Debug.LogError("The name of next scene was not specified.");
                    return;
                }
                
                // The flag is raised before the coroutine starts, so a second ChangeScene during
                // the dock delay is refused.
                AUSceneTransition.isPlayingTransition = true;
                scene.StartCoroutine(scene.PrepareTransition());
            }
        }

        /// <summary>
        /// The order of steps matters. Touches are cancelled and listeners warned before the
        /// capture. The screenshot is taken after rendering finishes. Renaming and
        /// DontDestroyOnLoad must come before LoadScene, or the next scene's Awake could not find
        /// the old objects.
        /// </summary>
        System.Collections.IEnumerator PrepareTransition()
        {
            if (_hasDock)
            {
                // When there is a dock, it gets 1.5 seconds before it is reset to inactive and the
                // transition proceeds.
                yield return new WaitForSeconds(1.5f);
                ResetDock(false);
            }
            
            AULayer.CancelAllTouches();
            
            foreach (var listener in listeners)
            {
                listener.OnSceneWillChange(this);
            }
            
            // Waits until the frame has been rendered so the screenshot shows the finished image.
            yield return new WaitForEndOfFrame();
            
            _pre_page_render_texture = _scene_transition.CreatePrevSceenShot(Camera.main.gameObject);
            gameObject.name = PREVIOUS_SCENE_NAME;
            transform.position += new Vector3(0f, 0f, PREVIOUS_SCENE_Z_OFFSET);
            AUSceneTransition.isPlayingTransition = true;
            
            GetComponent<AULayer>().manualZ = true;
            DontDestroyOnLoad(gameObject);

            Camera cam = Camera.main;
            cam.gameObject.name = PREVIOUS_SCENE_CAMERA_NAME;
            cam.transform.position += new Vector3(0f, 0f, PREVIOUS_SCENE_Z_OFFSET);
            DontDestroyOnLoad(cam.gameObject);

            Resources.UnloadUnusedAssets();
            _current_level_name = targetScene;
            LoadScene(_keepAnimating, coroutineManager, targetScene);
        }
        
        #region MonoBehaviour methods
        /// <summary>
        /// Both the old scene and the old camera must be present to run a transition. They are then
        /// configured together with the stored screenshot. The old camera's AudioListener is
        /// removed, since Unity expects only one active listener. The dock starts inactive until
        /// StopTransition.
        /// </summary>
        void Awake()
        {
            coroutineManager = new CoroutineManager(this);
            _sceneComponents.Add(this);
            
            GameObject prevScene = GameObject.Find(PREVIOUS_SCENE_NAME);
            GameObject prevCam = GameObject.Find(PREVIOUS_SCENE_CAMERA_NAME);
            
            if (prevScene && prevCam)
            {
                _scene_transition.Scene = this;
                _scene_transition.ConfigTransition(prevScene, prevCam, _pre_page_render_texture);           
                
                AudioListener listener = prevCam.GetComponent<AudioListener>();
                if (listener)
                {
                    Destroy(listener);
                } 
                
                if(_hasDock) InitDock(false);
            }
            else
            {
                // With no usable pair, the flag is cleared, whichever leftover half exists is
                // destroyed, and listeners hear at once that the transition ended.
                AUSceneTransition.isPlayingTransition = false;
                if (prevScene)
                {
                    Destroy(prevScene);
                }
                if (prevCam)
                {
                    Destroy(prevCam);
                }
                
                if(_hasDock) InitDock(true);
                foreach (var listener in listeners)
                {
                    listener.OnSceneTransitionEnded(this);
                }
            }
        }

        void Update()
        {
            _scene_transition.Update();
        }

        void OnDisable()
        {
            // Turns the component straight back on whenever it is disabled, which keeps Update
            // advancing the transition.
            enabled = true;
        }

        void OnDestroy()
        {
            _sceneComponents.Remove(this);
        }

        /// <summary>
        /// Empties the static registry on every level load, including any entries left over from
        /// the previous scene.
        /// </summary>
        void OnLevelWasLoaded()
        {
            _sceneComponents.Clear();
        }
        #endregion
    }
}
