/*
 * Runs an interactive page in which a frog appears from the water, and touching things on the page
 * sets off sound, animation and a particle effect that spells the name. Awake looks up the ripple,
 * frog, shadow and eye-blink animations, then resetToDefault hides the frog at a random spot and
 * starts a random timer that replays the idle ripple. When that ripple ends while the page is
 * idle, the reset runs again, so this loop keeps going. Touching the water starts set A, and
 * OnAnimationEnded moves on to B and then C. C is stopped after the name clip, Update then starts
 * D, and D's end resets the page. _isAnimating links touches, animation ends and resets.
 */
using UnityEngine;
using System;
using System.Timers;
using System.Collections;
using System.Collections.Generic;

// delegation technique is just to leverage unity's triggers functionality

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Serves as both the animation-end listener and the touch listener, and every touch handler
	/// here returns false.
	/// </summary>
	public class BrimeNiaPage11 : MonoBehaviour, AUAnimationsListener, AUTouchListener {

		public AudioSource name_audio_source;
		public AudioSource reader_audio_source;
		public AudioSource whisperer_audio_source;
		public AudioSource background_audio_source;

		Timer _moon_timer;

		AULayer _defaultRipple;

		AUAnimations _defaultRippleAnim;
		AUAnimations _rippleAnim;
		AUAnimations _frogShadowAnim;
		AUAnimations _frogAnim;
		AUAnimations _frogEyeAnim;

		AULayer _frogLayer;

		/// <summary>
		/// Set by the water touch that starts set A and cleared only in resetToDefault, so a second
		/// water touch is ignored, and the idle ripple's end does not reset the frog partway
		/// through a sequence.
		/// </summary>
		bool _isAnimating;

		AUTextFxManager _text_fx_manager;

		BrimeNiaPage11_ParticleName _particle_name_script;
		AUBasicAnim<float> _textFadeAnim = new AUBasicAnim<float>();

		private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

		/// <summary>
		/// Builds three looping "Background" elements from name fragments, and Start then runs them
		/// in a coroutine.
		/// </summary>
		private void CreateDisplayer () {
			List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
			elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_moon_"}, 1f, true, AUAnimations.AnimationType.Loop, "Background"));
			elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_plant"}, 1f, true, AUAnimations.AnimationType.Loop, "Background"));
			elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_ladybug"}, 1f, true, AUAnimations.AnimationType.Loop, "Background"));

			_displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
		}
				
		private void Awake()
		{
			// The same object supplies both the layer whose renderer is toggled and the animation
			// whose end drives the idle loop, and its name is the one the water touch test
			// matches.
			_defaultRipple = GameObject.Find("_1_pg11_ripple_001").GetComponent<AULayer>();

			_defaultRippleAnim = GameObject.Find("_1_pg11_ripple_001").GetComponent<AUAnimations>();
			_rippleAnim = GameObject.Find("_2_pg11_ripple_001").GetComponent<AUAnimations>();
			_frogShadowAnim = GameObject.Find("_3_pg11_frog_shdw_start_001").GetComponent<AUAnimations>();
			_frogAnim = GameObject.Find("_4_pg11_frog_001").GetComponent<AUAnimations>();
			_frogEyeAnim = GameObject.Find("_7_pg11_frog_eyeblink").GetComponent<AUAnimations>();

			_frogLayer = GameObject.Find("FrogLayer").GetComponent<AULayer>();

			// Must come after the lookups above, because it toggles their renderers and schedules
			// the first idle ripple.
			resetToDefault();

			_particle_name_script = (BrimeNiaPage11_ParticleName)GameObject.Find("_1_pg11_particle_name").GetComponent(typeof(BrimeNiaPage11_ParticleName));

			// a delegate that handles the fading of the text
			_textFadeAnim.AddTarget((val) => _text_fx_manager.SetTextOpacity(val));
			
			// Makes the text fade last as long as the particle name's flight, which defaults to 2
			// s, so the text dims from 1 to 0.1 while the name flies in.
			_textFadeAnim.duration = _particle_name_script.m_duration;
			_textFadeAnim.easingFunc = AUBasicAnim.EaseInOut;
			
			_textFadeAnim.fromValue = 1f;
			_textFadeAnim.toValue = 0.1f;

 			if (PersonalizationData.Instance.IsMusicEnabled)
 			{
				background_audio_source.Play();
			}
		}

		private void Start () {
			_text_fx_manager = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));

			bool hasDefaultVoice = PersonalizationData.Instance.LoadReaderAudio(11, reader_audio_source, 
				delegate (bool val){
					_text_fx_manager.LoadAudio(0, false, val);
					_text_fx_manager.PlayEffect(0, 0.5f, 1f);
				});
			PersonalizationData.Instance.LoadNameAudio( name_audio_source, "bear");
			// Replaces whatever source was assigned in the inspector with the shared whisperer
			// source found in the scene.
			whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
			PersonalizationData.Instance.LoadWhispererAudio(11, whisperer_audio_source);

			CreateDisplayer();
			StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
		}

		void Update () {
			// transition is disabled if the transition is not playing. Most likely loaded with static parameters. So we don't have to update
			if (GetComponent<BrimeNiaPageTransition>().disabled) { return; }

			// Set C leaves the shadow on image index 2, looping. Once stopAnimationSetC halts it,
			// this test passes and D begins, and D sets the index to 3, so the test fires once per
			// sequence.
			if (!_frogShadowAnim.isPlayingAnim && _frogShadowAnim.defaultImageAnimIndex == 2) {
				playAnimationSetD();
			}

			_textFadeAnim.Update();
		}

		/// <summary>
		/// Fades the particle name out after 20 s and passes no callback.
		/// </summary>
		private IEnumerator HideParticles () {
			yield return new WaitForSeconds(20f);

			_particle_name_script.HideParticlName(null);
		}

		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt) {
			if(layer.name=="_13_pg11_moon_01") {
				//moon
				if(!whisperer_audio_source.isPlaying) {
					whisperer_audio_source.Play();
				}
			} else if(layer.name=="_1_pg11_ripple_001") {
				//water
				if(!_isAnimating) {
					_isAnimating = true;
					playAnimationSetA();
				}
			} else {
				// Any layer other than the moon and the water lands here. The particle name and
				// the text fade start only if the name is not already playing.
				if (!_particle_name_script.isPlaying)
				{
					_particle_name_script.PlayParticleName();
					_textFadeAnim.Play(true);
				}
			}

			return false;
		}
		
		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt) { return false; }
		
		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt) { return false; }

		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt) { }


		/// <summary>
		/// Finished clips are routed by the index they ran with: transform 0 comes from set A (the
		/// eye blink of set B also runs it and moves nothing on), so B follows; image 1 comes from
		/// set B (the ripple of set D also runs it and moves nothing on), so C follows; image 3
		/// comes from set D, which ends the sequence.
		/// </summary>
		public void OnAnimationEnded (AUAnimations anim) {
			if(anim==_defaultRippleAnim) {
				// During a sequence the idle loop pauses here, and set D's end restarts it through
				// resetToDefault.
				if (!_isAnimating) { resetToDefault(); }
			} else if(anim.defaultTransformAnimIndex==0 && anim!=_frogEyeAnim) {
				playAnimationSetB();
			} else if(anim.defaultImageAnimIndex==1 && anim!=_rippleAnim) {
				playAnimationSetC();
			} else if(anim.defaultImageAnimIndex==3) {
				resetToDefault();
			}
		}
		

		/// <summary>
		/// Hides the idle ripple and shows the sequence ripple, shadow and frog, each at index 0,
		/// whose transform-0 ends lead to set B.
		/// </summary>
		void playAnimationSetA () {
			_defaultRipple.GetComponent<Renderer>().enabled = false;

			_rippleAnim.GetComponent<Renderer>().enabled = true;
			_rippleAnim.defaultImageAnimIndex = 0;
			_rippleAnim.defaultTransformAnimIndex = 0;

			_frogShadowAnim.GetComponent<Renderer>().enabled = true;
			_frogShadowAnim.defaultImageAnimIndex = 0;
			_frogShadowAnim.defaultTransformAnimIndex = 0;

			_frogAnim.GetComponent<Renderer>().enabled = true;
			_frogAnim.defaultImageAnimIndex = 0;
			_frogAnim.defaultTransformAnimIndex = 0;

			_rippleAnim.PlayDefault();
			_frogShadowAnim.PlayDefault();
			_frogAnim.PlayDefault();
		}

		/// <summary>
		/// Moves the shadow and frog to index 1 and shows the eye blink. The eye blink's
		/// transform-0 end is excluded in OnAnimationEnded, so it does not restart B.
		/// </summary>
		void playAnimationSetB () {
			_frogShadowAnim.defaultImageAnimIndex = 1;
			_frogShadowAnim.defaultTransformAnimIndex = 1;

			_frogAnim.defaultImageAnimIndex = 1;
			_frogAnim.defaultTransformAnimIndex = 1;

			_frogEyeAnim.GetComponent<Renderer>().enabled = true;
			_frogEyeAnim.defaultImageAnimIndex = 0;
			_frogEyeAnim.defaultTransformAnimIndex = 0;

			_frogShadowAnim.PlayDefault();
			_frogAnim.PlayDefault();
			_frogEyeAnim.PlayDefault();
		}

		/// <summary>
		/// Loops the shadow and frog at index 2 while the name clip plays. Nothing advances from
		/// this set until the coroutine below stops it.
		/// </summary>
		void playAnimationSetC () {
			_frogShadowAnim.defaultImageAnimIndex = 2;
			_frogShadowAnim.defaultTransformAnimIndex = 2;

			_frogEyeAnim.GetComponent<Renderer>().enabled = false;

			_frogAnim.defaultImageAnimIndex = 2;
			_frogAnim.defaultTransformAnimIndex = 2;

			_frogShadowAnim.PlayDefault(AUAnimations.AnimationType.Loop);
			_frogAnim.PlayDefault(AUAnimations.AnimationType.Loop);

			name_audio_source.Play();
			// Set C is stopped once the clip length in seconds has passed, on Unity's main thread;
			// a new coroutine is started each time set C plays.
			StartCoroutine(_name_timer_Elapsed(name_audio_source.clip.length));
		}

		void stopAnimationSetC () {
			_frogShadowAnim.StopAllAnims();
			_frogAnim.StopAllAnims();
		}

		/// <summary>
		/// The ripple goes to image 1, which OnAnimationEnded ignores for this object. The shadow
		/// and frog go to index 3, and their ends reset the page.
		/// </summary>
		void playAnimationSetD () {
			_rippleAnim.defaultImageAnimIndex = 1;
			_rippleAnim.defaultTransformAnimIndex = 1;

			_frogShadowAnim.defaultImageAnimIndex = 3;
			_frogShadowAnim.defaultTransformAnimIndex = 3;

			_frogEyeAnim.GetComponent<Renderer>().enabled = false;

			_frogAnim.defaultImageAnimIndex = 3;
			_frogAnim.defaultTransformAnimIndex = 3;

			_rippleAnim.PlayDefault();
			_frogShadowAnim.PlayDefault();
			_frogAnim.PlayDefault();
		}
		

		
		void resetToDefault () {
			_isAnimating = false;

			_defaultRipple.GetComponent<Renderer>().enabled = true;

			_rippleAnim.GetComponent<Renderer>().enabled = false;

			_frogShadowAnim.GetComponent<Renderer>().enabled = false;
			_frogAnim.GetComponent<Renderer>().enabled = false;

			// Integer Range excludes its maximum, so x falls in -530..379. For x = 100, y lies in
			// 210..369, and for x = -200 it lies in 30..369.
			float x = UnityEngine.Random.Range(-530,380);
			float y = UnityEngine.Random.Range(x>0?210:30, 370);
			_frogLayer.position = new Vector2(x, y);
		
			// An integer draw from 3000 to 9999, divided by 1000, gives a delay of 3.0 to 9.999 s.
			// A draw of 4500, for example, waits 4.5 s.
			StartCoroutine(_timer_Elapsed(UnityEngine.Random.Range(3000,10000)/1000f));
		}

		/// <summary>
		/// Replays the idle ripple, and its end returns to OnAnimationEnded.
		/// </summary>
		IEnumerator _timer_Elapsed (float seconds) {
			yield return new WaitForSeconds(seconds);
			_defaultRippleAnim.PlayDefault();
		}
		/// <summary>
		/// Stops set C's loops, which lets Update start set D.
		/// </summary>
		IEnumerator _name_timer_Elapsed (float seconds) {
			yield return new WaitForSeconds(seconds);
			stopAnimationSetC();
		}
	}
}
