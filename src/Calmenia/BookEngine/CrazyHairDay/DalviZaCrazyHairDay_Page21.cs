/*
 * Runs another interactive page with the same narration loading, hint loop, input-driven hint
 * reset and swipe paging as page 20. Here the hint loop starts straight from Start after
 * InitialHintDelay, and it reschedules itself with no disable flag. A tap on _stanleyLayer resets
 * the eye animation and plays it together with the surprise animation and its sound. Blinks come
 * from startAnimRandom, which Start launches once and OnAnimationEnded relaunches for each
 * animation whose end it is given.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic; 

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDay_Page21 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{	
		private AUAnimations _stanleySurpriseAnim,_stanleyEyeAnim;
		private AULayer _stanleyLayer;
		public AudioSource _reader_audio_source;
		private AudioSource _suprisedAudio;
		private AUTextFxManager _text_fx_manager;
		private CoroutineManager _coroutine_manager;
		private GameObject _hint1, _hand1;
		/// <summary>
		/// True while input is held, so the hint timers are cancelled on the first held frame and
		/// restarted on the first released frame only.
		/// </summary>
		private bool _isEligibleToResetTimer;

		private void Awake()
		{
			_coroutine_manager = new CoroutineManager(this);
		}
		
		// Use this for initialization
		void Start () {
			
			_text_fx_manager = (AUTextFxManager)(GameObject.Find("Pg21_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager)));
			
			//Load To Text FX
			AUTextFxWord pgTextFx = GameObject.Find("Pg21_Text_In_Effect").GetComponent<AUTextFxWord>();
			string audioFx = pgTextFx.m_textAudioFilename;
			
			// The callback loads the value into text-effect slot 0 and plays it, so narration
			// begins only inside the callback.
			bool flag = PersonalizationData.Instance.LoadReaderAudio(21,audioFx,_reader_audio_source,
				(val) => 
				{
					_text_fx_manager.LoadAudio(0, false, val);
					_text_fx_manager.PlayEffect(0, 0.5f, 1f); 
				});


			//Retrieve Instances
			_suprisedAudio = GameObject.Find("_6_pg21_Audio").GetComponent<AudioSource>();
			
			//Gameobject
			_stanleySurpriseAnim = GameObject.Find("_2_pg21_stanley").GetComponent<AUAnimations>();
			_stanleyEyeAnim = GameObject.Find("_3_pg21_stanley_eyeb").GetComponent<AUAnimations>();
			
			//GameObject layer
			_stanleyLayer = GameObject.Find("_2_pg21_stanley").GetComponent<AULayer>();
			
			//Load animation
			StartCoroutine(startAnimRandom(_stanleyEyeAnim));

			
			// Both hint objects must exist, since later steps use their renderers and GlowSprite
			// components without null checks.
			_hint1 = GameObject.Find("_4_pg21_hint1");
			_hand1 = GameObject.Find("_5_pg21_hand1");
			
			//Hint position
			_hint1.GetComponent<AULayer>().opacity = 0;
			_hand1.GetComponent<AULayer>().opacity = 0;
			
			// Started by name so the string-based StopCoroutine calls can cancel it.
			StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
		}
		
		private IEnumerator StartHintsAnimation(float sec) {
			
			yield return new WaitForSeconds(sec);
			
			// If hints are off, nothing is shown and the loop ends until an input release restarts
			// it.
			if (PersonalizationData.Instance.IsHintsEnabled) {
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint1.renderer.enabled = true; //Show Hint1
				_hint1.GetComponent<GlowSprite>().StartAnimation();
				
				_hand1.renderer.enabled = true; //Show Hint2
				_hand1.GetComponent<GlowSprite>().StartAnimation();
				
				// Hides after fade-in plus fade-out, for example 1 + 1.5 = 2.5 seconds.
				StartCoroutine("HaltHintsAnimation", (_hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration));
			}
		}
		
		private void HideHints() {
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;
		}
		
		private IEnumerator HaltHintsAnimation(float sec) {
			yield return new WaitForSeconds(sec);
			
			HideHints();

			// The loop always repeats after IntervalInHintsDisplay while hints stay enabled.
			StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
		}
		
		//Detect user interaction to determine to retart the hints animation show
		private void DetermineHintsStatus() {
			// Holding any key or mouse button cancels the pending hint coroutines and hides the
			// hints, once per hold.
			if (Input.anyKey) {
				if (!_isEligibleToResetTimer) { //Stop
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				
				_isEligibleToResetTimer = true;
			} else {
				// Release restarts the wait, so hints return IntervalInHintsDisplay seconds after
				// the last input.
				if (_isEligibleToResetTimer) { //It is not yet time to display the hints
					_isEligibleToResetTimer = false;
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");

					StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
				}
			}
		}
		
		// Update is called once per frame
		void Update () {
			//Call to display the right timing to show the hints
			DetermineHintsStatus();
		}

		private IEnumerator startAnimRandom(AUAnimations anim)
		{
			// Int arguments give a pause of 1, 2 or 3 seconds, since the maximum is excluded.
			float time = UnityEngine.Random.Range(1,4);
			
			yield return new WaitForSeconds(time);
			
			// The blink is skipped if the animation is already playing, for example when a tap
			// started it during the wait.
			if(!anim.isPlayingAnim)
			{
				anim.PlayDefault(AUAnimations.AnimationType.Once, 15, 24);
			}
		}

		private void StanleyClicked()
		{
			// Taps during the surprise are ignored. The eye animation is reset first so a running
			// blink does not carry into the replay at 40. Hints are not cleared here.
			if(!_stanleySurpriseAnim.isPlayingAnim)
			{
				_stanleyEyeAnim.GetComponent<AUAnimations>().StopAndResetAllAnims();
				_stanleyEyeAnim.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
				_stanleySurpriseAnim.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
				_suprisedAudio.Play();
			}
		}

		#region IMPLEMENT  -  AUTouchListener
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			// Only _stanleyLayer taps act; the result is false for every touch.
			if(layer == _stanleyLayer)
			{
				StanleyClicked();
			}
			
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}
		
		#endregion

		#region IMPLEMENT  -  AUSwipeListener
		
		public void OnRightSwipe()
		{
			Debug.Log("call OnRightSwipe");
			// Right swipe pages back and left swipe pages forward.
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}
		
		public void OnLeftSwipe()
		{
			Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}
		
		public void OnDownSwipe()
		{
			Debug.Log("call OnDownSwipe");
		}
		
		public void OnUpSwipe()
		{
			Debug.Log("call OnUpSwipe");
		}
		
		#endregion

		#region IMPLEMENT  -  AUSceneListener
		
		//=========================== AUSceneListener methods
		public void OnSceneWillChange(AUScene scene)
		{
			// Stops the narration before the scene changes.
			_text_fx_manager.StopVoice();
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
		}
		
		public void OnSceneReadyForChange(AUScene scene)
		{
		}

		#endregion

		#region IMPLEMENT  -  AUAnimationsListener
		

		public void OnAnimationEnded(AUAnimations anim)
		{
			// Whatever animation ends is passed to startAnimRandom, which plays its 15–24 range
			// after the random pause, so the surprise animation is handled the same way as the
			// eyes.
			StartCoroutine(startAnimRandom(anim));
		}
		
		#endregion

		/// <summary>
		/// Drops references when the page object is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			_stanleySurpriseAnim = _stanleyEyeAnim = null;
			_stanleyLayer = null;
			_reader_audio_source = null;
			_text_fx_manager = null;
			_coroutine_manager = null;
			_hint1 = _hand1 = null;
		}
	}
}
