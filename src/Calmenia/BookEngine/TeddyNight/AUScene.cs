/*
 * Drives page-to-page scene changes for a book made of AUScene layers. The static ChangeScene
 * finds the single AUScene that is loaded, merges its transition settings with the caller's, and
 * then either loads the target at once or starts PrepareTransition. That coroutine takes a
 * screenshot, renames the current page and main camera, pushes them far back along z and keeps
 * them alive through the load. When the next scene's AUScene wakes, Awake finds those renamed
 * objects and hands them to AUSceneTransition, which Update advances each frame. Dock handling and
 * the actual load are left to subclasses through virtual methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight {
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Scene")]
	public class AUScene : AUListenableMonoBehaviour<AUSceneListener>, AUBasicAnimListener  {
		[SerializeField]
		private string _targetScene = string.Empty;
		[SerializeField]
		private AUSceneTransition.TransitionType _transitionType = AUSceneTransition.TransitionType.NoTransition;
		[SerializeField]
		private float _transitionSpeed = DEFAULT_TRANSITION_SPEED;
		[SerializeField]
		private bool _keepAnimating = true;
		[SerializeField]
		private bool _hasDock = true;
		[SerializeField]
		private bool _hasOptionMenu = true;
		public GameObject _dock;
		/// <summary>
		/// These names are how the outgoing scene's PrepareTransition and the incoming scene's
		/// Awake find each other's objects, so both sides must use the same strings.
		/// </summary>
		private const string PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
		private const string PREVIOUS_SCENE_CAMERA_NAME = "PREVIOUS_SCENE_CAMERA";
		/// <summary>
		/// Both the kept page and its camera are shifted by this amount, so they sit far from the
		/// new scene's content on the z axis.
		/// </summary>
		private const float PREVIOUS_SCENE_Z_OFFSET = -100000;
		private const float DEFAULT_TRANSITION_SPEED = 0.8f;
		/// <summary>
		/// Filled in Awake, emptied entry by entry in OnDestroy, and cleared completely on every
		/// level load.
		/// </summary>
		private static List<AUScene> _sceneComponents = new List<AUScene>();
		private static string _current_level_name = string.Empty;
		private AUSceneTransition _scene_transition = new AUSceneTransition();
		/// <summary>
		/// Static, so the screenshot taken before the load is still available to the next scene's
		/// Awake.
		/// </summary>
		private static Texture2D _pre_page_render_texture = null;
		private CoroutineManager coroutineManager;

		public string targetScene {
			get { return _targetScene; }
			set { _targetScene = value; }
		}

		public AUSceneTransition.TransitionType transitionType {
			get { return _transitionType; }
			set { _transitionType = value; }
		}

		public float transitionSpeed {
			get { return _transitionSpeed; }
			set { _transitionSpeed = value; }
		}

		public bool keepAnimating {
			get { return _keepAnimating; }
			set { _keepAnimating = value; }
		}

		public bool hasDock {
			get { return _hasDock; }
			set { _hasDock = value; }
		}

		public bool hasOptionMenu {
			get { return _hasOptionMenu; }
			set { _hasOptionMenu = value; }
		}

		public AUSceneTransition sceneTransition {
			get { return _scene_transition; }
			set { _scene_transition = value; }
		}

		public static bool isPlayingTransition {
			get { return AUSceneTransition.isPlayingTransition; }
		}
		
		public CoroutineManager CoroutineManager {
			get { return coroutineManager; }
		}
		
		public void OnBasicAnimEnded(AUBasicAnim anim) {
			_scene_transition.StopTransition();
		}

		public static string currentLevelName {
			set { _current_level_name = value; }
			get { return _current_level_name; }
		}
		
		/// <summary>
		/// Shows the dock again when the page has one, then tells every listener that the
		/// transition has ended.
		/// </summary>
		public void StopTransition() {
			Debug.Log ("call StopTransition");
			if (_hasDock) {
				ResetDock (true);
			}
			foreach (AUSceneListener listener in listeners) {
				listener.OnSceneTransitionEnded (this);
			}
		}
		
		public virtual void ResetDock(bool active) {
			Debug.Log("call AUScene::ResetDock");
		}
		
		public virtual void InitDock(bool active) {
			Debug.Log("call AUScene::InitDock");
		}

		/// <summary>
		/// The base does nothing; both the immediate and the transitioned path do the real load
		/// through this override.
		/// </summary>
		public virtual void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name) {
		}

		/// <summary>
		/// Does nothing while a transition is playing, or unless exactly one AUScene and a main
		/// camera exist.
		/// </summary>
		public static void ChangeScene (string sceneName, AUSceneTransition.TransitionType type = AUSceneTransition.TransitionType.NoTransition) {
			if (isPlayingTransition) {
				Debug.LogWarning("Can not change scene since the scene is currently playing transition.");
				return;
			}

			AUScene[] current_scene_layers = (AUScene[])FindObjectsOfType (typeof(AUScene));
			if (current_scene_layers.Length >= 2) {
				Debug.LogError ("Can not change scene since there were multiple scene layers.");
				return;
			}
			else if (current_scene_layers.Length == 0) {
				Debug.LogWarning ("Can not change scene since there was no scene layer.");
				return;
			}

			AUScene curr_scene = current_scene_layers[0];

			Camera curr_cam = Camera.main;

			if (!curr_cam) {
				Debug.LogWarning ("Unable to do transition since there was no main camera.");
				return;
			}

			if (curr_scene.transitionType == AUSceneTransition.TransitionType.NoTransition) {
				// if scene does not pre-determine what transition to use, use the value pass in by ChangeScene() as transition type.
				curr_scene.transitionType = type;
			}

			// The target scene is only filled in when empty, so a target set on the page wins.
			if(curr_scene.targetScene == string.Empty) {
				curr_scene.targetScene = sceneName;
			}

			curr_scene.sceneTransition.transitionType = curr_scene.transitionType;
			curr_scene.sceneTransition.transitionSpeed = curr_scene.transitionSpeed;
			curr_scene.sceneTransition.keepAnimating = curr_scene.keepAnimating;
			
			// TransitionType is None -- change scene immediately.
			if (curr_scene.sceneTransition.transitionType == AUSceneTransition.TransitionType.NoTransition) {
				foreach (AUSceneListener listener in curr_scene.listeners) {
					listener.OnSceneWillChange(curr_scene);
				}
				
				// Listeners are told before assets are unloaded, so they can still release their
				// own references.
				Resources.UnloadUnusedAssets();
				currentLevelName = curr_scene.targetScene;
				// This path always passes true for keep_animating and ignores the page's
				// keepAnimating value.
				curr_scene.LoadScene(true, curr_scene.CoroutineManager, curr_scene.targetScene);
				return;
			}
			// TransitionType is not None -- change scene after transition is done.
			else {
				if(curr_scene.targetScene == string.Empty) {
					Debug.LogError("The name of next scene was not specified.");
					return;
				}

				curr_scene.StartCoroutine(curr_scene.PrepareTransition());
			}
		}

		private IEnumerator PrepareTransition() {
			// The flag is set before the 1.5 s dock wait, so a second ChangeScene made during that
			// wait is rejected.
			AUSceneTransition.isPlayingTransition = true;
			if (_hasDock) {
				yield return new WaitForSeconds (1.5f);
				ResetDock (false);
			}

			AULayer.CancelAllTouches();

			foreach (AUSceneListener listener in listeners) {
				listener.OnSceneWillChange(this);
			}

			// Waiting for the end of the frame lets the screenshot capture the fully rendered
			// page.
			yield return new WaitForEndOfFrame ();
			_pre_page_render_texture = sceneTransition.CreatePrevSceenShot (Camera.main.gameObject);

			gameObject.name = PREVIOUS_SCENE_NAME;
			transform.position = transform.position + new Vector3(0, 0, PREVIOUS_SCENE_Z_OFFSET);

			AUSceneTransition.isPlayingTransition = true;
			GetComponent<AULayer>().manualZ = true;
			// Keeping the page and camera through the load is what lets the next scene's Awake
			// find them by name.
			GameObject.DontDestroyOnLoad (gameObject);
			
			Camera cam = Camera.main;
			cam.gameObject.name = PREVIOUS_SCENE_CAMERA_NAME;
			cam.transform.position = cam.transform.position + new Vector3(0, 0, PREVIOUS_SCENE_Z_OFFSET);
			GameObject.DontDestroyOnLoad(cam.gameObject);
			Resources.UnloadUnusedAssets();

			currentLevelName = targetScene;
			LoadScene (_keepAnimating, coroutineManager, targetScene);
		}

		private void Awake() {
			coroutineManager = new CoroutineManager(this);
			_sceneComponents.Add(this);

			// GameObject.Find only returns active objects, so the kept page and camera must still
			// be active here.
			GameObject previous_scene = GameObject.Find(PREVIOUS_SCENE_NAME);
			GameObject previous_scene_camera = GameObject.Find(PREVIOUS_SCENE_CAMERA_NAME);

			// Both objects are needed to play a transition; if only one survived, it is a leftover
			// and is destroyed in the else branch.
			if(previous_scene && previous_scene_camera) {
				// a scene transition is played between the 2 scenes(last one and the current one)
				_scene_transition.Scene = this;
				_scene_transition.ConfigTransition(previous_scene, previous_scene_camera, _pre_page_render_texture);
				
				// Unity expects one active AudioListener, and the new scene brings its own, so the
				// one on the kept camera is removed.
				AudioListener listener = previous_scene_camera.GetComponent<AudioListener>();
				if(listener) {
					Destroy(listener);
				}

				if (_hasDock) {
					// The dock starts inactive and is shown again by StopTransition once the
					// transition ends.
					InitDock (false);
				}
			}
			else {
				// the scene is normally loaded with no transition
				AUSceneTransition.isPlayingTransition = false;

				if(previous_scene) {
					Destroy(previous_scene);
				}
				
				if(previous_scene_camera) {
					Destroy(previous_scene_camera);
				}

				if (_hasDock) {
					InitDock (true);
				}

				foreach (AUSceneListener listener in listeners) {
					listener.OnSceneTransitionEnded(this);
				}
			}
		}

		private void Update() {
			// AUSceneTransition has no update loop of its own; this scene advances it once per
			// frame.
			_scene_transition.Update ();
		}

		private void OnDisable() {
			// Turning itself back on keeps Update running, so the transition keeps advancing even
			// if something disables this component.
			enabled = true;
		}

		private void OnDestroy() {
			_sceneComponents.Remove(this);
		}

		private void OnLevelWasLoaded() {
			// This clears entries from the previous scene that were not already removed by
			// OnDestroy.
			_sceneComponents.Clear();
		}
	}
}
