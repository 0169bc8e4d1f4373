/*
 * Runs one interactive page. On start it hands the page's reader narration to the text-effect
 * manager, plays the intro and eye animations, loads a back-tap sound and hides the two hint
 * sprites. Taps on _stanleyLayer reach this component only after the intro on _stanleyAnim ends,
 * because OnAnimationEnded registers it as a listener then and also starts the hint loop. The hint
 * loop is two string-named coroutines, StartHintsAnimation and HaltHintsAnimation, each scheduling
 * the other. Held input and taps stop and restart that loop.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDay_Page20 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{	
		public AudioSource _reader_audio_source;
		private AudioSource _backTapAudio;
		private AUTextFxManager _text_fx_manager;
		private AUAnimations _stanleyAnim, _stanleyEyeAnim, _larryHandAnim;
		private AULayer _stanleyLayer;
		private CoroutineManager _coroutine_manager;
		private GameObject _hint1, _hand1;
		/// <summary>
		/// Checked before each reschedule of the hint loop; while it is false the loop keeps
		/// repeating.
		/// </summary>
		private bool _isHint1Disabled;
		/// <summary>
		/// True while input is held, so the hint timers are cancelled once on the first held frame
		/// and restarted once on the first released frame, not every frame.
		/// </summary>
		private bool _isEligibleToResetTimer;
		
		private void Awake()
		{
			_coroutine_manager = new CoroutineManager(this);
		}
		
		// Use this for initialization
		void Start () {

			_text_fx_manager = (AUTextFxManager)(GameObject.Find("Pg20_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager)));

			//Gameobject
			_stanleyAnim = GameObject.Find("_2_pg20_stanley").GetComponent<AUAnimations>();
			_stanleyEyeAnim = GameObject.Find("_4_pg20_stanley_eyeb").GetComponent<AUAnimations>();
			_larryHandAnim = GameObject.Find("_3_pg20_larry_hand").GetComponent<AUAnimations>();

			//GameObject layer
			_stanleyLayer = GameObject.Find("_2_pg20_stanley").GetComponent<AULayer>();

			//Load To Text FX
			AUTextFxWord pgTextFx = GameObject.Find("Pg20_Text_In_Effect").GetComponent<AUTextFxWord>();
			string audioFx = pgTextFx.m_textAudioFilename;
			
			// The callback puts the loaded value into text-effect slot 0 and plays that effect, so
			// narration starts only from inside the callback.
			bool flag = PersonalizationData.Instance.LoadReaderAudio(20,audioFx,_reader_audio_source,
				(val) => 
				{
					_text_fx_manager.LoadAudio(0, false, val);
					_text_fx_manager.PlayEffect(0, 0.5f, 1f); 
				});
			
			//Load animation
			_stanleyAnim.PlayDefault(AUAnimations.AnimationType.Once, 0, 47);
			// Its end makes OnAnimationEnded schedule a blink, and that blink's end schedules the
			// next one, so blinking repeats.
			_stanleyEyeAnim.PlayDefault();

			//Retrieve Instances
			_backTapAudio = GameObject.Find("_7_pg20_BackTapAudio").GetComponent<AudioSource>();

			//back tap Audio
			AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, 
				"pg20_crazy_sfx_single_back_tap", 
				(val) => 
				{
					AudioClip clip = val as AudioClip;
					_backTapAudio.clip = clip;
				});

			//Get game objects
			_hint1 = GameObject.Find("_5_pg20_hint1");
			_hand1 = GameObject.Find("_6_pg20_hand1");

			//Hint position
			_hint1.GetComponent<AULayer>().opacity = 0;
			_hand1.GetComponent<AULayer>().opacity = 0;
		}
		
		private IEnumerator StartHintsAnimation(float sec) {
			
			yield return new WaitForSeconds(sec);
			
			// With hints turned off nothing is shown and no HaltHintsAnimation is scheduled, so
			// the loop stops until DetermineHintsStatus restarts it after an input release.
			if (PersonalizationData.Instance.IsHintsEnabled) {
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint1.renderer.enabled = true; //Show Hint1
				_hint1.GetComponent<GlowSprite>().StartAnimation();
				
				_hand1.renderer.enabled = true; //Show Hint2
				_hand1.GetComponent<GlowSprite>().StartAnimation();
				
				// Started by name because string-based StopCoroutine only stops coroutines started
				// by name. The delay is fade-in plus fade-out: 1 s and 1.5 s hide the hints 2.5 s
				// after they appear.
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
			
			if (!_isHint1Disabled) {
				StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
			}
		}
		
		//Detect user interaction to determine to retart the hints animation show
		private void DetermineHintsStatus() {
			// Input.anyKey is true while any key or mouse button is held. On the first held frame
			// both pending coroutines are cancelled and the hints are hidden.
			if (Input.anyKey && !_isHint1Disabled) {
				if (!_isEligibleToResetTimer) { //Stop
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				
				_isEligibleToResetTimer = true;
			} else {
				// On the first frame after release, the loop restarts from a full
				// IntervalInHintsDisplay wait, so hints stay away that long after the last input.
				if (_isEligibleToResetTimer) { //It is not yet time to display the hints
					_isEligibleToResetTimer = false;
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					
					if (!_isHint1Disabled) {
						StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
					}
				}
			}
		}
		
		// Update is called once per frame
		void Update () {
			//Call to display the right timing to show the hints
			DetermineHintsStatus();
		}
		
		//Remove hints when the hotspot is tapped
		private void RemoveHintsOnObjectClick() {
			// Stopping both first keeps a second loop from running alongside. A zero-second halt
			// then hides the hints and restarts the interval wait.
			StopCoroutine("StartHintsAnimation");
			StopCoroutine("HaltHintsAnimation");
			
			StartCoroutine("HaltHintsAnimation", 0.0f);
		}

		private void StanleyClicked()
		{
			RemoveHintsOnObjectClick();

			// Taps are ignored while the hand animation runs, so the sound and the animation do
			// not restart mid-play. Hints are cleared either way.
			if(!_larryHandAnim.isPlayingAnim)
			{
				_larryHandAnim.PlayDefault(AUAnimations.AnimationType.Once, 72, 113);
				_backTapAudio.Play();
			}
		}

		#region IMPLEMENT  -  AUTouchListener

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			// Only touches on _stanleyLayer act, and every touch returns false.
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
			// Right swipe goes back a page and left swipe goes forward; up and down only log.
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
			// Stops the narration so it does not carry past the page change.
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
		
		private IEnumerator startRandomEyeBlink(AUAnimations anim)
		{
			// With int arguments Random.Range excludes the maximum, so the pause is 1, 2 or 3
			// seconds.
			float time = UnityEngine.Random.Range(1,4);
			
			yield return new WaitForSeconds(time);
			
			anim.PlayDefault(AUAnimations.AnimationType.Once, 83, 93);
		}
		
		/// <summary>
		/// The intro's end subscribes this component to touches on _stanleyLayer and starts the
		/// hint loop after InitialHintDelay.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim)
		{
			if(anim == _stanleyEyeAnim)
			{
				StartCoroutine(startRandomEyeBlink(anim));
			}
			else if(anim == _stanleyAnim)
			{
				_stanleyLayer.AddListener(this);
				StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
			}

		}
		
		#endregion

		/// <summary>
		/// Drops references when the page object is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			_reader_audio_source = null;
			_text_fx_manager = null;
			_stanleyAnim = _stanleyEyeAnim = _larryHandAnim = null;
			_stanleyLayer = null;
			_coroutine_manager = null;
			_hint1 = _hand1 = null;
		}
	}
}
