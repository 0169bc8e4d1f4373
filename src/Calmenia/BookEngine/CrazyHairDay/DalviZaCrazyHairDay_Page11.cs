/*
 * Runs a book page with two characters, Stanley and Larry, each with an eye animation, a mouth
 * animation and a tap overlay layer. Start loads the narration into the text effect manager,
 * starts a randomly timed blink for each character and begins a hint cycle. Each cycle shows both
 * hint glows but only one randomly chosen hand. Tapping an overlay plays that character's eye and
 * mouth animations with the mouth's sound, and Larry's mouth is also stopped when its sound ends.
 * Update pauses the hints while input is held, swipes turn the page, and leaving the scene stops
 * the narration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Calmenia.BookEngine.CrazyHairDay;
using ex2D.detail;

namespace Calmenia.BookEngine.CrazyHairDay
{

	public class DalviZaCrazyHairDay_Page11 : MonoBehaviour,
		AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{
		public AudioSource _reader_audio_source;
		 
		private AUTextFxManager _text_fx_manager;
		private AUAnimations _stanleyMouthAnim;
		private AUAnimations _stanleyEyeAnim;
		private AUAnimations _larryMouthAnim;
		private AUAnimations _larryEyeAnim;
		private AULayer _stanleyLayer;
		private AULayer _larryLayer;
		private CoroutineManager _coroutine_manager;
		private GameObject _hint1;
		private GameObject _hand1;
		private GameObject _hint2;
		private GameObject _hand2;
		/// <summary>
		/// True while input was held on the previous frame; DetermineHintsStatus reads and updates
		/// it.
		/// </summary>
		private bool isEligibleToResetTimer = false;
		
		private void Awake()
		{
			_coroutine_manager = new CoroutineManager (this);
		}
		void Start ()
		{
			//initialize the anims
			_stanleyEyeAnim = GameObject.Find("_2_pg11_stanley_eyeb").GetComponent<AUAnimations>();
			_stanleyMouthAnim = GameObject.Find("_3_pg11_stanley_mouth").GetComponent<AUAnimations>();
			_larryEyeAnim = GameObject.Find("_4_pg11_larry_eyeb").GetComponent<AUAnimations>();
			_larryMouthAnim = GameObject.Find("_5_pg11_larry_mouth").GetComponent<AUAnimations>();
			_stanleyLayer = GameObject.Find("_6_pg11_stanleyOverlay").GetComponent<AULayer>();
			_larryLayer = GameObject.Find("_7_pg11_larryOverlay").GetComponent<AULayer>();
			
			_text_fx_manager = ( AUTextFxManager )GameObject.Find("Pg11_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent( typeof( AUTextFxManager ));			
			AUTextFxWord text_fx_obj = GameObject.Find ("Pg11_Text_In_Effect").GetComponent<AUTextFxWord> ();
			
			string audio_mname = text_fx_obj.m_textAudioFilename;
			bool b1 = PersonalizationData.Instance.LoadReaderAudio(11,
				audio_mname, _reader_audio_source, delegate(bool val){
					_text_fx_manager.LoadAudio( 0, false , val);
					_text_fx_manager.PlayEffect( 0, 0.5f, 1.0f );
				});
				
			// Each character waits its own 1–3 seconds before the first blink, so the two may
			// blink at different times.
			StartCoroutine(startEyeBlinkAtRandom(_stanleyEyeAnim));
			StartCoroutine(startEyeBlinkAtRandom(_larryEyeAnim));
			
			_hint1 = GameObject.Find("_8_pg11_hint1");
			_hand1 = GameObject.Find("_9_pg11_hand1");
			_hint2 = GameObject.Find("_10_pg11_hint2");
			_hand2 = GameObject.Find("_11_pg11_hand2");
			
			
			// All four hint layers start at zero opacity so nothing shows before the first cycle.
			_hint1.GetComponent<AULayer>().opacity = 0.0f;
			_hand1.GetComponent<AULayer>().opacity = 0.0f;
			_hint2.GetComponent<AULayer>().opacity = 0.0f;
			_hand2.GetComponent<AULayer>().opacity = 0.0f;
			// Started by name so StopCoroutine(string) in DetermineHintsStatus can stop it.
			StartCoroutine( "StartHintsAnimation" , PersonalizationData.Instance.InitialHintDelay );
		}
		
		/// <summary>
		/// Shows both hint glows but only one hand, chosen by Random.Range(0, 2), which yields 0 or
		/// 1. The halt delay uses only the first hint's fade in plus fade out, and that delay
		/// applies to all visible sprites.
		/// </summary>
		private IEnumerator StartHintsAnimation( float sec )
		{
			yield return new WaitForSeconds(sec);
			if(PersonalizationData.Instance.IsHintsEnabled)
			{
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hint2.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				List<GameObject> hands = new List<GameObject>();
				
				_hint1.renderer.enabled= true;
				_hint1.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand1);
				_hint2.renderer.enabled = true;
				_hint2.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand2);
				
				int index = UnityEngine.Random.Range(0,hands.Count);
				hands[index].renderer.enabled = true;
				hands[index].GetComponent<GlowSprite>().StartAnimation();
				
				StartCoroutine( "HaltHintsAnimation" , ( _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration ));
				hands.Clear();
				hands = null;
			}			
		}
		/// <summary>
		/// Hides all four sprites, including the hand that was not chosen.
		/// </summary>
		private void HideHints()
		{
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;
			_hint2.renderer.enabled = false;
			_hand2.renderer.enabled = false;
		}
		
		/// <summary>
		/// Hides the hints and starts the next cycle after IntervalInHintsDisplay.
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
			// The first frame with input held stops and hides the hints. The first frame after
			// release restarts the cycle with the full interval.
			if( Input.anyKey == true)
			{
				if(isEligibleToResetTimer == false)
				{
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				isEligibleToResetTimer = true;
			}
			else
			{
				if(isEligibleToResetTimer == true)
				{
					isEligibleToResetTimer = false;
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
		
		/// <summary>
		/// The mouth guard stops repeated taps from restarting the talk. The eye animation is reset
		/// and restarted together with the mouth.
		/// </summary>
		private void PlayStanleyAnimation()
		{
			if( !_stanleyMouthAnim.isPlayingAnim ) 
			{
				_stanleyEyeAnim.StopAndResetAllAnims();
				_stanleyEyeAnim.PlayDefault();
				_stanleyMouthAnim.PlayDefault();
				_stanleyMouthAnim.gameObject.GetComponent<AudioSource>().Play();
			}
		}
		
		/// <summary>
		/// Works like the Stanley version, and also starts a coroutine that ends the mouth
		/// animation when its sound finishes.
		/// </summary>
		private void PlayLarryAnimation()
		{
			if( !_larryMouthAnim.isPlayingAnim ) 
			{
				_larryEyeAnim.StopAndResetAllAnims();
				_larryEyeAnim.PlayDefault();
				_larryMouthAnim.PlayDefault();
				_larryMouthAnim.gameObject.GetComponent<AudioSource>().Play();
				
				StartCoroutine("StopLarryMouthAnim");
			}
		}
		
		/// <summary>
		/// Polls once per frame until the mouth's audio stops. It then stops the animation and sets
		/// the sprite to pg11_larry_mouth_01, so the mouth rests on that image rather than on
		/// whichever frame was showing when it was cut.
		/// </summary>
		private IEnumerator StopLarryMouthAnim()
		{
			while( _larryMouthAnim.gameObject.GetComponent<AudioSource>().isPlaying == true )
			{
				yield return null;
			}
			_larryMouthAnim.StopAndResetAllAnims();
			_larryMouthAnim.gameObject.GetComponent<AUSprite>().SetImage("pg11_larry_mouth_01");
		}
		
		/****** AUTouchListener ******/
		//AUTouchListener
		public bool OnLayerTouchBegan(AULayer layer,  AUTouchEvent evt)
		{
			// Compared by reference with the overlay layers found in Start.
			if(layer == _stanleyLayer)
			{
				PlayStanleyAnimation();
			}
			else if(layer == _larryLayer)
			{
				PlayLarryAnimation();
			}	
			return false;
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
		
   		IEnumerator startEyeBlinkAtRandom(AUAnimations anim)
		{
        	// Waits a whole 1, 2 or 3 seconds, because the integer Random.Range excludes 4, and
        	// then plays the default animation.
        	float time = UnityEngine.Random.Range(1,4);
        	yield return new WaitForSeconds(time);
			anim.PlayDefault();
   		}

		/****** AUAnimationsListener ******/
		//AUAnimationsListener
		public void OnAnimationEnded(AUAnimations anim)
		{
			// Only the eye animations are replayed after a random pause; the mouths play once
			// per tap.
			if( anim == _stanleyEyeAnim || anim == _larryEyeAnim )
			{
				StartCoroutine(startEyeBlinkAtRandom(anim));
			}
		}
		
		private void OnDestroy()
		{
			//clear all references
			_reader_audio_source = null;
			_text_fx_manager = null;
			_stanleyMouthAnim = null;
			_stanleyEyeAnim = null;
			_larryMouthAnim = null;
			_larryEyeAnim = null;
			_stanleyLayer = null;
			_larryLayer = null;
			_coroutine_manager = null;
			_hint1 = null;
			_hand1 = null;
			_hint2 = null;
			_hand2 = null;
		}
	}
}
