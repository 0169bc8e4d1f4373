/*
 * Runs page 22 of the Crazy Hair Day book. Start finds scene objects by name, loads narration for
 * two text blocks and four tap sound clips, and starts random blink timers for three characters.
 * The second text block is timed to begin after the first narration clip ends; it gets its own
 * narration only when custom audio is not in use. Touching one of four character layers plays that
 * character's hair animation and sound. Hint glows run as a repeating pair of coroutines that
 * Update stops while input is held and restarts after release, and swipes turn the page.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/// <summary>
	/// The listener interfaces are the entry points the engine calls for touches, animation ends,
	/// scene changes and swipes.
	/// </summary>
	public class DalviZaCrazyHairDay_Page22 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener {

		#region public
		/// <summary>
		/// Narration source for the first text block; LoadReaderAudio fills its clip before the
		/// callback reads the clip's length.
		/// </summary>
		public AudioSource _reader_audio_source;
		/// <summary>
		/// Narration source for the second text block; it is only loaded when custom audio is not
		/// in use.
		/// </summary>
		public AudioSource _reader_audio_source2;

		#endregion

		#region privates
		private AUTextFxManager _text_fx_manager;
		private AUTextFxManager _text_fx_manager2;
		/// <summary>
		/// Created in Awake so it exists before Start hands it to AUAssetLoader.
		/// </summary>
		CoroutineManager _coroutine_manager;
		
		/// <summary>
		/// Only characters A, B and D have eye animations; C's tap plays just its hair animation.
		/// </summary>
		AUAnimations _stanleyA_eyeAnim;
		AUAnimations _stanleyB_eyeAnim;
		AUAnimations _stanleyD_eyeAnim;

		AUAnimations _stanleyA_hairAnim;
		AUAnimations _stanleyB_hairAnim;
		AUAnimations _stanleyC_hairAnim;
		AUAnimations _stanleyD_hairAnim;

		AULayer _stanleyALayer;
		AULayer _stanleyBLayer;
		AULayer _stanleyCLayer;
		AULayer _stanleyDLayer;

		private GameObject _hint1;
		private GameObject _hint2;
		private GameObject _hint3;
		private GameObject _hint4;

		private GameObject _hand1;
		private GameObject _hand2;
		private GameObject _hand3;
		private GameObject _hand4;

		/// <summary>
		/// True while input was held on the previous frame, so DetermineHintsStatus reacts only to
		/// the press and release edges, not every frame.
		/// </summary>
		private bool isEligibleToResetTimer = false;

		private AudioSource _audioBottomRightVignette;
		private AudioSource _audioBottomLeftVignette;
		private AudioSource _audioTopRightVignette;
		private AudioSource _audioTopLeftVignette;

		/// <summary>
		/// Set from the LoadReaderAudio callback and stays false until that runs; OnSceneWillChange
		/// reads it to decide whether the second voice exists to stop.
		/// </summary>
		private bool _isUsingCustomAudio = false;
		#endregion

		void Awake()
		{
			_coroutine_manager = new CoroutineManager (this);
		}

		// Use this for initialization
		void Start ()
		{
			_text_fx_manager = (AUTextFxManager)GameObject.Find ("Pg22_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent (typeof(AUTextFxManager));
			AUTextFxWord text = GameObject.Find ("Pg22_Text_In_Effect").GetComponent<AUTextFxWord> ();
			string filename = text.m_textAudioFilename;

			_text_fx_manager2 = (AUTextFxManager)GameObject.Find ("Pg22_DalviZaCrazyHairDayTextFxWord_Manager2").GetComponent (typeof(AUTextFxManager));
			AUTextFxWord text2 = GameObject.Find ("Pg22_Text_In_Effect2").GetComponent<AUTextFxWord> ();
			string filename2 = text2.m_textAudioFilename;

			_stanleyA_eyeAnim = GameObject.Find ("_11_pg22_stanleyA_eyeb").GetComponent<AUAnimations>();
			_stanleyB_eyeAnim = GameObject.Find ("_8_pg22_stanleyB_eyeb").GetComponent<AUAnimations>();
			_stanleyD_eyeAnim = GameObject.Find ("_4_pg22_stanleyD_eyeb").GetComponent<AUAnimations>();

			_stanleyA_hairAnim = GameObject.Find("_10_pg22_stanleyA_HandHair").GetComponent<AUAnimations>();
			_stanleyB_hairAnim = GameObject.Find("_7_pg22_stanleyB_HandHair").GetComponent<AUAnimations>();
			_stanleyC_hairAnim = GameObject.Find("_5_pg22_stanleyC_HandHair").GetComponent<AUAnimations>();
			_stanleyD_hairAnim = GameObject.Find("_3_pg22_stanleyD_HandHair").GetComponent<AUAnimations>();

			_stanleyALayer = GameObject.Find ("_9_pg22_stanleyA").GetComponent<AULayer>();
			_stanleyBLayer = GameObject.Find ("_6_pg22_stanleyB").GetComponent<AULayer>();
			// C's touch layer sits on the same object as its hair animation, unlike A, B and D,
			// whose layers are separate objects.
			_stanleyCLayer = GameObject.Find ("_5_pg22_stanleyC_HandHair").GetComponent<AULayer>();
			_stanleyDLayer = GameObject.Find ("_2_pg22_stanleyD").GetComponent<AULayer>();

			// The callback receives whether custom audio is in use and drives all text timing, so
			// nothing below it in Start waits for narration.
			bool isLocalFile = PersonalizationData.Instance.LoadReaderAudio (22, filename, _reader_audio_source, (bool val) => {
				this._isUsingCustomAudio = val;

				this._text_fx_manager.LoadAudio(0, false, val);
				this._text_fx_manager.PlayEffect(0, 0.5f, 1.0f);
				// The second block's timings are shifted by the first clip's length; for a 4.2 s
				// clip, 0.5 and 1.0 become 4.7 and 5.2.
				var delay = this._reader_audio_source.clip.length;

				if( this._isUsingCustomAudio == false ) {
					PersonalizationData.Instance.LoadReaderAudio(22, filename2, _reader_audio_source2, (bool val2) => {
						this._text_fx_manager2.LoadAudio(0, false, val2);
						this._text_fx_manager2.PlayEffect(0, (0.5f + delay), (1.0f + delay));
					});
				}
				else {
					// With custom audio the second block plays silently; the first callback sets
					// its lowlight red and the second sets it black, each replaying the text
					// animation.
					Color red = new Color(1f, 0f, 0f, 1f);
					Color black = new Color(0f, 0f, 0f, 1f);
					_text_fx_manager2.PlayEffectWithoutAudio(0, 1.0f, (delay + 1.0f), () => {
						text2.m_lowlight_color = red;
						_text_fx_manager2.PlayAnimation();
					}, () => {
						text2.m_lowlight_color = black;
						_text_fx_manager2.PlayAnimation();
					});
				}
			});

			_audioBottomRightVignette = GameObject.Find("_20_pg22_AudioBottomRight_TapHair").GetComponent<AudioSource> ();

			// The clip arrives asynchronously; until the callback runs, a tap plays whatever clip
			// the source already had.
			AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg22_crazy_sfx_tap_hair", (UnityEngine.Object val) => {
				AudioClip audioClip = val as AudioClip;
				_audioBottomRightVignette.clip = audioClip;
			});

			_audioBottomLeftVignette = GameObject.Find("_21_pg22_AudioBottomLeft_ScratchHead").GetComponent<AudioSource> ();

			AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg22_crazy_sfx_scratch_head", (UnityEngine.Object val) => {
				AudioClip audioClip = val as AudioClip;
				_audioBottomLeftVignette.clip = audioClip;
			});

			_audioTopLeftVignette = GameObject.Find("_22_pg22_AudioTopLeft_HairNoise1").GetComponent<AudioSource> ();

			AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg22_crazy_brush_hair_noise1", (UnityEngine.Object val) => {
				AudioClip audioClip = val as AudioClip;
				_audioTopLeftVignette.clip = audioClip;
			});

			_audioTopRightVignette = GameObject.Find("_23_pg22_AudioTopRight_HairNoise2").GetComponent<AudioSource> ();

			AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg22_crazy_brush_hair_noise2", (UnityEngine.Object val) => {
				AudioClip audioClip = val as AudioClip;
				_audioTopRightVignette.clip = audioClip;
			});

			// Each eye animation gets its own random delay, so the three characters blink out of
			// step.
			StartCoroutine(startAnimAtRandom(_stanleyA_eyeAnim));
			StartCoroutine(startAnimAtRandom(_stanleyB_eyeAnim));
			StartCoroutine(startAnimAtRandom(_stanleyD_eyeAnim));

			_hint1 = GameObject.Find("_12_pg22_hint1");
			_hand1 = GameObject.Find("_13_pg22_hand1");
			
			_hint2 = GameObject.Find("_14_pg22_hint2");
			_hand2 = GameObject.Find("_15_pg22_hand2");
			
			_hint3 = GameObject.Find("_16_pg22_hint3");
			_hand3 = GameObject.Find("_17_pg22_hand3");
			
			_hint4 = GameObject.Find("_18_pg22_hint4");
			_hand4 = GameObject.Find("_19_pg22_hand4");
			
			// Hints and hands start fully transparent; StartHintsAnimation later enables their
			// renderers and starts their glow.
			_hint1.GetComponent<AULayer>().opacity = 0;
			_hint2.GetComponent<AULayer>().opacity = 0;
			_hint3.GetComponent<AULayer>().opacity = 0;
			_hint4.GetComponent<AULayer>().opacity = 0;
			
			_hand1.GetComponent<AULayer>().opacity = 0;
			_hand2.GetComponent<AULayer>().opacity = 0;
			_hand3.GetComponent<AULayer>().opacity = 0;
			_hand4.GetComponent<AULayer>().opacity = 0;
			
			// Started by name because StopCoroutine with a string only stops coroutines started
			// with that same string, which DetermineHintsStatus relies on.
			StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
		}
		
		/// <summary>
		/// Waits, then shows all four hints and one random hand, and schedules HaltHintsAnimation.
		/// If hints are disabled nothing is scheduled, so the cycle pauses until an input release
		/// restarts it.
		/// </summary>
		IEnumerator StartHintsAnimation(float sec) {
			yield return new WaitForSeconds(sec);
			
			if(PersonalizationData.Instance.IsHintsEnabled) {
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				// Hands get only a fade-out duration; their fade-in stays at whatever the
				// component had.
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint2.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint3.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint4.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint4.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand4.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				List<GameObject> hands = new List<GameObject>();
				
				_hint1.renderer.enabled = true;
				_hint1.GetComponent<GlowSprite>().StartAnimation();
				
				hands.Add(_hand1);
				
				_hint2.renderer.enabled = true;
				_hint2.GetComponent<GlowSprite>().StartAnimation();
				
				hands.Add(_hand2);
				
				_hint3.renderer.enabled = true;
				_hint3.GetComponent<GlowSprite>().StartAnimation();
				
				hands.Add(_hand3);
				
				_hint4.renderer.enabled = true;
				_hint4.GetComponent<GlowSprite>().StartAnimation();
				
				hands.Add(_hand4);
				
				// The integer Range excludes its upper bound, giving 0 to 3, one of the four
				// hands.
				int index = UnityEngine.Random.Range(0, hands.Count);
				hands[index].renderer.enabled = true;
				hands[index].GetComponent<GlowSprite>().StartAnimation();
				
				// The hint stays up for one full fade in and out of hint1, e.g. 1 s + 1 s = 2 s,
				// before being hidden.
				StartCoroutine("HaltHintsAnimation", (_hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration));
				
				hands.Clear();
				hands = null;
			}
		}
		
		void HideHints() {
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;
			
			_hint2.renderer.enabled = false;
			_hand2.renderer.enabled = false;
			
			_hint3.renderer.enabled = false;
			_hand3.renderer.enabled = false;
			
			_hint4.renderer.enabled = false;
			_hand4.renderer.enabled = false;
		}
		
		/// <summary>
		/// Hides every hint and hand, then schedules the next StartHintsAnimation, closing the
		/// show/hide loop.
		/// </summary>
		IEnumerator HaltHintsAnimation(float sec) {
			yield return new WaitForSeconds(sec);
			
			HideHints();
			
			StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
		}
		
		/// <summary>
		/// Input.anyKey also counts mouse buttons. On the frame input first goes down, both hint
		/// coroutines stop and hints hide; on the first frame after release, the cycle restarts
		/// after IntervalInHintsDisplay. Frames in between change nothing.
		/// </summary>
		void DetermineHintsStatus() {
			if (Input.anyKey) {
				if(!isEligibleToResetTimer) {
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				
				isEligibleToResetTimer = true;
			}
			else {
				if (isEligibleToResetTimer) {
					isEligibleToResetTimer = false;
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
				}
			}
		}

		IEnumerator startAnimAtRandom(AUAnimations anim) {
			// The integer overload excludes the maximum, so the wait is 1 to 6 whole seconds.
			var time = UnityEngine.Random.Range(1, 7);
			
			yield return new WaitForSeconds(time);
			
			// The name checks pick each character's blink frame range. A blink is skipped if the
			// animation is already playing, such as during a tap, and is then re-armed only by
			// OnAnimationEnded.
			if((anim.name == _stanleyA_eyeAnim.name) && anim.isPlayingAnim == false) {
				anim.PlayDefault(AUAnimations.AnimationType.Once, 138, 147);
			}
			
			if((anim.name == _stanleyB_eyeAnim.name) && anim.isPlayingAnim == false) {
				anim.PlayDefault(AUAnimations.AnimationType.Once, 134, 146);
			}

			if((anim.name == _stanleyD_eyeAnim.name) && anim.isPlayingAnim == false) {
				anim.PlayDefault(AUAnimations.AnimationType.Once, 131, 143);
			}
		}

		// Update is called once per frame
		void Update ()
		{
			DetermineHintsStatus ();
		}

		// Animation Starters
		void StarAnimation_StanleyA () {
			// Taps are ignored while the hair animation runs, so the sound and animation never
			// restart mid-play. The eye animation is stopped and replayed over the same frames so
			// the eyes track the hair.
			if(_stanleyA_hairAnim.isPlayingAnim == false) {
				_audioTopLeftVignette.Play();
				
				_stanleyA_eyeAnim.StopAllAnims();
				
				this._stanleyA_hairAnim.PlayDefault(AUAnimations.AnimationType.Once, 4, 120);
				this._stanleyA_eyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 4, 120);
			}
		}
		
		void StarAnimation_StanleyB () {
			if(_stanleyB_hairAnim.isPlayingAnim == false) {
				_audioTopRightVignette.Play();
				
				_stanleyB_eyeAnim.StopAllAnims();
				
				this._stanleyB_hairAnim.PlayDefault(AUAnimations.AnimationType.Once, 3, 119);
				this._stanleyB_eyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 3, 119);
			}
		}
		
		/// <summary>
		/// C has no eye animation, so only the hair animation and sound play.
		/// </summary>
		void StarAnimation_StanleyC () {
			if(_stanleyC_hairAnim.isPlayingAnim == false) {
				_audioBottomLeftVignette.Play();
				this._stanleyC_hairAnim.PlayDefault(AUAnimations.AnimationType.Once, 3, 119);
			}
		}
		
		void StarAnimation_StanleyD () {
			if(_stanleyD_hairAnim.isPlayingAnim == false) {
				_audioBottomRightVignette.Play();
				
				_stanleyD_eyeAnim.StopAllAnims();
				
				this._stanleyD_hairAnim.PlayDefault(AUAnimations.AnimationType.Once, 3, 119);
				this._stanleyD_eyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 3, 119);
			}
		}

		/// <summary>
		/// Compares by reference against the four cached layers; other layers are ignored. It
		/// always returns false.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			if (layer == _stanleyALayer) {
				StarAnimation_StanleyA();
			}
			else if (layer == _stanleyBLayer) {
				StarAnimation_StanleyB();
			}
			else if (layer == _stanleyCLayer) {
				StarAnimation_StanleyC();
			}
			else if (layer == _stanleyDLayer) {
				StarAnimation_StanleyD();
			}
			
			return false;
		}
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		}

		/// <summary>
		/// The second voice is stopped only when it was loaded with narration, i.e. when custom
		/// audio is not in use.
		/// </summary>
		public void OnSceneWillChange (AUScene scene)
		{
			_text_fx_manager.StopVoice ();
			if (_isUsingCustomAudio == false) {
				_text_fx_manager2.StopVoice();
			}
		}
		public void OnSceneTransitionEnded(AUScene scene) {}
		public void OnSceneReadyForChange(AUScene scene) {}

		/// <summary>
		/// A right swipe goes to the previous page and a left swipe to the next; up and down swipes
		/// only log.
		/// </summary>
		public void OnRightSwipe() {
			Debug.Log ("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage ();
		}
		
		public void OnLeftSwipe() {
			Debug.Log ("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage ();
		}
		
		public void OnDownSwipe() {
			Debug.Log ("call OnDownSwipe");
		}
		
		public void OnUpSwipe() {
			Debug.Log ("call OnUpSwipe");
		}

		/// <summary>
		/// Called for any finished animation; startAnimAtRandom plays only when the name matches
		/// one of the three eye animations.
		/// </summary>
		public void OnAnimationEnded (AUAnimations anim) {
			StartCoroutine(startAnimAtRandom(anim));
		}

		/// <summary>
		/// Drops every cached reference when the page object is destroyed.
		/// </summary>
		void OnDestroy () {
			_reader_audio_source = null;
			_reader_audio_source2 = null;

			_audioBottomRightVignette = null;
			_audioBottomLeftVignette = null;
			_audioTopRightVignette = null;
			_audioTopLeftVignette = null;

			_text_fx_manager = null;
			_text_fx_manager2 = null;
			_coroutine_manager = null;
			
			_stanleyA_eyeAnim = null;
			_stanleyB_eyeAnim = null;
			_stanleyD_eyeAnim = null;
			
			_stanleyA_hairAnim = null;
			_stanleyB_hairAnim = null;
			_stanleyC_hairAnim = null;
			_stanleyD_hairAnim = null;
			
			_stanleyALayer = null;
			_stanleyBLayer = null;
			_stanleyCLayer = null;
			_stanleyDLayer = null;
			
			_hint1 = null;
			_hint2 = null;
			_hint3 = null;
			_hint4 = null;
			
			_hand1 = null;
			_hand2 = null;
			_hand3 = null;
			_hand4 = null;
		}
	}
}
