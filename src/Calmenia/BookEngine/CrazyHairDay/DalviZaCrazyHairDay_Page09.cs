/*
 * Drives one interactive book page. On start it loads the page narration through
 * PersonalizationData and hands the result to the text effect manager. It starts a randomly timed
 * eye blink, which replays itself through OnAnimationEnded, and plays a mouth animation with its
 * sound when the overlay layer is tapped. A hint glow and hand are shown in a repeating cycle that
 * alternates StartHintsAnimation and HaltHintsAnimation. Update suspends that cycle while input is
 * held and restarts it after release. Left and right swipes turn the page, and leaving the scene
 * stops the narration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Calmenia.BookEngine.CrazyHairDay;
using ex2D.detail;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDay_Page09 : MonoBehaviour,
		AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{
		public AudioSource _reader_audio_source;

		private AUTextFxManager _text_fx_manager;
		private AUAnimations _larryMouthAnim;
		private AUAnimations _larryEyeAnim;
		private AULayer _larryOverlay;
		private GameObject _hint1;
		private GameObject _hand1;
		private bool _isEligibleToResetTimer = false;
		private CoroutineManager _coroutine_manager;
		private void Awake()
		{
			_coroutine_manager = new CoroutineManager (this);
		}

		void Start ()
		{
			_text_fx_manager = ( AUTextFxManager )GameObject.Find("Pg09_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent( typeof( AUTextFxManager ));
			AUTextFxWord text_fx_obj = GameObject.Find ("Pg09_Text_In_Effect").GetComponent<AUTextFxWord> ();
			
			string audio_mname = text_fx_obj.m_textAudioFilename;
			// Page number 9 and the text object's audio file name select the narration. The
			// callback passes its flag straight to LoadAudio for clip 0 and only then starts the
			// effect, so text playback waits for the loader to report back.
			bool b1 = PersonalizationData.Instance.LoadReaderAudio(9,
				audio_mname, _reader_audio_source, delegate(bool val){
					_text_fx_manager.LoadAudio( 0, false , val);
					_text_fx_manager.PlayEffect( 0, 0.5f, 1.0f );
				});
				
			//idle animation - EYE BLINK
			_larryEyeAnim = GameObject.Find("_3_pg09_larry_eyeb").GetComponent<AUAnimations>();
			//tap animation - MOUTH
			_larryMouthAnim = GameObject.Find("_2_pg09_larry_mouth").GetComponent<AUAnimations>();
			_larryOverlay = GameObject.Find("_4_pg09_larryOverlay").GetComponent<AULayer>();
			
			// Only the first blink is started here; every later one is scheduled from
			// OnAnimationEnded.
			StartCoroutine(startAnimAtRandom(_larryEyeAnim));
			
			_hint1 = GameObject.Find("_6_pg09_hint");
			_hand1 = GameObject.Find("_5_pg09_hand");
			
			// Both hint layers start at zero opacity so nothing shows before the first cycle runs.
			_hint1.GetComponent<AULayer>().opacity = 0.0f;
			_hand1.GetComponent<AULayer>().opacity = 0.0f;
			// Started by name rather than by IEnumerator because DetermineHintsStatus stops it
			// with StopCoroutine(string), which only reaches coroutines started through the string
			// overload.
			StartCoroutine( "StartHintsAnimation" ,PersonalizationData.Instance.InitialHintDelay);
		}
		
		/// <summary>
		/// One hint cycle. After sec seconds, if hints are enabled, it sets the fade times, shows
		/// and animates the hint and hand, and schedules HaltHintsAnimation after the hint's fade
		/// in plus fade out. For example, 1 s in and 1 s out hides them after 2 s. If hints are
		/// disabled the chain stops here until released input restarts it.
		/// </summary>
		private IEnumerator StartHintsAnimation( float sec )
		{
			yield return new WaitForSeconds(sec);
			if(PersonalizationData.Instance.IsHintsEnabled)
			{
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;				
				_hint1.renderer.enabled= true;
				_hint1.GetComponent<GlowSprite>().StartAnimation();
				_hand1.renderer.enabled = true;
				_hand1.GetComponent<GlowSprite>().StartAnimation();				
				StartCoroutine( "HaltHintsAnimation" ,
					( _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration ));
			}			
		}
		
		private void HideHints()
		{
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;
		}
		
		/// <summary>
		/// Hides the hints, then starts the next cycle after IntervalInHintsDisplay, so the two
		/// coroutines keep alternating.
		/// </summary>
		private IEnumerator HaltHintsAnimation(float sec)
		{
			yield return new WaitForSeconds(sec);
			HideHints();
			StartCoroutine("StartHintsAnimation" , PageManager.Instance.IntervalInHintsDisplay);
		}
		
		//call it in update
		private void DetermineHintsStatus()
		{
			if( Input.anyKey == true)
			{
				if(_isEligibleToResetTimer == false)
				{
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}	
				_isEligibleToResetTimer = true;
			}
			else
			{
				if(_isEligibleToResetTimer == true)
				{
					_isEligibleToResetTimer = false;
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					StartCoroutine("StartHintsAnimation" , PageManager.Instance.IntervalInHintsDisplay);
				}
			}
		}
		
		void Update ()
		{
			DetermineHintsStatus();
		}
		
		//AUTouchListener
		public bool OnLayerTouchBegan(AULayer layer,  AUTouchEvent evt)
		{
			if (layer == _larryOverlay)//same as tapping directly on the larryMouth
			{
				PlayLarryAnim();
			}
			return false;
		}
		
		private void PlayLarryAnim()
		{
			// Taps are ignored while the mouth is still playing, so the animation and its sound
			// are not restarted midway.
			if( !_larryMouthAnim.isPlayingAnim ) 
			{
				_larryMouthAnim.PlayDefault();
				_larryMouthAnim.gameObject.GetComponent<AudioSource>().Play();
			}
		}
		
		//AUTouchListener
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		//AUTouchListener
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		//AUTouchListener
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{

		}
        
		/****** AUSceneListener ******/
		//AUSceneListener
		public void OnSceneWillChange(AUScene scene)
		{
			// Cuts the narration so it does not carry on into the next page.
			_text_fx_manager.StopVoice();
		}

		//AUSceneListener
		public void OnSceneTransitionEnded(AUScene scene)
		{
			
		}

		//AUSceneListener
		public void OnSceneReadyForChange(AUScene scene)
		{
		
		}
		
		/****** AUSwipeListener ******/
		//AUSwipeListener
		public void OnRightSwipe()
		{
			Debug.Log("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}
		
		//AUSwipeListener
		public void OnLeftSwipe()
		{
			Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}
		
		//AUSwipeListener
		public void OnDownSwipe()
		{
			Debug.Log("call OnDownSwipe");
		}

		//AUSwipeListener
		public void OnUpSwipe()
		{
			Debug.Log("call OnUpSwipe");
		}
		
		/// <summary>
		/// Waits a whole 1, 2 or 3 seconds, because the int overload of Random.Range excludes the
		/// upper bound, and then plays the default sequence.
		/// </summary>
		IEnumerator startAnimAtRandom(AUAnimations anim)
		{
        	float time = UnityEngine.Random.Range(1,4);
        	yield return new WaitForSeconds(time);
			anim.PlayDefault();
   		}
		
		/****** AUAnimationsListener ******/
		//AUAnimationsListener
		public void OnAnimationEnded(AUAnimations anim)
		{
			// Reschedules whichever animation ended, which keeps the blink repeating at random
			// intervals.
			StartCoroutine(startAnimAtRandom(anim));
		}
		
		private void OnDestroy()
		{
			//clear all references
			_reader_audio_source = null;
			_text_fx_manager = null;
			_larryMouthAnim = null;
			_larryEyeAnim = null;
			_larryOverlay = null;
			_hint1 = null;
			_hand1 = null;
			_coroutine_manager = null;
		}
	}
}
