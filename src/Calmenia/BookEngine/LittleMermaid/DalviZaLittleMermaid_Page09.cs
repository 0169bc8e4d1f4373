/*
 * Runs a two-phase page. Phase 0 shows the left half of a scene with a ripple effect, and phase 1
 * slides the background 768 units left to show the right half, with a second ripple effect, a boid
 * fish school and big fish appearing at random. Awake finds the scene objects, builds both water
 * effects on their own render textures and registers the language, phase and sound callbacks. It
 * also loads four school-fish prefabs asynchronously before the boid simulator is created. Update
 * advances either the slide tween or only the current phase's simulations, and fades ambient sound
 * in after narration. Touches go through the same phase-routed disturbance path, and scene
 * callbacks pause or resume both simulations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid{
	// controls 10. pg09
	public class DalviZaLittleMermaid_Page09 : MonoBehaviour, AUAnimationsListener, AUBasicAnimListener, AUSceneListener, AUTouchListener {

		/// <summary>
		/// Shared coroutine helper handed to PageManager.SetAudio; each school-fish load in Awake
		/// gets its own manager instead.
		/// </summary>
		private CoroutineManager _coroutine_manager;
		private AUSprite _text_sprite;
		private AudioSource _text_audiosource;
		private AudioSource _ambient_audiosource;
		/// <summary>
		/// Tween of the background position used for both phase slides; Awake sets its duration to
		/// 1.5 seconds and registers this component for its end.
		/// </summary>
		private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();

		private GameObject _scene_root;
		/// <summary>
		/// Current phase, 0 or 1. It is set when a slide starts, but Update and touches only act on
		/// it once the tween stops playing.
		/// </summary>
		private int _phase_index;

		/// <summary>
		/// While true and audio is on, Update counts _ambient_sound_play_wait down and then starts
		/// ambient sound.
		/// </summary>
		private bool _is_text_audio_playing;
		/// <summary>
		/// Seconds left before ambient sound starts; it is always reset to the narration clip
		/// length.
		/// </summary>
		private float _ambient_sound_play_wait;

		private AUAnimations _co_anim1;
		private GameObject _co_root1;
		/// <summary>
		/// Resting local position of the first co root. During the phase-1 slide it is scaled by
		/// the animation's local scale and offset against the slide value.
		/// </summary>
		private Vector3 _co_init_pos1 = new Vector3(-186, 31, 0);
		private AUAnimations _co_anim2;
		private GameObject _co_root2;
		private Vector3 _co_init_pos2 = new Vector3(-162.5f, 13.5f, 0);
		public Material _water_effect_material;
		public Texture2D _water_effect_init_height_map;
		public Texture2D _water_effect_mask_texture;
		public AudioClip _water_drip_audioclip;
		public AudioClip _water_drag_audioclip;
		// left water effect info
		private AUWaterEffect _water_effect_left_page;
		private RenderTexture _left_page_rendertexture;
		private GameObject _left_page_camera;
		// right water effect info
		private AUWaterEffect _water_effect_right_page;
		private RenderTexture _right_page_rendertexture;
		private GameObject _right_page_camera;

		private Color[] _mask_data;

		private BoidSimulator _boid_simulator;
		private GameObject _school_fish_root;
		/// <summary>
		/// The four big fish are hidden until phase 1, then shown one at a time by PlayBigFishes.
		/// </summary>
		private List<AUAnimations> _big_fishes = new List<AUAnimations>();
		/// <summary>
		/// Filled by loader callbacks in completion order, which need not match prefab_names order.
		/// </summary>
		private List<Object> _schoolfish_prefabs = new List<Object>();

		#region init
		private void Awake(){
			_coroutine_manager = new CoroutineManager(this);
			_text_sprite = GameObject.Find("_01_pg09_leftpage_bg").GetComponent<AUSprite>();
			_text_audiosource = GameObject.Find("_pg09_text_read").GetComponent<AudioSource>();
			_ambient_audiosource = GetComponent<AudioSource>();

			_co_anim1 = GameObject.Find("_02_pg09_co_anim1").GetComponent<AUAnimations>();
			// Idle loop over frames 0 to 18 at 20 fps; OnBasicAnimEnded restores the same loop
			// when the page returns to phase 0.
			_co_anim1.frameRate = 20;
			_co_anim1.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
			_co_anim1.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
			_co_root1 = GameObject.Find("_02_pg09_co_root1");
			_co_anim2 = GameObject.Find("_02_pg09_co_anim2").GetComponent<AUAnimations>();
			_co_anim2.frameRate = 20;
			_co_anim2.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
			_co_anim2.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
			_co_root2 = GameObject.Find("_02_pg09_co_root2");

			_school_fish_root = GameObject.Find("_10_pg09_schoolfish");

			// pass delegation
			GetComponent<LittleMermaidScene>().languageChangeFunc = new LittleMermaidScene.LanguageChangeFunc(OnLanguageChanged);
			// Applies the current language's text image without requesting audio; narration is
			// requested only after the scene transition ends.
			OnLanguageChanged(PageManager.Instance.languageVersion, false);
			// These callbacks are assigned through the type, so the latest assignment replaces any
			// earlier one.
			LittleMermaidScene.phaseChangeFunc = new LittleMermaidScene.PhaseChangeFunc(OnPhaseChanged);
			LittleMermaidScene.soundChangeFunc = new LittleMermaidScene.SoundChangeFunc(OnSoundChanged);

			_phase_animation.duration = 1.5f;
			// Removing before adding keeps this listener registered only once.
			_phase_animation.RemoveListener(this);
			_phase_animation.AddListener(this);

			// load spawn until active
			_big_fishes.Add(GameObject.Find("_06_pg09_fish1A_right_facing_01").GetComponent<AUAnimations>());
			_big_fishes.Add(GameObject.Find("_07_pg09_fish1A_right_facing_02").GetComponent<AUAnimations>());
			_big_fishes.Add(GameObject.Find("_08_pg09_fish1B_left_facing_01").GetComponent<AUAnimations>());
			_big_fishes.Add(GameObject.Find("_09_pg09_fish1B_left_facing_02").GetComponent<AUAnimations>());
			HideBigFishes();

			// init water effect
			InitWaterEffect();
		
			// load school fish
			string[] prefab_names = {
				"DalviZaLittleMermaid_page09_schoolfish_00_pref",
				"DalviZaLittleMermaid_page09_schoolfish_01_pref",
				"DalviZaLittleMermaid_page09_schoolfish_02_pref",
				"DalviZaLittleMermaid_page09_schoolfish_03_pref"
			};

			for (int i = 0; i < prefab_names.Length; i++)
			{
				// Once all four prefabs have arrived, the count check starts InitSchoolFish. For
				// example, the third callback sees Count 3 and does nothing, and the fourth sees 4
				// and starts it. If a load never calls back, _boid_simulator stays null, which
				// Update and DisturbWater check for.
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, prefab_names[i], 
				delegate(Object val) {
				
					_schoolfish_prefabs.Add(val);
					if (_schoolfish_prefabs.Count == prefab_names.Length)
					{
						StartCoroutine(InitSchoolFish());
					}
				
				});
			}		
		}

		private IEnumerator InitSchoolFish()
		{
			// Waits one frame, so the simulator is built from this component's coroutine rather
			// than inside the loader callback.
			yield return null;
			// The 768 by 1024 area matches each page's render texture size.
			_boid_simulator = new BoidSimulator(_school_fish_root, new Vector2(768, 1024), _schoolfish_prefabs, 8, true, false);
		}

		private void InitWaterEffect () {
			// init left page water effect
			_left_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
			_left_page_rendertexture.Create();
			_left_page_camera =  GameObject.Find("_04_pg09_leftpage_camera");
			// The page camera renders into this texture; an aspect of 3/4 matches 768/1024.
			_left_page_camera.camera.targetTexture = _left_page_rendertexture;
			_left_page_camera.camera.aspect = 3f / 4f;
			GameObject _water_rendering_obj = GameObject.Find("_03_pg09_leftpage_watereffect");

			// 파라미터로 흔적 모양을 출력하는 물리값을 변경할 수 있다.
			_water_effect_left_page = new AUWaterEffect(0.15f, 0.1f, 0.5f);
			// effect 를 만들기 위해 사용할 material을 물려준다.
			_water_effect_left_page.effectMaterial = _water_effect_material;
			// 물방울 떨어질때 소리 내리기
			_water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
			// 손가락으로 물 드레깅할 때 소리 내기
			_water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;
			_water_effect_left_page.initParameters (new Vector2(768, 1024), 1.0f, _water_effect_init_height_map, -1.0f);

			GameObject left_page_effect = _water_effect_left_page.effectGameObject;
			left_page_effect.transform.parent = _water_rendering_obj.transform;
			left_page_effect.transform.localPosition = Vector3.zero;
			// Parents the effect object at the origin of the scene's water object and gives it the
			// camera's texture to display.
			left_page_effect.renderer.material.mainTexture = _left_page_rendertexture;

			// Steps the effect once, then pauses it until OnSceneTransitionEnded clears the pause.
			_water_effect_left_page.update(Time.deltaTime);

			_water_effect_left_page.pauseSimulation = true;

			// init right page water effect
			_right_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
			_right_page_rendertexture.Create();
			_right_page_camera =  GameObject.Find("_13_pg09_rightpage_camera");
			_right_page_camera.camera.targetTexture = _right_page_rendertexture;
			_right_page_camera.camera.aspect = 3f / 4f;
			// Reuses the local variable for the right page's water object.
			_water_rendering_obj = GameObject.Find("_12_pg09_rightpage_watereffect");

			// 파라미터로 흔적 모양을 출력하는 물리값을 변경할 수 있다.
			_water_effect_right_page = new AUWaterEffect(0.6f, 0.3f, 0.5f);
			// effect 를 만들기 위해 사용할 material을 물려준다.
			_water_effect_right_page.effectMaterial = _water_effect_material;
			// 물방울 떨어질때 소리 내리기
			_water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
			// 손가락으로 물 드레깅할 때 소리 내기
			_water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;
			_water_effect_right_page.initParameters (new Vector2(768, 1024), 1.0f, _water_effect_init_height_map, -1.0f);
		
			GameObject right_page_effect = _water_effect_right_page.effectGameObject;
			right_page_effect.transform.parent = _water_rendering_obj.transform;
			right_page_effect.transform.localPosition = Vector3.zero;
			right_page_effect.renderer.material.mainTexture = _right_page_rendertexture;

			_water_effect_right_page.update(Time.deltaTime);

			_water_effect_right_page.pauseSimulation = true;
		}

		/// <summary>
		/// Deactivates every big fish. Awake, the end of the slide back to phase 0 and each
		/// PlayBigFishes cycle all call this.
		/// </summary>
		private void HideBigFishes()
		{
			int count = _big_fishes.Count;
			for (int i=0; i<count; i++)
			{
				_big_fishes[i].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Only stops animations and leaves the fish active; the return slide calls this first and
		/// hides the fish when the tween ends.
		/// </summary>
		private void StopBigFishes()
		{
			int count = _big_fishes.Count;
			for (int i=0; i<count; i++)
			{
				_big_fishes[i].StopAllAnims();
			}			
		}

		#endregion
	
		#region destroy
		/// <summary>
		/// Releases both render textures and destroys them, tears down both water effects and the
		/// boid simulator (which may never have been built), then drops references.
		/// </summary>
		private void OnDestroy(){
			// delete rendertexture
			if(_left_page_rendertexture){
				_left_page_rendertexture.Release();
			}
			DestroyImmediate(_left_page_rendertexture);

			if (_right_page_rendertexture) {
				_right_page_rendertexture.Release();
			}
			DestroyImmediate(_right_page_rendertexture);

			// clean Scene
			_water_effect_left_page.tearDown();
			_water_effect_right_page.tearDown();
			_water_effect_left_page = null;
			_water_effect_right_page = null;

			if (_boid_simulator != null)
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

			_co_anim1 = null;
			_co_root1 = null;
			_co_anim2 = null;
			_co_root2 = null;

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
		#endregion

		#region update
		// Use this for initialization
		void Start () {
		}
	
		// Update is called once per frame
		void Update () {
			// During a slide, only the tween advances and neither water effect nor the boids are
			// stepped. Afterwards, only the current phase's effect runs, and boids run only in
			// phase 1.
			if (_phase_animation.isPlaying)
			{
				_phase_animation.Update();
			}
			else if (_phase_index == 0)
			{
				_water_effect_left_page.update(Time.deltaTime);
			}
			else if (_phase_index == 1)
			{
				_water_effect_right_page.update(Time.deltaTime);

				if (_boid_simulator != null)
				{
					_boid_simulator.updateBoid(Time.deltaTime);
				}
			}

			// 음향 책을 넘겨도 이전 흐름을 이어가기 위함.
			if (_ambient_audiosource.isPlaying) {
				_ambient_audiosource.volume += 0.01f;
			} else {
				// After the narration length has elapsed, ambient sound starts quiet and the flag
				// clears. The wait is then re-armed for the next time the flag is set.
				if (_is_text_audio_playing && PageManager.Instance.isAudioOn) {
					_ambient_sound_play_wait -= Time.deltaTime;
					if (_ambient_sound_play_wait <= 0) {
						_ambient_audiosource.volume = 0.01f;
						_ambient_audiosource.Play ();
						_is_text_audio_playing = false;
						_ambient_sound_play_wait = _text_audiosource.clip.length;

					}
				}
			}
		}

		#endregion

		#region touch event
		/// <summary>
		/// Touches are ignored during a slide. Otherwise the touch counts as user activity and
		/// ripples the current phase's water. In phase 1, finger 0 also steers the school: start
		/// gathers the fish, motion moves them and end releases them.
		/// </summary>
		private void DisturbWater(Vector2 pos, int finger_id, AUVisualEffect.TouchType type)
		{
			if (_phase_animation.isPlaying)
			{
				return;
			}

			PageManager.Instance.OnUserActivity();
			if (_phase_index == 0)
			{
				_water_effect_left_page.disturb( pos , type);
			}
			else if (_phase_index == 1)
			{
				_water_effect_right_page.disturb(pos , type);

				if (finger_id == 0 && _boid_simulator != null)
				{
					if (type == AUVisualEffect.TouchType.TOUCH_START)
					{
						_boid_simulator.gatherFishes(pos);				
					}
					else if (type == AUVisualEffect.TouchType.TOUCH_MOTION)
					{
						_boid_simulator.moveFishes(pos);					
					}
					else if (type == AUVisualEffect.TouchType.TOUCH_END)
					{
						_boid_simulator.fishTouchEnd();
					}
				}
			}
		}

		/// <summary>
		/// Began, Moved and Ended map onto the three TouchType values. Canceled touches are not
		/// forwarded, so they never send a TOUCH_END to the boids.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_START);
			return false;
		}
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_MOTION);
			return false;
		}
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_END);
			return false;
		}
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		}
		#endregion

		#region AURootScene Delegation
		/// <summary>
		/// Stops ambient sound and sets the text image for English or Chinese; any other language
		/// keeps the current image. With set_audio, PageManager loads narration. The callback arms
		/// the ambient countdown to the clip length and, if audio is off, switches straight to
		/// ambient.
		/// </summary>
		public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
			// stop audio
			_ambient_audiosource.Stop();

			// set text and audio
			if (language == PageManager.LanguageVersion.ENGLISH) {
				_text_sprite.SetImage("page09_text");
			} else if (language == PageManager.LanguageVersion.CHINESE) {
				_text_sprite.SetImage("page09_text_chn");
			}
			if (set_audio) {
				PageManager.Instance.SetAudio(_coroutine_manager, PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page09"), _text_audiosource, delegate(Object val) {
					_ambient_sound_play_wait = _text_audiosource.clip.length;
					_is_text_audio_playing = true; 
					if(PageManager.Instance.isAudioOn == false){
						StartPlayAmbientSound();
					}
				});
			} 
		}

		public void OnPhaseChanged(int phase_index) {
			// Background is looked up on every call, and old tween targets are cleared so only
			// this slide's setter runs.
			_scene_root = GameObject.Find ("Background");
			_phase_animation.RemoveAllTargets();

			if (phase_index == 1) {
				// The co roots move opposite to the background, so they hold their screen position
				// while it slides. For example, at val.x = -384, co root1 gets x = 384 + (-186 ×
				// scale x).
				_phase_animation.AddTarget(
					delegate(Vector3 val){
					_scene_root.transform.localPosition = val;
	                _co_root1.transform.localPosition = (-val) + new Vector3(_co_init_pos1.x * _co_anim1.transform.localScale.x, _co_init_pos1.y * _co_anim1.transform.localScale.y, 1);
	                _co_root2.transform.localPosition = (-val) + new Vector3(_co_init_pos2.x * _co_anim2.transform.localScale.x, _co_init_pos2.y * _co_anim2.transform.localScale.y, 1);
					}
				);
				
				this._phase_index = phase_index;
				_phase_animation.fromValue = new Vector3(0, 0, _scene_root.transform.localPosition.z);
				// Slides exactly one page width, from x 0 to -768, keeping the background's
				// current z.
				_phase_animation.toValue = new Vector3(-768 , 0, _scene_root.transform.localPosition.z);
				_phase_animation.Play(true);
				
                // Plays co frames from 18 onward once, at 30 fps instead of the idle 20.
                _co_anim1.frameRate = 30;
				_co_anim1.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 18, -1);
				_co_anim1.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 18, -1);
                _co_anim2.frameRate = 30;
				_co_anim2.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 18, -1);
				_co_anim2.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 18, -1);
			} else if (phase_index == 0) {
				// Big fish stop at once here but are hidden only when the tween ends. The return
				// slide moves only the background, not the co roots.
				StopBigFishes();

				_phase_animation.AddTarget(
				delegate(Vector3 val){
					_scene_root.transform.localPosition = val;
				}
				);
				
				this._phase_index = phase_index;
				_phase_animation.fromValue = new Vector3(-768, 0, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(0 , 0, _scene_root.transform.localPosition.z);
				_phase_animation.Play(true);
			}
		}

		/// <summary>
		/// Pauses narration and starts ambient sound at 0.01, which Update ramps up. Clearing the
		/// flag keeps the countdown from starting it again.
		/// </summary>
		private void StartPlayAmbientSound(){
			_text_audiosource.Pause();
			_ambient_audiosource.volume = 0.01f;
			_ambient_audiosource.Play();
			_is_text_audio_playing = false;
		}
		/// <summary>
		/// Turning sound on resumes narration, pauses ambient sound and re-arms the flag. The
		/// remaining wait is not reset, so the countdown continues from where it stopped.
		/// </summary>
		public void OnSoundChanged(bool on) {
			if (on) {
				_text_audiosource.Play();
				_ambient_audiosource.Pause();
				_is_text_audio_playing = true;
			} else {
				if (_is_text_audio_playing) {
					StartPlayAmbientSound();
				}
			}
		}
		#endregion

		#region animation delegation.

		/// <summary>
		/// Reacts only to the phase tween. Back in phase 0, it hides the fish, shows the left-page
		/// buttons and restores the co idle loop. In phase 1, it shows the right-page buttons,
		/// resets the co fish and starts the big-fish cycle.
		/// </summary>
		public void OnBasicAnimEnded(AUBasicAnim anim){
			if (anim == _phase_animation) {
				if(_phase_index == 0){
					HideBigFishes();
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
	            	DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
	                _co_anim1.frameRate = 20;
					_co_anim1.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
					_co_anim1.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
	                _co_anim2.frameRate = 20;
					_co_anim2.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
					_co_anim2.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
	            }else if(_phase_index == 1){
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
			// Waits 2 to 4 seconds, then shows one random fish if still in phase 1. The integer
			// Random.Range excludes its maximum, so with four fish the index is 0 to 3.
			float delay = Random.Range(2f, 4f);
			yield return new WaitForSeconds(delay);

			if (_phase_index == 1)
			{
				int cur_fish_index = Random.Range(0, _big_fishes.Count);
				_big_fishes[cur_fish_index].gameObject.SetActive(true);
				_big_fishes[cur_fish_index].PlayDefault(AUAnimations.AnimationType.Once);				
			}
		}
		/// <summary>
		/// After 1.5 seconds, plays transform frames 17 to 18 once. After the end of the frame, it
		/// returns both co roots to their initial x and y, keeping z, which removes the slide
		/// offset.
		/// </summary>
		private IEnumerator ResetCoFish()
		{
			yield return new WaitForSeconds(1.5f);
			_co_anim1.StopTransformAnim();
			_co_anim1.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 17, 18);
			_co_anim2.StopTransformAnim();
			_co_anim2.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 17, 18);
			yield return new WaitForEndOfFrame();
			_co_root1.transform.localPosition = new Vector3(_co_init_pos1.x, _co_init_pos1.y, _co_root1.transform.localPosition.z);
			_co_root2.transform.localPosition = new Vector3(_co_init_pos2.x, _co_init_pos2.y, _co_root2.transform.localPosition.z);
		}

		/// <summary>
		/// When a big fish whose name contains "_pg09_fish1" finishes in phase 1, another cycle
		/// starts, so one fish at a time keeps appearing.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim){
			if (anim.name.Contains("_pg09_fish1") && _phase_index == 1)
			{
				StartCoroutine(PlayBigFishes());				
			}
		}
		#endregion

		#region scene delegation
		/// <summary>
		/// Resumes both simulations and requests narration for the current language.
		/// </summary>
		public void OnSceneTransitionEnded(AUScene scene) {
			_water_effect_left_page.pauseSimulation = false;
			_water_effect_right_page.pauseSimulation = false;
			OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}
		/// <summary>
		/// Stops both audio sources and pauses both simulations before the scene changes.
		/// </summary>
		public void OnSceneWillChange(AUScene scene) {
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();
			_water_effect_left_page.pauseSimulation = true;
			_water_effect_right_page.pauseSimulation = true;
		}

		#endregion
		
	}
}
