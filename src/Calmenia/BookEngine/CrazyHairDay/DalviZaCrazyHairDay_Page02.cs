/*
 * Runs one page of an interactive book. On start it finds the page's animated layers by scene
 * name. It plays a walk-in with a looping walking sound and schedules eye blinks and hint glows.
 * Animation-end callbacks chain each next step: once the walk-in ends, the calendar takes touches,
 * and touching it plays the walk-out, whose end turns the page. Touching the mom plays a sipping
 * sequence. Hints alternate between a show coroutine and a hide coroutine, and any key or touch
 * cancels them and restarts the wait on release.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDay_Page02 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{
		private CoroutineManager _coroutine_manager;
		
		private AUAnimations _stanleyWalkInAnim;
		private AUAnimations _stanleyWalkOutAnim;
		private AUAnimations _stanleyEyeAnim;

		private AUAnimations _MomHandAnim;
		private AUAnimations _MomEyeAnim;
		private AUAnimations _MomHeadAnim;

		private AULayer _momOverlay;
		private AULayer _calendarOverlay;

		private GameObject _hint1;
		private GameObject _hint2;

		/// <summary>
		/// True while input was held on the previous frame, so Update acts once when a press begins
		/// and once when it is released.
		/// </summary>
		private bool _isEligibleToResetTimer = false;

		private AudioSource _walkingSFX;
		private AudioSource _sippingSFX;

		void Awake ()
		{
			_coroutine_manager = new CoroutineManager(this);
		}
		
		void Start ()
		{
			_stanleyWalkInAnim = GameObject.Find("_5_pg02_stanleyWalkIn").GetComponent<AUAnimations>();
			_stanleyWalkOutAnim = GameObject.Find("_7_pg02_stanleyWalkOut").GetComponent<AUAnimations>();
			_stanleyEyeAnim = GameObject.Find ("_6_pg02_stanley_eyeb").GetComponent<AUAnimations>();
			
			_MomHandAnim = GameObject.Find("_3_pg02_mom_hand").GetComponent<AUAnimations>();
			_MomEyeAnim = GameObject.Find("_4_pg02_mom_eyeb").GetComponent<AUAnimations>();
			_MomHeadAnim = GameObject.Find("_2_pg02_mom_head").GetComponent<AUAnimations>();
			
			_momOverlay = GameObject.Find("_8_pg02_mom_overlay").GetComponent<AULayer>();
			_calendarOverlay = GameObject.Find ("Calendar").GetComponent<AULayer>();
			
			// The walk-in plays once; its end reaches OnAnimationEnded, which stops the walking
			// sound and only then enables calendar touches.
			_stanleyWalkInAnim.PlayDefault(AUAnimations.AnimationType.Once, 0, 43); 
			_stanleyEyeAnim.PlayDefault();
			
			// The first mom blink waits a random delay; OnAnimationEnded schedules another each
			// time the blink finishes, so blinking repeats.
			StartCoroutine(startAnimAtRandom(_MomEyeAnim));

			// Hints
			this._hint1 = GameObject.Find("_9_pg02_hint");
			this._hint2 = GameObject.Find("Calendar Hint");
			
			// Both hints start fully transparent and hidden until a GlowSprite fade shows one of
			// them.
			this._hint1.GetComponent<AULayer>().opacity = 0;
			this._hint2.GetComponent<AULayer>().opacity = 0;
			
			// Started by name, as are all hint coroutines, so Update can stop them with
			// StopCoroutine by the same name.
			StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);

			// Walking sound
			_walkingSFX = gameObject.AddComponent<AudioSource>();
			// The loader calls back once the clip arrives, so the looping walking sound starts
			// then, not at this call.
			AUAssetLoader.LoadResources(
				new CoroutineManager(this),
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"pg02_crazy_sfx_walking",
				delegate(UnityEngine.Object val)
				{
					this._walkingSFX.clip = val as AudioClip;
					this._walkingSFX.loop = true;
					
					this._walkingSFX.Play();
				}
			);
			
			// Sipping sound
			_sippingSFX = gameObject.AddComponent<AudioSource>();
			// The sipping clip is only assigned here; MomClicked plays it.
			AUAssetLoader.LoadResources(
				new CoroutineManager(this),
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"pg02_crazy_sfx_sipping",
				delegate(UnityEngine.Object val)
				{
					this._sippingSFX.clip = val as AudioClip;
				}
			);
		}

		private IEnumerator StartHintsAnimation(float sec)
		{
			yield return new WaitForSeconds(sec);
			
			if (PersonalizationData.Instance.IsHintsEnabled)
			{
				GameObject currentHint;

				// The int overload excludes the upper bound, so this yields 0 or 1 and each hint
				// is picked with even odds.
				if(UnityEngine.Random.Range(0, 2) == 0)
				{
					currentHint = _hint1;
				}
				else
				{
					currentHint = _hint2;
				}

				currentHint.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				currentHint.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				currentHint.renderer.enabled = true;
				currentHint.GetComponent<GlowSprite>().StartAnimation();	

				// Hiding is timed to the full glow, e.g. a fade-in of 1 and a fade-out of 1 give 2
				// seconds before HaltHintsAnimation hides it.
				StartCoroutine("HaltHintsAnimation", currentHint.GetComponent<GlowSprite>().fadeinDuration + currentHint.GetComponent<GlowSprite>().fadeoutDuration);
			}
		}

		private void HideHints()
		{
			_hint1.renderer.enabled = false;
			_hint2.renderer.enabled = false;
		}

		private IEnumerator HaltHintsAnimation(float sec)
		{
			yield return new WaitForSeconds(sec);
			HideHints();
			
			// Later rounds wait IntervalInHintsDisplay rather than the initial delay, looping with
			// StartHintsAnimation until Update stops them.
			StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
		}
		
		void Update ()
		{
			// Pressing cancels both pending hint steps and hides any visible hint; releasing
			// restarts the wait using the interval.
			if (Input.anyKey) 
			{
				if(!_isEligibleToResetTimer)
				{
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				
				_isEligibleToResetTimer = true;
			}
			else if (_isEligibleToResetTimer)
			{
				_isEligibleToResetTimer = false;
				
				StopCoroutine("StartHintsAnimation");
				StopCoroutine("HaltHintsAnimation");
				StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
			}
		}

		
		private IEnumerator startAnimAtRandom(AUAnimations anim)
		{
			// Int overload with an exclusive upper bound, so the delay is 1, 2 or 3 whole seconds.
			float time = UnityEngine.Random.Range (1, 4);
			
			yield return new WaitForSeconds(time);
			// Only the two eye animations are handled. If one is already playing, nothing starts
			// here, and its own end schedules the next blink.
			if(anim == _stanleyEyeAnim){
				if(!anim.isPlayingAnim){
					anim.PlayDefault(AUAnimations.AnimationType.Once, 66, 76); 
				}
			}
			else if(anim == _MomEyeAnim&&!anim.isPlayingAnim){
				anim.PlayDefault(AUAnimations.AnimationType.Once, 0, 11); 
			}
		}


		/******************* Micro Engine Animation Event ***********/

		public void OnAnimationEnded (AUAnimations anim)
		{
			// Calendar touches are enabled only here, so the walk-out can't start before the
			// walk-in has finished.
			if(anim == _stanleyWalkInAnim){
				_walkingSFX.Stop();
				_stanleyWalkInAnim.RemoveListener(this);
				_calendarOverlay.AddListener(this);
				
				StartCoroutine(startAnimAtRandom(_stanleyEyeAnim));
			}else if(anim == _MomEyeAnim){
				StartCoroutine(startAnimAtRandom(_MomEyeAnim));
			}else if(anim == _stanleyWalkOutAnim){
				_walkingSFX.Stop();
				// The end of the walk-out turns the page, just as a left swipe does.
				DalviZaCrazyHairDayPageNavigationHelper.NextPage();
			}else if(anim == _stanleyEyeAnim){
				StartCoroutine(startAnimAtRandom(_stanleyEyeAnim));
			}
		}

		/******************* Micro Engine Touch Event ***********/
		
		private void MomClicked(){
			// Taps during the hand animation are ignored so the sipping sequence isn't restarted
			// midway.
			if(_MomHandAnim.isPlayingAnim){
			}else{
				_sippingSFX.Play();
				
				// With a blink running, all three parts restart from the eye's current frame so
				// they stay aligned; otherwise all three play the same 39 to 101 range together.
				if(_MomEyeAnim.isPlayingAnim){
					_MomHandAnim.PlayDefault(AUAnimations.AnimationType.Once, _MomEyeAnim.currentImageAnimFrameIndex);
					_MomHeadAnim.PlayDefault(AUAnimations.AnimationType.Once, _MomEyeAnim.currentImageAnimFrameIndex);
					_MomEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, _MomEyeAnim.currentImageAnimFrameIndex);
				}else{
					_MomHandAnim.PlayDefault(AUAnimations.AnimationType.Once, 39, 101);
					_MomEyeAnim.PlayDefault(AUAnimations.AnimationType.Once,39 , 101);
					_MomHeadAnim.PlayDefault(AUAnimations.AnimationType.Once, 39, 101);
				}
			}
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(layer == _momOverlay){
				MomClicked();
			}else if (layer == _calendarOverlay){
				// The listener is removed first so the calendar can trigger the walk-out only
				// once; then the walk-out sprite replaces the walk-in and eye sprites.
				_calendarOverlay.RemoveListener (this);
				_stanleyWalkOutAnim.gameObject.renderer.enabled = true;
				_stanleyWalkInAnim.gameObject.renderer.enabled = false;
				_stanleyEyeAnim.gameObject.renderer.enabled = false;
				_stanleyWalkOutAnim.PlayDefault ();
				
				_walkingSFX.Play();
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

		/******************* Micro Engine Swipe Event ***********/

		public void OnRightSwipe ()
		{
			Debug.Log("call OnRightSwipe");
			// Right swipe goes back a page and left swipe forward; up and down only log.
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}
		
		public void OnLeftSwipe ()
		{
			Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}
		
		public void OnDownSwipe ()
		{
			Debug.Log("call OnDownSwipe"); 
		}
		
		public void OnUpSwipe ()
		{
			Debug.Log("call OnUpSwipe"); 
		}
		
		/******************* Micro Engine Scene Event ***********/

		public void OnSceneWillChange (AUScene scene)
		{
			Debug.Log("call OnSceneWillChange"); 
		}
		
		public void OnSceneReadyForChange (AUScene scene)
		{
		}
		
		public void OnSceneTransitionEnded (AUScene scene)
		{
			Debug.Log("call OnSceneTransitionEnded"); 
		}

		void OnDestroy ()
		{
			// Drops every cached reference when the page object is destroyed.
			_coroutine_manager = null;
			
			_stanleyWalkInAnim = null;
			_stanleyWalkOutAnim = null;
			_stanleyEyeAnim = null;

			_MomHandAnim = null;
			_MomEyeAnim = null;
			_MomHeadAnim = null;

			_momOverlay = null;
			_calendarOverlay = null;

			_hint1 = null;
			_hint2 = null;

			_walkingSFX = null;
			_sippingSFX = null;
		}
	}
}
