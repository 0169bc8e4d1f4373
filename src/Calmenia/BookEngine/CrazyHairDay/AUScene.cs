/*
 * Drives changes between Unity scenes for a scene layer, with an optional animated transition that
 * keeps the outgoing scene visible while the next one loads. ChangeScene finds the single AUScene
 * and fills in its unset target and transition type from the arguments. It then either loads the
 * target directly or starts PrepareTransition, which captures the main camera, renames the current
 * scene object and camera to fixed names, pushes them back on z and keeps them across the load.
 * Awake in the newly loaded scene looks up those names. If it finds both, it hands them and the
 * captured texture to the AUSceneTransition; otherwise it clears any leftovers and reports the
 * change as finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Scene Layère¥ó‚ÍPageManager‚Æ“¯“™‚ÌŠdŠ‚Åó‚¯Žæ‚Á‚½ƒxƒbƒNˆÈ‰º‚ÉpageƒIƒuƒWƒFƒNƒg‚ðŠÇ—‚·‚éB
namespace Calmenia.BookEngine.CrazyHairDay
{
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Scene")]
	public class AUScene : AUListenableMonoBehaviour<AUSceneListener>, AUBasicAnimListener
	{
		#region fields
		
		/// <summary>
		/// Every AUScene registers itself here in Awake and removes itself in OnDestroy, and the
		/// whole list is emptied in OnLevelWasLoaded.
		/// </summary>
		private static List<AUScene> _sceneComponents = new List<AUScene>();
		/// <summary>
		/// These fixed names let Awake in the next scene use GameObject.Find to locate the outgoing
		/// scene object and camera that PrepareTransition kept alive.
		/// </summary>
		private const string PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
		private const string PREVIOUS_SCENE_CAMERA_NAME = "PREVIOUS_SCENE_CAMERA";
		/// <summary>
		/// Added to the z position of the outgoing scene and its camera, so they sit 100000 units
		/// behind the new scene's content.
		/// </summary>
		private const float PREVIOUS_SCENE_Z_OFFSET = -100000.0f;
		private const float DEFAULT_TRANSITION_SPEED = 0.8f;

		/// <summary>
		/// None means ChangeScene takes the type passed to it, while any other value set here wins
		/// over the argument.
		/// </summary>
		[SerializeField] private AUSceneTransition.TransitionType _transitionType = AUSceneTransition.TransitionType.None;
		/// <summary>
		/// Empty means ChangeScene uses its sceneName argument, and a non-empty value overrides
		/// that argument.
		/// </summary>
		[SerializeField] private string _targetScene = string.Empty;
		[SerializeField] private float _transitionSpeed = DEFAULT_TRANSITION_SPEED;
		[SerializeField] private bool _keepAnimating = true;

		[SerializeField] private bool _hasDock = true;
		[SerializeField] private bool _hasStarBackground = false;
		[SerializeField] private bool _hasOptionMenu = true;
		public GameObject _dock;
		
		private AUSceneTransition _scene_transition = new AUSceneTransition();

		private static string _current_level_name = string.Empty;
		/// <summary>
		/// Static, so the screenshot taken before the load can still be reached from Awake of the
		/// AUScene in the next scene.
		/// </summary>
		private static Texture2D _pre_page_render_texture = null;
		
		private CoroutineManager coroutineManager;

		#endregion
		
		#region Accessors
		
		public string targetScene
		{
			get { return this._targetScene; }
			set { _targetScene = value; }
		}
		
		public AUSceneTransition.TransitionType transitionType
		{
			get { return this._transitionType; }
			set { this._transitionType = value; }
		}

		public float transitionSpeed
		{
			get { return this._transitionSpeed; }
			set { _transitionSpeed = value; }
		}

		public bool keepAnimating
		{
			get { return this._keepAnimating; }
			set { _keepAnimating = value; }
		}

		public bool hasDock
		{
			get { return this._hasDock; }
			set { _hasDock = value; }
		}

		public bool hasStarBackground
		{
			get { return this._hasStarBackground; }
			set { _hasStarBackground = value; }
		}

		public bool hasOptionMenu
		{
			get { return this._hasOptionMenu; }
			set { _hasOptionMenu = value; }
		}

		public AUSceneTransition sceneTransition
		{
			get { return this._scene_transition; }
			set { _scene_transition = value; }
		}

		public static bool isPlayingTransition
		{
			get { return AUSceneTransition.isPlayingTransition; }
		}

		public CoroutineManager CoroutineManager
		{
			get { return coroutineManager; }
		}
		
		#endregion
		
		#region Methods
		/// <summary>
		/// Called when a basic animation finishes, and ends the running transition.
		/// </summary>
		public void OnBasicAnimEnded (AUBasicAnim anim)
		{
			this._scene_transition.StopTransition ();
		}
		
		public static string currentLevelName
		{
			get { return _current_level_name; }
			set { _current_level_name = value; }
		}
		
		/// <summary>
		/// Restores the dock only when the scene has one, then tells every listener the transition
		/// is over.
		/// </summary>
		public void StopTransition ()
		{
			Debug.Log ("call StopTransition");
			if(_hasDock){
				ResetDock(true);
			}
			foreach (AUSceneListener listener in listeners) {
				listener.OnSceneTransitionEnded (this);
			}
		}
		
		public void ReadForTransition ()
		{
			foreach (AUSceneListener listener in listeners) {
				listener.OnSceneReadyForChange (this);
			}
		}

		/// <summary>
		/// These virtual hooks only log here. Awake calls InitDock on every load, passing _hasDock,
		/// and calls InitStarBackground only when _hasStarBackground is set.
		/// </summary>
		public virtual void ResetDock (bool active)
		{
			Debug.Log ("call AUScene::ResetDock");
		}
		
		public virtual void InitDock (bool active)
		{
			Debug.Log ("call AUScene::InitDock");
		}
		
		public virtual void InitStarBackground()
		{
			Debug.Log ("call AUScene::InitStarBackground");
		}
		
		// Scene‘JˆÚ‚ÌŽÀŽ{’†‚Í“Ç‚Ý‚±‚Ý‚â~‚ß‚½‚èA‚·‚×‚¿‚á‚æ‚¤‚È•s“s‡‚¢‚ª‚Ü‚»ŒÄ‚ñ‚Å‚é‚Ì‚ÅA
		// Scene‘JˆÚŽž‚É‚Í‚±‚ÌƒƒOƒCƒ“ƒV[ƒ“ƒ‚[ƒhˆÈ’ƒTƒ“ƒvƒ‹Scene‚ã‚è“Ç‚ÝŽÀ‘•‚Ö•Ï‚¦‚Ä‚­‚ÆŽv‚¤B
		public virtual void LoadScene (bool keep_animating, CoroutineManager coroutine_manager, string scene_name, bool is_from_empty)
		{
			// keep_animating selects the asynchronous loader, so frames keep updating during the
			// load; otherwise the level loads synchronously.
			if (keep_animating) {
				AUAssetLoader.LoadLevelAsync (coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
			} else {
				AUAssetLoader.LoadLevel (coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
			}
		}
		
		/// <summary>
		/// Example: if the scene's targetScene is already "Title", ChangeScene("Menu", ...) still
		/// loads "Title". Any request made while isPlayingTransition is true is refused.
		/// </summary>
		public static void ChangeScene (string sceneName, AUSceneTransition.TransitionType type)
		{
			if (AUSceneTransition.isPlayingTransition) {
				Debug.LogWarning ("Can not change scene since the scene is currently playing transition.");
				return;
			}
			
			// Exactly one AUScene must exist. Two or more is logged as an error and none as a
			// warning, and both cases return without changing scene.
			AUScene[] scenes = (AUScene[])UnityEngine.Object.FindObjectsOfType (typeof(AUScene));
			if (scenes.Length >= 2) {
				Debug.LogError ("Can not change scene since there were multiple scene layers.");
				return;
			}
			
			if (scenes.Length == 0) {
				Debug.LogWarning ("Can not change scene since there was no scene layer.");
				return;
			}
			
			AUScene scene = scenes [0];
			
			// A main camera is required because PrepareTransition captures it and moves it.
			Camera camera = Camera.main;
			if (camera == null) {
				Debug.LogWarning ("Unable to do transition since there was no main camera.");
				return;
			}
			
			if (scene.transitionType == AUSceneTransition.TransitionType.None) {
				scene.transitionType = type;
			}
			
			if (scene.targetScene == string.Empty) {
				scene.targetScene = sceneName;
			}
			
			// The transition object receives its settings only after the argument defaults have
			// been applied to the scene.
			scene.sceneTransition.transitionType = scene.transitionType;
			scene.sceneTransition.transitionSpeed = scene.transitionSpeed;
			scene.sceneTransition.keepAnimating = scene.keepAnimating;
			
			if (scene.sceneTransition.transitionType == AUSceneTransition.TransitionType.None) {
				foreach (AUSceneListener listener in scene.listeners) {
					listener.OnSceneWillChange (scene);
				}
				
				Resources.UnloadUnusedAssets ();
				// With no transition the scene loads targetScene directly, honouring keepAnimating.
				_current_level_name = scene.targetScene;
				scene.LoadScene (scene.keepAnimating, scene.CoroutineManager, scene.targetScene, false);
			} else {
				// A transition needs a named target, since the captured screenshot and the kept
				// objects wait for that scene to load.
				if (scene.targetScene == string.Empty) {
					Debug.LogError ("The name of next scene was not specified.");
					return;
				}
				scene.StartCoroutine (scene.PrepareTransition ());   
			}
		}
		
		private IEnumerator PrepareTransition ()
		{
			Debug.Log ("call PrepareTransition");
			AULayer.CancelAllTouches ();
			
			foreach (AUSceneListener listener in listeners) {
				listener.OnSceneWillChange (this);
			}
			
			// Waits until this frame has finished rendering, so the capture below shows the
			// completed frame.
			yield return new WaitForEndOfFrame ();
			
			Camera targetCamera = Camera.main;
			_pre_page_render_texture = _scene_transition.CreatePrevSceenShot (targetCamera.gameObject);
			
			// Renaming happens before the load, so Awake in the next scene can find this object by
			// PREVIOUS_SCENE_NAME.
			gameObject.name = PREVIOUS_SCENE_NAME;
			
			transform.position += new Vector3 (0, 0, PREVIOUS_SCENE_Z_OFFSET);
			
			// From here on ChangeScene refuses new requests until the flag is cleared again. Awake
			// clears it when it does not find both kept objects.
			AUSceneTransition.isPlayingTransition = true;
			
			GetComponent<AULayer>().manualZ = true;
			// Both the scene object and its camera survive the load, so the old view stays
			// available to the transition in the new scene.
			DontDestroyOnLoad (this.gameObject);

			// ƒCƒxƒ“ƒg‚ÉPrevious SceneSceneRenderer‚Ì‚Ý‚ÉŽ¸—p‚·‚é‚Æ‚È¤Ž¸”s‚·‚é‚±‚Æ‚ª‚ ‚é‚½‚ßAcam‚à‘Î‰ž‚µ‚½B
			Camera cam = Camera.main;
			cam.gameObject.name = PREVIOUS_SCENE_CAMERA_NAME;
			cam.transform.position += new Vector3(0, 0, PREVIOUS_SCENE_Z_OFFSET);
			DontDestroyOnLoad (cam.gameObject);
			Resources.UnloadUnusedAssets ();
			
			// The level name is recorded before loading starts, in both this path and the direct
			// path in ChangeScene.
			_current_level_name = targetScene;
			
			LoadScene(_keepAnimating, coroutineManager, targetScene, false);
		}

		#endregion
		
		#region MonoBehaviour
		private void Awake ()
		{
			coroutineManager = new CoroutineManager(this);
			_sceneComponents.Add (this);
			GameObject previousSceneGameObject = GameObject.Find (PREVIOUS_SCENE_NAME);
			GameObject previousCamera = GameObject.Find (PREVIOUS_SCENE_CAMERA_NAME);
			
			// Finding both objects means a transition is under way. The kept camera's
			// AudioListener is destroyed so it stops listening alongside the new scene.
			if (previousSceneGameObject && previousCamera) {
				_scene_transition.Scene = this;
				_scene_transition.ConfigTransition (previousSceneGameObject, previousCamera, _pre_page_render_texture);
				
				AudioListener audioListener = previousCamera.GetComponent<AudioListener> ();
				if (audioListener) {
					UnityEngine.Object.Destroy (audioListener);
				}
				
				if(_hasDock){
					InitDock(true);
				}else{
					InitDock(false);
				}

				if(_hasStarBackground){
					InitStarBackground();
				}
			} else {
				// Without the complete pair no transition runs. The flag is cleared, any lone
				// leftover is destroyed, and listeners receive both ready and ended in the same
				// call.
				AUSceneTransition.isPlayingTransition = false;
				ReadForTransition ();
				
				if (previousSceneGameObject) {
					UnityEngine.Object.Destroy (previousSceneGameObject);
				}
				
				if (previousCamera) {
					UnityEngine.Object.Destroy (previousCamera);
				}
				
				if(_hasDock){
					InitDock(true);
				}else{
					InitDock(false);
				}
				
				if(_hasStarBackground){
					InitStarBackground();
				}

				foreach (AUSceneListener listener in listeners) {
					listener.OnSceneTransitionEnded (this);
				}
			}
		}

		private void Update ()
		{
			// Advances the scene transition once per frame.
			this._scene_transition.Update ();   
		}

		private void OnDisable ()
		{
			// Re-enables the component whenever it is disabled, so Update keeps driving the
			// transition.
			enabled = true;
		}
		
		private void OnDestroy ()
		{
			_sceneComponents.Remove (this);
		}
		
		private void OnLevelWasLoaded ()
		{
			// Each level load empties the whole registry at once.
			_sceneComponents.Clear ();
		}
		#endregion
	}
}
