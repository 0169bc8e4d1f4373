namespace Calmenia.BookEngine.Born {
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Calmenia.BookEngine;

/// <summary>
/// 	The AUSceneLayer attached to the GameObject which has custom scene scripts.
/// </summary>
[AddComponentMenu("Calmenia/AU Scene")]
[RequireComponent(typeof(AULayer))]
public class AUScene : AUListenableMonoBehaviour<AUSceneListener>, AUBasicAnimListener
{
	#region Constants.

	/// <summary>
	/// Awake in the incoming page finds the outgoing page by this name, so it must match the name
	/// set in PrepareTransition.
	/// </summary>
	private const string PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
	/// <summary>
	/// Awake finds the outgoing camera by this name. A transition is configured only when both this
	/// object and the scene object are found.
	/// </summary>
	private const string PREVIOUS_SCENE_CAMERA_NAME = "PREVIOUS_SCENE_CAMERA";

	/// <summary>
	/// The outgoing page and its camera are moved this far along z so they stay alive during the
	/// transition without overlapping the incoming page.
	/// </summary>
	private const float PREVIOUS_SCENE_Z_OFFSET = -100000F;

	private const float DEFAULT_TRANSITION_SPEED = 0.8F;

	#endregion



	#region Private serialized properties.

	/// <summary>
	/// The type of the scene transition.
	/// </summary>
	[SerializeField]
	private AUSceneTransition.TransitionType _transitionType = AUSceneTransition.TransitionType.None;

	/// <summary>
	/// The name of the scene which is next of this scene.
	/// </summary>
	[SerializeField]
	private string _targetScene = string.Empty;

	/// <summary>
	/// How long is a scene transition. The default value is 0.8 second.
	/// </summary>
	[SerializeField]
	private float _transitionSpeed = DEFAULT_TRANSITION_SPEED;

	/// <summary>
	/// Does the LoadScene() function keeps playing animationg between animation before and after?
	/// </summary>
	[SerializeField]
	private bool _keepAnimating = true;

	/// <summary>
	/// Does this scene have the dock?
	/// </summary>
	[SerializeField]
	private bool _hasDock = true;

	/// <summary>
	/// Does this scene have the star background?
	/// </summary>
	[SerializeField]
	private bool _hasStarBackground = false;

	/// <summary>
	/// Does this scene have the option menu?
	/// </summary>
	[SerializeField]
	private bool _hasOptionMenu = true;


	#endregion



	#region Public fields.

	/// <summary>
	/// The dock.
	/// </summary>
	public GameObject _dock;

	#endregion

	#region Private fields.

	private CoroutineManager coroutineManager;
	
	/// <summary>
	/// The scene transition which manages an entire scene transition.
	/// </summary>
	private AUSceneTransition _scene_transition = new AUSceneTransition();

	#endregion

	#region Static fields.

	/// <summary>
	/// An list of scene layer in the scene.
	/// </summary>
	private static List<AUScene> _sceneComponents = new List<AUScene>();
	
	/// <summary>
	/// The name of current scene.
	/// </summary>
	private static string _current_level_name = string.Empty;
	
	/// <summary>
	/// The texture of the previous scene stored in order to uses as background during a scene transition.
	/// </summary>
	private static Texture2D _pre_page_render_texture = null;

	#endregion


	#region Properties.

	/// <summary>
	/// The name of the scene which is next of this scene in a scene transition.
	/// </summary>
	/// <value>The target scene.</value>
	public string targetScene
	{
		get
		{
			return this._targetScene;
		}
		
		set
		{
			this._targetScene = value;
		}
	}

	/// <summary>
	/// The type of the scene transition.
	/// </summary>
	/// <value>The type of the transition.</value>
	public AUSceneTransition.TransitionType transitionType
	{
		get
		{
			return this._transitionType;
		}

		set
		{
			this._transitionType = value;
		}
	}

	/// <summary>
	/// How long is a scene transition. The default value is 0.8 second.
	/// </summary>
	/// <value>The transition speed.</value>
	public float transitionSpeed
	{
		get
		{
			return this._transitionSpeed;
		}
		
		set
		{
			this._transitionSpeed = value;
		}
	}
	
	/// <summary>
	/// Does the LoadScene() function keeps playing animationg between animation before and after?
	/// </summary>
	/// <value>true or false</value>
	public bool keepAnimating
	{
		get
		{
			return this._keepAnimating;
		}
		
		set
		{
			this._keepAnimating = value;
		}
	}

	public bool hasDock
	{
		get
		{
			return this._hasDock;
		}
		
		set
		{
			this._hasDock = value;
		}
	}

	public bool hasStarBackground
	{
		get
		{
			return this._hasStarBackground;
		}
		
		set
		{
			this._hasStarBackground = value;
		}
	}

	public bool hasOptionMenu
	{
		get
		{
			return this._hasOptionMenu;
		}
		
		set
		{
			this._hasOptionMenu = value;
		}
	}

	/// <summary>
	/// The scene transition.
	/// </summary>
	/// <value>The scene transition.</value>
	public AUSceneTransition sceneTransition
	{
		get
		{
			return this._scene_transition;
		}

		set
		{
			this._scene_transition = value;
		}
	}

	/// <summary>
	/// Is the scene playing transition?
	/// </summary>
	/// <value><c>true</c> if is playing transition; otherwise, <c>false</c>.</value>
	public static bool isPlayingTransition
	{
		get
		{
			return AUSceneTransition.isPlayingTransition;
		}
	}

	public CoroutineManager CoroutineManager
	{
		get { return coroutineManager; }
	}

	/// <summary>
	/// The end of the basic animation stops the transition.
	/// </summary>
	public void OnBasicAnimEnded(AUBasicAnim anim)
	{
		_scene_transition.StopTransition();
	}
	
	/// <summary>
	/// The name of current scene.
	/// </summary>
	/// <value>a name of current level.</value>
	public static string currentLevelName
	{
		get
		{
			return _current_level_name;
		}

		set
		{
			_current_level_name = value;
		}
	}
	
	#endregion
	


	#region Public methods.

	/// <summary>
	/// Resets the dock to active and sends the end message to every listener.
	/// </summary>
	public void StopTransition()
	{
		Debug.Log("call StopTransition");
		if (this._hasDock) {
			ResetDock(true);
		}

		foreach (AUSceneListener listener in this.listeners) {
			listener.OnSceneTransitionEnded(this);
		}
	}

	/// <summary>
	/// Virtual hook with no behaviour here beyond a log line. Subclasses provide dock handling.
	/// </summary>
	public virtual void ResetDock(bool active) {
		Debug.Log("call AUScene::ResetDock");
	}

	public virtual void InitDock(bool active) {
		Debug.Log("call AUScene::InitDock");
	}

	public virtual void InitStarBackground() {
		Debug.Log("call AUScene::InitStarBackground");
	}

	/// <summary>
	/// Does nothing in this class, so a subclass must override it for any page to load.
	/// </summary>
	public virtual void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name, bool is_from_empty = false) {}

	/// <summary>
	/// Change a scene.
	/// </summary>
	/// <param name="sceneName">The name of next scene.</param>
	/// <param name="type">The type of the scene transition which between current scene and next scene.</param>
	public static void ChangeScene(string sceneName, AUSceneTransition.TransitionType type)
	{
		// Do not change scene if the scene is currently playing transition.
		if (AUSceneTransition.isPlayingTransition) {
			Debug.LogWarning("Can not change scene since the scene is currently playing transition.");
			return;
		}
		
		AUScene[] sceneLayers = (AUScene[])GameObject.FindObjectsOfType(typeof(AUScene));
		
		// Do not change scene if there were more than 1 AUSceneLayer.
		if (sceneLayers.Length >= 2) {
			Debug.LogError("Can not change scene since there were multiple scene layers.");
			return;
		}
		
		// Do not change scene if there is no AUSceneLayer.
		if (sceneLayers.Length == 0) {
			Debug.LogWarning("Can not change scene since there was no scene layer.");
			return;
		}
		
		AUScene sceneLayer = sceneLayers[0];
		// Grab the main camera, since the scene transition will need to manipulate it.
		Camera camera = Camera.main;
		
		// No main camera! Print a warning.
		if (!camera) {
			Debug.LogWarning("Unable to do transition since there was no main camera.");
			return;
		}
		
		// A type or target set on the component takes precedence. The arguments fill in only when
		// those are unset.
		if (sceneLayer.transitionType == AUSceneTransition.TransitionType.None) {
			sceneLayer.transitionType = type;
		}

		if (sceneLayer.targetScene == string.Empty) {
			sceneLayer.targetScene = sceneName;
		}
		
		// The transition copies these settings now, so later edits to the component do not affect
		// a change already under way.
		sceneLayer.sceneTransition.transitionType = sceneLayer.transitionType;
		sceneLayer.sceneTransition.transitionSpeed = sceneLayer.transitionSpeed;
		sceneLayer.sceneTransition.keepAnimating = sceneLayer.keepAnimating;
		
		// For none transition, we don't need to take a snapshot of the scene, and we can load next scene now.
		if (sceneLayer.sceneTransition.transitionType == AUSceneTransition.TransitionType.None) {
			foreach (AUSceneListener listener in sceneLayer.listeners) {
				listener.OnSceneWillChange(sceneLayer);
			}
			
			// Release unused assets like texture, materials, etc.
			Resources.UnloadUnusedAssets();
			
			sceneLayer.LoadScene(true, sceneLayer.CoroutineManager, sceneLayer.targetScene);
		}
		// For other scene transition, take a snapshot beforehand.
		else {
			// Check the next scene is specified, or can't do the transition.
			if (sceneLayer.targetScene == string.Empty) {
				Debug.LogError("The name of next scene was not specified.");
				return;
			}
			// Transitions other than None need a snapshot of the old page, so loading is deferred
			// to a coroutine that first waits for the frame to finish rendering.
			sceneLayer.StartCoroutine(sceneLayer.PrepareTransition());
		}
	}
	#endregion

	
	#region Private methods.
	
	/// <summary>
	/// Prepare before do scene transition.
	/// </summary>
	/// <returns>A coroutine IEnumerator generator.</returns>
	private IEnumerator PrepareTransition()
	{
		Debug.Log ("call PrepareTransition");
		AUSceneTransition.isPlayingTransition = true;
		if (this._hasDock) {
			// When a dock is present, the change waits 1.5 seconds before the dock is reset and
			// touches are cancelled.
			yield return new WaitForSeconds(1.5f);
			 
			ResetDock(false);
		}
		
		// Touches are cancelled before the snapshot so no input reaches the page while it is
		// frozen.
		AULayer.CancelAllTouches();
		
		// Trigger the scene will change message.
		foreach (AUSceneListener listener in listeners) {
			listener.OnSceneWillChange(this);
		}
		
		// Wait until the frame rendered (MUST). Otherwise, the render texture will capture at next frame.
		yield return new WaitForEndOfFrame();

		// Waiting for end of frame lets the snapshot capture the fully rendered old page instead
		// of the next frame.
		_pre_page_render_texture = _scene_transition.CreatePrevSceenShot(Camera.main.gameObject);
		
		// The rename and z offset mark this object as the outgoing page. Awake of the next page
		// looks it up by name to drive the transition.
		gameObject.name = PREVIOUS_SCENE_NAME;
		transform.position += new Vector3(0.0f, 0.0f, PREVIOUS_SCENE_Z_OFFSET);
		// The flag is set before loading, so ChangeScene rejects further calls until the
		// transition stops.
		AUSceneTransition.isPlayingTransition = true;
		// With manualZ set, AULayer is expected to keep the z offset applied above rather than
		// recomputing it.
		GetComponent<AULayer>().manualZ = true;
		
		// Make sure the scene won't be destroyed.
		DontDestroyOnLoad(gameObject);
		
		// Same as game object, change the name and offset the main camera position.
		Camera camera = Camera.main;
		camera.gameObject.name = PREVIOUS_SCENE_CAMERA_NAME;
		camera.transform.position += new Vector3(0.0f, 0.0f, PREVIOUS_SCENE_Z_OFFSET);
		DontDestroyOnLoad(camera.gameObject);

		// Release unused assets like texture, materials, etc.
		Resources.UnloadUnusedAssets();

		// The level name is updated before LoadScene, so listeners reading it during the load see
		// the target page.
		_current_level_name = targetScene;
		LoadScene(_keepAnimating, coroutineManager, targetScene);
	}
	#endregion
	


	#region MonoBehaviour implements.
	
	private void Awake()
	{
		this.coroutineManager = new CoroutineManager(this);
		_sceneComponents.Add(this);
		
		// Find the previous scene and camera by the name which we change for these objects.
		GameObject last = GameObject.Find(PREVIOUS_SCENE_NAME);
		GameObject lastCamera = GameObject.Find(PREVIOUS_SCENE_CAMERA_NAME);
		
		// If the scene is begin after a scene transition, config the scene transition.
		if (last && lastCamera) {
			_scene_transition.Scene = this;
			_scene_transition.ConfigTransition(last, lastCamera, _pre_page_render_texture);

			// Remove the audio listener of the cached scene.
			AudioListener audioListener = lastCamera.GetComponent<AudioListener>();
			// Only one AudioListener should be active, so the one on the kept camera is removed.
			if (audioListener) {
				Destroy(audioListener);
			}

			if (this._hasDock) {
				InitDock(true);
			} else {
				InitDock(false);
			}

			if (this._hasStarBackground) {
				InitStarBackground();
			}
		}
		// No cached scene, so the start of scene don't need any scene transition.
		else {
			// No transition follows, so the flag is cleared here and listeners get the end message
			// at once.
			AUSceneTransition.isPlayingTransition = false;
			
			if (last) {
				Destroy(last);
			}
			
			if (lastCamera) {
				Destroy(lastCamera);
			}

			if (this._hasDock) {
				InitDock(true);
			} else {
				
				InitDock(false);
			}

			if (this._hasStarBackground) {
				InitStarBackground();
			}

			foreach (AUSceneListener listener in listeners) { 
				listener.OnSceneTransitionEnded(this); 
			}
		}
	}
	
	private void Update()
	{
		_scene_transition.Update();
	}

	private void OnDisable()
	{
		// Re-enabling on disable keeps Update running, which the transition depends on.
		this.enabled = true;
	}
	
	private void OnDestroy()
	{
		_sceneComponents.Remove(this);
	}
	
	private void OnLevelWasLoaded()
	{
		// The static list is emptied on every level load, so it holds only pages added after the
		// latest load.
		_sceneComponents.Clear();
	}
	#endregion
}
}
