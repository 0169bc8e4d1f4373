/*
 * Runs one storybook page: it sets the page text image and narration for the current language,
 * slides the "Background" object between a left and a right half when the scene reports a phase
 * change, and moves an animated creature along with the slide. Awake hooks the language, phase and
 * sound callbacks into LittleMermaidScene, and Update advances the slide and starts ambient sound
 * once the narration wait runs out. The phase index, the narration flag and the ambient wait are
 * shared by the sound, language and animation callbacks. Touches are accepted but have no effect.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CsvFx;
using Calmenia;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Page06 : MonoBehaviour, AUBasicAnimListener, AUSceneListener, AUTouchListener
	{
		private CoroutineManager _coroutine_manager = null;
		
		private AUSprite _text_sprite = null;
		private AudioSource _text_audiosource = null;
		private AudioSource _ambient_audiosource = null;

		private GameObject _scene_root = null;

		//sound
		private int _phase_index = 0;
		/// <summary>
		/// True while narration counts as playing; cleared once ambient sound starts.
		/// </summary>
		private bool _is_text_audio_playing = false;
		/// <summary>
		/// Seconds left before ambient sound starts; loaded with the narration clip length.
		/// </summary>
		private float _ambient_sound_play_wait = 0.0f;

		private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();

		private AUAnimations _co_anim = null;
		private GameObject _co_root = null;
		/// <summary>
		/// Rest position of the creature root on the right half; during the slide to phase 1 its x
		/// and y are multiplied by the animation's local scale.
		/// </summary>
		private Vector3 _co_init_pos = new Vector3(-102, 70f, 0f);

		private List<AUAnimations> _big_fishes = new List<AUAnimations>();

		void Awake()
		{
			_coroutine_manager = new CoroutineManager(this);
			
			_text_sprite = GameObject.Find("_01_pg06_leftpage_bg").GetComponent<AUSprite>();
			_text_audiosource = GameObject.Find("_pg06_text_read").GetComponent<AudioSource>();
			_ambient_audiosource = GetComponent<AudioSource>();
			
			_co_anim = GameObject.Find("_02_pg06_co_anim").GetComponent<AUAnimations>();
			// Image and transform tracks both loop frames 0 to 27 as the idle state on the left
			// half.
			_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 27);
			_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 27);
			_co_root = GameObject.Find("_02_pg06_co_root");

			GetComponent<LittleMermaidScene>().languageChangeFunc = OnLanguageChanged;
			OnLanguageChanged(PageManager.Instance.languageVersion, false);

			// These callbacks are static, so the page whose Awake ran last receives phase and
			// sound changes.
			LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;

			LittleMermaidScene.soundChangeFunc = OnSoundChanged;

			_phase_animation.duration = 1.5f;
			_phase_animation.RemoveListener(this);
			_phase_animation.AddListener(this);
		}

		void OnDestroy()
		{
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
		}

		void Start()
		{
		}
		
		void Update()
		{
			if(_phase_animation.isPlaying)
			{
				_phase_animation.Update();
			}
			
			//Ambient sound
			if(_ambient_audiosource.isPlaying)
			{
				// Volume rises by 0.01 each frame, reaching 1 about 99 frames after starting at
				// 0.01.
				_ambient_audiosource.volume += 0.01f;
			}
			else
			{
				if(_is_text_audio_playing && PageManager.Instance.isAudioOn)
				{
					// Example: a 10-second narration clip makes ambient sound start after about 10
					// seconds of audio-on time.
					_ambient_sound_play_wait -= Time.deltaTime;
					if(_ambient_sound_play_wait <= 0.0f)
					{
						_ambient_audiosource.volume = 0.01f;
						_ambient_audiosource.Play();
						
						_is_text_audio_playing = false;
						
						_ambient_sound_play_wait = _text_audiosource.clip.length;
					}
				}
			}
		}

		/// <summary>
		/// None of the touch handlers act on the touch; each returns false.
		/// </summary>
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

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
				_text_sprite.SetImage("page06_text");
			}
			else if(language == PageManager.LanguageVersion.CHINESE)
			{
				_text_sprite.SetImage("page06_text_chn");
			}
			
			// The SetAudio callback starts the ambient countdown from the clip length and, if
			// audio is off, switches straight to ambient sound.
			if(set_audio)
			{
				PageManager.Instance.SetAudio(
						_coroutine_manager,
						PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page06"),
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
				
				_phase_animation.AddTarget(
					delegate(Vector3 val)
					{
						_scene_root.transform.localPosition = val;
					}
				);
				
				_phase_index = phase_index;
				// Phase 0 slides x from -768 to 0 and phase 1 from 0 to -768, keeping the current
				// z; any other index is ignored.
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
						// (-102) = 282.
						_co_root.transform.localPosition = -val + new Vector3(_co_init_pos.x * _co_anim.transform.localScale.x, _co_init_pos.y * _co_anim.transform.localScale.y, 1.0f);
					}
				);
				
				_phase_index = phase_index;
				_phase_animation.fromValue = new Vector3(0.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(-768.0f, 0.0f, _scene_root.transform.localPosition.z);
				_phase_animation.Play();

				// Both tracks leave the idle loop and play once from frame 27.
				_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 27, -1);
				_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 27, -1);
			}
		}

		void StartPlayAmbientSound()
		{
			// Narration pauses and ambient sound restarts at 0.01 volume for Update to raise.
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
		
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if(anim == _phase_animation)
			{
				if(_phase_index == 0)
				{
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
					_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 27);
					_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Loop, 0, 27);
				}
				else if(_phase_index == 1)
				{
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
					// Started with StartCoroutine on this component rather than through the
					// coroutine manager.
					StartCoroutine(ResetCoFish());
				}
			}
		}

		IEnumerator ResetCoFish()
		{
			// The creature reset waits 1.5 seconds after the slide ends.
			yield return new WaitForSeconds(1.5f);

			_co_anim.StopTransformAnim();
			_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 26, 27);
			_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 26, 27);
			// The rest position is set only after the end of the frame in which the frame 26 to 27
			// run began.
			yield return new WaitForEndOfFrame();
			
			_co_root.transform.localPosition = new Vector3(_co_init_pos.x, _co_init_pos.y, _co_root.transform.localPosition.z);
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			// Narration is requested only once the transition has ended.
			OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			// Both sounds stop before the scene changes.
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();
		}
		
	}
}
