/*
 * Drives a two-half book page where the scene slides from a left half to a right half. Only the
 * right half carries an effect: smoke drawn from a camera into a render texture, fed continuously
 * by fixed generators and stirred by touches through a mask. Awake connects language, phase and
 * sound callbacks to LittleMermaidScene and builds the smoke effect paused. OnSceneTransitionEnded
 * unpauses it and queues narration; OnSceneWillChange undoes both. Update advances the slide while
 * it runs, and otherwise steps the smoke only in phase 1. It also runs the same
 * narration-then-ambient countdown as Page10.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Page11 : MonoBehaviour, AUBasicAnimListener, AUSceneListener, AUTouchListener
	{
		private CoroutineManager _coroutine_manager = null;
		
		private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();
		private AUSprite _text_sprite = null;
		
		private AudioSource _text_audiosource = null;
		private AudioSource _ambient_audiosource = null;
		
		private GameObject _scene_root = null;
		/// <summary>
		/// 0 shows the left half and 1 the right; the smoke steps and reacts to touches only at 1.
		/// </summary>
		private int _phase_index;
		
		private bool _is_text_audio_playing = false;
		/// <summary>
		/// Seconds left before ambient starts; counted down in Update only while narration is
		/// flagged as playing and audio is on.
		/// </summary>
		private float _ambient_sound_play_wait = 0.0f;
		
		private AUAnimations _co_anim = null;
		private GameObject _co_root = null;
		/// <summary>
		/// Local x and y the co root snaps to after the slide right; during the slide they are
		/// multiplied by the co animation's scale.
		/// </summary>
		private Vector3 _co_init_pos = new Vector3(-83.0f, 76.0f, 0.0f);

		public Material _smoke_effect_material = null;
		public Texture2D _smoke_effect_init_map = null;
		public Texture2D _smoke_effect_mask_texture = null;
		
		private RenderTexture _right_page_rendertexture = null;
		private GameObject _right_page_camera = null;
		private Color[] _mask_data = null;
		
		private AUSmokeEffect _smoke_effect = null;

		// Use this for initialization
		void Awake ()
		{
			_coroutine_manager = new CoroutineManager(this);
			
			_text_sprite = GameObject.Find("_01_pg11_leftpage_bg").GetComponent<AUSprite>();
			_text_audiosource = GameObject.Find("_pg11_text_read").GetComponent<AudioSource>();
			_ambient_audiosource = GetComponent<AudioSource>();
			
			_co_anim = GameObject.Find("_02_pg11_co_anim").GetComponent<AUAnimations>();
			_co_anim.frameRate = 25;
			// OnBasicAnimEnded repeats this loop setup (frame rate 25, arguments 0 and 24) when
			// the page returns to phase 0.
			_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 24);
			_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 24);
			_co_root = GameObject.Find("_02_pg11_co_root");
			
			LittleMermaidScene scene = GetComponent<LittleMermaidScene>();
			scene.languageChangeFunc = OnLanguageChanged;
			// set_audio false sets only the text image; narration is requested from
			// OnSceneTransitionEnded.
			OnLanguageChanged(PageManager.Instance.languageVersion, false);
			
			// Static callbacks, so this page replaces any page that assigned them earlier.
			LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;
			LittleMermaidScene.soundChangeFunc = OnSoundChanged;
			
			_phase_animation.duration = 1.5f;
			_phase_animation.RemoveListener(this);
			_phase_animation.AddListener(this);
			
			InitSmokeEffect();
		}
		
		/// <summary>
		/// Sets up the right-half camera to render into a 768x1024 texture with aspect 0.75. It
		/// creates the smoke effect, passing 0.75 as the second initParameters argument where
		/// Page10's water effects pass 1.0. It then parents the effect object under the smokeeffect
		/// node with the camera texture as its main texture.
		/// </summary>
		private void InitSmokeEffect() {
			int rtex_width = 768;
			int rtex_height = 1024;
			
			// Right Page
			_right_page_rendertexture = new RenderTexture(rtex_width, rtex_height, 0, PageManager.Instance.effectRenderTextureFormat);
			_right_page_rendertexture.Create();
			
			_right_page_camera = GameObject.Find("_13_pg11_rightpage_camera");
			_right_page_camera.camera.targetTexture = _right_page_rendertexture;
			_right_page_camera.camera.aspect = (float)rtex_width / (float)rtex_height;
			
			GameObject right_page_water_effect_parent = GameObject.Find("_12_pg11_rightpage_smokeeffect");
			_smoke_effect = new AUSmokeEffect(1.0f, 0.5f, 1.0f);
			_smoke_effect.effectMaterial = _smoke_effect_material;
			_smoke_effect.initParameters(new Vector2(rtex_width, rtex_height), (float)rtex_width / (float)rtex_height, _smoke_effect_init_map, -1.0f);
			
			// auto generator
			List<AUVisualEffect.EffectAutoGenerator> generators = new List<AUVisualEffect.EffectAutoGenerator>();
			AUVisualEffect.EffectAutoGenerator generator = new AUVisualEffect.EffectAutoGenerator();
			generator.m_pos = new Vector3(620.0f, 20.0f, 0.0f);
			generator.m_interval = 1;
			generators.Add(generator);
			generator = new AUVisualEffect.EffectAutoGenerator();
			generator.m_pos = new Vector3(700.0f, 90.0f, 0.0f);
			generator.m_interval = 1;
			generators.Add(generator);
			generator = new AUVisualEffect.EffectAutoGenerator();
			generator.m_pos = new Vector3(650.0f, 0.0f, 0.0f);
			generator.m_interval = 1;
			generators.Add(generator);
			generator = new AUVisualEffect.EffectAutoGenerator();
			generator.m_pos = new Vector3(730.0f, 0.0f, 0.0f);
			generator.m_interval = 1;
			generators.Add(generator);
			generator = new AUVisualEffect.EffectAutoGenerator();
			generator.m_pos = new Vector3(675.0f, 0.0f, 0.0f);
			generator.m_interval = 1;
			generators.Add(generator);
			generator = new AUVisualEffect.EffectAutoGenerator();
			generator.m_pos = new Vector3(680.0f, 30.0f, 0.0f);
			generator.m_interval = 1;
			generators.Add(generator);
			generator = new AUVisualEffect.EffectAutoGenerator();
			generator.m_pos = new Vector3(752.0f, 200.0f, 0.0f);
			generator.m_interval = 1;
			generators.Add(generator);
			_smoke_effect.setAutoGenerator(generators);

			GameObject right_page_effect_go = _smoke_effect.effectGameObject;
			right_page_effect_go.transform.parent = right_page_water_effect_parent.transform;
			right_page_effect_go.transform.localPosition = Vector3.zero;
			right_page_effect_go.renderer.material.mainTexture = _right_page_rendertexture;

			if(_smoke_effect_mask_texture != null) {
				// The mask goes into the material's _MaskTex slot only when one is assigned.
				right_page_effect_go.renderer.material.SetTexture("_MaskTex", _smoke_effect_mask_texture);
			}
			right_page_effect_go.transform.localPosition = new Vector3(right_page_effect_go.transform.localPosition.x, right_page_effect_go.transform.localPosition.y, 0.0f);
			// Copies the mask pixels once so every DisturbSmoke call passes the array with the
			// mask's width and height.
			_mask_data = _smoke_effect_mask_texture.GetPixels();
			
			// One step, then paused until OnSceneTransitionEnded.
			_smoke_effect.update(Time.deltaTime);
			_smoke_effect.pauseSimulation = true;
		}
		
		/// <summary>
		/// Releases the render texture before destroying it, tears down the smoke effect, then
		/// drops references including the cached mask pixels.
		/// </summary>
		void OnDestroy() {
			
			if(_right_page_rendertexture) {
				_right_page_rendertexture.Release();
			}
			DestroyImmediate(_right_page_rendertexture);

			_smoke_effect.tearDown();
			
			_smoke_effect = null;
			_mask_data = null;
			
			// Null all variables
			_coroutine_manager		= null;
			_text_sprite			= null;
			_text_audiosource		= null;
			_ambient_audiosource	= null;
			_scene_root				= null;
			_phase_animation		= null;
			_co_anim				= null;
			_co_root				= null;
			
			_smoke_effect_material			= null;
			_smoke_effect_init_map			= null;
			_smoke_effect_mask_texture		= null;
			
			_right_page_camera				= null;
		}

		void Start ()
		{
		}
		
		/// <summary>
		/// Ambient volume rises 0.01 per frame, reaching Unity's 1.0 limit after 99 frames. The
		/// wait resets to the clip length each time ambient starts.
		/// </summary>
		void Update() {
			if( _phase_animation.isPlaying) {
				_phase_animation.Update();
			}
			else {
				if(_phase_index == 1) {
					_smoke_effect.update(Time.deltaTime);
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
		/// Dropped during the slide. Otherwise the touch counts as user activity, and the smoke is
		/// stirred only in phase 1 through the cached mask.
		/// </summary>
		private void DisturbSmoke(Vector2 pos) {
			if(_phase_animation.isPlaying) {
				return;
			}
			
			PageManager.Instance.OnUserActivity();
			if(_phase_index == 1) {
				_smoke_effect.disturb(pos, _mask_data, _smoke_effect_mask_texture.width, _smoke_effect_mask_texture.height);
			}
		}
		
		// AUTouchListener
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			DisturbSmoke(evt.pos);
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			DisturbSmoke(evt.pos);
			return false;
		}
		
		/// <summary>
		/// Lifting a finger adds no smoke; only began and moved touches do.
		/// </summary>
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		}
		
		// AUSceneListener
		public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
			_ambient_audiosource.Stop();
			
			switch(language) {
				case PageManager.LanguageVersion.KOREAN:
					_text_sprite.SetImage("page11_text");
					break;
				case PageManager.LanguageVersion.CHINESE:
					_text_sprite.SetImage("page11_text_chn");
					break;
			}
			
			if(set_audio) {
				PageManager.Instance.SetAudio(_coroutine_manager,
					PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page11"), _text_audiosource,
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
			_scene_root = GameObject.Find("Background");
			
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
				
				// During the slide right, the co plays once onward from 25 at frame rate 50.
				_co_anim.frameRate = 50;
				_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 25, -1);
				_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 25, -1);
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
		/// Pauses narration so OnSoundChanged(true) can resume it, and starts ambient at 0.01 for
		/// Update to fade up.
		/// </summary>
		private void StartPlayAmbientSound() {
			_text_audiosource.Pause();
			_ambient_audiosource.volume = 0.01f;
			_ambient_audiosource.Play();
			_is_text_audio_playing = false;
		}
		
		/// <summary>
		/// Off switches to ambient only while narration is flagged as playing. On resumes
		/// narration, pauses ambient and re-arms the countdown flag.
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

					_co_anim.frameRate = 25;
					_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 24);
					_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 24);
				}
				else if(_phase_index == 1) {
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
					_co_anim.StopTransformAnim();
					_co_root.transform.localPosition = new Vector3(_co_init_pos.x, _co_init_pos.y, _co_root.transform.localPosition.z);
					_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 24, 25);
					_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 24, 25);
				}
			}
		}
		
		/// <summary>
		/// The smoke resumes and narration is requested once the page has fully arrived.
		/// </summary>
		public void OnSceneTransitionEnded(AUScene scene) {
			_smoke_effect.pauseSimulation = false;
			
			OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}
		
		/// <summary>
		/// Both sources stop and the smoke freezes before the page is left.
		/// </summary>
		public void OnSceneWillChange(AUScene scene) {
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();
			
			_smoke_effect.pauseSimulation = true;
		}
	}
}
