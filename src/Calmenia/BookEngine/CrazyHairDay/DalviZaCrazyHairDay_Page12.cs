using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace Calmenia.BookEngine.CrazyHairDay
{
	//Name of Page: DalviZaCrazyHairDay_Page12.cs
	//Content:
	//1. On-touch stanley and larry animation sets.
	public class DalviZaCrazyHairDay_Page12 : MonoBehaviour,AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{
		#region Public Asset References
		public AudioSource _reader_audio_source;
		#endregion
		#region Private Asset References
		private AUAnimations _stanleyMouth;
	    private AUAnimations _stanleyEye;
	    private AUAnimations _larryMouth;
	    private AUAnimations _larryEye;
	    private AULayer _stanleyLayer;
	    private AULayer _larryLayer;
	    private AUTextFxManager _text_fx_manager;
		private CoroutineManager _coroutine_manager;
	    private GameObject _hint1;
	    private GameObject _hand1;
		private GameObject _hint2;
	    private GameObject _hand2;
		#endregion
	    private bool isEligibleToResetTimer;
		private int _stanleyVOIndex;
		private int _larryVOIndex;
		
		#region Unity Engine Methods
		void Awake()
	    {
			// Initialize a Coroutine Manager
	        _coroutine_manager = new CoroutineManager(this);
	    }
	
	    void Start()
	    {
			//Initialize local variables
			_stanleyMouth = GameObject.Find("_2_pg12_stanley_mouth").GetComponent<AUAnimations>();
	        _stanleyEye = GameObject.Find("_3_pg12_stanley_eyeb").GetComponent<AUAnimations>();
	        _larryMouth = GameObject.Find("_4_pg12_larry_mouth").GetComponent<AUAnimations>();
	        _larryEye = GameObject.Find("_5_pg12_larry_eyeb").GetComponent<AUAnimations>();
	        _stanleyLayer = GameObject.Find("_6_stanleyOverlay").GetComponent<AULayer>();
	        _larryLayer = GameObject.Find("_7_larryOverlay").GetComponent<AULayer>();
			//  Retrieve tEXT FX manager and text in effect (scroll text)
	        _text_fx_manager = GameObject.Find("Pg12_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager)) as AUTextFxManager;
	        AUTextFxWord textFx = GameObject.Find("Pg12_Text_In_Effect").GetComponent<AUTextFxWord>();
			// Retrieves the customized text FX audio from the specified local path, if no reader audio is not available from the local path
			// then use the default reader audio and start playing the scroll text effect.
			string filename = textFx.m_textAudioFilename;
			// The callback receives whether custom reader audio was loaded; the text effect then
			// loads audio slot 0 with that flag and starts scrolling.
			bool status = PersonalizationData.Instance.LoadReaderAudio(12, filename, _reader_audio_source, delegate(bool val) {
				_text_fx_manager.LoadAudio(0, false, val);
	            _text_fx_manager.PlayEffect(0, 0.5f, 1f);
	        });

			//Start random Eye blink animation
			StartCoroutine(startEyeAnimAtRandom(_stanleyEye));
	        StartCoroutine(startEyeAnimAtRandom(_larryEye));
	        
	        // Initialize hint elements
			_hint1 = GameObject.Find("_8_pg12_hint1");
	        _hand1 = GameObject.Find("_9_pg12_hand1");
			_hint2 = GameObject.Find("_10_pg12_hint2");
	        _hand2 = GameObject.Find("_11_pg12_hand2");

			// Set the opacity of all the elements to "0".
	        _hint1.GetComponent<AULayer>().opacity = 0;
	        _hand1.GetComponent<AULayer>().opacity = 0;
	        _hint2.GetComponent<AULayer>().opacity = 0;
	        _hand2.GetComponent<AULayer>().opacity = 0;

	        // Started by string name so DetermineHintsStatus can stop it with StopCoroutine by the
	        // same name; a coroutine started from an IEnumerator could not be stopped that way.
	        StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
	    }
		#endregion
		
		#region Local Methods	
		#region Hints Methods
	    IEnumerator StartHintsAnimation(float sec)
	    {
	        // Wait	for specified delay.
	        yield return new WaitForSeconds(sec);
	        // Check if the hints is enabled.
	        if (PersonalizationData.Instance.IsHintsEnabled)
	        {
				//Initialize the durations from the page manager
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
	            _hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

	            _hint2.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
	            _hint2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
	            _hand2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

				// Create a list container.
	            List<GameObject> hands = new List<GameObject>();
				// Display hint element.
	            _hint1.renderer.enabled = true;
				// Start glow sprite animation from the selected hint element.
	            _hint1.GetComponent<GlowSprite>().StartAnimation();
				// Add it to the list container.
	            hands.Add(_hand1);
				// Display hint element.
	            _hint2.renderer.enabled = true;
				// Start glow sprite animation from the selected hint element.
	            _hint2.GetComponent<GlowSprite>().StartAnimation();
				// Add it to the list container.
	            hands.Add(_hand2);
	            // Randomly selects an element from the list container
				int index = Random.Range(0, hands.Count);
				// Display hint element.
	            hands[index].renderer.enabled = true;
				// Start glow sprite animation from the selected element.
				hands[index].GetComponent<GlowSprite>().StartAnimation();
	            // Reset and set the timer interval to stop the animation.
	            StartCoroutine("HaltHintsAnimation", (_hint1.GetComponent<GlowSprite>().fadeinDuration +
	                                                _hint1.GetComponent<GlowSprite>().fadeoutDuration));
				// Clear container
	            hands.Clear();
	            // Clear references
	            hands = null;
	        }
	    }
		void HideHints()
	    {
	        //Hide renderer(s) to hide the hint element(s)
	        _hint1.renderer.enabled = false;
	        _hand1.renderer.enabled = false;
	        _hint2.renderer.enabled = false;
	        _hand2.renderer.enabled = false;
	    }
	    IEnumerator HaltHintsAnimation(float sec)
	    {
	        // Wait	for specified delay.
	        yield return new WaitForSeconds(sec);
	        //Disable the visibility (renderer) of the hint element lists.
	        HideHints();
	        //Wait for a specified delay before restarting the hints coroutine.
	        StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
	    }
	    void DetermineHintsStatus()
	    {
	        //Determine if the hints is visible. Overrides the remaining counter(s) and freeze the animation
	        if (Input.anyKey)
	        {
	            // Only the first frame of a press cancels the hint coroutines and hides the hints;
	            // later frames while held just keep the flag set.
	            if (!isEligibleToResetTimer)
	            {
	                StopCoroutine("StartHintsAnimation");
	                StopCoroutine("HaltHintsAnimation");
					
	                HideHints();
	            }
	            isEligibleToResetTimer = true;
	        }
	        else
	        {
				// Runs once on release: the idle countdown starts again from
				// IntervalInHintsDisplay, so hints only come back after that long without input.
				if (isEligibleToResetTimer)
				{
	            isEligibleToResetTimer = false;

	            // Both coroutines are stopped by name before restarting, so at most one hint cycle
	            // is pending at a time.
	            StopCoroutine("StartHintsAnimation");
	            StopCoroutine("HaltHintsAnimation");

	            StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
				}
	               
	        }
	    }
	    #endregion
		void Update()
	    {
	        DetermineHintsStatus();
	    }
		/*
		**	This method starts the animation of stanley that includes the sounds.
		**	sound: crazy_pg12_Stanley_VO_1
		**	sound: crazy_pg12_Stanley_VO_2
		*/
		private void PlayStanleyAnimation()
	    {
	        // Check animation of Stanleys animation if it is playing.
	        if (!_stanleyMouth.isPlayingAnim)
	        {
	            string url = "crazy_pg12_Stanley_VO_1";

	            // Toggles between the two lines: the first tap plays VO_1, the next VO_2, and so
	            // on.
	            if (_stanleyVOIndex == 1)
	            {
	                url = "crazy_pg12_Stanley_VO_2";
	                _stanleyVOIndex = 0;
	            }
	            else
	            {
	                _stanleyVOIndex = 1;
	            }

	            AUAssetLoader.LoadResources(
	                new CoroutineManager(this),
	                PageManager.Instance.ResourceAssetBundleURL,
	                1,
	                url,
	                delegate(Object val)
	                {
	                    // The clip is played before the mouth starts so the mouth animation runs
	                    // with the audio; stopStanleyAnim then waits on that same AudioSource.
	                    _stanleyMouth.gameObject.GetComponent<AudioSource>().clip = val as AudioClip;
	                    _stanleyMouth.gameObject.GetComponent<AudioSource>().Play();
	                    // Resets any blink in progress so the eyes restart together with the
	                    // voice.
	                    _stanleyEye.StopAndResetAllAnims();
	                    _stanleyMouth.PlayDefault();
	                    _stanleyEye.PlayDefault();
	                    StartCoroutine("stopStanleyAnim");
	                });
	        }
	    }

	    // WAIT FOR AUDIO FILE TO BE FINISHED 
	    private IEnumerator stopStanleyAnim()
	    {
	        // Polls every frame until the clip finishes, then stops the mouth and shows its
	        // resting frame.
	        while (_stanleyMouth.gameObject.GetComponent<AudioSource>().isPlaying)
	        {
	            yield return null;
	        }

	        _stanleyMouth.StopAndResetAllAnims();
	        // Sets the mouth sprite to its resting image after the animation is stopped.
	        _stanleyMouth.gameObject.GetComponent<AUSprite>().SetImage("pg12_stanley_mouth_01");
	    }
	    private IEnumerator stopLarryAnim()
	    {
	        while (_larryMouth.gameObject.GetComponent<AudioSource>().isPlaying)
	        {
	            yield return null;
	        }

	        _larryMouth.StopAndResetAllAnims();
	        _larryMouth.gameObject.GetComponent<AUSprite>().SetImage("pg12_larry_mouth_01");
	    }
		/*
		**	This method starts the animation of larry that includes the sounds.
		**	sound: crazy_pg12_Larry_VO_1
		**	sound: crazy_pg12_Larry_VO_2
		*/
		private void PlayLarryAniamtion()
	    {
	        //Check animation of larry's animation if it is playing.
	        if (!_larryMouth.isPlayingAnim)
	        {
	            string url = "crazy_pg12_Larry_VO_1";

	            if (_larryVOIndex == 1)
	            {
	                url = "crazy_pg12_Larry_VO_2";
	                _larryVOIndex = 0;
	            }
	            else
	            {
	                _larryVOIndex = 1;
	            }

	            AUAssetLoader.LoadResources(
	                new CoroutineManager(this),
	                PageManager.Instance.ResourceAssetBundleURL,
	                1,
	                url,
	                delegate(Object val)
	                {
	                    _larryMouth.gameObject.GetComponent<AudioSource>().clip = val as AudioClip;
	                    _larryMouth.gameObject.GetComponent<AudioSource>().Play();
	                    _larryEye.StopAndResetAllAnims();
	                    _larryEye.PlayDefault();
	                    _larryMouth.PlayDefault();
	                    StartCoroutine("stopLarryAnim");
	                });
	        }
	    }
		#endregion
		#region OnTouch-AUAnimationListener Listeners
	    public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
	    {
	        //Check if the layer that was touch is the same as _stanleyLayer layer
	        if (layer == _stanleyLayer)
	        {
				//if it is true. Play the stanley aniamtion
	            PlayStanleyAnimation();
	        }
			//Check if the layer that was touch is the same as _larryLayer layer	
	        else if (layer == _larryLayer)
	        {
				//if it is true. Play the larry aniamtion
	            PlayLarryAniamtion();
	        }

	        // Returns false for every touch.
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
		#region OnSwipe-AUSwiperListener Listeners
		//Swipe to the right to play the previous page
		public void OnRightSwipe()
	    {
	        Debug.Log("call OnRightSwipe");
	        DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
	    }
		//Swipe to the Left to play the next page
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
		#region Monobehaviour Methods
		private void OnDestroy()
		{
			// Clear up allocated references.
			_reader_audio_source = null;
			_stanleyMouth = null;
			_stanleyEye = null;
			_larryMouth = null;
			_larryEye = null;
			_stanleyLayer = null;
			_larryLayer = null;
			_text_fx_manager = null;
			_coroutine_manager = null;
			_hint1 = null;
			_hand1 = null;
			_hint2 = null;
			_hand2 = null;
		}
		#endregion
		#region Scene Listeners
	    public void OnSceneWillChange(AUScene scene)
	    {
	        // Stops narration before the page changes so it doesn't carry on into the next page.
	        _text_fx_manager.StopVoice();
	    }
	    public void OnSceneTransitionEnded(AUScene scene)
	    {
	    }
	    public void OnSceneReadyForChange(AUScene scene)
	    {
	    }
		#endregion
		#region The AUAnimationListener Listener
		public void OnAnimationEnded(AUAnimations anim)
	    {
	        // Fires for every animation that ends, mouths included; startEyeAnimAtRandom filters
	        // afterwards, so only the two eye sets get a new blink scheduled, which keeps blinking
	        // going in a loop.
	        StartCoroutine(startEyeAnimAtRandom(anim));
	    }

	    IEnumerator startEyeAnimAtRandom(AUAnimations anim)
	    {
	        //Randomize the time to play the eye animation set
	        float time = Random.Range(1, 4);
	        yield return new WaitForSeconds(time);

	        //If the animation is one of the characters' eye animation sets, play it after the random delay.
	        if (anim == _stanleyEye || anim == _larryEye)
	        {
	            anim.PlayDefault();
	        }
	    }
		#endregion
	}
}
