/*
 * Runs a two-phase storybook page whose wide background shows either its left half (phase 0) or
 * its right half (phase 1). Awake wires the language, phase and sound callbacks, starts four
 * asynchronous school-fish prefab loads and builds one water-ripple effect per half, each fed by
 * its own camera and render texture. OnPhaseChanged slides the background 768 units with
 * _phase_animation; while that tween plays, Update advances only the tween, and otherwise it steps
 * the active half's water and, on the right half, the boid simulator. Touches ripple the active
 * half and steer the fish. Narration and ambient audio hand over through _is_text_audio_playing
 * and a countdown set from the narration clip length.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
	// This class is called on Page 02 - "From The Depth Of The Sea"

	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	#region DalviZaLittleMermaid_Page02

	/// <summary>
	/// Touch, tween-end, animation-end and scene callbacks all land here, so they share the page
	/// state held in the fields below.
	/// </summary>
	public class DalviZaLittleMermaid_Page02 : MonoBehaviour, AUAnimationsListener, AUBasicAnimListener, AUSceneListener, AUTouchListener
	{
		private CoroutineManager _coroutine_manager;
		private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();
		private AUSprite _text_sprite;
		private AudioSource _text_audiosource;
		private AudioSource _ambient_audiosource;
		private GameObject _scene_root;
		/// <summary>
		/// 0 means the left half and 1 the right half; OnPhaseChanged sets it before the tween
		/// starts, so when the tween ends Update and DisturbWater are already working on the new
		/// half.
		/// </summary>
		private int _phase_index;
		/// <summary>
		/// The ambient countdown in Update only runs while this is true and audio is on.
		/// </summary>
		private bool _is_text_audio_playing;
		/// <summary>
		/// Seconds left before ambient sound starts. It is set from the narration clip length and
		/// counts down only while narration is flagged as playing, so a 12 s clip starts ambient
		/// about 12 s after narration begins.
		/// </summary>
		private float _ambient_sound_play_wait;

		private AUAnimations _co_anim;
		private GameObject _co_root;
		/// <summary>
		/// Base position of the Co root. During the move to phase 1 it is scaled by _co_anim's
		/// local scale and offset by the negated background position.
		/// </summary>
		private Vector3 _co_init_pos = new Vector3(-115.0f, 43.0f, 0);
		
		private List<AUAnimations> _big_fishes = new List<AUAnimations>();

		public Material _water_effect_material;
		public Texture2D _water_effect_init_height_map;
		public Texture2D _water_effect_mask_texture;
		public AudioClip _water_drip_audioclip;
		public AudioClip _water_drag_audioclip;
		private AUWaterEffect _water_effect_left_page;
		private AUWaterEffect _water_effect_right_page;
		private RenderTexture _left_page_rendertexture;
		private GameObject _left_page_camera;
		private RenderTexture _right_page_rendertexture;
		private GameObject _right_page_camera;
		private Color[] _mask_data;
		
		// School fishes
		private BoidSimulator _boid_simulator;
		/// <summary>
		/// Filled by the loader callbacks in the order the loads complete, not in the order the
		/// names are listed.
		/// </summary>
		private List<Object> _schoolfish_prefabs = new List<Object>();
		private GameObject _school_fish_root;

		private void Awake()
		{
			// retrieve the _coroutine_manager
			_coroutine_manager = new CoroutineManager(this);

			// retrieve the sprite and the audiosource that play this page's story line
			_text_sprite = GameObject.Find("_01_pg02_leftpage_bg").GetComponent<AUSprite>();
			_text_audiosource = GameObject.Find("_pg02_text_read").GetComponent<AudioSource>();
			// This must be fetched before the OnLanguageChanged call below, because that call
			// stops this source.
			_ambient_audiosource = GetComponent<AudioSource>();

			// turn on the Co animation loop
			_co_anim = GameObject.Find("_02_pg02_co_anim").GetComponent<AUAnimations>();
			_co_anim.frameRate = 20.0f;
			// Idle loop over frames 0 to 19 at 20 fps; OnBasicAnimEnded restores the same loop on
			// each return to phase 0.
			_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 19);
			_co_root = GameObject.Find("_02_pg02_co_root");

			// the reference to the parent node of school fishes
			_school_fish_root = GameObject.Find("_10_pg02_schoolfish");

			// assign the language change listener
			this.GetComponent<LittleMermaidScene>().languageChangeFunc =
				new LittleMermaidScene.LanguageChangeFunc(OnLanguageChanged);
			// Passing false only switches the text image; the narration audio is loaded later in
			// OnSceneTransitionEnded.
			OnLanguageChanged(PageManager.Instance.languageVersion, false);

			// assign the phase change listener
			LittleMermaidScene.phaseChangeFunc = new LittleMermaidScene.PhaseChangeFunc(OnPhaseChanged);

			// assign the sound change listener
			LittleMermaidScene.soundChangeFunc = new LittleMermaidScene.SoundChangeFunc(OnSoundChanged);

			// setup control parameters for the background transition
			_phase_animation.duration = 1.5f;
			// Removing the listener before adding it keeps this component registered once, even if
			// it was already a listener.
			_phase_animation.RemoveListener(this);
			_phase_animation.AddListener(this);

			// retrieve the big fishes
			_big_fishes.Add(GameObject.Find("_06_pg02_fish1A_right_facing_01").GetComponent<AUAnimations>());
			_big_fishes.Add(GameObject.Find("_07_pg02_fish1A_right_facing_02").GetComponent<AUAnimations>());
			_big_fishes.Add(GameObject.Find("_08_pg02_fish1B_left_facing_01").GetComponent<AUAnimations>());
			_big_fishes.Add(GameObject.Find("_09_pg02_fish1B_left_facing_02").GetComponent<AUAnimations>());
			// All four fish start hidden; only PlayBigFishes shows one, and only in phase 1.
			HideBigFishes();

			// init water effect
			InitWaterEffect();

			// init schoolfish
			string[] prefab_names = {"DalviZaLittleMermaid_page02_schoolfish_00_pref",
										"DalviZaLittleMermaid_page02_schoolfish_01_pref",
										"DalviZaLittleMermaid_page02_schoolfish_02_pref",
										"DalviZaLittleMermaid_page02_schoolfish_03_pref"};
			for(int i = 0; i < prefab_names.Length; i++)
			{
				// Each load gets its own CoroutineManager. The callback counts arrivals and starts
				// InitSchoolFish only when the fourth prefab is in. Until then _boid_simulator
				// stays null, which Update, DisturbWater and OnDestroy all check for.
				AUAssetLoader.LoadResources(new CoroutineManager(this),
										PageManager.Instance.ResourceAssetBundleURL, 
										1,
										prefab_names[i], 
										delegate(Object val) {
											_schoolfish_prefabs.Add(val);
											if(_schoolfish_prefabs.Count == prefab_names.Length)
											{
												StartCoroutine(InitSchoolFish());
											}
										} );
			}
		}

		private IEnumerator InitSchoolFish()
		{
			yield return null;
			// Builds the flock one frame after the last prefab arrives, over a 768 by 1024 area
			// that matches the page render textures.
			_boid_simulator = new BoidSimulator(_school_fish_root, 
											new Vector2(768.0f, 1024.0f), 
											_schoolfish_prefabs, 
											10.0f,
											false,
											false) ;
		}

		private void InitWaterEffect()
		{
			#region left page water effect
			// Each half is drawn by its own camera into a 768x1024 texture with no depth buffer;
			// the camera aspect is set to 0.75 to match.
			_left_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
			_left_page_rendertexture.Create();

			_left_page_camera = GameObject.Find("_04_pg02_leftpage_camera");
			_left_page_camera.camera.targetTexture = _left_page_rendertexture;
			_left_page_camera.camera.aspect = 768.0f / 1024.0f;

			GameObject left_page_watereffect = GameObject.Find("_03_pg02_leftpage_watereffect");

			// The right half is built with different constructor values (0.6, 0.3) from the left
			// half (0.15, 0.1); the material, audio clips and initial height map are shared.
			_water_effect_left_page = new AUWaterEffect(0.15f, 0.1f, 0.5f);
			_water_effect_left_page.effectMaterial = _water_effect_material;
			_water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
			_water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;
			_water_effect_left_page.initParameters(new Vector2(768.0f, 1024.0f), 1.0f, _water_effect_init_height_map);
			GameObject left_page_effect = _water_effect_left_page.effectGameObject;
			left_page_effect.transform.parent = left_page_watereffect.transform;
			left_page_effect.transform.localPosition = Vector3.zero;
			left_page_effect.renderer.material.mainTexture = _left_page_rendertexture;
			
			// update the water effect for once so that we can get the default rendered pic
			_water_effect_left_page.update(Time.deltaTime);
			// One update produces the first rendered image. The simulation then stays paused until
			// OnSceneTransitionEnded.
			_water_effect_left_page.pauseSimulation = true;
			#endregion

			#region right page water effect
			_right_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
			_right_page_rendertexture.Create();

			_right_page_camera = GameObject.Find("_13_pg02_rightpage_camera");
			_right_page_camera.camera.targetTexture = _right_page_rendertexture;
			_right_page_camera.camera.aspect = 768.0f / 1024.0f;

			GameObject right_page_watereffect = GameObject.Find("_12_pg02_rightpage_watereffect");
			
			_water_effect_right_page = new AUWaterEffect(0.6f, 0.3f, 0.5f);
			_water_effect_right_page.effectMaterial = _water_effect_material;
			_water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
			_water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;
			_water_effect_right_page.initParameters(new Vector2(768.0f, 1024.0f), 1.0f, _water_effect_init_height_map);
			GameObject right_page_effect = _water_effect_right_page.effectGameObject;
			right_page_effect.transform.parent = right_page_watereffect.transform;
			right_page_effect.transform.localPosition = Vector3.zero;
			right_page_effect.renderer.material.mainTexture = _right_page_rendertexture;

			// update the water effect for once so that we can get the default rendered pic
			_water_effect_right_page.update(Time.deltaTime);
			_water_effect_right_page.pauseSimulation = true;
			#endregion
		}

		/// <summary>
		/// Deactivates the fish objects, unlike StopBigFishes, which only stops their animations
		/// and leaves them visible.
		/// </summary>
		private void HideBigFishes()
		{
			for(int i = 0 ; i < _big_fishes.Count; i++)
			{
				_big_fishes[i].gameObject.SetActive(false);
			}
		}

		private void StopBigFishes()
		{
			for(int i = 0 ; i < _big_fishes.Count; i++)
			{
				_big_fishes[i].StopAllAnims();
			}
		}

		/// <summary>
		/// Each render texture is released before it is destroyed. The boid simulator is torn down
		/// only if every prefab load completed and created it.
		/// </summary>
		private void OnDestroy()
		{
			// RenderTexture
			if(_left_page_rendertexture)
				_left_page_rendertexture.Release();
			DestroyImmediate(_left_page_rendertexture);
			if(_right_page_rendertexture)
				_right_page_rendertexture.Release();
			DestroyImmediate(_right_page_rendertexture);

			// WaterEffect
			_water_effect_left_page.tearDown();
			_water_effect_right_page.tearDown();
			_water_effect_left_page = null;
			_water_effect_right_page = null;

			// SchoolFish
			if(_boid_simulator != null)
			{
				_boid_simulator.tearDown();
				_boid_simulator = null;
			}
			_schoolfish_prefabs.Clear();
			_schoolfish_prefabs = null;

			_coroutine_manager = null;
			
			_text_sprite = null;
			_text_audiosource = null;
			_ambient_audiosource = null;
			_scene_root = null;

			_phase_animation = null;
			
			_co_anim = null;
			_co_root = null;

			_big_fishes.Clear();
			_big_fishes = null;
			
			_water_effect_material = null;
			_water_effect_init_height_map = null;
			_water_effect_mask_texture = null;
			_water_drip_audioclip = null;
			_water_drag_audioclip = null;
			_left_page_camera = null;
			_right_page_camera = null;

			_school_fish_root = null;
		}

		// Use this for initialization
		void Start() 
		{
		}
		
		// Update is called once per frame
		void Update()
		{
			// While the background slides, only the tween advances, so the water and the fish
			// freeze for its 1.5 s.
			if(_phase_animation.isPlaying)
				_phase_animation.Update();
			else if(_phase_index == 0)
				_water_effect_left_page.update(Time.deltaTime);
			else if(_phase_index == 1)
			{
				_water_effect_right_page.update(Time.deltaTime);
				if(_boid_simulator != null)
				{
					_boid_simulator.updateBoid(Time.deltaTime);
				}
			}

			// Fades ambient in by 0.01 per frame. Starting from 0.01, Unity's clamp at 1.0 is
			// reached after 99 frames.
			if(_ambient_audiosource.isPlaying)
				_ambient_audiosource.volume += 0.01f;
			else if(_is_text_audio_playing && PageManager.Instance.isAudioOn)
			{
				// count down the _ambient_sound_play_wait var while _text_audiosource is playing
				_ambient_sound_play_wait -= Time.deltaTime;

				// When the countdown runs out, ambient starts and the flag is cleared, which stops
				// the countdown. The wait is also reset to the clip length for the next handover.
				if(_ambient_sound_play_wait <= 0)
				{
					_ambient_audiosource.volume = 0.01f;
					_ambient_audiosource.Play();
					_is_text_audio_playing = false;
					_ambient_sound_play_wait = _text_audiosource.clip.length;
				}
			}
		}

		#region in dealing with the water effect
		/// <summary>
		/// Touches are ignored while the background slides. Every other touch counts as user
		/// activity and ripples only the half that is shown.
		/// </summary>
		private void DisturbWater(Vector2 pos, int finger_id, AUVisualEffect.TouchType type)
		{
			if(_phase_animation.isPlaying)
				return;

			PageManager.Instance.OnUserActivity();

			if(_phase_index == 0) // in case of the left page
			{
				_water_effect_left_page.disturb(pos, type);
			}
			else if(_phase_index == 1) // in case of the right page
			{
				_water_effect_right_page.disturb(pos, type);
				
				// Only finger 0 steers the school fish, so extra fingers ripple the water without
				// pulling the flock.
				if(finger_id == 0 && _boid_simulator != null)
				{
					if(type == AUVisualEffect.TouchType.TOUCH_START)
						_boid_simulator.gatherFishes(pos);
					else if(type == AUVisualEffect.TouchType.TOUCH_MOTION)
						_boid_simulator.moveFishes(pos);
					else if(type == AUVisualEffect.TouchType.TOUCH_END)
						_boid_simulator.fishTouchEnd();
				}
			}
		}
		#endregion
		
		#region AUTouchListener implementation; in dealing with touch events
		/// <summary>
		/// The three handlers map began, moved and ended to the matching water touch types; a
		/// cancelled touch does nothing.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_START);
			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_MOTION);
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_END);
			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}
		#endregion

		#region in dealing with the notification of changing language
		public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio)
		{
			// Ambient is stopped on every language change, including the call from Awake.
			_ambient_audiosource.Stop();

			// A language other than English or Chinese leaves the current text image in place.
			if(language == PageManager.LanguageVersion.ENGLISH)
			{
				_text_sprite.SetImage("page02_text");
			}
			else if(language == PageManager.LanguageVersion.CHINESE)
			{
				_text_sprite.SetImage("page02_text_chn");
			}

			if(set_audio)
			{
				#region in setup audio resources
				PageManager.Instance.SetAudio(_coroutine_manager,
											PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page02"),
											_text_audiosource, 
											delegate(Object val){
												// Runs once the narration clip is assigned: it arms
												// the ambient countdown with the clip length and
												// flags narration as playing. If audio is off, it
												// switches straight to ambient.
												_ambient_sound_play_wait = _text_audiosource.clip.length;
												_is_text_audio_playing = true;
												if(!PageManager.Instance.isAudioOn)
													StartPlayAmbientSound();
											} ) ;
				#endregion
			}
		}
		#endregion

		#region in dealing with the notification of changing phase
		public void OnPhaseChanged(int phase_index)
		{
			// The background is looked up again on every phase change, and the tween targets below
			// write to it.
			_scene_root = GameObject.Find("Background");

			_phase_animation.RemoveAllTargets();
			if(phase_index == 1)
			{
				// Moves the Co root against the background. At the end of the slide, val = (-768,
				// 0, z), so the root sits at x = -115·scale.x + 768, y = 43·scale.y, z = 1 - z.
				_phase_animation.AddTarget(delegate(Vector3 val){
					
					_scene_root.transform.localPosition = val;
					_co_root.transform.localPosition = 
						new Vector3(_co_init_pos.x * _co_anim.transform.localScale.x + (-val.x),
									_co_init_pos.y * _co_anim.transform.localScale.y + (-val.y),
									1.0f + (-val.z)) ;
					
				});

				// Set before Play so that OnBasicAnimEnded sees the new phase when the tween
				// finishes.
				_phase_index = phase_index;

				_phase_animation.fromValue = new Vector3(0.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(-768.0f, 0.0f, _scene_root.transform.localPosition.z);

				_phase_animation.Play(true) ;

				// Co leaves its idle loop and plays its image and transform animations once from
				// frame 19, at 60 fps.
				_co_anim.frameRate = 60.0f;
				_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 19, -1);
				_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 19, -1);
			}
			else if(phase_index == 0)
			{
				// The fish are stopped here but stay visible until the tween ends, where
				// OnBasicAnimEnded hides them.
				StopBigFishes();

				_phase_animation.AddTarget(delegate(Vector3 val){
					_scene_root.transform.localPosition = val;
				});

				_phase_index = phase_index;

				_phase_animation.fromValue = new Vector3(-768.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(0.0f, 0.0f, _scene_root.transform.localPosition.z);

				_phase_animation.Play(true);
			}
		}
		#endregion

		#region in dealing with the notification of changing audio playing state
		/// <summary>
		/// Narration is paused rather than stopped, and ambient restarts from volume 0.01 so that
		/// Update fades it in.
		/// </summary>
		private void StartPlayAmbientSound()
		{
			_text_audiosource.Pause();

			_ambient_audiosource.volume = 0.01f;
			_ambient_audiosource.Play();
			_is_text_audio_playing = false;
		}

		public void OnSoundChanged(bool on)
		{
			// Turning sound off switches to ambient only if narration is flagged as playing.
			// Turning it on resumes narration, pauses ambient and re-arms the flag, so the
			// countdown continues from whatever time it had left.
			if(!on){
				if(_is_text_audio_playing)
				{
					StartPlayAmbientSound();
				}
			}else{
				_text_audiosource.Play();
				_ambient_audiosource.Pause();
				_is_text_audio_playing = true;
			}
		}
		#endregion

		#region in dealing with the animation
		private IEnumerator ResetCoFish()
		{
			// Puts the root and the animated node back at the base x and y, keeping each node's
			// own z, then plays transform frames 18 to 19 once.
			_co_anim.StopTransformAnim();
			_co_root.transform.localPosition = new Vector3(_co_init_pos.x, _co_init_pos.y, _co_root.transform.localPosition.z);
			_co_anim.transform.localPosition = new Vector3(	_co_init_pos.x, _co_init_pos.y, _co_anim.transform.localPosition.z);
			_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 18, 19);
			yield return null;
		}
		#endregion

		#region implementation of the AUBasicAnimListener
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			// Only the phase tween triggers page changes here. Phase 0 hides the fish, shows the
			// left-page buttons and restores Co's idle loop. Phase 1 shows the right-page buttons,
			// resets Co and starts the fish cycle.
			if(anim == _phase_animation)
			{
				if(_phase_index == 0)
				{
					HideBigFishes();
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					_co_anim.frameRate = 20.0f;
					_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 19);
				}
				else if(_phase_index == 1)
				{
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					StartCoroutine(ResetCoFish());
					StartCoroutine(PlayBigFishes());
				}
			}
		}

		private IEnumerator PlayBigFishes()
		{
			HideBigFishes();
			
			// Waits a random 2 to 4 s. The phase check afterwards keeps a fish from appearing if
			// the page slid back to phase 0 during the wait.
			float delay = UnityEngine.Random.Range(2.0f, 4.0f);
			yield return new WaitForSeconds(delay);
			
			if(_phase_index == 1)
			{
				// The integer Random.Range excludes its upper bound, so this picks index 0 to 3
				// among the four fish.
				int cur_fish_index = UnityEngine.Random.Range(0, _big_fishes.Count);
				_big_fishes[cur_fish_index].gameObject.SetActive(true);
				_big_fishes[cur_fish_index].PlayDefault(AUAnimations.AnimationType.Once, 0);
			}
		}
		#endregion

		#region implementation of the AUAnimations
		public void OnAnimationEnded(AUAnimations anim)
		{
			// All four fish names contain this substring, so the end of any fish animation in
			// phase 1 schedules the next random fish.
			if(anim.name.Contains("_pg02_fish1") && _phase_index == 1)
			{
				StartCoroutine(PlayBigFishes());
			}
		}
		#endregion

		#region implementation of the AUSceneListener
		public void OnSceneTransitionEnded(AUScene scene)
		{
			// Both water simulations resume only after the page transition finishes, and the
			// narration audio is loaded here with set_audio true.
			_water_effect_left_page.pauseSimulation = false;
			_water_effect_right_page.pauseSimulation = false;

			OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			// Stops both audio sources and pauses both simulations before the scene is left.
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();

			_water_effect_left_page.pauseSimulation = true;
			_water_effect_right_page.pauseSimulation = true;
		}
		#endregion
	}
}

#endregion
