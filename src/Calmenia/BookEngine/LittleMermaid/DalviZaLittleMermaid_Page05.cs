/*
 * Runs one storybook page: it sets the page text image and narration for the current language,
 * slides the "Background" object between a left and a right half when the scene reports a phase
 * change, and runs a touch-driven water ripple simulation on whichever half is showing. Awake
 * hooks the callbacks into LittleMermaidScene and builds two water effects, each drawn from its
 * own camera's render texture. Update advances the slide, or else the current half's simulation,
 * and starts ambient sound once the narration wait runs out. The phase index, the narration flag
 * and the ambient wait are shared by the sound, language and animation callbacks, and both
 * simulations stay paused until the scene transition ends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CsvFx;
using Calmenia;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Page05 : MonoBehaviour, AUBasicAnimListener, AUSceneListener, AUTouchListener
	{
		private CoroutineManager _coroutine_manager = null;
		
		private AUSprite _text_sprite = null;
		private AudioSource _text_audiosource = null;
		private AudioSource _ambient_audiosource = null;

		private GameObject _scene_root = null;

		//sound
		private int _phase_index = 0;
		/// <summary>
		/// True while narration counts as playing; set by the SetAudio callback and by
		/// OnSoundChanged(true), and cleared once ambient sound starts.
		/// </summary>
		private bool _is_text_audio_playing = false;
		/// <summary>
		/// Seconds left before ambient sound starts; loaded with the narration clip length and
		/// counted down in Update only while narration is flagged and audio is on.
		/// </summary>
		private float _ambient_sound_play_wait = 0.0f;

		/// <summary>
		/// Slides the scene root between halves; when it ends, OnBasicAnimEnded runs through the
		/// listener added in Awake.
		/// </summary>
		private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();

		private AUAnimations _co_anim = null;
		private GameObject _co_root = null;
		/// <summary>
		/// Rest position of the creature root on the right half; during the slide to phase 1 its x
		/// and y are multiplied by the animation's local scale.
		/// </summary>
		private Vector3 _co_init_pos = new Vector3(-110f, 41f, 0f);

		private List<AUAnimations> _big_fishes = new List<AUAnimations>();
		public Material _water_effect_material;
		public Texture2D _water_effect_init_height_map;
		public Texture2D _water_effect_mask_texture = null;
		public AudioClip _water_drip_audioclip;
		public AudioClip _water_drag_audioclip;
		private AUWaterEffect _water_effect_left_page = null;
		private AUWaterEffect _water_effect_right_page = null;
		private RenderTexture _left_page_rendertexture = null;
		private GameObject _left_page_camera = null;
		private RenderTexture _right_page_rendertexture = null;
		private GameObject _right_page_camera = null;
		/// <summary>
		/// Mask pixels read once, then passed with the mask's width and height to every right-page
		/// disturb call.
		/// </summary>
		private Color[] _mask_data = null;

		void Awake()
		{
			_coroutine_manager = new CoroutineManager(this);
			
			// Scene objects are found by name, so a missing name makes GetComponent throw a
			// NullReferenceException here.
			_text_sprite = GameObject.Find("_01_pg05_leftpage_bg").GetComponent<AUSprite>();
			_text_audiosource = GameObject.Find("_pg05_text_read").GetComponent<AudioSource>();
			_ambient_audiosource = GetComponent<AudioSource>();
			
			_co_anim = GameObject.Find("_02_pg05_co_anim").GetComponent<AUAnimations>();
			// Frames 0 to 44 loop as the idle animation on the left half; the move to the right
			// half plays from frame 44 on.
			_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 44);
			_co_root = GameObject.Find("_02_pg05_co_root");

			GetComponent<LittleMermaidScene>().languageChangeFunc = OnLanguageChanged;
			// Only the text image is set here; narration is requested after the scene transition
			// ends.
			OnLanguageChanged(PageManager.Instance.languageVersion, false);

			// phaseChangeFunc and soundChangeFunc are static, so the page whose Awake ran last
			// receives phase and sound changes.
			LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;

			LittleMermaidScene.soundChangeFunc = OnSoundChanged;
			
			_phase_animation.duration = 2.5f;
			_phase_animation.RemoveListener(this);
			_phase_animation.AddListener(this);

			InitWaterEffect();
		}

		void InitWaterEffect()
		{
			// Each half renders through its own camera into a 768x1024 texture, which matches the
			// 0.75 aspect (768 / 1024) and the size passed to initParameters.
			_left_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
			_left_page_rendertexture.Create();
			_left_page_camera = GameObject.Find("_04_pg05_leftpage_camera");
			_left_page_camera.camera.targetTexture = _left_page_rendertexture;
			_left_page_camera.camera.aspect = 0.75f;

			{
				GameObject _left_watereffect_root = GameObject.Find("_03_pg05_leftpage_watereffect");
				_water_effect_left_page = new AUWaterEffect(0.15f, 0.1f, 0.5f);
				_water_effect_left_page.effectMaterial = _water_effect_material;
				_water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
				_water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;
				_water_effect_left_page.initParameters(new Vector2(768, 1024), 1f, _water_effect_init_height_map);
				GameObject _left_watereffect_root_child = _water_effect_left_page.effectGameObject;
				_left_watereffect_root_child.transform.parent = _left_watereffect_root.transform;
				_left_watereffect_root_child.transform.localPosition = Vector3.zero;
				_left_watereffect_root_child.renderer.material.mainTexture = _left_page_rendertexture;
				// Advanced once and then paused; OnSceneTransitionEnded resumes it.
				_water_effect_left_page.update(Time.deltaTime);
				_water_effect_left_page.pauseSimulation = true;
			}

			_right_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
			_right_page_rendertexture.Create();
			_right_page_camera = GameObject.Find("_13_pg05_rightpage_camera");
			_right_page_camera.camera.targetTexture = _right_page_rendertexture;
			_right_page_camera.camera.aspect = 0.75f;

			{
				GameObject _right_watereffect_root = GameObject.Find("_12_pg05_rightpage_watereffect");
				_water_effect_right_page = new AUWaterEffect(0.7f, 0.3f, 0.7f);
				_water_effect_right_page.effectMaterial = _water_effect_material;
				_water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
				_water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;
				_water_effect_right_page.initParameters(new Vector2(768, 1024), 0.3f, _water_effect_init_height_map);
				GameObject _right_watereffect_root_child = _water_effect_right_page.effectGameObject;
				_right_watereffect_root_child.transform.parent = _right_watereffect_root.transform;
				_right_watereffect_root_child.transform.localPosition = Vector3.zero;
				_right_watereffect_root_child.renderer.material.mainTexture = _right_page_rendertexture;
				// The mask is optional; without it the right page is disturbed with no mask data,
				// here and in DisturbWater.
				if(_water_effect_mask_texture != null)
				{
					_right_watereffect_root_child.renderer.material.SetTexture("_MaskTex", _water_effect_mask_texture);
					_mask_data = _water_effect_mask_texture.GetPixels();
				}
				_water_effect_right_page.update(Time.deltaTime);
				_water_effect_right_page.pauseSimulation = true;
			}
		}

		void OnDestroy()
		{
			// Render textures built with new are released and destroyed here, since destroying
			// this component does not free them.
			if(_left_page_rendertexture)
			{
				_left_page_rendertexture.Release();
			}
			GameObject.DestroyImmediate(_left_page_rendertexture);
			if(_right_page_rendertexture)
			{
				_right_page_rendertexture.Release();
			}
			GameObject.DestroyImmediate(_right_page_rendertexture);

			// tearDown runs without null checks, which assumes InitWaterEffect finished in Awake.
			_water_effect_left_page.tearDown();
			_water_effect_right_page.tearDown();
			_water_effect_left_page = null;
			_water_effect_right_page = null;
			_mask_data = null;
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
		}

		void Start()
		{
		}
		
		void Update()
		{
			// Neither simulation advances while the slide plays; after it, only the half for the
			// current phase is simulated.
			if(_phase_animation.isPlaying)
			{
				_phase_animation.Update();
			}
			else if(_phase_index == 0)
			{
				_water_effect_left_page.update(Time.deltaTime);
			}
			else if(_phase_index == 1)
			{
				_water_effect_right_page.update(Time.deltaTime);
			}



			//Ambient sound
			if(_ambient_audiosource.isPlaying)
			{
				// Volume rises by 0.01 each frame, so from the 0.01 start it reaches 1 after 99
				// frames; AudioSource clamps it there.
				_ambient_audiosource.volume += 0.01f;
			}
			else
			{
				if(_is_text_audio_playing && PageManager.Instance.isAudioOn)
				{
					// Example: a 12-second narration clip sets the wait to 12, so ambient sound
					// starts about 12 seconds of audio-on time after the callback.
					_ambient_sound_play_wait -= Time.deltaTime;
					if(_ambient_sound_play_wait <= 0.0f)
					{
						_ambient_audiosource.volume = 0.01f;
						_ambient_audiosource.Play();
						
						_is_text_audio_playing = false;
						
						// Reloaded here because OnSoundChanged(true) sets the flag again without
						// resetting the wait.
						_ambient_sound_play_wait = _text_audiosource.clip.length;
					}
				}
			}
		}

		void DisturbWater(Vector2 pos, AUVisualEffect.TouchType type)
		{
			// Touches during the slide are dropped and are not reported as user activity.
			if(_phase_animation.isPlaying)
			{
				return;
			}
			
			PageManager.Instance.OnUserActivity();

			// Only the half for the current phase is disturbed; any other phase index only reports
			// activity.
			if(_phase_index == 0)
			{
				_water_effect_left_page.disturb(pos, type);
			}
			else if(_phase_index == 1)
			{
				if(_water_effect_mask_texture != null)
				{
					_water_effect_right_page.disturb(pos, type, _mask_data, _water_effect_mask_texture.width, _water_effect_mask_texture.height);
				}
				else
				{
					_water_effect_right_page.disturb(pos, type);
				}
			}
		}

		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			DisturbWater(evt.pos, AUVisualEffect.TouchType.TOUCH_START);
			return false;
		}

		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			DisturbWater(evt.pos, AUVisualEffect.TouchType.TOUCH_MOTION);
			return false;
		}

		/// <summary>
		/// Only touch begin and move disturb the water; end and cancel do nothing.
		/// </summary>
		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
		}

		public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio)
		{
			// Ambient sound stops on every language change, including the call from Awake.
			_ambient_audiosource.Stop();

			if(language == PageManager.LanguageVersion.ENGLISH)
			{
				_text_sprite.SetImage("page05_text");
			}
			else if(language == PageManager.LanguageVersion.CHINESE)
			{
				_text_sprite.SetImage("page05_text_chn");
			}
			
			// False from Awake and true from OnSceneTransitionEnded; the callback starts the
			// ambient countdown from the clip length and, if audio is off, switches straight to
			// ambient sound.
			if(set_audio)
			{
				PageManager.Instance.SetAudio(
						_coroutine_manager,
						PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page05"),
						_text_audiosource,
						delegate(UnityEngine.Object val)
						{
							_ambient_sound_play_wait = _text_audiosource.clip.length;

							_is_text_audio_playing = true;
							if(!PageManager.Instance.isAudioOn)
							{
								StartPlayAmbientSound();
							}
						}
				);
			}
		}

		public void OnPhaseChanged(int phase_index)
		{
			if(phase_index == 0)
			{
				_scene_root = GameObject.Find("Background");
				_phase_animation.RemoveAllTargets();
				
				// Phase 0 slides x from -768 to 0 and phase 1 from 0 to -768, keeping the current
				// z; any other index is ignored.
				_phase_animation.AddTarget(
					delegate(Vector3 val)
					{
						_scene_root.transform.localPosition = val;
					}
				);
				
				_phase_index = phase_index;
				_phase_animation.fromValue = new Vector3(-768.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(0.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.Play();
			}
			else if(phase_index == 1)
			{
				_scene_root = GameObject.Find("Background");
				_phase_animation.RemoveAllTargets();
				
				_phase_animation.AddTarget(
					delegate(Vector3 val)
					{
						_scene_root.transform.localPosition = val;
						// Example: at val.x = -384 with scale 1, the creature root's x is 384 +
						// (-110) = 274, so it moves opposite to the background.
						_co_root.transform.localPosition = -val + new Vector3(_co_init_pos.x * _co_anim.transform.localScale.x, _co_init_pos.y * _co_anim.transform.localScale.y, 1.0f);
					}
				);
				
				_phase_index = phase_index;
				_phase_animation.fromValue = new Vector3(0.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(-768.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.Play();

				// Image and transform tracks leave the idle loop and play once from frame 44.
				_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 44, -1);
				_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 44, -1);
			}
		}

		void StartPlayAmbientSound()
		{
			// Narration is paused rather than stopped, and ambient sound restarts from a volume of
			// 0.01 that Update then raises.
			_text_audiosource.Pause();
			
			_ambient_audiosource.volume = 0.01f;
			_ambient_audiosource.Play();
			
			_is_text_audio_playing = false;
		}

		public void OnSoundChanged(bool on)
		{
			// Turning sound off while narration is flagged switches to ambient sound; turning it
			// on plays narration and pauses ambient sound.
			if(!on)
			{
				if(_is_text_audio_playing)
				{
					StartPlayAmbientSound();
				}
			}
			else
			{
				_text_audiosource.Play();
				_ambient_audiosource.Pause();
				
				_is_text_audio_playing = true;
			}
		}

		void AddRipple()
		{
			// Called from OnBasicAnimEnded with phase 1, so this ripple goes to the right-page
			// simulation.
			DisturbWater(new Vector2(152.0f, 102.0f), AUVisualEffect.TouchType.TOUCH_END);
		}

		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if(anim == _phase_animation)
			{
				// After the slide, the navigation buttons for the shown half are set up and shown.
				if(_phase_index == 0)
				{
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
					_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 44);
				}
				else if(_phase_index == 1)
				{
					AddRipple();

					DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
					_co_anim.StopTransformAnim();
					// The creature root snaps to its rest position, keeping z, before transform
					// frames 43 to 44 play once.
					_co_root.transform.localPosition = new Vector3(_co_init_pos.x, _co_init_pos.y, _co_root.transform.localPosition.z);
					_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 43, 44);
				}
			}
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			// Both simulations resume, though Update advances only the one for the current phase.
			_water_effect_left_page.pauseSimulation = false;
			_water_effect_right_page.pauseSimulation = false;
			
			OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			// Both sounds stop and both simulations pause before the scene changes.
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();

			_water_effect_left_page.pauseSimulation = true;
			_water_effect_right_page.pauseSimulation = true;
		}
		
	}
}
