/*
 * Runs one interactive storybook page: it reads the page text aloud with a text effect, makes a
 * crowd of characters blink at random moments, and cycles a glowing hint until the _stanley object
 * is touched. Start finds every scene object by name, caches its AUAnimations component, and
 * starts one delayed blink coroutine per open-eye animation plus _stanleyEyeAnim. The first touch
 * on _stanley hides it, plays the flash animation and sound, plays frames 87 to 90 on each kid and
 * _winger01, and swaps the eyeb01 eye layers for the eyeb02 ones. OnAnimationEnded then either
 * rewinds a finished animation to frame 0 (only while _stanley is still shown) or schedules
 * another random play for an eyeb02 animation. Update checks held input every frame to pause and
 * restart the hint cycle, left and right swipes change page, and a scene change stops the reading
 * voice.
 */
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
    /// <summary>
    /// Page Number: 18
    /// Logic for Animation start value, end value & behaviour.
    /// </summary>
    public class DalviZaCrazyHairDay_Page18 : MonoBehaviour, AUTouchListener, AUSceneListener, AUAnimationsListener, AUSwipeListener
    {
        // Audio
        public AudioSource _reader_audio_source;
        /// <summary>
        /// Assigned in Start and used by the reader-audio callback and by OnSceneWillChange; it is
        /// null until Start runs.
        /// </summary>
        private AUTextFxManager _text_fx_manager;

        private CoroutineManager _coroutine_manager;

        //Audio
        private AudioSource _flashSFX = null;

        //bool values
        private bool isStanleyDisappeared = false;

        /// <summary>
        /// The one touch target on this page; isStanleyDisappeared is set once this object has been
        /// touched and hidden, and from then on it stops OnAnimationEnded from rewinding animations
        /// to frame 0.
        /// </summary>
        private GameObject _stanley;

        //GameObject variables
        private GameObject _kid01;
        /// <summary>
        /// Body objects for each kid and _winger01; PlayKidsAnimations plays frames 87 to 90 on
        /// their AUAnimations when _stanley is touched.
        /// </summary>
        private GameObject _kid02;
        private GameObject _kid03;
        private GameObject _kid04;
        private GameObject _kid05;
        private GameObject _kid06;
        private GameObject _kid07;
        private GameObject _kid08;
        private GameObject _kid09;
        private GameObject _kid10;
        private GameObject _kid11;
        private GameObject _kid12;
        private GameObject _kid13;
        private GameObject _kid14;
        private GameObject _winger01;
        private GameObject _flash;

        /// <summary>
        /// Eye01 objects (eyeb01) blink before the touch, and ChangeEyeAnimations hides their
        /// renderers. Eye02 objects (eyeb02) only animate after the touch. _stanleyEye is grouped
        /// with the Eye01 set.
        /// </summary>
        private GameObject _kid01Eye01;
        private GameObject _kid01Eye02;
        private GameObject _kid02Eye01;
        private GameObject _kid02Eye02;
        private GameObject _kid03Eye01;
        private GameObject _kid03Eye02;
        private GameObject _kid04Eye01;
        private GameObject _kid04Eye02;
        private GameObject _kid05Eye01;
        private GameObject _kid05Eye02;
        private GameObject _kid06Eye01;
        private GameObject _kid06Eye02;
        private GameObject _kid07Eye01;
        private GameObject _kid07Eye02;
        private GameObject _kid08Eye01;
        private GameObject _kid08Eye02;
        private GameObject _kid09Eye01;
        private GameObject _kid09Eye02;
        private GameObject _kid10Eye01;
        private GameObject _kid10Eye02;
        private GameObject _kid11Eye01;
        private GameObject _kid11Eye02;
        private GameObject _kid12Eye01;
        private GameObject _kid12Eye02;
        private GameObject _kid13Eye01;
        private GameObject _kid13Eye02;
        private GameObject _kid14Eye01;
        private GameObject _kid14Eye02;
        private GameObject _wingerEye01;
        private GameObject _wingerEye02;
        private GameObject _stanleyEye;

        /// <summary>
        /// Cached in Start so the blink coroutines and ChangeEyeAnimations do not call GetComponent
        /// again. Eye01 animations get a blink coroutine in Start, while Eye02 animations are first
        /// played from ChangeEyeAnimations.
        /// </summary>
        private AUAnimations _kid01Eye01Anim;
        private AUAnimations _kid01Eye02Anim;
        private AUAnimations _kid02Eye01Anim;
        private AUAnimations _kid02Eye02Anim;
        private AUAnimations _kid03Eye01Anim;
        private AUAnimations _kid03Eye02Anim;
        private AUAnimations _kid04Eye01Anim;
        private AUAnimations _kid04Eye02Anim;
        private AUAnimations _kid05Eye01Anim;
        private AUAnimations _kid05Eye02Anim;
        private AUAnimations _kid06Eye01Anim;
        private AUAnimations _kid06Eye02Anim;
        private AUAnimations _kid07Eye01Anim;
        private AUAnimations _kid07Eye02Anim;
        private AUAnimations _kid08Eye01Anim;
        private AUAnimations _kid08Eye02Anim;
        private AUAnimations _kid09Eye01Anim;
        private AUAnimations _kid09Eye02Anim;
        private AUAnimations _kid10Eye01Anim;
        private AUAnimations _kid10Eye02Anim;
        private AUAnimations _kid11Eye01Anim;
        private AUAnimations _kid11Eye02Anim;
        private AUAnimations _kid12Eye01Anim;
        private AUAnimations _kid12Eye02Anim;
        private AUAnimations _kid13Eye01Anim;
        private AUAnimations _kid13Eye02Anim;
        private AUAnimations _kid14Eye01Anim;
        private AUAnimations _kid14Eye02Anim;

        /// <summary>
        /// _stanleyEyeAnim is stopped and hidden together with the Eye01 set but has no eyeb02
        /// animation to replace it. _flashAnim plays only from StanleyTouched.
        /// </summary>
        private AUAnimations _wingerEye01Anim;
        private AUAnimations _wingerEye02Anim;
        private AUAnimations _flashAnim;
        private AUAnimations _stanleyEyeAnim;

        /// <summary>
        /// Hint glow and hand objects; both start at zero opacity and are shown only by toggling
        /// their renderers inside the hint cycle.
        /// </summary>
        private GameObject _hint1 = null, _hand1 = null;
        /// <summary>
        /// _isHint1Disabled turns true only in StanleyTouched and then blocks every restart of the
        /// hint cycle. _isEligibleToResetTimer records that input was held on an earlier frame, so
        /// that releasing it restarts the cycle once instead of on every frame.
        /// </summary>
        private bool _isHint1Disabled = false, _isEligibleToResetTimer = false;

        /// <summary>
        /// Loads the Page Resources like text,interactions etc.
        /// </summary>
        private void Awake()
        {
            // Created before Start runs. The asset load in Start builds its own separate
            // CoroutineManager rather than using this one.
            _coroutine_manager = new CoroutineManager(this);

        }

        /// <summary>
        /// Displays the Page Contents.
        /// </summary>
        private void Start()
        {
            // This must be assigned before LoadReaderAudio is called, because the callback passed
            // below uses _text_fx_manager and could run as soon as the audio is ready.
            _text_fx_manager = (AUTextFxManager)GameObject.Find("Pg18_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));

            AUTextFxWord text = GameObject.Find("Pg18_Text_In_Effect").GetComponent<AUTextFxWord>();
            string audioFileName = text.m_textAudioFilename;
            // Reader audio for page 18 is loaded into _reader_audio_source. When the clip x
            // arrives, the callback loads it into text effect slot 0 and plays effect 0 with the
            // two timing arguments shown.
            bool isFileExternal = PersonalizationData.Instance.LoadReaderAudio(18, audioFileName, _reader_audio_source, x =>
            {
                _text_fx_manager.LoadAudio(0, false, x);
                _text_fx_manager.PlayEffect(0, 0.5f, 1f);
            });

            //Initialize all game objects
            isStanleyDisappeared = false;
            // GameObject.Find matches exact names and finds only active objects. If a scene object
            // is renamed or inactive, its field stays null and the GetComponent calls below throw,
            // so these strings must match the scene.
            _stanley = GameObject.Find("_48_pg18_stanley_01");
            _kid11 = GameObject.Find("_3_pg18_kid11_01");
            _kid13 = GameObject.Find("_6_pg18_kid13_01");
            _kid07 = GameObject.Find("_9_pg18_kid07_01");
            _kid12 = GameObject.Find("_12_pg18_kid12_01");
            _winger01 = GameObject.Find("_15_pg18_winger_01");
            _kid14 = GameObject.Find("_18_pg18_kid14_01");
            _kid10 = GameObject.Find("_21_pg18_kid10_01");
            _kid08 = GameObject.Find("_24_pg18_kid08_01");
            _kid09 = GameObject.Find("_27_pg18_kid09_01");
            _kid06 = GameObject.Find("_30_pg18_kid06_01");
            _kid05 = GameObject.Find("_33_pg18_kid05_01");
            _kid04 = GameObject.Find("_36_pg18_kid04_01");
            _kid03 = GameObject.Find("_39_pg18_kid03_01");
            _kid02 = GameObject.Find("_42_pg18_kid02_01");
            _kid01 = GameObject.Find("_45_pg18_kid01_01");
            _flash = GameObject.Find("_50_pg18_flash_00");
            _kid01Eye01 = GameObject.Find("_47_pg18_kid01_eyeb01_01");
            _kid01Eye02 = GameObject.Find("_46_pg18_kid01_eyeb02_00");
            _kid02Eye01 = GameObject.Find("_44_pg18_kid02_eyeb01_01");
            _kid02Eye02 = GameObject.Find("_43_pg18_kid02_eyeb02_00");
            _kid03Eye01 = GameObject.Find("_41_pg18_kid03_eyeb01_01");
            _kid03Eye02 = GameObject.Find("_40_pg18_kid03_eyeb02_00");
            _kid04Eye02 = GameObject.Find("_37_pg18_kid04_eyeb02_00");
            _kid04Eye01 = GameObject.Find("_38_pg18_kid04_eyeb01_01");
            _kid05Eye01 = GameObject.Find("_35_pg18_kid05_eyeb01_01");
            _kid05Eye02 = GameObject.Find("_34_pg18_kid05_eyeb02_00");
            _kid06Eye01 = GameObject.Find("_32_pg18_kid06_eyeb01_01");
            _kid06Eye02 = GameObject.Find("_31_pg18_kid06_eyeb02_00");
            _kid07Eye01 = GameObject.Find("_11_pg18_kid07_eyeb01_01");
            _kid07Eye02 = GameObject.Find("_10_pg18_kid07_eyeb02_00");
            _kid08Eye01 = GameObject.Find("_26_pg18_kid08_eyeb01_01");
            _kid08Eye02 = GameObject.Find("_25_pg18_kid08_eyeb02_00");
            _kid09Eye01 = GameObject.Find("_29_pg18_kid09_eyeb01_01");
            _kid09Eye02 = GameObject.Find("_28_pg18_kid09_eyeb02_00");
            _kid10Eye01 = GameObject.Find("_23_pg18_kid10_eyeb01_01");
            _kid10Eye02 = GameObject.Find("_22_pg18_kid10_eyeb02_00");
            _kid11Eye01 = GameObject.Find("_5_pg18_kid11_eyeb01_01");
            _kid11Eye02 = GameObject.Find("_4_pg18_kid11_eyeb02_00");
            _kid12Eye01 = GameObject.Find("_14_pg18_kid12_eyeb01_01");
            _kid12Eye02 = GameObject.Find("_13_pg18_kid12_eyeb02_00");
            _kid13Eye01 = GameObject.Find("_8_pg18_kid13_eyeb01_01");
            _kid13Eye02 = GameObject.Find("_7_pg18_kid13_eyeb02_00");
            _kid14Eye01 = GameObject.Find("_20_pg18_kid14_eyeb01_01");
            _kid14Eye02 = GameObject.Find("_19_pg18_kid14_eyeb02_00");
            _wingerEye01 = GameObject.Find("_17_pg18_winger_eyeb01_01");
            _wingerEye02 = GameObject.Find("_16_pg18_winger_eyeb02_00");
            _stanleyEye = GameObject.Find("_49_pg18_stanley_eyeb_01");

            // Each eye object must carry an AUAnimations component. A missing one leaves a null
            // field that later makes the blink coroutine, ChangeEyeAnimations or StanleyTouched
            // throw.
            _kid01Eye01Anim = _kid01Eye01.GetComponent<AUAnimations>();
            _kid01Eye02Anim = _kid01Eye02.GetComponent<AUAnimations>();
            _kid02Eye01Anim = _kid02Eye01.GetComponent<AUAnimations>();
            _kid02Eye02Anim = _kid02Eye02.GetComponent<AUAnimations>();
            _kid03Eye01Anim = _kid03Eye01.GetComponent<AUAnimations>();
            _kid03Eye02Anim = _kid03Eye02.GetComponent<AUAnimations>();
            _kid04Eye01Anim = _kid04Eye01.GetComponent<AUAnimations>();
            _kid04Eye02Anim = _kid04Eye02.GetComponent<AUAnimations>();
            _kid05Eye01Anim = _kid05Eye01.GetComponent<AUAnimations>();
            _kid05Eye02Anim = _kid05Eye02.GetComponent<AUAnimations>();
            _kid06Eye01Anim = _kid06Eye01.GetComponent<AUAnimations>();
            _kid06Eye02Anim = _kid06Eye02.GetComponent<AUAnimations>();
            _kid07Eye01Anim = _kid07Eye01.GetComponent<AUAnimations>();
            _kid07Eye02Anim = _kid07Eye02.GetComponent<AUAnimations>();
            _kid08Eye01Anim = _kid08Eye01.GetComponent<AUAnimations>();
            _kid08Eye02Anim = _kid08Eye02.GetComponent<AUAnimations>();
            _kid09Eye01Anim = _kid09Eye01.GetComponent<AUAnimations>();
            _kid09Eye02Anim = _kid09Eye02.GetComponent<AUAnimations>();
            _kid10Eye01Anim = _kid10Eye01.GetComponent<AUAnimations>();
            _kid10Eye02Anim = _kid10Eye02.GetComponent<AUAnimations>();
            _kid11Eye01Anim = _kid11Eye01.GetComponent<AUAnimations>();
            _kid11Eye02Anim = _kid11Eye02.GetComponent<AUAnimations>();
            _kid12Eye01Anim = _kid12Eye01.GetComponent<AUAnimations>();
            _kid12Eye02Anim = _kid12Eye02.GetComponent<AUAnimations>();
            _kid13Eye01Anim = _kid13Eye01.GetComponent<AUAnimations>();
            _kid13Eye02Anim = _kid13Eye02.GetComponent<AUAnimations>();
            _kid14Eye01Anim = _kid14Eye01.GetComponent<AUAnimations>();
            _kid14Eye02Anim = _kid14Eye02.GetComponent<AUAnimations>();
            _wingerEye01Anim = _wingerEye01.GetComponent<AUAnimations>();
            _wingerEye02Anim = _wingerEye02.GetComponent<AUAnimations>();
            _flashAnim = _flash.GetComponent<AUAnimations>();
            _stanleyEyeAnim = _stanleyEye.GetComponent<AUAnimations>();

            //Set Animations
            StartCoroutine(startAnimAtRandom(_kid01Eye01Anim));
            // Together with the call above and those that follow, this starts one independent
            // coroutine per eyeb01 animation and one for _stanleyEyeAnim, 16 in all. Each picks
            // its own random delay, so the blinks do not line up. The eyeb02 animations are left
            // idle here.
            StartCoroutine(startAnimAtRandom(_kid02Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid03Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid04Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid05Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid06Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid07Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid08Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid09Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid10Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid11Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid12Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid13Eye01Anim));
            StartCoroutine(startAnimAtRandom(_kid14Eye01Anim));
            StartCoroutine(startAnimAtRandom(_wingerEye01Anim));
            StartCoroutine(startAnimAtRandom(_stanleyEyeAnim));

            //Flash sfx
            _flashSFX = gameObject.AddComponent<AudioSource>();
            // The flash sound is fetched asynchronously from the resource asset bundle into an
            // AudioSource added at runtime. The clip is only set when the callback runs, so
            // _flashSFX.Play before then has no clip to play.
            AUAssetLoader.LoadResources(new CoroutineManager(this),
                                          PageManager.Instance.ResourceAssetBundleURL, 1, "pg18_crazy_sfx_camera_flash", res =>
                                          {
                                              this._flashSFX.clip = res as AudioClip;
                                          });

            // The hint and hand layers start fully transparent. The glow cycle begins after
            // InitialHintDelay seconds, and it is started by string name so that the
            // StopCoroutine("...") calls elsewhere can cancel it.
            _hint1 = GameObject.Find("_51_pg18_hint1"); _hand1 = GameObject.Find("_52_pg18_hand1");
            _hint1.GetComponent<AULayer>().opacity = _hand1.GetComponent<AULayer>().opacity = 0f;
            StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);

        }


        /// <summary>
        /// First half of the repeating hint cycle: it waits sec seconds, shows and animates the
        /// glow and the hand, then hands off to HaltHintsAnimation. If hints are turned off in
        /// PersonalizationData, the cycle ends here and nothing restarts it.
        /// </summary>
        private IEnumerator StartHintsAnimation(float sec)
        {

            yield return new WaitForSeconds(sec);
            if (PersonalizationData.Instance.IsHintsEnabled)
            {
                // The page-wide fade times are copied onto the GlowSprite components before each
                // showing. Only the fade-out time is copied onto the hand.
                _hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
                _hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
                _hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

                // The renderers are switched back on here because HideHints turns them off at the
                // end of every cycle.
                _hint1.renderer.enabled = true;
                _hint1.GetComponent<GlowSprite>().StartAnimation();

                _hand1.renderer.enabled = true;
                _hand1.GetComponent<GlowSprite>().StartAnimation();
                // The hint stays up for exactly one fade-in plus one fade-out. For example, with
                // fade-in 1 s and fade-out 1.5 s, HaltHintsAnimation hides it 2.5 s after it
                // appears.
                StartCoroutine("HaltHintsAnimation", _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration);

            }
        }

        /// <summary>
        /// Only the renderers are turned off. Opacity and GlowSprite state are left unchanged, so
        /// StartHintsAnimation can show the hint again simply by enabling them.
        /// </summary>
        private void HideHints()
        {
            _hint1.renderer.enabled = _hand1.renderer.enabled = false;

        }
        /// <summary>
        /// Second half of the hint cycle: it waits sec seconds, hides the hint, and starts the next
        /// StartHintsAnimation after IntervalInHintsDisplay seconds unless _stanley has been
        /// touched. Calling it with 0 hides the hint almost at once.
        /// </summary>
        private IEnumerator HaltHintsAnimation(float sec)
        {
            yield return new WaitForSeconds(sec);
            HideHints();
            // This check is what ends the loop for good after StanleyTouched. Without it, the two
            // coroutines would keep rescheduling each other.
            if (!_isHint1Disabled)
            {
                StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
            }
        }
        /// <summary>
        /// Runs every frame and pauses the hint while any input is held. Trace: the button goes
        /// down on frame N, the first branch stops both coroutines and hides the hint, and the flag
        /// is set. On later held frames only the flag is rewritten. On the first frame after
        /// release, the flag is cleared and one new StartHintsAnimation waits
        /// IntervalInHintsDisplay seconds before the hint reappears.
        /// </summary>
        private void DetermineHintsStatus()
        {
            // Input.anyKey is also true while a mouse button is held. Once _isHint1Disabled is
            // true, input always falls through to the else branch.
            if (Input.anyKey && !_isHint1Disabled)
            {
                // The flag is still false only on the first held frame, so the coroutines are
                // stopped and the hint hidden once per press rather than on every frame.
                if (!_isEligibleToResetTimer)
                {
                    StopCoroutine("StartHintsAnimation");
                    StopCoroutine("HaltHintsAnimation");
                    HideHints();
                }
                _isEligibleToResetTimer = true;

            }
            else
            {
                // Without this flag, every frame with no input would stop and restart the timer,
                // and the hint would never appear.
                if (_isEligibleToResetTimer)
                {
                    _isEligibleToResetTimer = false;

                    StopCoroutine("StartHintsAnimation");
                    StopCoroutine("HaltHintsAnimation");
                    // If _stanley was touched while input was held, the flag is still cleared and
                    // the coroutines stopped, but no new cycle starts.
                    if (!_isHint1Disabled)
                    {
                        StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
                    }
                }
            }
        }
        /// <summary>
        /// Hint handling is the only work done per frame. Blinking and touch reactions are driven
        /// by coroutines and listener callbacks.
        /// </summary>
        void Update()
        {
            DetermineHintsStatus();
        }
        /// <summary>
        /// Cancels any pending show or hide and hides the hint through HaltHintsAnimation with a
        /// zero wait. Callers must set _isHint1Disabled first, as StanleyTouched does, or
        /// HaltHintsAnimation would start a new cycle.
        /// </summary>
        private void RemoveHintsOnObjectClick()
        {
            StopCoroutine("StartHintsAnimation");
            StopCoroutine("HaltHintsAnimation");
            StartCoroutine("HaltHintsAnimation", 0f);
        }

        /// <summary>
        /// Starts the animation at random.
        /// </summary>
        /// <returns>The anim at random.</returns>
        /// <param name="anim">Animation.</param>
        private IEnumerator startAnimAtRandom(AUAnimations anim)
        {
            // With int arguments, Random.Range excludes the maximum, so the delay is a whole
            // number from 1 to 6 seconds.
            float time = UnityEngine.Random.Range(1, 7);
            yield return new WaitForSeconds(time);
            // An animation that is already playing is left alone, and this coroutine then ends
            // without playing anything or rescheduling itself.
            if (!anim.isPlayingAnim)
            {
                // The _stanley eye is named "eyeb_01", which the "eyeb01" test does not match, so
                // its full name is checked separately. Eye01 layers and _stanleyEyeAnim play
                // frames 34 to 42.
                if (anim.name.Contains("eyeb01") || anim.name.Contains("_49_pg18_stanley_eyeb_01"))
                {
                    anim.PlayDefault(AUAnimations.AnimationType.Once, 34, 42);
                }
                else
                {
                    // Every other caller reaches here, in practice the eyeb02 layers rescheduled
                    // from OnAnimationEnded, and they play frames 140 to 148.
                    anim.PlayDefault(AUAnimations.AnimationType.Once, 140, 148);
                }
            }
        }


        ///<summary>
        ///This function is called when the animation ended.
        ///</summary>
        public void OnAnimationEnded(AUAnimations anim)
        {
            // Any animation reporting its end here whose name lacks "eyeb02" (eyeb01 layers,
            // _stanleyEyeAnim, kids, _winger01, flash) is rewound to frame 0 while _stanley is
            // shown. After the touch it is left as it ended.
            if (!anim.name.Contains("eyeb02"))
            {
                if (!isStanleyDisappeared)
                {
                    anim.PlayDefault(AUAnimations.AnimationType.Once, 0);
                }
            }
            else
            {
                // The eyeb02 layers keep looping here: each end schedules another play after 1 to
                // 6 seconds. For example, the frames 87 to 90 played by ChangeEyeAnimations end,
                // then frames 140 to 148 follow after a random delay, and so on.
                StartCoroutine(startAnimAtRandom(anim));

            }

        }

        /// <summary>
        /// Plays frames 87 to 90 once on each of the 14 kids and _winger01. The components are
        /// fetched here because only the eye animations were cached in Start.
        /// </summary>
        private void PlayKidsAnimations()
        {
            _kid01.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid02.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid03.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid04.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid05.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid06.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid07.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid08.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid09.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid10.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid11.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid12.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid13.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid14.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _winger01.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
        }

        /// <summary>
        /// Swaps the open eyes for the second eye layers: it stops and resets the eyeb01 and
        /// _stanley eye animations, hides their renderers, then plays frames 87 to 90 on each
        /// eyeb02 layer. The eyeb02 endings then hand control to the random loop in
        /// OnAnimationEnded.
        /// </summary>
        private void ChangeEyeAnimations()
        {
            //stop open eyes animation
            _kid01Eye01Anim.StopAndResetAllAnims();
            _kid02Eye01Anim.StopAndResetAllAnims();
            _kid03Eye01Anim.StopAndResetAllAnims();
            _kid04Eye01Anim.StopAndResetAllAnims();
            _kid05Eye01Anim.StopAndResetAllAnims();
            _kid06Eye01Anim.StopAndResetAllAnims();
            _kid07Eye01Anim.StopAndResetAllAnims();
            _kid08Eye01Anim.StopAndResetAllAnims();
            _kid09Eye01Anim.StopAndResetAllAnims();
            _kid10Eye01Anim.StopAndResetAllAnims();
            _kid11Eye01Anim.StopAndResetAllAnims();
            _kid12Eye01Anim.StopAndResetAllAnims();
            _kid13Eye01Anim.StopAndResetAllAnims();
            _kid14Eye01Anim.StopAndResetAllAnims();
            _wingerEye01Anim.StopAndResetAllAnims();
            _stanleyEyeAnim.StopAndResetAllAnims();

            //set _eyeb01 off
            _kid01Eye01.renderer.enabled = false;
            _kid01Eye01.renderer.enabled = false;
            _kid02Eye01.renderer.enabled = false;
            _kid03Eye01.renderer.enabled = false;
            _kid04Eye01.renderer.enabled = false;
            _kid05Eye01.renderer.enabled = false;
            _kid06Eye01.renderer.enabled = false;
            _kid07Eye01.renderer.enabled = false;
            _kid08Eye01.renderer.enabled = false;
            _kid09Eye01.renderer.enabled = false;
            _kid10Eye01.renderer.enabled = false;
            _kid11Eye01.renderer.enabled = false;
            _kid12Eye01.renderer.enabled = false;
            _kid13Eye01.renderer.enabled = false;
            _kid14Eye01.renderer.enabled = false;
            _wingerEye01.renderer.enabled = false;
            _stanleyEye.renderer.enabled = false;

            //start close eyes animations
            _kid01Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            // No eyeb02 animation exists for _stanley, so only the 14 kids and the winger get a
            // second eye animation.
            _kid02Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid03Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid04Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid05Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid06Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid07Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid08Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid09Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid10Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid11Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid12Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid13Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _kid14Eye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
            _wingerEye02Anim.PlayDefault(AUAnimations.AnimationType.Once, 87, 90);
        }


        /// <summary>
        /// Handles the one touch that changes the page's state. The hint flag is set before
        /// RemoveHintsOnObjectClick so that the zero-second halt does not start a new hint cycle.
        /// </summary>
        private void StanleyTouched()
        {
            _isHint1Disabled = true;
            RemoveHintsOnObjectClick();
            // Hiding the renderer takes _stanley off screen. Its touch listener was already
            // removed by OnLayerTouchBegan.
            _stanley.renderer.enabled = false;
            // The flash plays once from frame 87, together with the sound loaded in Start.
            _flashAnim.PlayDefault(AUAnimations.AnimationType.Once, 87);
            _flashSFX.Play();
            PlayKidsAnimations();
            ChangeEyeAnimations();

            //to prevent head repeating animation after animation end
            isStanleyDisappeared = true;

            //to prevent symbol touch
            _stanley.GetComponent<AULayer>().swallowsTouches = false;
        }
        #region AUTouchListener implementation
        /// <summary>
        /// Called when the touch event began on a layer.
        /// </summary>
        /// <param name="layer">Layer.</param>
        /// <param name="evt">Evt.</param>
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {

            // Only a touch on _stanley does anything. The listener is removed before
            // StanleyTouched runs, so later touches on this layer do not reach this class again
            // and the flash and eye swap happen once.
            if (layer.gameObject == _stanley)
            {
                layer.RemoveListener(this);
                StanleyTouched();
            }

            // Returning false for every layer, _stanley included, reports the touch as not handled
            // here.
            return false;
        }

        /// <summary>
        /// Called when the touch event moved from the began location.
        /// </summary>
        /// <param name="layer">Layer.</param>
        /// <param name="evt">Evt.</param>

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            // Dragging has no effect on this page.
            return false;
        }

        /// <summary>
        /// Called when the touch event ended normally (user released finger).
        /// </summary>
        /// <param name="layer">Layer.</param>
        /// <param name="evt">Evt.</param>

        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            // Releasing a touch has no effect. The reaction happens on touch-began.
            return false;
        }



        /// <summary>
        /// Called when the touch event was canceled (finger moved off-screen).
        /// </summary>
        /// <param name="layer">Layer.</param>
        /// <param name="evt">Evt.</param>

        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {

        }
        #endregion

        #region AUSceneListener implementation
        /// <summary> 
        /// Called when the scene is about to be unloaded and replaced by a new one.
        /// </summary>
        /// <param name="scene">Current scene.</param>
        public void OnSceneWillChange(AUScene scene)
        {
            // Stops the narration so it does not keep playing while the next scene loads.
            _text_fx_manager.StopVoice();
        }

        /// <summary>
        /// Called when the scene transition ended. The new scene is ready now.
        /// </summary>
        /// <param name="scene">New scene.</param>
        public void OnSceneTransitionEnded(AUScene scene)
        {

        }

        /// <summary>
        /// Called when a  new scene is ready for transition.
        /// At this point the old scene will be unloaded completely and the new scene will be shown immediately
        /// If you need to transition the scene, you will have to create the transition from a custom script
        /// using the AUSceneManager and the AUScene objects available in the scene list.
        /// </summary>
        /// <param name="scene">New scene.</param>
        public void OnSceneReadyForChange(AUScene scene)
        {
        }
        #endregion

        #region AUSwipeListener implementation
        /// <summary>
        /// Called when a right swipe is detected.
        /// </summary>
        public void OnRightSwipe()
        {
            // A right swipe moves back one page through the shared navigation helper.
            Debug.Log("call OnRightSwipe"); DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
        }
        /// <summary>
        /// Called when a left swipe is detected.
        /// </summary>
        public void OnLeftSwipe()
        {
            // A left swipe moves forward one page.
            Debug.Log("call OnLeftSwipe"); DalviZaCrazyHairDayPageNavigationHelper.NextPage();
        }
        /// <summary>
        /// Called when a down swipe is detected.
        /// </summary>
        public void OnDownSwipe()
        {
            // Vertical swipes are only logged and do not change page.
            Debug.Log("call OnDownSwipe");
        }
        /// <summary>
        /// Called when a up swipe is detected.
        /// </summary>
        public void OnUpSwipe()
        {
            Debug.Log("call OnUpSwipe");
        }
        #endregion

        /// <summary>
        /// Call when the game object destroy.
        /// </summary>
        private void OnDestroy()
        {
            // Drops every cached reference when the page object is destroyed, including the
            // runtime-added flash AudioSource. Coroutines started on this MonoBehaviour do not
            // need separate cleanup here.
            _reader_audio_source = null;
            _text_fx_manager = null;
            _flashSFX = null;

            _coroutine_manager = null;

            _stanley = null;

            //GameObject variables
            _kid01 = null;
            _kid02 = null;
            _kid03 = null;
            _kid04 = null;
            _kid05 = null;
            _kid06 = null;
            _kid07 = null;
            _kid08 = null;
            _kid09 = null;
            _kid10 = null;
            _kid11 = null;
            _kid12 = null;
            _kid13 = null;
            _kid14 = null;
            _winger01 = null;
            _flash = null;
            //eyes
            _kid01Eye01 = null;
            _kid01Eye02 = null;
            _kid02Eye01 = null;
            _kid02Eye02 = null;
            _kid03Eye01 = null;
            _kid03Eye02 = null;
            _kid04Eye01 = null;
            _kid04Eye02 = null;
            _kid05Eye01 = null;
            _kid05Eye02 = null;
            _kid06Eye01 = null;
            _kid06Eye02 = null;
            _kid07Eye01 = null;
            _kid07Eye02 = null;
            _kid08Eye01 = null;
            _kid08Eye02 = null;
            _kid09Eye01 = null;
            _kid09Eye02 = null;
            _kid10Eye01 = null;
            _kid10Eye02 = null;
            _kid11Eye01 = null;
            _kid11Eye02 = null;
            _kid12Eye01 = null;
            _kid12Eye02 = null;
            _kid13Eye01 = null;
            _kid13Eye02 = null;
            _kid14Eye01 = null;
            _kid14Eye02 = null;
            _wingerEye01 = null;
            _wingerEye02 = null;
            _stanleyEye = null;

            _kid01Eye01Anim = null;
            _kid01Eye02Anim = null;
            _kid02Eye01Anim = null;
            _kid02Eye02Anim = null;
            _kid03Eye01Anim = null;
            _kid03Eye02Anim = null;
            _kid04Eye01Anim = null;
            _kid04Eye02Anim = null;
            _kid05Eye01Anim = null;
            _kid05Eye02Anim = null;
            _kid06Eye01Anim = null;
            _kid06Eye02Anim = null;
            _kid07Eye01Anim = null;
            _kid07Eye02Anim = null;
            _kid08Eye01Anim = null;
            _kid08Eye02Anim = null;
            _kid09Eye01Anim = null;
            _kid09Eye02Anim = null;
            _kid10Eye01Anim = null;
            _kid10Eye02Anim = null;
            _kid11Eye01Anim = null;
            _kid11Eye02Anim = null;
            _kid12Eye01Anim = null;
            _kid12Eye02Anim = null;
            _kid13Eye01Anim = null;
            _kid13Eye02Anim = null;
            _kid14Eye01Anim = null;
            _kid14Eye02Anim = null;
            _wingerEye01Anim = null;
            _wingerEye02Anim = null;
            _flashAnim = null;
            _stanleyEyeAnim = null;

            _hint1 = null; _hand1 = null;
        }
    }
}
