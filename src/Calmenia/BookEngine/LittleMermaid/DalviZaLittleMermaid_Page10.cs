/*
 * Drives a two-half book page where the scene slides between a left and a right half, each half
 * carrying its own touch-driven water ripple drawn from a camera into a render texture. Awake
 * connects the page's language, phase and sound callbacks to LittleMermaidScene and builds both
 * effects paused. OnSceneTransitionEnded unpauses them and queues narration, and OnSceneWillChange
 * stops audio and pauses them again. While the slide animation runs, Update advances only that
 * animation and touches are ignored. Otherwise only the current half's effect steps and takes
 * touches. Narration and ambient sound share flags: ambient starts once a wait equal to the
 * narration clip length has run down, or at once when audio is off.
 */
using UnityEngine;
using System;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Page10 : MonoBehaviour, AUBasicAnimListener, AUSceneListener, AUTouchListener
	{
		private CoroutineManager _coroutine_manager = null;
		
		/// <summary>
		/// Tweens the Background root's local position when the phase changes; OnPhaseChanged
		/// replaces its targets on each call.
		/// </summary>
		private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();
		private AUSprite _text_sprite = null;
		
		private AudioSource _text_audiosource = null;
		private AudioSource _ambient_audiosource = null;
		
		private GameObject _scene_root = null;
		/// <summary>
		/// 0 shows the left half and 1 the right; Update and DisturbWater use it to pick the one
		/// effect that steps and takes touches.
		/// </summary>
		private int _phase_index;
		
		private bool _is_text_audio_playing = false;
		/// <summary>
		/// Seconds left before ambient sound starts; Update counts it down only while narration is
		/// flagged as playing and audio is on.
		/// </summary>
		private float _ambient_sound_play_wait = 0.0f;
		
		private AUAnimations _co_anim = null;
		private GameObject _co_root = null;
		/// <summary>
		/// Local x and y the co root snaps to when the slide to the right half ends; during the
		/// slide they are multiplied by the co animation's scale.
		/// </summary>
		private Vector3 _co_init_pos = new Vector3(-87.0f, 57.0f, 0.0f);

		public Material _water_effect_material = null;
		public Texture2D _water_effect_init_height_map = null;
		public Texture2D _water_effect_mask_texture = null;
		public AudioClip _water_drip_audioclip = null;
		public AudioClip _water_drag_audioclip = null;
		
		private AUWaterEffect _water_effect_left_page = null;
		private AUWaterEffect _water_effect_right_page = null;
		
		private RenderTexture _left_page_rendertexture = null;
		private GameObject _left_page_camera = null;
		private RenderTexture _right_page_rendertexture = null;
		private GameObject _right_page_camera = null;
		private Color[] _mask_data = null;

		// Use this for initialization
		void Awake ()
		{
			_coroutine_manager = new CoroutineManager(this);
			
			_text_sprite = GameObject.Find("_01_pg10_leftpage_bg").GetComponent<AUSprite>();
			_text_audiosource = GameObject.Find("_pg10_text_read").GetComponent<AudioSource>();
			// The ambient source is the AudioSource on this page's own object, not a separate one.
			_ambient_audiosource = GetComponent<AudioSource>();
			
			_co_anim = GameObject.Find("_02_pg10_co_anim").GetComponent<AUAnimations>();
			_co_anim.frameRate = 20;
			// OnBasicAnimEnded repeats this same loop setup (frame rate 20, arguments 0 and 26)
			// when the page returns to phase 0.
			_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 26);
			_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 26);
			_co_root = GameObject.Find("_02_pg10_co_root");
			
			LittleMermaidScene scene = GetComponent<LittleMermaidScene>();
			scene.languageChangeFunc = OnLanguageChanged;
			// set_audio is false here so only the text image is chosen; narration is requested
			// later, from OnSceneTransitionEnded.
			OnLanguageChanged(PageManager.Instance.languageVersion, false);
			
			// These two callbacks are static on LittleMermaidScene, so each assignment replaces
			// whatever page set them before.
			LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;
			LittleMermaidScene.soundChangeFunc = OnSoundChanged;
		
			_phase_animation.duration = 2.5f;
			_phase_animation.RemoveListener(this);
			_phase_animation.AddListener(this);
			
			InitWaterEffect();
		}
		
		/// <summary>
		/// Builds both halves the same way, differing only in constructor arguments. Each page
		/// camera renders into its own 768x1024 texture, and that texture becomes the main texture
		/// of the effect object parented under the half's watereffect node. The camera aspect
		/// 768/1024 = 0.75 matches the texture.
		/// </summary>
		private void InitWaterEffect() {
			int rtex_width = 768;
			int rtex_height = 1024;
			
			// Left Page
			_left_page_rendertexture = new RenderTexture(rtex_width, rtex_height, 0, PageManager.Instance.effectRenderTextureFormat);
			_left_page_rendertexture.Create();
			
			_left_page_camera = GameObject.Find("_04_pg10_leftpage_camera");
			_left_page_camera.camera.targetTexture = _left_page_rendertexture;
			_left_page_camera.camera.aspect = (float)rtex_width / (float)rtex_height;
			
			GameObject left_page_water_effect_parent = GameObject.Find("_03_pg10_leftpage_watereffect");
			_water_effect_left_page = new AUWaterEffect(0.15f, 0.1f, 0.5f);
			_water_effect_left_page.effectMaterial = _water_effect_material;
			_water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
			_water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;
			_water_effect_left_page.initParameters(new Vector2(rtex_width, rtex_height), 1.0f, _water_effect_init_height_map, -1.0f);
			
			GameObject left_page_effect_go = _water_effect_left_page.effectGameObject;
			left_page_effect_go.transform.parent = left_page_water_effect_parent.transform;
			left_page_effect_go.transform.localPosition = Vector3.zero;
			left_page_effect_go.renderer.material.mainTexture = _left_page_rendertexture;
			// Steps each effect once and then pauses it; simulation resumes only in
			// OnSceneTransitionEnded.
			_water_effect_left_page.update(Time.deltaTime);
			_water_effect_left_page.pauseSimulation = true;
			
			
			// Right Page
			_right_page_rendertexture = new RenderTexture(rtex_width, rtex_height, 0, PageManager.Instance.effectRenderTextureFormat);
			_right_page_rendertexture.Create();
			
			_right_page_camera = GameObject.Find("_13_pg10_rightpage_camera");
			_right_page_camera.camera.targetTexture = _right_page_rendertexture;
			_right_page_camera.camera.aspect = (float)rtex_width / (float)rtex_height;
			
			GameObject right_page_water_effect_parent = GameObject.Find("_12_pg10_rightpage_watereffect");
			_water_effect_right_page = new AUWaterEffect(0.6f, 0.3f, 0.5f);
			_water_effect_right_page.effectMaterial = _water_effect_material;
			_water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
			_water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;
			_water_effect_right_page.initParameters(new Vector2(rtex_width, rtex_height), 1.0f, _water_effect_init_height_map, -1.0f);
			
			GameObject right_page_effect_go = _water_effect_right_page.effectGameObject;
			right_page_effect_go.transform.parent = right_page_water_effect_parent.transform;
			right_page_effect_go.transform.localPosition = Vector3.zero;
			right_page_effect_go.renderer.material.mainTexture = _right_page_rendertexture;
			_water_effect_right_page.update(Time.deltaTime);
			_water_effect_right_page.pauseSimulation = true;
		}
		
		/// <summary>
		/// Releases each render texture's GPU memory before destroying it, tears down both effects,
		/// then drops references. The implicit bool check skips Release when the texture was never
		/// created.
		/// </summary>
		void OnDestroy() {
			
			if(_left_page_rendertexture) {
				_left_page_rendertexture.Release();
			}
			DestroyImmediate(_left_page_rendertexture);
			
			if(_right_page_rendertexture) {
				_right_page_rendertexture.Release();
			}
			DestroyImmediate(_right_page_rendertexture);
			
			_water_effect_left_page.tearDown();
			_water_effect_right_page.tearDown();
			
			// Null all variables
			_water_effect_left_page = null;
			_water_effect_right_page = null;
			
			_coroutine_manager		= null;
			_text_sprite			= null;
			_text_audiosource		= null;
			_ambient_audiosource	= null;
			_scene_root				= null;
			_phase_animation		= null;
			_co_anim				= null;
			_co_root				= null;
			
			_water_effect_material			= null;
			_water_effect_init_height_map	= null;
			_water_effect_mask_texture		= null;
			_water_drip_audioclip			= null;
			_water_drag_audioclip			= null;
			
			_left_page_camera				= null;
			_right_page_camera				= null;
		}

		void Start ()
		{
		}
		
		/// <summary>
		/// Volume grows by 0.01 per frame while ambient plays, so from the 0.01 start it reaches
		/// Unity's 1.0 limit after 99 frames. For a 12 s narration clip, the wait starts at 12. It
		/// drops by each frame's deltaTime. Once it reaches 0 or below, ambient starts, the
		/// narration flag clears, and the wait is reset to 12.
		/// </summary>
		void Update() {
			if( _phase_animation.isPlaying) {
				_phase_animation.Update();
			}
			else {
				if(_phase_index == 0) {
					_water_effect_left_page.update(Time.deltaTime);
				}
				else if(_phase_index == 1) {
					_water_effect_right_page.update(Time.deltaTime);
				}
			}
			
			if(_ambient_audiosource.isPlaying) {
				_ambient_audiosource.volume += 0.01f;
			}
			else if(_is_text_audio_playing && PageManager.Instance.isAudioOn) {
				_ambient_sound_play_wait -= Time.deltaTime;
				if(_ambient_sound_play_wait <= 0.0f) {
					_ambient_audiosource.volume = 0.01f;
					_ambient_audiosource.Play();
					_is_text_audio_playing = false;
					_ambient_sound_play_wait = _text_audiosource.clip.length;
				}
			}
		}
		
		/// <summary>
		/// Touches during the slide are dropped. Otherwise the touch counts as user activity and
		/// ripples only the effect of the half now shown.
		/// </summary>
		private void DisturbWater(Vector2 pos, AUVisualEffect.TouchType type) {
			if(_phase_animation.isPlaying) {
				return;
			}
			
			PageManager.Instance.OnUserActivity();
			if(_phase_index == 0) {
				_water_effect_left_page.disturb(pos, type, null, 0, 0);
			}
			else if(_phase_index == 1) {
				_water_effect_right_page.disturb(pos, type, null, 0, 0);
			}
		}
		
		// AUTouchListener
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			DisturbWater(evt.pos, AUVisualEffect.TouchType.TOUCH_START);
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			DisturbWater(evt.pos, AUVisualEffect.TouchType.TOUCH_MOTION);
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			DisturbWater(evt.pos, AUVisualEffect.TouchType.TOUCH_END);
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		}
		
		// AUSceneListener
		public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
			_ambient_audiosource.Stop();
			
			switch(language) {
				case PageManager.LanguageVersion.KOREAN:
					_text_sprite.SetImage("page10_text");
					break;
				case PageManager.LanguageVersion.CHINESE:
					_text_sprite.SetImage("page10_text_chn");
					break;
			}
			
			if(set_audio) {
				PageManager.Instance.SetAudio(_coroutine_manager,
					PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page10"), _text_audiosource,
					(UnityEngine.Object val) => {
						_ambient_sound_play_wait = _text_audiosource.clip.length;
						_is_text_audio_playing = true;
						if(!PageManager.Instance.isAudioOn) {
							StartPlayAmbientSound();
						}
					}
				);
			}
		}
		
		// LittleMermaidScene.PhaseChangeFunc
		public void OnPhaseChanged(int phase_index)  {
			// Background is looked up again on each call.
			_scene_root = GameObject.Find("Background");
			
			// Clearing first leaves only this direction's delegate driving the tween.
			_phase_animation.RemoveAllTargets();
			if( phase_index == 1 ) {  // Page 1 -> Page 2
				_phase_animation.AddTarget(delegate(Vector3 val) {
					_scene_root.transform.localPosition = val;
					_co_root.transform.localPosition = -val + new Vector3(_co_init_pos.x * _co_anim.transform.localScale.x, _co_init_pos.y * _co_anim.transform.localScale.y, 1.0f);
				});
				_phase_index = phase_index;
				
				_phase_animation.fromValue = new Vector3(0.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(-768.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.Play(true);
				
				// The co animation plays once onward from 26 at frame rate 30 while the page
				// slides right.
				_co_anim.frameRate = 30.0f;
				_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 26, -1);
				_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 26, -1);
			}
			else if( phase_index == 0 ) {  // Page 2 -> Page 1
				_phase_animation.AddTarget(delegate(Vector3 val) {
					_scene_root.transform.localPosition = val;
				});
				_phase_index = phase_index;
				
				_phase_animation.fromValue = new Vector3(-768.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(0.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.Play(true);
			}
		}
		
		/// <summary>
		/// Narration is paused rather than stopped so OnSoundChanged(true) can resume it. Ambient
		/// restarts at 0.01 and Update fades it up.
		/// </summary>
		private void StartPlayAmbientSound() {
			_text_audiosource.Pause();
			_ambient_audiosource.volume = 0.01f;
			_ambient_audiosource.Play();
			_is_text_audio_playing = false;
		}
		
		/// <summary>
		/// Turning sound off switches to ambient only if narration is flagged as playing. Turning
		/// it on resumes narration, pauses ambient and sets the flag so Update's countdown
		/// continues from its remaining value.
		/// </summary>
		public void OnSoundChanged(bool on) {
			if(!on) {
				if(_is_text_audio_playing) {
					StartPlayAmbientSound();
				}
			}
			else {
				_text_audiosource.Play();
				_ambient_audiosource.Pause();
				_is_text_audio_playing = true;
			}
		}
		
		// AUBasicAnimListener
		public void OnBasicAnimEnded(AUBasicAnim anim) {
			if(anim == _phase_animation) {
				if(_phase_index == 0) {
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();

					_co_anim.frameRate = 20;
					_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 26);
					_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 26);
				}
				else if(_phase_index == 1) {
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
					_co_anim.StopTransformAnim();
					_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 25, 26);
					_co_root.transform.localPosition = new Vector3(_co_init_pos.x, _co_init_pos.y, _co_root.transform.localPosition.z);
				}
			}
		}
		
		/// <summary>
		/// Runs once the page has fully arrived: both effects resume and narration is requested.
		/// </summary>
		public void OnSceneTransitionEnded(AUScene scene) {
			_water_effect_left_page.pauseSimulation = false;
			_water_effect_right_page.pauseSimulation = false;
			OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}
		
		/// <summary>
		/// Silences both sources and freezes both effects before the page is left.
		/// </summary>
		public void OnSceneWillChange(AUScene scene) {
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();
			_water_effect_left_page.pauseSimulation = true;
			_water_effect_right_page.pauseSimulation = true;
		}
	}
}
