/*
 * Moves the reader from one scene to the next, with an optional animated transition between them.
 * The static ChangeScene finds the one AUScene in the loaded scene and copies its settings into
 * its AUSceneTransition. With no transition type it loads at once. Otherwise PrepareTransition
 * screenshots the main camera, renames and offsets the old scene root and camera, keeps them alive
 * across the load, then calls LoadScene. In the new scene, Start finds those renamed objects and
 * sets up the transition, which Update then advances each frame. The screenshot, current level
 * name and transition flag are static, so they carry across the load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
    [RequireComponent(typeof(AULayer))]
    [AddComponentMenu("Calmenia/AU Scene")]
    public class AUScene : AUListenableMonoBehaviour<AUSceneListener>, AUBasicAnimListener
    {
        /// <summary>
        /// Empty means unset. ChangeScene only copies its argument in while this is still empty, so
        /// a name set in the inspector wins over the caller's.
        /// </summary>
        [SerializeField]
        private string _targetScene = String.Empty;

        /// <summary>
        /// Same precedence: the caller's type is used only while this is None.
        /// </summary>
        [SerializeField]
        private AUSceneTransition.TransitionType _transitionType;

        [SerializeField]
        private float _transitionSpeed = DEFAULT_TRANSITION_SPEED;

        [SerializeField]
        private bool _keepAnimating = true;

        public GameObject _dock;

        [SerializeField]
        private bool _hasDock = true;

        [SerializeField]
        private bool _hasOptionMenu = true;

        private CoroutineManager coroutineManager;

        public string targetScene
        {
            get { return _targetScene; }
            set { _targetScene = value; }
        }

        public AUSceneTransition.TransitionType transitionType
        {
            get { return _transitionType; }
            set { _transitionType = value; }
        }

        public float transitionSpeed
        {
            get { return _transitionSpeed; }
            set { _transitionSpeed = value; }
        }

        public bool keepAnimating
        {
            get{ return _keepAnimating; }
            set{ _keepAnimating = value; }
        }

        public bool hasDock
        {
	        get {return _hasDock;}
	        set {_hasDock = value;}
        }

        public bool hasOptionMenu
        {
	        get {return _hasOptionMenu;}
	        set {_hasOptionMenu = value;}
        }

        public AUSceneTransition sceneTransition
        {
            get { return _scene_transition;  }
            set { _scene_transition = value; }
        }

        public static bool isPlayingTransition
        {
            get { return AUSceneTransition.isPlayingTransition; }
        }


	    public CoroutineManager CoroutineManager {
		    get { return coroutineManager; }
	    }

        /// <summary>
        /// Its type, speed and keepAnimating are overwritten from the serialized fields on every
        /// ChangeScene call.
        /// </summary>
        private AUSceneTransition _scene_transition = new AUSceneTransition();

        /// <summary>
        /// These names link the two scenes: Start looks up the kept objects with GameObject.Find
        /// using them.
        /// </summary>
        private const string PREVIOUS_SCENE_NAME  = "PREVIOUS_SCENE";

        private const string PREVIOUS_SCENE_CAMERA_NAME  = "PREVIOUS_SCENE_CAMERA";
        /// <summary>
        /// Moves the kept scene root and camera 100000 units back along z, away from the positions
        /// used by the new scene's objects.
        /// </summary>
        private const float PREVIOUS_SCENE_Z_OFFSET = -100000f;

        private const float DEFAULT_TRANSITION_SPEED = 0.8f;

        /// <summary>
        /// Each AUScene adds itself in Start and removes itself in OnDestroy. The list is emptied
        /// whenever a level loads.
        /// </summary>
        private static List<AUScene> _sceneComponents = new List<AUScene>();
        private static string _current_level_name = String.Empty;
        /// <summary>
        /// Static so the screenshot outlives the scene load. PrepareTransition writes it and the
        /// next scene's Start reads it.
        /// </summary>
        private static Texture2D _pre_page_render_texture = null;

        public static string currentLevelName
        {
            get { return _current_level_name;  }
            set { _current_level_name = value;            } 
        }

        /// <summary>
        /// Ends playback on the transition object. This is separate from this class's own
        /// StopTransition, which only resets the dock and notifies listeners.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            _scene_transition.StopTransition();
        }
        public void StopTransition()
        {
	        if(_hasDock) ResetDock(true);
            foreach (AUSceneListener listener in listeners)
            {
                listener.OnSceneTransitionEnded(this);
            }
        }

		/// <summary>
		/// The base versions of these three methods are empty, so docking and the actual scene load
		/// happen only in an override.
		/// </summary>
		public virtual void ResetDock(bool active){ }
		public virtual void InitDock(bool active){ }

		public virtual void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name, bool is_from_empty){ }

        /// <summary>
        /// Does nothing while a transition is playing, unless exactly one AUScene exists and a main
        /// camera is present. For example, two AUScene objects log an error and return.
        /// </summary>
        public static void ChangeScene(string sceneName, AUSceneTransition.TransitionType type)
        {
            if (AUSceneTransition.isPlayingTransition)
            {
                Debug.LogWarning("Can not change scene since the scene is currently playing transition.");
                return;
            }

            var scenes = UnityEngine.Object.FindObjectsOfType(typeof(AUScene)) as AUScene[];
            if (scenes.Length >= 2)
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
            Camera cam  = Camera.main;
            if (!cam)
            {
                Debug.LogWarning("Unable to do transition since there was no main camera.");
                return;
            }
        
            if (scene.transitionType == AUSceneTransition.TransitionType.None)
            {
                scene.transitionType = type;
            }

            if (scene.targetScene == String.Empty)
            {
                scene.targetScene = sceneName;
            }

            scene.sceneTransition.transitionType = scene.transitionType;
            scene.sceneTransition.transitionSpeed = scene.transitionSpeed;
            scene.sceneTransition.keepAnimating = scene.keepAnimating;
            // With no transition there is no screenshot or kept objects. LoadScene always gets
            // keepAnimating true, whatever the field holds.
            if (scene.sceneTransition.transitionType == AUSceneTransition.TransitionType.None)
            {
                foreach (AUSceneListener listener in scene.listeners)
                    listener.OnSceneWillChange(scene);
                
                Resources.UnloadUnusedAssets();
                _current_level_name = scene.targetScene;
                scene.LoadScene (true, scene.CoroutineManager, scene.targetScene, false);
            }
            else
            {
                // A transition requires a name, because the next scene's Start must pair with this
                // one.
                if (scene.targetScene == String.Empty)
                {
                    Debug.LogError("The name of next scene was not specified.");
                    return;
                }

                // Runs as a coroutine because the screenshot must wait for the end of the frame.
                scene.StartCoroutine (scene.PrepareTransition ());
            }
        }

        private IEnumerator PrepareTransition()
        {
            AULayer.CancelAllTouches();

            foreach (AUSceneListener listener in listeners)
	            listener.OnSceneWillChange(this);

            // Waits so the frame is fully rendered before capturing it.
            yield return new WaitForEndOfFrame();

            _pre_page_render_texture = _scene_transition.CreatePrevScreenShot (Camera.main.gameObject);

            gameObject.name = PREVIOUS_SCENE_NAME;
            GameObject.Find("Background").SetActive(false);
            transform.position += new Vector3(0, 0, PREVIOUS_SCENE_Z_OFFSET);

            // Set before the load so ChangeScene refuses new requests until the flag is cleared
            // again.
            AUSceneTransition.isPlayingTransition = true;
            GetComponent<AULayer>().manualZ = true;
            // Both this root and the camera survive the load under their new names, where the next
            // scene's Start finds them.
            UnityEngine.Object.DontDestroyOnLoad(gameObject);

            var cam = Camera.main;
            cam.gameObject.name = PREVIOUS_SCENE_CAMERA_NAME;
            cam.transform.position += new Vector3(0, 0, PREVIOUS_SCENE_Z_OFFSET);
            UnityEngine.Object.DontDestroyOnLoad(cam.gameObject);
            
            Resources.UnloadUnusedAssets();
            _current_level_name = targetScene;
			LoadScene (_keepAnimating, coroutineManager, targetScene, false);
        }

		private void Start ()
		{
			coroutineManager = new CoroutineManager (this);
			_sceneComponents.Add (this);
			var prev_scene = GameObject.Find (PREVIOUS_SCENE_NAME);
			var prev_scene_cam = GameObject.Find (PREVIOUS_SCENE_CAMERA_NAME);
			// Both objects are needed. If only one was found, the else branch destroys it and
			// finishes without a transition.
			if (prev_scene && prev_scene_cam)
			{

				_scene_transition.Scene = this;
				_scene_transition.ConfigTransition (prev_scene, prev_scene_cam, _pre_page_render_texture);
		
				// Unity expects only one AudioListener in a scene, and the new scene brings its
				// own camera.
				AudioListener aud = prev_scene_cam.GetComponent<AudioListener>();
				if (aud)
				{
					Destroy(aud);
				}

				if (_hasDock) {
					InitDock(true);
				}else {
					InitDock(false);
				}
			}
			else
			{
				// No transition is pending, so listeners are told it has ended straight away.
				AUSceneTransition.isPlayingTransition = false;
				if(prev_scene) Destroy(prev_scene);
				if(prev_scene_cam) Destroy(prev_scene_cam);

				if (_hasDock)  {
					InitDock(true);
				}else  {
					InitDock(false);
				}

				foreach (var listener in listeners)
				        listener.OnSceneTransitionEnded(this);
			}

		}
		
        private void Update()
        {
            // Advances the transition every frame while this component is enabled.
            _scene_transition.Update();
        }

        void OnDisable()
        {
            // Turns the component back on whenever it is disabled, so Update keeps driving the
            // transition.
            enabled = true;
        }

        void OnDestroy()
        {
            _sceneComponents.Remove(this);
        }

        void OnLevelWasLoaded()
        {
            _sceneComponents.Clear();
        }
    }
}
