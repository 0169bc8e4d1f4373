/*
 * Drives a page split into a left half (phase 0) and a right half (phase 1). Phase changes come in
 * through static callbacks on LittleMermaidScene and start a 2.5 second slide of the scene root,
 * which Update steps each frame. When the slide ends, OnBasicAnimEnded sets up the navigation
 * buttons and switches the frame animation between an idle loop, a one-shot run and a held pose. A
 * cloud simulation is only stepped and disturbed by touch on phase 1 while no slide runs, and it
 * stays paused until the scene transition ends. Narration starts on scene entry, and an ambient
 * source then takes over and fades up.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Page14 : MonoBehaviour,AUBasicAnimListener,AUSceneListener,AUTouchListener
	{
		CoroutineManager		_coroutine_manager;

		AUBasicAnim<Vector3>	_phase_animation = new AUBasicAnim<Vector3>();

		AUSprite				_text_sprite;

		AudioSource		_text_audiosource;
		AudioSource		_ambient_audiosource;

		GameObject		_scene_root;

		/// <summary>
		/// Side currently shown: 0 is the left half and 1 is the right half. It is written only by
		/// OnPhaseChanged, and it gates cloud updates and touches and picks the buttons in
		/// OnBasicAnimEnded.
		/// </summary>
		int				_phase_index;

		/// <summary>
		/// True while narration counts as playing. Update counts down to the ambient sound while
		/// this is set, and OnSoundChanged uses it to decide whether to switch to ambient.
		/// </summary>
		bool			_is_text_audio_playing;

		/// <summary>
		/// Seconds left before ambient sound starts, loaded with the narration clip length.
		/// </summary>
		float			_ambient_sound_play_wait;

		AUAnimations	_co_anim;


		/// <summary>
		/// Resting position of _co_root once the right half is shown; during the slide it is scaled
		/// by the animation's local scale.
		/// </summary>
		Vector3			_co_init_pos    = new Vector3(0.0f,80.0f,0.0f);

		GameObject		_co_root;

		public Material				_cloud_effect_material;
		public Texture2D			_cloud_effect_init_map;
		public Texture2D			_cloud_effect_alpha_texture;

		private CloudEffect			_cloud_effect;


		#region unity functions
		void Awake()
		{
			_coroutine_manager = new CoroutineManager(this);

			_text_sprite = GameObject.Find("_01_pg14_leftpage_bg").GetComponent<AUSprite>();

			_text_audiosource = GameObject.Find("_pg14_text_read").GetComponent<AudioSource>();

			_ambient_audiosource = GetComponent<AudioSource>();

			// ani

			_co_anim = GameObject.Find("_02_pg14_co_anim").GetComponent<AUAnimations>();

			// Idle state for the left half: frames 0 to 31 looping at 30 fps, the same setup
			// OnBasicAnimEnded restores for phase 0.
			_co_anim.frameRate = 30;

			{
				_co_anim.PlayImageAnimAt(0,AUAnimations.AnimationType.Loop,0,31);
				_co_anim.PlayTransformAnimAt(0,AUAnimations.AnimationType.Loop,0,31);
			}
			
			// root
			
			_co_root = GameObject.Find("_02_pg14_co_root");

			// Applies the current language without audio; narration is only started from
			// OnSceneTransitionEnded.
			GetComponent<LittleMermaidScene>().languageChangeFunc = OnLanguageChanged;
			OnLanguageChanged(PageManager.Instance.languageVersion,false);

			// These are static fields, so whichever page assigns them last receives phase and
			// sound events.
			LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;
			LittleMermaidScene.soundChangeFunc = OnSoundChanged;

			_phase_animation.duration = 2.5f;
			_phase_animation.RemoveListener(this);
			_phase_animation.AddListener(this);

			InitCloudEffect();
		}

		void InitCloudEffect()
		{
			GameObject	go_root = GameObject.Find("_12_pg14_rightpage_cloudeffect");
			
			_cloud_effect = new CloudEffect();
			_cloud_effect.effectMaterial = _cloud_effect_material;
			_cloud_effect.alphaTexture = _cloud_effect_alpha_texture;
			_cloud_effect.initParameters(new Vector2(768,1024),0.75f,_cloud_effect_init_map,-1);
			GameObject	go = _cloud_effect.effectGameObject;
			go.transform.parent = go_root.transform;
			go.transform.localPosition = Vector3.zero;
			
			go.renderer.material.mainTexture = _cloud_effect_init_map;
			go.renderer.material.SetTexture("_AlphaTex",_cloud_effect_alpha_texture);
			
			
			go.transform.localPosition = new Vector3(go.transform.localPosition.x,go.transform.localPosition.y,0);
			
			// One step gives the effect an initial state, then it stays paused until
			// OnSceneTransitionEnded.
			_cloud_effect.update(Time.deltaTime); // init with it
			_cloud_effect.pauseSimulation = true;
		}
		
		void OnDestroy()
		{
			_cloud_effect.tearDown();
			_cloud_effect = null;
			
			_coroutine_manager = null;
			_text_sprite = null;
			_text_audiosource = null;
			_ambient_audiosource = null;
			_scene_root = null;
			_phase_animation = null;
			_co_anim = null;
			_co_root = null;
			_cloud_effect_material = null;
			_cloud_effect_init_map = null;
			_cloud_effect_alpha_texture = null;
		}
		
		void Start()
		{
		}
		
		void Update()
		{
			// While the slide runs it is stepped here and the cloud is not simulated; the cloud
			// only moves when the right half is settled.
			if(_phase_animation.isPlaying)	// if xchange page play transition
			{
				_phase_animation.Update();
			}
			else
			{
				if(_phase_index == 1)
					_cloud_effect.update(Time.deltaTime);
			}

			// Fades in by 0.01 per frame, so from the starting 0.01 it reaches the 1.0 clamp after
			// 99 frames, about 1.65 s at 60 fps.
			if(_ambient_audiosource.isPlaying)
			{
				_ambient_audiosource.volume += 0.01f;
			}
			else if(_is_text_audio_playing && PageManager.Instance.isAudioOn)
			{
				_ambient_sound_play_wait -= Time.deltaTime;
				if(_ambient_sound_play_wait <= 0.0f)
				{
					_ambient_audiosource.volume = 0.01f;
					_ambient_audiosource.Play();
					_is_text_audio_playing = false;
					// Clearing the flag stops this branch until narration is flagged again, and
					// the wait is reloaded for that next time.
					_ambient_sound_play_wait = _text_audiosource.clip.length;
				}
			}
			
		}

		/// <summary>
		/// Touches are ignored during a slide and on the left half; a valid touch also counts as
		/// user activity.
		/// </summary>
		private void DisturbCloud(Vector2 pos,AUVisualEffect.TouchType type)
		{
			if(_phase_animation.isPlaying) return;

			if(_phase_index == 1)
			{
				{
					PageManager.Instance.OnUserActivity();
					_cloud_effect.disturb(pos,type);
					
				}
			}
		}
		#endregion

		#region touch
		/// <summary>
		/// Each touch phase forwards its position to DisturbCloud with the matching touch type.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer,AUTouchEvent evt)
		{
			DisturbCloud(evt.pos,AUVisualEffect.TouchType.TOUCH_START);
			
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer,AUTouchEvent evt)
		{
			DisturbCloud(evt.pos,AUVisualEffect.TouchType.TOUCH_MOTION);
			
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer,AUTouchEvent evt)
		{
			DisturbCloud(evt.pos,AUVisualEffect.TouchType.TOUCH_END);
			
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer,AUTouchEvent evt)
		{
			DisturbCloud(evt.pos,AUVisualEffect.TouchType.TOUCH_CANCELED);
		}
		#endregion

		#region audio & language
		/// <summary>
		/// Stops ambient sound first so a language switch restarts the sequence. Only English and
		/// Chinese change the text image. With set_audio, the text source is handed to
		/// PageManager.SetAudio; its callback arms the ambient countdown, or switches straight to
		/// ambient if audio is off.
		/// </summary>
		public void OnLanguageChanged(PageManager.LanguageVersion language,bool set_audio)
		{
			_ambient_audiosource.Stop();

			if(language == PageManager.LanguageVersion.ENGLISH)
			{
				_text_sprite.SetImage("page14_text");
			}
			else if(language == PageManager.LanguageVersion.CHINESE)
			{
				_text_sprite.SetImage("page14_text_chn");
			}
			
			if(set_audio)
			{
				
				PageManager.Instance.SetAudio(_coroutine_manager,PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page14"),_text_audiosource,delegate(Object val) {
					
					_ambient_sound_play_wait = _text_audiosource.clip.length;
					_is_text_audio_playing = true;
					
					if(!PageManager.Instance.isAudioOn)
					{
						StartPlayAmbientSound();
					}
					
				});
			}
		}
		#endregion audio
		
		#region scene transition event
		/// <summary>
		/// Background is looked up on every call and old targets are cleared, so each slide drives
		/// only the target added here.
		/// </summary>
		public void OnPhaseChanged(int phase_index)
		{
			_scene_root = GameObject.Find("Background");
			
			_phase_animation.RemoveAllTargets();
			
			if(phase_index == 1) // left page to right page
			{
				_phase_animation.AddTarget(delegate(Vector3 val) {
					_scene_root.transform.localPosition = val;
					
					// Moves _co_root opposite to the background so it holds still on screen.
					// Example with unit scale at val (-768,0,z): -val + (0,80,1) = (768,80,1-z).
					_co_root.transform.localPosition = -val + new Vector3(_co_init_pos.x * _co_anim.transform.localScale.x,_co_init_pos.y * _co_anim.transform.localScale.y,1);
				});
				
				_phase_index = phase_index;
				
				_phase_animation.fromValue = new Vector3(0,0,_scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(-768,0,_scene_root.transform.localPosition.z);
				
				_phase_animation.Play(true);
				
				
				// Plays once from frame 32 at 31 fps, with -1 as the end argument, while the slide
				// runs.
				_co_anim.frameRate = 31;
				
				_co_anim.PlayImageAnimAt(0,AUAnimations.AnimationType.Once,32,-1);
				_co_anim.PlayTransformAnimAt(0,AUAnimations.AnimationType.Once,32,-1);
			}
			else if(phase_index == 0) // right page to left page
			{
				// The return slide only moves the background; _co_root is not moved back.
				_phase_animation.AddTarget(delegate(Vector3 val) {
					_scene_root.transform.localPosition = val;
				});
				
				_phase_index = phase_index;
				
				_phase_animation.fromValue = new Vector3(-768,0,_scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(0,0,_scene_root.transform.localPosition.z);
				
				_phase_animation.Play(true);
			}
		}
		
		/// <summary>
		/// Pauses rather than stops narration, and starts ambient at 0.01 so Update fades it in.
		/// </summary>
		private void StartPlayAmbientSound()
		{
			_text_audiosource.Pause();
			_ambient_audiosource.volume = 0.01f;
			
			_ambient_audiosource.Play();
			_is_text_audio_playing = false;
		}
		
		/// <summary>
		/// Turning sound off only switches to ambient if narration is flagged. Turning it on plays
		/// narration, pauses ambient and sets the flag again.
		/// </summary>
		public void OnSoundChanged(bool on)
		{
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
		
		/// <summary>
		/// Reacts only to the end of the page slide.
		/// </summary>
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if(anim == _phase_animation)
			{
				if(_phase_index == 0)
				{
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
					_co_anim.frameRate = 30;
					
					_co_anim.PlayImageAnimAt(0,AUAnimations.AnimationType.Loop,0,31);
					_co_anim.PlayTransformAnimAt(0,AUAnimations.AnimationType.Loop,0,31);
				}
				else if(_phase_index == 1)
				{
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
					// On the right half the transform animation is stopped and _co_root is snapped
					// to its resting x,y, keeping z, before frames 31 to 32 are shown once as a
					// held pose.
					_co_anim.StopTransformAnim();
					
					_co_root.transform.localPosition = new Vector3(_co_init_pos.x,_co_init_pos.y,_co_root.transform.localPosition.z);
					
					_co_anim.PlayImageAnimAt(0,AUAnimations.AnimationType.Once,31,32);
					_co_anim.PlayTransformAnimAt(0,AUAnimations.AnimationType.Once,31,32);
				}
			}
		}
		
		/// <summary>
		/// Unpauses the cloud and starts narration through OnLanguageChanged with set_audio true.
		/// </summary>
		public void OnSceneTransitionEnded(AUScene scene)
		{
			_cloud_effect.pauseSimulation = false;
			
			OnLanguageChanged(PageManager.Instance.languageVersion,true);
		}
		
		/// <summary>
		/// Silences both sources and freezes the cloud before the scene is left.
		/// </summary>
		public void OnSceneWillChange(AUScene scene)
		{
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();
			
			_cloud_effect.pauseSimulation = true;
		}
		#endregion
	}
}
