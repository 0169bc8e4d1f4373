/*
 * Replaces the live page with a snapshot of it and hands control to a dock scroll that plays the
 * page-change transition. Awake starts loading a transition sound, and Start keeps looking for the
 * scroll layer, then registers this object as its transition listener. When the scroll calls
 * transitionPrepared, the current view is rendered to a texture, every child of "Scene" is
 * destroyed, and the snapshot is shown as a sprite. The fly-away music notes and the scroll
 * transition then start, in an order that depends on the page. transitionStarted unregisters the
 * listener, plays the sound, and lets Update fade out the background music.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.Born
{
public class BrimeNiaPageTransition : MonoBehaviour, BrimeNiaPageTransitionListener {
	
	private BrimeNiaDockScroll		_dock_scroll		= null;
	/// <summary>
	/// Set to true once the snapshot has replaced the page, and read through the disabled property.
	/// </summary>
	private bool						_is_disabled		= false;
	/// <summary>
	/// Seconds between starting the on-page notes' fly-away and starting the scroll transition.
	/// </summary>
	private float						_video_play_delay;
	/// <summary>
	/// Passed to the on-page notes as their delay, or waited after the scroll starts when the page
	/// has no on-page notes.
	/// </summary>
	private float						_fly_away_music_notes_delay;
	/// <summary>
	/// Seconds over which Update fades the background music to silence.
	/// </summary>
	private float						_transition_duration		= 6.0f;

	public AudioSource					whisperer_audio_source		= null;
	private AudioSource					_transition_audio_source;
	private Texture2D					_screenshot_texture;
	
	private float						_transition_timer			= 0.0f;
	
	public AudioSource					_background_audio_source	= null;
	
	private bool						_is_transition				= false;
	
	public bool disabled {	
		get { return _is_disabled; } 
	}

	void Awake()
	{
		CoroutineManager cm = new CoroutineManager(this);
		
		_is_transition = false;
		_video_play_delay			= 1.2f;
		_fly_away_music_notes_delay	= 1.0f;

		// transition audio 
		_transition_audio_source = GameObject.Find("Scene").AddComponent<AudioSource>();
		AUAssetLoader.LoadResources
		(
			cm,
			PageManager.Instance.ResourceAssetBundleURL,
			1,
			"nywb_sfx_transition",
			delegate(UnityEngine.Object val) {
				// The loaded asset arrives in this callback and is cast to an AudioClip, so the
				// clip is assigned only after loading finishes.
				_transition_audio_source.clip = (AudioClip)val;
			}
		);
	}

	
	/// <summary>
	/// If "_01_ScrollLayer" does not exist yet, this waits one second and starts a fresh copy of
	/// itself, so it polls until the layer appears.
	/// </summary>
	IEnumerator LoadDockScroll ()
	{
		GameObject dock_layer = GameObject.Find("_01_ScrollLayer");

		if(dock_layer != null) 
		{
			_dock_scroll = dock_layer.GetComponent<BrimeNiaDockScroll>();
			// Registering here is what makes the scroll call transitionPrepared and
			// transitionStarted.
			_dock_scroll.transitionListener = this;
			_dock_scroll.ResetVideoSprites();
		}
		else
		{
			yield return new WaitForSeconds (1.0f);
			StartCoroutine(LoadDockScroll());
		}
	}

	void Start ()
	{
		StartCoroutine(LoadDockScroll());
		_is_disabled	= false;
		// This overwrites any audio source assigned in the inspector.
		whisperer_audio_source	= GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
	}
	
	/// <summary>
	/// With on-page notes, the notes begin flying first and the scroll starts 1.2 s later.
	/// </summary>
	IEnumerator RunTransitionWithOnPageMusicNotes (int targetIdx)
	{
		GameObject onpage_musicnotes_go				= GameObject.Find ("onpage_musicnotes");
		
		((BrimeNiaMusicNote_OnPage)onpage_musicnotes_go.GetComponent(typeof(BrimeNiaMusicNote_OnPage))).transDelay	= _fly_away_music_notes_delay;
		((BrimeNiaMusicNote_OnPage)onpage_musicnotes_go.GetComponent(typeof(BrimeNiaMusicNote_OnPage))).FlyAway();
		
		yield return new WaitForSeconds (_video_play_delay);
		_dock_scroll.RunTransition(targetIdx);
	}
	
	/// <summary>
	/// Without on-page notes, the scroll starts at once, and after 1.0 s the notes layer moves to z
	/// = 50 and the fly-away effects play.
	/// </summary>
	IEnumerator RunTransitionWithoutOnPageMusicNotes (int targetIdx)
	{
		_dock_scroll.RunTransition(targetIdx);
		
		yield return new WaitForSeconds (_fly_away_music_notes_delay);
		
		GameObject musicnotes_layer					= GameObject.Find ("Perspective_musicnotes_layer");
		
		musicnotes_layer.transform.localPosition	= new Vector3 (musicnotes_layer.transform.localPosition.x
															 , musicnotes_layer.transform.localPosition.y
															 , 50f);		
		
		GameObject.Find ("flyaway_musicnotes").GetComponent<ParticleSystem>().Play();
		GameObject.Find ("flyaway_musicnotes_root").GetComponent<Animation>().Play();
	}
	
	public void transitionPrepared( int targetIdx )
	{
		Debug.Log("call transitionPrepared");
		
		StartCoroutine(PrepareTransition(targetIdx));
	}
	
	IEnumerator playTransitionAudio ()
	{
		yield return new WaitForSeconds(0.5f);
		
		_transition_audio_source.Play();
	}
	
	public void transitionStarted ()
	{
		Debug.Log("call transitionStarted");
		// Clearing the listener keeps the scroll from calling this object again during this
		// transition.
		_dock_scroll.transitionListener = null;
		_is_transition = true;
		if (PersonalizationData.Instance.IsMusicEnabled) {
			// The timer resets only when music is enabled, because Update advances it only in that
			// case.
			_transition_timer = 0f;
			StartCoroutine(playTransitionAudio());
		}
		Debug.Log("end transitionStarted");
	}
	
	IEnumerator PrepareTransition(int targetIdx)
	{
		yield return new WaitForEndOfFrame();

		GameObject music_note_layer = GameObject.Find ("Perspective_musicnotes_layer");
		// The notes layer is hidden so it stays out of the snapshot, and it is shown again after
		// the pixels are read.
		music_note_layer.SetActive(false);
		
		whisperer_audio_source.Stop();
		
		Camera previousCam = Camera.main;
		
		// The target is a fixed 1366x768, and the aspect set below equals 1366/768.
		RenderTexture prePageRenderTexture = new RenderTexture(1366, 768, 0, RenderTextureFormat.ARGB32);
		
		GameObject tempCamObject = new GameObject();
	 	Camera tempCam = tempCamObject.AddComponent<Camera>();
		tempCam.name = "Temporary Camera";
		tempCam.clearFlags = CameraClearFlags.SolidColor;
	 	tempCam.cullingMask = previousCam.cullingMask;
	 	tempCam.backgroundColor = new Color(0, 0, 0, 1f);
	 	tempCam.transform.position = previousCam.transform.position;
	 	tempCam.targetTexture = prePageRenderTexture;
	 	tempCam.orthographic = true;
	 	tempCam.orthographicSize = previousCam.orthographicSize;
	    tempCam.aspect = 1.77864583333333f;
	    tempCam.near = Camera.main.near;
	    tempCam.far = Camera.main.far;
	    // Disabled so the camera draws only once, through the explicit Render call.
	    tempCam.enabled = false;
	    tempCam.Render();
		
		GameObject.DestroyImmediate(tempCamObject);
		
			RenderTexture m_oldRT = RenderTexture.active;
			RenderTexture.active = prePageRenderTexture;
			
		    _screenshot_texture = new Texture2D( prePageRenderTexture.width,  prePageRenderTexture.height, TextureFormat.RGB24, false );
		    // ReadPixels copies from the active render texture, which is why the texture is made
		    // active here and the previous one is restored afterwards.
		    _screenshot_texture.ReadPixels(new Rect(0.0f, 0.0f, prePageRenderTexture.width, prePageRenderTexture.height), 0, 0);
		    _screenshot_texture.Apply();
			
			RenderTexture.active = m_oldRT;
			
			prePageRenderTexture.Release();
			DestroyImmediate(prePageRenderTexture);
			
			music_note_layer.SetActive(true);
			
			_is_disabled		= true;
			
			GameObject screen_root = GameObject.Find("Scene");
			// Destroy is deferred to the end of the frame, so removing children while looping over
			// the transform does not disturb the loop.
			foreach (Transform child in screen_root.transform)
			{
				Debug.Log("child: " + child.name);
				if (child != null) {
					Debug.Log("destory: " + child.name);
					GameObject.Destroy(child.gameObject);
				}
			}
			
			// Frees assets that the destroyed page no longer references.
			Resources.UnloadUnusedAssets();
			
			GameObject screenShotObj = new GameObject("Screen Shot Obj");
			AULayer screenShotObjLayer = screenShotObj.AddComponent<AULayer>();
			screenShotObjLayer.manualZ = true;
			// The snapshot sits at this object's AULayer origin, with no rotation and unit scale.
			screenShotObjLayer.parent = gameObject.GetComponent<AULayer>();
			screenShotObjLayer.transform.localPosition = Vector3.zero;
			screenShotObjLayer.transform.localEulerAngles = Vector3.zero;
			screenShotObjLayer.transform.localScale = Vector3.one;
			
			AUSprite sprite = screenShotObj.AddComponent<AUSprite>();
			sprite.texture = _screenshot_texture;
			sprite.GetComponent<MeshRenderer>().material.shader = Shader.Find("ex2D/Alpha Blended");
			
			GameObject onpage_musicnotes_go = GameObject.Find ("onpage_musicnotes");
			
			if (onpage_musicnotes_go !=  null ) {
				StartCoroutine(RunTransitionWithOnPageMusicNotes(targetIdx));
			}	
			else {
				StartCoroutine(RunTransitionWithoutOnPageMusicNotes(targetIdx));
			}

	}
	
	void OnDestroy() 
	{
		// The snapshot texture was created in code, so it is destroyed here along with this
		// component.
		if (_screenshot_texture != null)
		{
			DestroyImmediate(_screenshot_texture);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (PersonalizationData.Instance.IsMusicEnabled) {
			if (_is_transition) {
				_transition_timer += Time.deltaTime;
				
				// Example: 3 s into a 6 s fade gives t = 0.5 and a volume of 0.25. After 6 s, t
				// stays clamped at 1, so the volume stays at 0.
				float t = Mathf.Clamp01(_transition_timer / _transition_duration);
				
				_background_audio_source.volume = Mathf.Clamp((1f-t)*(1f-t), 0f, 1f);
			}
		}
	}
}
}
