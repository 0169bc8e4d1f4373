/*
 * Runs one two-page spread of the Little Mermaid book. It swaps the text image by language and
 * plays the narration, then fades in a looping ambient track. It also slides the background
 * between the left and right halves. A phase change starts _phase_animation, which Update steps
 * each frame; when it ends, OnBasicAnimEnded shows the navigation buttons for that half and resets
 * the co animation. Narration is queued after the scene transition ends, and Update counts down
 * the clip length before starting ambient sound. OnSoundChanged and OnSceneWillChange interrupt
 * that cycle.
 */
using UnityEngine;
using System.Collections;
using Calmenia.BookEngine.LittleMermaid;
using Calmenia;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Page12  : MonoBehaviour, AUBasicAnimListener, AUSceneListener, AUTouchListener {
		private CoroutineManager _coroutine_manager;
		
		private AUSprite _text_sprite;
		
		private AudioSource _text_audiosource;
		private AudioSource _ambient_audiosource;

		private GameObject _scene_root;
		
		private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();	// overall phase animation
		private int _phase_index;													// 0 = left page, 1 = right page
		
		private bool _is_text_audio_playing;										// flag
		/// <summary>
		/// Seconds left before ambient starts. It is set to the narration clip length when
		/// narration is queued. Update counts it down only while _is_text_audio_playing is true,
		/// audio is on and the ambient source is silent.
		/// </summary>
		private float _ambient_sound_play_wait;

		private AUAnimations _co_anim;
		private GameObject _co_root;
		/// <summary>
		/// Rest offset of the co root. OnPhaseChanged scales its x and y by the co animation's
		/// local scale, and ResetCoFish restores it unscaled.
		/// </summary>
		private Vector3 _co_init_pos = new Vector3(-72,101,0);
		
		void Awake()
		{
			_coroutine_manager = new CoroutineManager(this);
            _text_sprite = GameObject.Find("_01_pg12_leftpage_bg").GetComponent<AUSprite>();

			_text_audiosource = GameObject.Find("_pg12_text_read").GetComponent<AudioSource>();
			_ambient_audiosource = GetComponent<AudioSource>();

			_co_anim = GameObject.Find("_02_pg12_co_anim").GetComponent<AUAnimations>();
			// Starts the co animation looping over the 0..39 range. OnBasicAnimEnded restarts the
			// same loop after the slide back to the left page.
			_co_anim.PlayImageAnimAt(0,AUAnimations.AnimationType.Loop,0,39);
			_co_anim.PlayTransformAnimAt(0,AUAnimations.AnimationType.Loop,0,39);
			_co_root = GameObject.Find("_02_pg12_co_root");
			
			// Called once with set_audio false so the text image matches the current language
			// without queuing narration yet.
			GetComponent<LittleMermaidScene>().languageChangeFunc = OnLanguageChanged;
			OnLanguageChanged(PageManager.Instance.languageVersion, false);

			// These are assigned through the type, so they are shared: whichever page ran Awake
			// last receives phase and sound changes.
			LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;
			LittleMermaidScene.soundChangeFunc = OnSoundChanged;

			_phase_animation.duration = 1;
			// Removing first keeps this component from being registered twice, so OnBasicAnimEnded
			// fires once per run.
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
		}

		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
			// The slide animation is advanced here, one step per frame, only while it plays. When
			// it finishes it calls OnBasicAnimEnded.
			if (_phase_animation.isPlaying) {
				_phase_animation.Update();
			}

			if (_ambient_audiosource.isPlaying) {
				// Fades ambient in by 0.01 per frame from its 0.01 start, so it takes about 99
				// frames to reach 1.0.
				_ambient_audiosource.volume += 0.01f;
			}
			else {
				if (_is_text_audio_playing && PageManager.Instance.isAudioOn) {
					_ambient_sound_play_wait -= Time.deltaTime;
					// Example: a 12 s clip sets the wait to 12. After 12 s of frames with audio
					// on, ambient starts and the wait is reset to 12. While the flag is false the
					// countdown does not move.
					if (_ambient_sound_play_wait <= 0) {
						_ambient_audiosource.volume = 0.01f;
						_ambient_audiosource.Play();
						_is_text_audio_playing = false;
						_ambient_sound_play_wait = _text_audiosource.clip.length;
					}
				}
			}
		}

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) { return false; }
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) { return false; }
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) { return false; }
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) { }
		
		public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
			// Stops ambient so it does not overlap restarted narration. Languages other than
			// English and Chinese keep the current image.
			_ambient_audiosource.Stop();
			
			if (language == PageManager.LanguageVersion.ENGLISH) 
				_text_sprite.SetImage("page12_text");
			else if (language == PageManager.LanguageVersion.CHINESE) 
				_text_sprite.SetImage("page12_text_chn");

			// set audio
			if (set_audio) {
				// The callback runs once PageManager has set up the narration. It arms the ambient
				// countdown, or, with audio off, switches straight to ambient.
				PageManager.Instance.SetAudio(_coroutine_manager, PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page12"), _text_audiosource, 
					(AUdio) => {
						_ambient_sound_play_wait = _text_audiosource.clip.length;
						_is_text_audio_playing = true;
						
						if (!PageManager.Instance.isAudioOn)
							StartPlayAmbientSound();
					});
			}
		}
		
		public void OnPhaseChanged(int phase_index) {
			_scene_root = GameObject.Find("Background");
			
			_phase_animation.RemoveAllTargets();
			
			if (phase_index == 1) {	// ---> right page
				_phase_animation.AddTarget( val => { 
					_scene_root.transform.localPosition = val;
					// The co root moves by -val plus its scaled rest offset, with z forced to 1.
					// Example: at scale 1 and the slide's end (val.x -768), x becomes 768 - 72 =
					// 696 and y is 101.
					_co_root.transform.localPosition = -val + new Vector3(_co_init_pos.x*_co_anim.transform.localScale.x,_co_init_pos.y*_co_anim.transform.localScale.y,1);
				} );
				
				// Set before Play because OnBasicAnimEnded reads it to pick the destination page.
				_phase_index = phase_index;
				
				_phase_animation.fromValue = new Vector3(0, 0, _scene_root.transform.localPosition.z);
				// -1024*0.75 is -768. z keeps the background's current depth.
				_phase_animation.toValue = new Vector3(-1024*0.75f, 0, _scene_root.transform.localPosition.z);
				_phase_animation.Play(true);

				// Plays the co animation once from 39 onward while the slide runs.
				_co_anim.PlayImageAnimAt(0,AUAnimations.AnimationType.Once,39,-1);
				_co_anim.PlayTransformAnimAt(0,AUAnimations.AnimationType.Once,39,-1);
			}
			else if (phase_index == 0) {	// ---> left page
				_phase_animation.AddTarget( val => { 
					_scene_root.transform.localPosition = val;
				} );
				
				_phase_index = phase_index;
				
				_phase_animation.fromValue = new Vector3(-1024*0.75f, 0, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(0, 0, _scene_root.transform.localPosition.z);
				_phase_animation.Play(true);
			}
		}

		// ---------------------  AMBIENT EFFECT  --------------------- 
		#region Ambient Effect
		// ------------- method
		private void StartPlayAmbientSound() {
			// Pausing rather than stopping lets OnSoundChanged(true) resume narration where it
			// was. Ambient starts quiet for Update to fade in.
			_text_audiosource.Pause();
			_ambient_audiosource.volume = 0.01f;
			_ambient_audiosource.Play();
			_is_text_audio_playing = false;
		}

		public void OnSoundChanged(bool on) {
			if (on) {
				// The wait is not reset, so the countdown resumes from its remaining time.
				_text_audiosource.Play();
				_ambient_audiosource.Pause();
				_is_text_audio_playing = true;	
			}
			else {
				// Switches to ambient only if narration is still in progress.
				if (_is_text_audio_playing)
					StartPlayAmbientSound(); 	
			}
		}
		#endregion
		
		// ---------------------  BasicAnim Delegate --------------------- 
		public void OnBasicAnimEnded(AUBasicAnim anim) {
			if (anim == _phase_animation) {
				if (_phase_index == 0) {
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();

					_co_anim.PlayImageAnimAt(0,AUAnimations.AnimationType.Loop,0,39);
					_co_anim.PlayTransformAnimAt(0,AUAnimations.AnimationType.Loop,0,39);

				}
				else if (_phase_index == 1){
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();

					// Schedules the co reset, which waits 1.5 s before acting.
					StartCoroutine(ResetCoFish());
				}
			}
		}

		//NOTE: it cannot be used when restore animation
		IEnumerator ResetCoFish()
		{
			yield return new WaitForSeconds(1.5f);

			_co_anim.StopTransformAnim();
			_co_anim.PlayImageAnimAt(0,AUAnimations.AnimationType.Once,38,39);
			_co_anim.PlayTransformAnimAt(0,AUAnimations.AnimationType.Once,38,39);

			yield return new WaitForEndOfFrame();
			// Runs one frame after starting the 38..39 range once. The root goes back to its
			// unscaled rest offset and keeps its current z.
			_co_root.transform.localPosition = new Vector3(_co_init_pos.x,_co_init_pos.y,_co_root.transform.localPosition.z);
		}
		
		// ---------------------  AUSceneListener Delegate --------------------- 
		#region AUSceneListener Delegate
		public void OnSceneTransitionEnded(AUScene scene) {
			// Narration is queued only here, after the transition, by passing set_audio true.
			OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}
		
		public void OnSceneWillChange(AUScene scene) { 
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();	
		}
		#endregion
	}
}
