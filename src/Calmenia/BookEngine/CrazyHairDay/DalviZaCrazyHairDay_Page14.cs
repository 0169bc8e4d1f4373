/*
 * Runs one interactive story page. Start looks up scene objects by name, plays up to three
 * narration text blocks one after another, starts four idle eye animations with random gaps, loads
 * a water-drop sound and begins a hint cycle. The hint cycle is a pair of coroutines started by
 * name that call each other: StartHintsAnimation shows both hint glows and one random hand, then
 * HaltHintsAnimation hides them and schedules the next round. Update checks for held input every
 * frame, cancelling hints while input is held and restarting the cycle on release. Touching the
 * faucet plays the drop, touching the Stanley D overlay switches to the catch game scene, and
 * horizontal swipes turn pages.
 */
using UnityEngine;
using System.Collections;
using Spline;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
  public class DalviZaCrazyHairDay_Page14 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
  {
    /// <summary>
    /// The three text managers drive three separate text blocks, and they are started in order so
    /// each block follows the one before it.
    /// </summary>
    private AUTextFxManager _text_fx_manager;
    private AUTextFxManager _text_fx_manager2;
    private AUTextFxManager _text_fx_manager3;
    /// <summary>
    /// These are public so they can be assigned in the Unity inspector; each one is passed to
    /// LoadReaderAudio, and its clip length is read afterwards to offset the next text block.
    /// </summary>
    public AudioSource _reader_audio_source;
    public AudioSource _reader_audio_source2;
    public AudioSource _reader_audio_source3;
    private AUAnimations _stanleyEyeAnimA;
    private AUAnimations _stanleyEyeAnimB;
    private AUAnimations _stanleyEyeAnimC;
    private AUAnimations _stanleyEyeAnimD;
    private AUAnimations _waterDropAnim;
    private AULayer _Faucet;
    private AULayer _stanleyDLayer;
    /// <summary>
    /// Set from the first reader-audio callback. It picks between the sequential path and the
    /// silent highlight path, and it decides which voices OnSceneWillChange stops.
    /// </summary>
    bool _isUsingCustomAudio;

    // To Manage Corotutine work
    private CoroutineManager _coroutine_manager;

    /// <summary>
    /// Created in Start; its clip is filled in only when the asset bundle load calls back.
    /// </summary>
    private AudioSource _dropSFX;

    // Delcaring variables required for Hints
    private GameObject _hint1;
    private GameObject _hint2;
    private GameObject _hand1;
    private GameObject _hand2;

    /// <summary>
    /// True for as long as input is held, so the hints are cancelled once on press and restarted
    /// once on release rather than every frame.
    /// </summary>
    private bool isEligibleToResetTimer = false; // declaring bool for keeping track when to show hints

    private void Awake()
    {
      // Created in Awake so it already exists when Start passes it to AUAssetLoader.
      _coroutine_manager = new CoroutineManager(this);
    }


    // USE THIS FOR INITIALIZATION
    private void Start()
    {
      // GameObject.Find returns null for a missing name, so each lookup in Start throws if the
      // scene object is renamed or removed.
      _text_fx_manager = (AUTextFxManager)GameObject.Find ("Pg14_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent (typeof(AUTextFxManager));
			AUTextFxWord textFxWord = GameObject.Find("Pg14_Text_In_Effect").GetComponent<AUTextFxWord>();
			// The word component's audio filename is the key LoadReaderAudio uses to fetch this
			// block's narration.
			String filename    = textFxWord.m_textAudioFilename;

      _text_fx_manager2 = (AUTextFxManager)GameObject.Find ("Pg14_DalviZaCrazyHairDayTextFxWord_Manager2").GetComponent (typeof(AUTextFxManager));
      AUTextFxWord textFxWord2 = GameObject.Find("Pg14_Text_In_Effect2").GetComponent<AUTextFxWord>();
      String filename2    = textFxWord2.m_textAudioFilename;

      _text_fx_manager3 = (AUTextFxManager)GameObject.Find ("Pg14_DalviZaCrazyHairDayTextFxWord_Manager3").GetComponent (typeof(AUTextFxManager));
      AUTextFxWord textFxWord3 = GameObject.Find("Pg14_Text_In_Effect3").GetComponent<AUTextFxWord>();
      String filename3    = textFxWord3.m_textAudioFilename;

			_stanleyEyeAnimA=GameObject.Find("_2_pg14_stanleyA_eyeb").GetComponent<AUAnimations>();
			_stanleyEyeAnimB=GameObject.Find("_3_pg14_stanleyB_eyeb").GetComponent<AUAnimations>();
			_stanleyEyeAnimC=GameObject.Find("_4_pg14_stanleyC_eyeb").GetComponent<AUAnimations>();
			_stanleyEyeAnimD=GameObject.Find("_5_pg14_stanleyD_eyeb").GetComponent<AUAnimations>();
      _waterDropAnim=GameObject.Find("_6_pg14_water_drop").GetComponent<AUAnimations>();
      _Faucet = GameObject.Find("_7_faucet_overlay").GetComponent<AULayer>();
      _stanleyDLayer = GameObject.Find("_8_stanleyD_overlay").GetComponent<AULayer>();

			// Each eye animation waits its own random 1 to 3 seconds before playing, so the four
			// characters do not blink together; OnAnimationEnded keeps the loop going.
			StartCoroutine(startAnimAtRandom(_stanleyEyeAnimA));
			StartCoroutine(startAnimAtRandom(_stanleyEyeAnimB));
			StartCoroutine(startAnimAtRandom(_stanleyEyeAnimC));
      StartCoroutine(startAnimAtRandom(_stanleyEyeAnimD));

      // Everything that depends on narration runs inside this callback, because the clip lengths
      // used for timing are only known once the load reports back.
      var result = PersonalizationData.Instance.LoadReaderAudio(14, filename, _reader_audio_source, (bool val) =>
              {
	              _isUsingCustomAudio = val;

	              _text_fx_manager.LoadAudio(0, false, val);
	              _text_fx_manager.PlayEffect(0, 0.5f, 1f);

	              // The length of the first clip offsets the later blocks, so block two starts
	              // only after block one's audio.
	              float delay = _reader_audio_source.clip.length;

	              // On the standard path each load is nested in the one before it. For example,
	              // clips of 4 and 3 seconds give block two timings 4.5 and 5, and block three 7.5
	              // and 8.
	              if(!_isUsingCustomAudio)
	              {
                  PersonalizationData.Instance.LoadReaderAudio(14, filename2, _reader_audio_source2, (bool val2) =>
                  {
						        _text_fx_manager2.LoadAudio(0, false, val2);
                    _text_fx_manager2.PlayEffect(0, 0.5f+delay, 1f+delay);

						        // Read inside the second callback, where the second clip has just
						        // been set, so block three can be offset by both clip lengths.
						        float delay2 = _reader_audio_source2.clip.length;

                    PersonalizationData.Instance.LoadReaderAudio(14, filename3, _reader_audio_source3, (bool val3) =>
                    {
							        _text_fx_manager3.LoadAudio(0, false,val3);
                      _text_fx_manager3.PlayEffect(0, 0.5f+delay+delay2, 1f+delay+delay2);
                    });
                  });
	              }
	              else
	              {
		              //* Handles the in between audio cue showing low and high light colors
		              Color red = new Color(255.0f/255.0f, 0.0f, 0.0f, 1.0f);
		              Color black = new Color(0.0f, 0.0f, 0.0f, 1.0f);

                  // On the custom-audio path, blocks two and three get no voice. Both get the same
                  // timing arguments, 1.0 and delay+1.0, and the two callbacks switch the
                  // low-light colour to red and then back to black, replaying the animation each
                  // time.
                  _text_fx_manager2.PlayEffectWithoutAudio(0, 1.0f, delay+1.0f, () =>
                  {
			              textFxWord2.m_lowlight_color = red;
		                _text_fx_manager2.PlayAnimation();
		              }, () =>
				          {
					          textFxWord2.m_lowlight_color = black;
					          _text_fx_manager2.PlayAnimation();
				          });

		              _text_fx_manager3.PlayEffectWithoutAudio(0, 1.0f, delay+1.0f, () =>
		              {
			              textFxWord3.m_lowlight_color = red;
			              _text_fx_manager3.PlayAnimation();
		              }, () =>
		              {
			              textFxWord3.m_lowlight_color = black;
			              _text_fx_manager3.PlayAnimation();
		              });
	              }
              });

      // The AudioSource is added at runtime instead of being taken from the scene; StartWaterDrop
      // plays whatever clip the load has assigned to it.
      _dropSFX = gameObject.AddComponent<AudioSource>();
      // To load and play the SFX
      AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg14_sfx_water_drop", (UnityEngine.Object val) =>
      {
        _dropSFX.clip = val as AudioClip;
      });

      // Find the hint and hand game objects by name
      _hint1 = GameObject.Find("_9_pg14_hint1");
      _hand1 = GameObject.Find("_10_pg14_hand1");

      _hint2 = GameObject.Find("_11_pg14_hint2");
      _hand2 = GameObject.Find("_12_pg14_hand2");

      // Set the hints and hands to invisible
      _hint1.GetComponent<AULayer>().opacity = 0;
      _hint2.GetComponent<AULayer>().opacity = 0;
      _hand1.GetComponent<AULayer>().opacity = 0;
      _hand2.GetComponent<AULayer>().opacity = 0;

      // Start the coroutine to call hints after initial delay
      StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
    }

    /// <summary>
    ///  Coroutine to Start Hints animation
    /// </summary>
    /// <returns>The hints animation.</returns>
    /// <param name="sec">Seconds.</param>
    private IEnumerator StartHintsAnimation(float sec)
    {
      // Wait for the specified time and afterwards show random hints
      yield return new WaitForSeconds(sec);

      // When hints are disabled, the method returns without starting HaltHintsAnimation, so the
      // cycle stops here until a press and release in DetermineHintsStatus starts it again.
      if (PersonalizationData.Instance.IsHintsEnabled) 
      {
        // Assign the fadeIn Duration from pagemanager
        _hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
        _hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

        // The hands get only a fade-out duration here; their fade-in stays at whatever their
        // GlowSprite already holds.
        _hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

        _hint2.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
        _hint2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

        _hand2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;


        // Both hands go into a list so that exactly one of them can be chosen at random below.
        List<GameObject> hands = new List<GameObject>();
        // Enable both hints 
        _hint1.renderer.enabled = true;
        _hint1.GetComponent<GlowSprite>().StartAnimation();
        hands.Add (_hand1);
        _hint2.renderer.enabled = true;
        _hint2.GetComponent<GlowSprite>().StartAnimation();
        hands.Add (_hand2);
        // The integer overload of Random.Range excludes its upper bound, so with two hands the
        // index is 0 or 1.
        var index = UnityEngine.Random.Range (0, hands.Count);
        hands[index].renderer.enabled = true;
        hands [index].GetComponent<GlowSprite> ().StartAnimation();

        //For the time of hints being displayed, after fading artifacts will not count as hints inactivity. Therefore, API manager/Timer will start counting after displaying hints
        StartCoroutine("HaltHintsAnimation", _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration);

        hands.Clear();
        hands = null;

      }
    }
    /// <summary>
    /// To Handle the Hints Visibility Status
    /// </summary>
    private void HideHints()
    {
      // Only the renderers are switched off; StartHintsAnimation switches them back on before it
      // restarts the glows.
      _hint1.renderer.enabled = false;
      _hand1.renderer.enabled = false;
      _hint2.renderer.enabled = false;
      _hand2.renderer.enabled = false;
    }

    /// <summary>
    ///  Coroutine to Halt All Hints Animation
    /// </summary>
    /// <returns>The hints animation.</returns>
    /// <param name="sec">Seconds.</param>
    private IEnumerator HaltHintsAnimation(float sec)
    {
      // The wait is hint1's fade-in plus fade-out, so with values of 1 and 2 the hints are hidden
      // after 3 seconds, and the next round follows after IntervalInHintsDisplay.
      yield return new WaitForSeconds(sec);
      // Hide all the hints and hands
      HideHints();

      // Start All Hints Animation
      StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
    }

    /// <summary>
    /// Determines the hints appearance
    /// </summary>
    private void DetermineHintsStatus()
    {
      // If any key is held down, it will stop displaying hints
      if (Input.anyKey) {
        // Input.anyKey also counts held mouse buttons. On the first frame of a press, both hint
        // coroutines are stopped by name, which works only because they were started by name.
        if (!isEligibleToResetTimer) {
          StopCoroutine ("StartHintsAnimation");
          StopCoroutine ("HaltHintsAnimation");
          HideHints ();
        }
        // Stays set for the whole hold, so later frames of the same press skip the cancel step.
        isEligibleToResetTimer = true;

      } else {

        // If any keyboard or mouse action release
        // Reset Hints Animation To Produce hints after release of keyboard or mouse action
        if (isEligibleToResetTimer) {
          // On release the flag is cleared first so the restart below runs just once. The cycle
          // resumes after the regular interval rather than the initial delay.
          isEligibleToResetTimer = false;
          StopCoroutine ("StartHintsAnimation");
          StopCoroutine ("HaltHintsAnimation");
          StartCoroutine ("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
        }
      }
    }

    // Update is called once per frame
    private void Update()
    {
      // The hint state is checked every frame, so a press cancels hints on the same frame it is
      // detected.
      DetermineHintsStatus();
    }

    // Moves the page from page 14 to the game scene
    private void GotoCatchGame()
    {
      // Leaves the book page for the scene named here.
      CrazyHairDayScene.ChangeScene ("Catch-123");
    }

    // Starts the water drop on the faucet
    private void StartWaterDrop()
    {
      // Taps while the drop is still animating are ignored, so the sound is not restarted over a
      // running drop.
      if(!_waterDropAnim.isPlayingAnim)
      {
        _dropSFX.Play();
        _waterDropAnim.PlayDefault();
      }
    }

    #region implemented abstract members of AUTouchListener
    /// <summary>
    /// Every touched layer is logged, but only the faucet and the Stanley D overlay react. All four
    /// touch callbacks return false.
    /// </summary>
    public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
    {
      Debug.Log("layer:"+layer.name);

      // Layers are matched by reference against the components cached in Start.
      if(layer==_Faucet)
      {
        StartWaterDrop();
      }
      else if(layer==_stanleyDLayer)
      {
        GotoCatchGame();
      }
		
      // stop page swapping
      return false;
    }
    public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
    {
      // continue page swapping
      return false;
    }
    public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
    {
      // continue page swapping
      return false;
    }
    public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
    {
    }
    #endregion
    #region implemented abstract members of AUSceneListener
    public void OnSceneWillChange (AUScene scene)
    {
      _text_fx_manager.StopVoice ();
      // Managers two and three load a voice only on the standard path, so their voices are stopped
      // only when custom audio is not in use.
      if(!_isUsingCustomAudio)
      {
        _text_fx_manager2.StopVoice ();
        _text_fx_manager3.StopVoice ();
      }
    }
    public void OnSceneTransitionEnded (AUScene scene)
    {
    }
    public void OnSceneReadyForChange (AUScene scene)
    {
    }
    #endregion
    #region AUSwipeListener implementation
    public void OnRightSwipe ()
    {
      Debug.Log ("call OnRightSwipe");
      // A right swipe goes back one page and a left swipe goes forward; up and down swipes only
      // log.
      DalviZaCrazyHairDayPageNavigationHelper.PreviousPage ();
    }
    public void OnLeftSwipe ()
    {
      Debug.Log ("call OnLeftSwipe");
      DalviZaCrazyHairDayPageNavigationHelper.NextPage ();
    }


    public void OnDownSwipe ()
    {
      Debug.Log ("call OnDownSwipe");
    }
    public void OnUpSwipe ()
    {
      Debug.Log ("call OnUpSwipe");
    }
    #endregion
    private IEnumerator startAnimAtRandom(AUAnimations anim)
    {
      // With integer arguments, Random.Range returns 1, 2 or 3, which becomes a whole-second
      // delay.
      float time = UnityEngine.Random.Range(1, 4);

      yield return new WaitForSeconds(time);

      anim.PlayDefault();
    }

    /// <summary>
    /// Every animation reported as ended is queued again after a random wait, which is what keeps
    /// the eye animations started in Start looping.
    /// </summary>
    public void OnAnimationEnded(AUAnimations anim)
    {
      StartCoroutine(startAnimAtRandom(anim));
    }

    private void OnDestroy()
    {
      // Drops every cached reference once the component is destroyed.
      _reader_audio_source = null;
      _reader_audio_source2 = null;
      _reader_audio_source3 = null;
      _text_fx_manager = null;
      _text_fx_manager2 = null;
      _text_fx_manager3 = null;
      _stanleyEyeAnimA=null;
      _stanleyEyeAnimB=null;
      _stanleyEyeAnimC = null;
      _stanleyEyeAnimD = null;
      _waterDropAnim = null;
      _Faucet = null;
      _stanleyDLayer = null;
      _coroutine_manager = null;
      _dropSFX= null;
      _hint1 = null;
      _hint2 = null;
      _hand1 = null;
      _hand2 = null;
    }
  }
}
