/*
 * Runs a page where two characters react to taps. Start finds Larry's and Stanley's parts by name,
 * plays one or two narration text blocks in order, starts each character's idle blink and begins a
 * hint cycle that Update cancels while input is held and restarts on release. Tapping Stanley
 * plays a fixed frame range on all his parts along with a sound. Tapping Larry alternates between
 * two voice clips loaded on demand and animates his parts until the clip finishes; stopLarryAnim
 * then resets them to their rest images and resumes blinking. Blinks chain through
 * OnAnimationEnded and startAnimAtRandom, which picks frames by comparing animation names.
 */
using UnityEngine;
using System.Collections;
using Spline;
using System;
using System.Collections.Generic;

/// <summary>
///  Page.15 will contain Larry facing with the hands of Stan across the table where Stan clicks into Larrys hair making him expose his ears.
/// VOA1 & VOA2- Video cue on Stan’s side with Audio cue in foreground and Video cue on Larry with Audio cue in background
/// </summary>

namespace Calmenia.BookEngine.CrazyHairDay
{
  public class DalviZaCrazyHairDay_Page15 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
  {
    private AUTextFxManager _text_fx_manager;
    private AUTextFxManager _text_fx_manager2;
    public AudioSource _reader_audio_source;
    public AudioSource _reader_audio_source2;

    // To Manage Corotutine work
    private CoroutineManager _coroutine_manager;

    /// <summary>
    /// Larry's parts are kept as GameObjects because touch handling compares the touched layer's
    /// gameObject against them.
    /// </summary>
    private GameObject _larryBody;
    private GameObject _larryMouth;
    private GameObject _larryFace;
    private GameObject _larryEyes;

    private GameObject _stanleyBody;
    private GameObject _stanleyHandhair;
    private GameObject _stanleyMouth;
    private GameObject _stanleyEyes;

    /// <summary>
    /// Besides being played, these two eye animations act as name keys in startAnimAtRandom.
    /// </summary>
    private AUAnimations _stanleyEyeAnim;
    private AUAnimations _larryEyeAnim;

    private GameObject _hint1;
    private GameObject _hint2;
    private GameObject _hand1;
    private GameObject _hand2;

    /// <summary>
    /// Set while input is held, so the hints are cancelled once on press and restarted once on
    /// release.
    /// </summary>
    private bool isEligibleToResetTimer = false; // declaring bool for keeping track when to show hints

    /// <summary>
    /// Set from the first reader-audio callback; it picks the second block's path and whether
    /// OnSceneWillChange stops the second voice.
    /// </summary>
    bool _isUsingCustomAudio;

    /// <summary>
    /// Alternates between 0 and 1; 0 means Larry's next tap plays the first voice clip.
    /// </summary>
    private int _larryVOIndex;


    private void Awake()
    {
      _coroutine_manager = new CoroutineManager(this);
    }


    // USE THIS FOR INITIALIZATION
    private void Start()
    {

      // GameObject.Find returns null for a missing name, so each lookup and GetComponent here
      // throws if the scene object is renamed.
      _larryBody = GameObject.Find("_2_pg15_larry_body");
      _larryEyes = GameObject.Find("_4_pg15_larry_eyeb_01");
      _larryMouth = GameObject.Find("_3_pg15_larry_mouth_01");
      _larryFace = GameObject.Find("_5_pg15_larry_face_00");
      _larryEyeAnim = _larryEyes.GetComponent<AUAnimations>();


      _stanleyBody = GameObject.Find("_6_pg15_stanley_body_01");
      _stanleyHandhair = GameObject.Find("_7_pg15_stanley_handhair_01");
      _stanleyMouth = GameObject.Find("_9_pg15_stanley_mouth_01");
      _stanleyEyes = GameObject.Find("_8_pg15_stanley_eyeb_01");
      _stanleyEyeAnim = _stanleyEyes.GetComponent<AUAnimations>();

      _text_fx_manager = (AUTextFxManager)GameObject.Find ("Pg15_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent (typeof(AUTextFxManager));
      AUTextFxWord textFxWord = GameObject.Find("Pg15_Text_In_Effect").GetComponent<AUTextFxWord>();
      String filename    = textFxWord.m_textAudioFilename;

      _text_fx_manager2 = (AUTextFxManager)GameObject.Find ("Pg15_DalviZaCrazyHairDayTextFxWord_Manager2").GetComponent (typeof(AUTextFxManager));
      AUTextFxWord textFxWord2 = GameObject.Find("Pg15_Text_In_Effect2").GetComponent<AUTextFxWord>();
      String filename2 = textFxWord2.m_textAudioFilename;

          // Both text blocks are driven from inside this callback, because the first clip's
          // length, which offsets the second block, is known only after the load.
          PersonalizationData.Instance.LoadReaderAudio(15, filename, _reader_audio_source, (bool val) =>
          {
            _isUsingCustomAudio = val;
            
            _text_fx_manager.LoadAudio(0, false, val);
            _text_fx_manager.PlayEffect(0, 0.5f, 1f);
            
            float delay = _reader_audio_source.clip.length;
            
            // On the standard path, the second load is nested in the first. For example, a
            // 5-second first clip gives the second block timings 5.5 and 6.
            if(!_isUsingCustomAudio)
            {
              PersonalizationData.Instance.LoadReaderAudio(15, filename2, _reader_audio_source2, (bool val2) =>
              {
                _text_fx_manager2.LoadAudio(0, false, val2);
                _text_fx_manager2.PlayEffect(0, 0.5f+delay, 1f+delay);
              });
            }
            else
            {
              //* Handles the in between audio cue showing low and high light colors
              Color red = new Color(255.0f/255.0f, 0.0f, 0.0f, 1.0f);
              Color black = new Color(0.0f, 0.0f, 0.0f, 1.0f);
              
              // With custom audio, the second block plays silently over the window 1.0 to
              // delay+1.0, and its callbacks turn the low-light colour red and then back to black,
              // replaying the animation each time.
              _text_fx_manager2.PlayEffectWithoutAudio(0, 1.0f, delay+1.0f, () =>
                                {
                textFxWord2.m_lowlight_color = red;
                _text_fx_manager2.PlayAnimation();
              }, () =>
                {
                textFxWord2.m_lowlight_color = black;
                _text_fx_manager2.PlayAnimation();
              });
            }
          });


      // Each eye waits a random 1 to 3 seconds before its first blink, so the two characters do
      // not blink in step.
      StartCoroutine(startAnimAtRandom(_larryEyeAnim));
      StartCoroutine(startAnimAtRandom(_stanleyEyeAnim));
      
      _hint1 = GameObject.Find("_10_pg15_hint1");
      _hand1 = GameObject.Find("_11_pg15_hand1");
      
      _hint2 = GameObject.Find("_12_pg15_hint2");
      _hand2 = GameObject.Find("_13_pg15_hand2");

      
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

      // If hints are disabled, HaltHintsAnimation is never started, so the cycle waits for a press
      // and release in DetermineHintsStatus to begin again.
      if (PersonalizationData.Instance.IsHintsEnabled) 
      {
        
        // Assign the fadeIn Duration from pagemanager
        _hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
        _hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
        
        // The hands get only a fade-out duration; their fade-in keeps the GlowSprite's own value.
        _hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
        
        _hint2.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
        _hint2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
        
        _hand2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
        
        
        List<GameObject> hands = new List<GameObject>();
        // Enable both hints 
        _hint1.renderer.enabled = true;
        _hint1.GetComponent<GlowSprite>().StartAnimation();
        hands.Add (_hand1);
        _hint2.renderer.enabled = true;
        _hint2.GetComponent<GlowSprite>().StartAnimation();
        hands.Add (_hand2);
        // The integer Random.Range excludes the upper bound, so one of the two hands, at index 0
        // or 1, is shown.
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
      // Waits hint1's fade-in plus fade-out, for example 1 + 2 = 3 seconds, then hides everything
      // and schedules the next round after IntervalInHintsDisplay.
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
        // Input.anyKey covers held mouse buttons too. The coroutines were started by name, which
        // is what lets StopCoroutine with a string stop them on the first frame of a press.
        if (!isEligibleToResetTimer) {
          StopCoroutine("StartHintsAnimation");
          StopCoroutine("HaltHintsAnimation");	
          HideHints();
        }
        isEligibleToResetTimer = true;
        
      } else {
        
        // If any keyboard or mouse action release
        // Reset Hints Animation To Produce hints after release of keyboard or mouse action	
        if (isEligibleToResetTimer) {
          // The flag is cleared before restarting, so the restart runs once per release and uses
          // the regular interval, not the initial delay.
          isEligibleToResetTimer = false;
          StopCoroutine("StartHintsAnimation");
          StopCoroutine("HaltHintsAnimation");	
          StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
        }
      }
    }
    
    // Update is called once per frame
    private void Update()
    {
      // Input is polled every frame so hints react on the same frame a press or release occurs.
      DetermineHintsStatus();
    }

    #region AUAnimationsListener implementation
    public void OnAnimationEnded (AUAnimations anim)
    {
      // Any ended animation is sent back to startAnimAtRandom, but only the two eye animations are
      // actually replayed there.
      StartCoroutine(startAnimAtRandom(anim));
    }

    private IEnumerator startAnimAtRandom(AUAnimations anim)
    {
      // With integer arguments, Random.Range gives 1, 2 or 3 seconds.
      float time = UnityEngine.Random.Range(1, 4);
      
      yield return new WaitForSeconds(time);

      // Animations are told apart by GameObject name. The check that nothing is already playing
      // keeps a blink from cutting into a long tap animation, and animations with other names end
      // here without replaying.
      if(anim.name == _larryEyeAnim.name && !anim.isPlayingAnim)
      {
        // Larry's blink is frames 69 to 75, played once; Stanley's below is frames 12 to 18.
        anim.PlayDefault(AUAnimations.AnimationType.Once, 69, 75);
      }
      
      if(anim.name == _stanleyEyeAnim.name && !anim.isPlayingAnim)
      {
        anim.PlayDefault(AUAnimations.AnimationType.Once, 12, 18);
      }
    }
    #endregion
    #region AUTouchListener implementation

    void StanlyClicked()
    {
      // A tap is ignored while the hand-hair or mouth animation from the previous tap is still
      // running.
      if(_stanleyHandhair.GetComponent<AUAnimations>().isPlayingAnim)
        return;

      if(_stanleyMouth.GetComponent<AUAnimations>().isPlayingAnim)
        return;

      // The idle blink is stopped first so it does not overlap the eyes' part of the tap
      // animation.
      _stanleyEyeAnim.StopAllAnims();
			
      // All four of Stanley's parts play the same frames, 33 to 125, so they stay in step.
      _stanleyBody.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 33, 125);
      _stanleyHandhair.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 33, 125);
      _stanleyMouth.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 33, 125);

			_stanleyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 33, 125);

      // Plays whatever clip is already on the mouth's AudioSource; no clip is loaded for Stanley
      // here.
      _stanleyMouth.GetComponent<AudioSource>().Play();
    }

    void LarryClicked()
    {
      // A tap is ignored while Larry's mouth or face is still animating from the previous tap.
      if(_larryMouth.GetComponent<AUAnimations>().isPlayingAnim)
        return;

      if(_larryFace.GetComponent<AUAnimations>().isPlayingAnim)
        return;

      // The clip alternates with each accepted tap. With index 0, the first clip plays and the
      // index becomes 1; the next tap plays the second clip and sets it back to 0.
      string filename = "crazy_pg15_Larry_VO_1";
      if(_larryVOIndex == 1)
      {
        filename = "crazy_pg15_Larry_VO_2";
        _larryVOIndex = 0;
      }
      else _larryVOIndex = 1;

      // Each tap loads its clip through a new CoroutineManager, and the audio and animations begin
      // only in the load callback, once the clip is available.
      AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, filename, (UnityEngine.Object val) => 
                                  {
        _larryMouth.gameObject.GetComponent<AudioSource>().clip = val as AudioClip;
        _larryMouth.gameObject.GetComponent<AudioSource>().Play();
        
        _larryEyeAnim.StopAllAnims();

        
        // Body, mouth, face and eyes all play frames 3 to 183 once; stopLarryAnim cuts them short
        // when the voice ends.
        _larryBody.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 3, 183);
        _larryMouth.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 3, 183);
        _larryFace.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 3, 183);

        _larryEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 3, 183);

        // Started by name, like the hint coroutines.
        StartCoroutine("stopLarryAnim");
      });
    }

    IEnumerator stopLarryAnim()
    {
      // Yields one frame per pass while the voice clip is still playing, so the reset waits for
      // the audio rather than the animation.
      while (_larryMouth.gameObject.GetComponent<AudioSource>().isPlaying) 
      {
        yield return null;
      }
      
      // Mouth, eyes and face are stopped and reset, but the body animation is left to run to its
      // end.
      _larryMouth.GetComponent<AUAnimations>().StopAndResetAllAnims();
      _larryEyeAnim.GetComponent<AUAnimations>().StopAndResetAllAnims();
      _larryFace.GetComponent<AUAnimations>().StopAndResetAllAnims();

      // Each part is set back to its rest sprite so Larry does not freeze on the last frame shown.
      _larryMouth.gameObject.GetComponent<AUSprite>().SetImage("pg15_larry_mouth_01");
      _larryFace.gameObject.GetComponent<AUSprite>().SetImage("pg15_larry_face_00");
      _larryEyeAnim.gameObject.GetComponent<AUSprite>().SetImage("pg15_larry_eyeb_01");

      // Restarts the idle blink that LarryClicked stopped.
      StartCoroutine(startAnimAtRandom(_larryEyeAnim));
    }

    public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
    {
      // Only the body and hand-hair trigger Stanley, and only the body, mouth and face trigger
      // Larry; taps on either character's eyes or on Stanley's mouth do nothing.
      if(layer.gameObject == _stanleyBody || layer.gameObject == _stanleyHandhair)
      {
        StanlyClicked();
      }
      if(layer.gameObject == _larryBody || layer.gameObject == _larryMouth || layer.gameObject == _larryFace)
      {
        LarryClicked();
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
   
      // The second text block loads a voice only on the standard path, so its voice is stopped
      // only then.
      if(!_isUsingCustomAudio)
      {
        _text_fx_manager2.StopVoice ();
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
      // A right swipe goes back a page and a left swipe goes forward; up and down swipes only log.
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
    private void OnDestroy()
    {
      // Drops every cached reference once the component is destroyed.
      _reader_audio_source = null;
      _reader_audio_source2 = null;
      _text_fx_manager = null;
      _text_fx_manager2 = null;

      _coroutine_manager = null;
      
      _larryBody = null;
      _larryMouth = null;
      _larryFace = null;
      _larryEyes = null;
      
      _stanleyBody = null;
      _stanleyHandhair = null;
      _stanleyMouth = null;
      _stanleyEyes = null;
      
      _stanleyEyeAnim = null;
      _larryEyeAnim = null;

      _hint1 = null;
      _hint2 = null;
      _hand1 = null;
      _hand2 = null;
    }


  }
}
