/*
 * Runs a two-page interactive spread for pages 13 and 14, with a bear, a bird, a duck and a moon.
 * Awake looks up each character's layer and animation component by scene object name. Start reads
 * the current page from the dock, loads the reader, name and whisperer audio, and plays that
 * page's opening animation and looping background. GoToPage switches pages, choosing a transition
 * by whether the bear is awake. OnLayerTouchBegan starts a talk with name audio only while
 * _current_talk_status is AllSilent, and a coroutine resets it after the clip's length.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Timers;

namespace Calmenia.BookEngine.Born
{
    /// <summary>
    /// Implements both listener interfaces, but only OnLayerTouchBegan does any work; the other
    /// touch callbacks return false, and the cancel and animation-ended callbacks are empty.
    /// </summary>
    public class BrimeNiaPage14 : MonoBehaviour, AUAnimationsListener, AUTouchListener
    {
        /// <summary>
        /// The enum values equal the book page numbers, so the dock's integer CurrentPage can be
        /// cast straight to Page in Start, and GoToPage can compare raw indices 13 and 14.
        /// </summary>
        private enum Page
        {
            Page13 = 13,
            Page14 = 14,
        }

        /// <summary>
        /// Start always sets ArrivingFromOtherPages. On page 13 the state stays there until the
        /// first touch, which wakes the bear and moves to RemainingOnPage. Per-character touch
        /// handling only runs in RemainingOnPage.
        /// </summary>
        private enum State
        {
            ArrivingFromPage13,
            ArrivingFromPage14,
            ArrivingFromOtherPages,
            RemainingOnPage,
        }
        
        /// <summary>
        /// Decides which transition GoToPage(14) plays, and whether a bear touch plays the wake-up
        /// or a talk.
        /// </summary>
        private enum BearStatus
        {
            BearSleeping,
            BearAwake,
        }

        /// <summary>
        /// Works as a single talk lock: each talk method runs only from AllSilent, and the matching
        /// timer coroutine sets it back to AllSilent when the name clip ends.
        /// </summary>
        private enum TalkStatus
        {
            AllSilent,
            BearTalking,
            BirdTalking,
            DuckTalking,
        }
        
        /// <summary>
        /// Each name clip is played when its character talks, and its length sets how long that
        /// character's talk loops run before the timer coroutine stops them.
        /// </summary>
        public AudioSource bear_name_audio_source;
        public AudioSource bird_name_audio_source;
        public AudioSource duck_name_audio_source;

        /// <summary>
        /// Handed to LoadReaderAudio for pages 13 and 14 respectively in Start.
        /// </summary>
        public AudioSource reader_audio_source_13;
        public AudioSource reader_audio_source_14;
        /// <summary>
        /// Overwritten in Start by the AudioSource on the moon whisperer scene object, so any
        /// inspector value is replaced.
        /// </summary>
        public AudioSource whisperer_audio_source;
        public AudioSource background_audio_source;

        private System.Timers.Timer _name_timer;

        /// <summary>
        /// Layers serve two roles: their Renderer is toggled to show or hide parts, and
        /// OnLayerTouchBegan compares the touched layer against them by reference.
        /// </summary>
        private AULayer _moon;
        private AULayer _bear;
        private AULayer _bear_eyes;
        private AULayer _bear_mouth;
        private AULayer _bird;
        private AULayer _bird_beak;
        private AULayer _bird_shdw;
        private AULayer _duck;
        private AULayer _duck_head;
        private AULayer _duck_ul;

        private BrimeNiaDock _dock;

        /// <summary>
        /// All but the moon glow share a scene object with the matching layer; the glow is found on
        /// its own object and is driven only by PlayMoonAnim and StopMoonAnim.
        /// </summary>
        private AUAnimations _moon_glow_anim;
        private AUAnimations _bear_anim;
        private AUAnimations _bear_eyes_anim;
        private AUAnimations _bear_mouth_anim;
        private AUAnimations _bird_anim;
        private AUAnimations _bird_beak_anim;
        private AUAnimations _bird_shdw_anim;
        private AUAnimations _duck_anim;
        private AUAnimations _duck_head_anim;
        private AUAnimations _duck_ul_anim;

        private Page _current_page;
        private State _current_state;
        private BearStatus _current_bear_status;
        private TalkStatus _current_talk_status;

        /// <summary>
        /// Only the current page's manager is kept active; Start and GoToPage deactivate the other
        /// one.
        /// </summary>
        private AUTextFxManager _text_fx_manager_13 = null;
        private AUTextFxManager _text_fx_manager_14 = null;

        /// <summary>
        /// Replaced, not appended to, by each CreateDisplayer call, and then run as a coroutine in
        /// Start.
        /// </summary>
        private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

        /// <summary>
        /// Builds a one-element list that loops the StarBgStar animation in the Background group,
        /// then replaces _displayer with the result of CreateDisplayer; Start runs it only when the
        /// spread opens on page 13.
        /// </summary>
        private void CreateDisplayerPage13()
        {
            List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements =
                new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();

            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] {
                "StarBgStar"
                }, 1.0f, false, AUAnimations.AnimationType.Loop, "Background"));

            _displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
        }

        /// <summary>
        /// Builds the same single looping StarBgStar element for page 14; Start runs it only when
        /// the spread opens on page 14.
        /// </summary>
        private void CreateDisplayerPage14()
        {
            List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements =
                new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();

            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] {
                "StarBgStar"
                }, 1.0f, false, AUAnimations.AnimationType.Loop, "Background"));

            _displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
        }

        // Use this for initialization
        void Awake()
        {
            // GameObject.Find matches the exact scene object name and returns null if none exists,
            // so a renamed object makes the following GetComponent call throw here in Awake.
            _moon = GameObject.Find("_3_pg14_moon").GetComponent("AULayer") as AULayer;
            _bear = GameObject.Find("_6_pg14_bear_01").GetComponent("AULayer") as AULayer;
            _bear_eyes = GameObject.Find("_7_pg14_bear_eye_05").GetComponent("AULayer") as AULayer;
            _bear_mouth = GameObject.Find("_8_pg14_bearmouth_04").GetComponent("AULayer") as AULayer;
            _bird = GameObject.Find("_10_pg14_bird_01").GetComponent("AULayer") as AULayer;
            _bird_beak = GameObject.Find("_11_pg14_bird_beak_01").GetComponent("AULayer") as AULayer;
            _bird_shdw = GameObject.Find("_9_pg14_bird_shdw_01").GetComponent("AULayer") as AULayer;
            _duck = GameObject.Find("_13_pg14_duck_01").GetComponent("AULayer") as AULayer;
            _duck_head = GameObject.Find("_14_pg14_duck_head_06").GetComponent("AULayer") as AULayer;
            _duck_ul = GameObject.Find("_12_pg14_duck_ul").GetComponent("AULayer") as AULayer;

            // The glow animation is taken from a different object than _moon, so a touch on the
            // moon layer triggers an animation on a separate object.
            _moon_glow_anim = GameObject.Find("_2_pg14_moon_glow").GetComponent("AUAnimations") as AUAnimations;
            _bear_anim = GameObject.Find("_6_pg14_bear_01").GetComponent("AUAnimations") as AUAnimations;
            _bear_eyes_anim = GameObject.Find("_7_pg14_bear_eye_05").GetComponent("AUAnimations") as AUAnimations;
            _bear_mouth_anim = GameObject.Find("_8_pg14_bearmouth_04").GetComponent("AUAnimations") as AUAnimations;
            _bird_anim = GameObject.Find("_10_pg14_bird_01").GetComponent("AUAnimations") as AUAnimations;
            _bird_beak_anim = GameObject.Find("_11_pg14_bird_beak_01").GetComponent("AUAnimations") as AUAnimations;
            _bird_shdw_anim = GameObject.Find("_9_pg14_bird_shdw_01").GetComponent("AUAnimations") as AUAnimations;
            _duck_anim = GameObject.Find("_13_pg14_duck_01").GetComponent("AUAnimations") as AUAnimations;
            _duck_head_anim = GameObject.Find("_14_pg14_duck_head_06").GetComponent("AUAnimations") as AUAnimations;
            _duck_ul_anim = GameObject.Find("_12_pg14_duck_ul").GetComponent("AUAnimations") as AUAnimations;

            // Background music starts in Awake, before Start, and only when the music setting is
            // enabled; nothing in this class stops it.
            if (PersonalizationData.Instance.IsMusicEnabled)
            {
                background_audio_source.Play();
            }
        }

        // Use this for initialization
        void Start()
        {
            // If the dock object lacks the component, the as cast gives null, and _current_page
            // keeps its default of 0, which matches neither page; Start then hides the page 13
            // text and plays no opening animation.
            _dock = GameObject.Find("BrimeNiaDockPrefab(Clone)").GetComponent("BrimeNiaDock") as BrimeNiaDock;
            if (_dock != null)
            {
                _current_page = (Page)_dock.CurrentPage;
            }

            // Page 13 Text FX
            _text_fx_manager_13 = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager13").GetComponent(typeof(AUTextFxManager));
            // Reader audio for both pages is loaded whichever page is showing; the callback passes
            // its bool into LoadAudio and then starts effect 0 with the arguments 0.5 and 1.0.
            bool value = PersonalizationData.Instance.LoadReaderAudio(13, reader_audio_source_13, delegate(bool val)
            {
                _text_fx_manager_13.LoadAudio(0, false, val);
                _text_fx_manager_13.PlayEffect(0, 0.5f, 1.0f);
            });
           
            // Page 14 Text FX
            _text_fx_manager_14 = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager14").GetComponent(typeof(AUTextFxManager));
            value = PersonalizationData.Instance.LoadReaderAudio(14, reader_audio_source_14, delegate(bool val)
            {
                _text_fx_manager_14.LoadAudio(0, false, val);
                _text_fx_manager_14.PlayEffect(0, 0.5f, 1.0f);
            });

            // Keeps one text manager visible: opening on page 13 hides the page 14 text, and any
            // other page value hides the page 13 text.
            if (_current_page == Page.Page13)
            {
                _text_fx_manager_14.gameObject.SetActive(false);
            }
            else
            {
                _text_fx_manager_13.gameObject.SetActive(false);
            }

            // Names
            PersonalizationData.Instance.LoadNameAudio(bear_name_audio_source, "bear");
            PersonalizationData.Instance.LoadNameAudio(bird_name_audio_source, "duck");
            PersonalizationData.Instance.LoadNameAudio(duck_name_audio_source, "duck");
            
            // Whisperer
            whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
            // Loads page 14's whisperer clip, which plays when the moon is touched; its length
            // also sets how long the moon glow runs.
            PersonalizationData.Instance.LoadWhispererAudio(14, whisperer_audio_source);
            
            // Every Start begins with the bear asleep, nobody talking and the arrival state,
            // regardless of which page is opening.
            _current_state = State.ArrivingFromOtherPages;
            _current_bear_status = BearStatus.BearSleeping;
            _current_talk_status = TalkStatus.AllSilent;

            if (_current_state == State.ArrivingFromOtherPages)
            {
                // Page 13 opens without a character animation: the duck's upper layer is hidden
                // and the bear waits for the first touch, which OnLayerTouchBegan turns into the
                // wake-up animation.
                if (_current_page == Page.Page13)
                {
                    // Close Duck upper layer
                    _duck_ul.GetComponent<Renderer>().enabled = false;

                    CreateDisplayerPage13();
                    StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
                }
                else if (_current_page == Page.Page14)
                {
                    // Page 14 plays its opening animation at once and goes straight to
                    // RemainingOnPage, so the first touch already reaches the characters.
                    playPage14StartAnimation();
                    _current_state = State.RemainingOnPage;

                    CreateDisplayerPage14();
                    StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
                }

                // Set for both pages. For example, open on page 13, touch once to wake the bear,
                // then GoToPage(14): the status is awake, so playPage13To14BearAwokeAnimation is
                // chosen.
                _current_bear_status = BearStatus.BearAwake;
            }
        }
        
        /// <summary>
        /// Indices other than 13 and 14 do nothing. Each branch sets the page, plays a transition,
        /// updates bear status and state, and swaps which text manager is active.
        /// </summary>
        public void GoToPage(int index)
        {
            if (index == 13)
            {
                _current_page = Page.Page13;
                playPage14To13Animation();
                // Going back to page 13 puts the bear to sleep, so the next bear touch plays the
                // wake-up animation instead of a talk.
                _current_bear_status = BearStatus.BearSleeping;
                _current_state = State.RemainingOnPage;

                _text_fx_manager_13.gameObject.SetActive(true);

                // The page 14 voice is stopped before its manager is deactivated, and the page 13
                // text effect is restarted from effect 0.
                _text_fx_manager_14.StopVoice();
                _text_fx_manager_14.gameObject.SetActive(false);
                _text_fx_manager_13.PlayEffect(0, 0.5f, 1.0f);
            }
            else if (index == 14)
            {
                _current_page = Page.Page14;

                // A sleeping bear gets the full transition, which also sets the eyes clip; an
                // awake bear gets the variant that hides the eyes.
                if (_current_bear_status == BearStatus.BearSleeping)
                {
                    playPage13To14Animation();
                }
                else
                {
                    playPage13To14BearAwokeAnimation();
                }
                _current_bear_status = BearStatus.BearAwake;
                _current_state = State.RemainingOnPage;

                // The page 13 manager is deactivated before its voice is stopped, the reverse of
                // the order used for page 14 above.
                _text_fx_manager_13.gameObject.SetActive(false);
                _text_fx_manager_13.StopVoice();

                _text_fx_manager_14.gameObject.SetActive(true);
                _text_fx_manager_14.PlayEffect(0, 0.5f, 1.0f);
            }
        }

        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            // In the arrival state on page 13, a touch on any layer, not just the bear, wakes the
            // bear and opens the page to per-character touches.
            if (_current_state == State.ArrivingFromOtherPages)
            {
                if (_current_page == Page.Page13)
                {
                    playPage13BearWakeUpAnimation();
                    _current_state = State.RemainingOnPage;
                }
            }
            else if (_current_state == State.RemainingOnPage)
            {
                // Layers are matched by reference against the fields found in Awake; a touch on
                // any other layer falls through and does nothing.
                if (layer == _bear)
                {
                    if (_current_bear_status == BearStatus.BearAwake)
                    {
                        // play bear talk
                        if (_bear_anim.defaultImageAnimIndex == 0 && !_bear_anim.isPlayingAnim
                            && _current_talk_status == TalkStatus.AllSilent)
                        {
                            playBearTalkAnimation();
                            _current_talk_status = TalkStatus.BearTalking;
                        }
                    }
                    else
                    {
                        // play bear wake up animation
                        playPage13BearWakeUpAnimation();
                        // The next bear touch talks only once the wake-up animation has stopped
                        // playing, because of the isPlayingAnim check above.
                        _current_bear_status = BearStatus.BearAwake;
                    }
                }
                else if (layer == _bird)
                {
                    // The bird and duck check only the talk lock, not whether their own animations
                    // are still playing.
                    if (_current_talk_status == TalkStatus.AllSilent)
                    {
                        // play bird talk
                        playBirdTalkAnimation();
                        _current_talk_status = TalkStatus.BirdTalking;
                    }
                }
                else if (layer == _duck)
                {
                    if (_current_talk_status == TalkStatus.AllSilent)
                    {
                        // play duck talk
                        playDuckTalkAnimation();
                        _current_talk_status = TalkStatus.DuckTalking;
                    }
                }
                else if (layer == _moon)
                {
                    // The glow plays in Loop mode until StopMoonAnim ends it, so while the glow is
                    // running, further moon touches neither restart the whisper nor start another
                    // stop coroutine.
                    if (!_moon_glow_anim.isPlayingAnim)
                    {
                        // play whisperer
                        whisperer_audio_source.Play();

                        // play moon glow animation
                        PlayMoonAnim();

                        // stop the glow once the whisperer clip has finished
                        StartCoroutine(StopMoonAnim());
                    }
                }
            }

            // Every touch returns false, whether or not it triggered an animation.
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

        /// <summary>
        /// Talk and glow endings are timed by coroutines based on clip length, not driven by this
        /// callback.
        /// </summary>
        public void OnAnimationEnded(AUAnimations anim)
        {

        }

        /// <summary>
        /// The glow renderer is switched on here and off again in StopMoonAnim, so the glow is
        /// hidden whenever it is not playing.
        /// </summary>
        private void PlayMoonAnim()
        {
            _moon_glow_anim.gameObject.renderer.enabled = true;
            _moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
        }

        /// <summary>
        /// Waits for the whisperer clip's full length, measured from the touch. For example, a 4
        /// second clip stops the glow loop and hides it 4 seconds later.
        /// </summary>
        private IEnumerator StopMoonAnim()
        {
            yield return new WaitForSeconds(whisperer_audio_source.clip.length);
            _moon_glow_anim.StopAllAnims();
            _moon_glow_anim.gameObject.renderer.enabled = false;
        }

        /// <summary>
        /// Shows the bear and eyes with the mouth hidden, then plays bear clip 0 and eyes clip 3
        /// once. Clip 0 leaves the bear ready for the talk check in OnLayerTouchBegan.
        /// </summary>
        private void playPage13BearWakeUpAnimation()
        {
            _bear.GetComponent<Renderer>().enabled = true;
            _bear_eyes.GetComponent<Renderer>().enabled = true;
            _bear_mouth.GetComponent<Renderer>().enabled = false;

            _bear_anim.defaultImageAnimIndex = 0;
            _bear_anim.defaultTransformAnimIndex = 0;

            _bear_eyes_anim.defaultImageAnimIndex = 3;
            _bear_eyes_anim.defaultTransformAnimIndex = 3;

            _bear_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bear_eyes_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }

        /// <summary>
        /// Shows all three characters, with the beak, duck head and duck upper layer hidden. Plays
        /// clip 1 once for bear, eyes, bird and bird shadow, and clip 0 for the duck.
        /// </summary>
        private void playPage14To13Animation()
        {
            _bear.GetComponent<Renderer>().enabled = true;
            _bear_eyes.GetComponent<Renderer>().enabled = true;
            _bear_mouth.GetComponent<Renderer>().enabled = false;

            _bird.GetComponent<Renderer>().enabled = true;
            _bird_beak.GetComponent<Renderer>().enabled = false;
            _bird_shdw.GetComponent<Renderer>().enabled = true;

            _duck.GetComponent<Renderer>().enabled = true;
            _duck_head.GetComponent<Renderer>().enabled = false;
            _duck_ul.GetComponent<Renderer>().enabled = false;

            _bear_anim.defaultImageAnimIndex = 1;
            _bear_anim.defaultTransformAnimIndex = 1;

            _bear_eyes_anim.defaultImageAnimIndex = 1;
            _bear_eyes_anim.defaultTransformAnimIndex = 1;

            _bird_anim.defaultImageAnimIndex = 1;
            _bird_anim.defaultTransformAnimIndex = 1;

            _bird_shdw_anim.defaultImageAnimIndex = 1;
            _bird_shdw_anim.defaultTransformAnimIndex = 1;

            _duck_anim.defaultImageAnimIndex = 0;
            _duck_anim.defaultTransformAnimIndex = 0;

            _bear_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bear_eyes_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_shdw_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _duck_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }

        /// <summary>
        /// Same visibility as the page 14 to 13 transition, but plays bear clip 0, eyes clip 3,
        /// bird and shadow clip 0, and duck clip 2, all once.
        /// </summary>
        private void playPage13To14Animation()
        {
            _bear.GetComponent<Renderer>().enabled = true;
            _bear_eyes.GetComponent<Renderer>().enabled = true;
            _bear_mouth.GetComponent<Renderer>().enabled = false;

            _bird.GetComponent<Renderer>().enabled = true;
            _bird_beak.GetComponent<Renderer>().enabled = false;
            _bird_shdw.GetComponent<Renderer>().enabled = true;

            _duck.GetComponent<Renderer>().enabled = true;
            _duck_head.GetComponent<Renderer>().enabled = false;
            _duck_ul.GetComponent<Renderer>().enabled = false;

            _bear_anim.defaultImageAnimIndex = 0;
            _bear_anim.defaultTransformAnimIndex = 0;

            _bear_eyes_anim.defaultImageAnimIndex = 3;
            _bear_eyes_anim.defaultTransformAnimIndex = 3;

            _bird_anim.defaultImageAnimIndex = 0;
            _bird_anim.defaultTransformAnimIndex = 0;

            _bird_shdw_anim.defaultImageAnimIndex = 0;
            _bird_shdw_anim.defaultTransformAnimIndex = 0;
            
            _duck_anim.defaultImageAnimIndex = 2;
            _duck_anim.defaultTransformAnimIndex = 2;

            _bear_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bear_eyes_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_shdw_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _duck_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }        

        /// <summary>
        /// The eyes renderer is off and their default clip is not set here, so the eyes animation
        /// plays whatever clip was last made default while hidden. Bird, shadow and duck use the
        /// same clips as the sleeping-bear transition.
        /// </summary>
        private void playPage13To14BearAwokeAnimation()
        {
            _bear.GetComponent<Renderer>().enabled = true;
            _bear_eyes.GetComponent<Renderer>().enabled = false;
            _bear_mouth.GetComponent<Renderer>().enabled = false;

            _bird.GetComponent<Renderer>().enabled = true;
            _bird_beak.GetComponent<Renderer>().enabled = false;
            _bird_shdw.GetComponent<Renderer>().enabled = true;

            _duck.GetComponent<Renderer>().enabled = true;
            _duck_head.GetComponent<Renderer>().enabled = false;
            _duck_ul.GetComponent<Renderer>().enabled = false;

            _bear_anim.defaultImageAnimIndex = 0;
            _bear_anim.defaultTransformAnimIndex = 0;
            
            _bird_anim.defaultImageAnimIndex = 0;
            _bird_anim.defaultTransformAnimIndex = 0;

            _bird_shdw_anim.defaultImageAnimIndex = 0;
            _bird_shdw_anim.defaultTransformAnimIndex = 0;

            _duck_anim.defaultImageAnimIndex = 2;
            _duck_anim.defaultTransformAnimIndex = 2;

            _bear_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bear_eyes_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_shdw_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _duck_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }

        /// <summary>
        /// Opening animation for page 14: the eyes are hidden, bear clip 0, bird clip 7, shadow
        /// clip 6 and duck clip 1 play once. The eyes' default clip is left as it stood in the
        /// scene.
        /// </summary>
        private void playPage14StartAnimation()
        {
            _bear.GetComponent<Renderer>().enabled = true;
            _bear_eyes.GetComponent<Renderer>().enabled = false;
            _bear_mouth.GetComponent<Renderer>().enabled = false;

            _bird.GetComponent<Renderer>().enabled = true;
            _bird_beak.GetComponent<Renderer>().enabled = false;
            _bird_shdw.GetComponent<Renderer>().enabled = true;

            _duck.GetComponent<Renderer>().enabled = true;
            _duck_head.GetComponent<Renderer>().enabled = false;
            _duck_ul.GetComponent<Renderer>().enabled = false;

            _bear_anim.defaultImageAnimIndex = 0;
            _bear_anim.defaultTransformAnimIndex = 0;
            
            _bird_anim.defaultImageAnimIndex = 7;
            _bird_anim.defaultTransformAnimIndex = 7;
            
            _bird_shdw_anim.defaultImageAnimIndex = 6;
            _bird_shdw_anim.defaultTransformAnimIndex = 6;
            
            _duck_anim.defaultImageAnimIndex = 1;
            _duck_anim.defaultTransformAnimIndex = 1;

            _bear_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bear_eyes_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_shdw_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _duck_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }


        private void playPage13BearRaiseHeadAnimation()
        {
            _bear.GetComponent<Renderer>().enabled = true;
            _bear_eyes.GetComponent<Renderer>().enabled = false;
            _bear_mouth.GetComponent<Renderer>().enabled = false;

            _bear_anim.defaultImageAnimIndex = 0;
            _bear_anim.defaultTransformAnimIndex = 0;

            _bear_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }

        private void playPage13BearLowerHeadAnimation()
        {
            _bear.GetComponent<Renderer>().enabled = true;
            _bear_eyes.GetComponent<Renderer>().enabled = true;
            _bear_mouth.GetComponent<Renderer>().enabled = false;

            _bear_anim.defaultImageAnimIndex = 2;
            _bear_anim.defaultTransformAnimIndex = 2;

            _bear_eyes_anim.defaultImageAnimIndex = 0;
            _bear_eyes_anim.defaultTransformAnimIndex = 0;

            _bear_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bear_eyes_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }

        private void playPage14BearRaiseHeadAnimation()
        {
            _bear.GetComponent<Renderer>().enabled = true;
            _bear_eyes.GetComponent<Renderer>().enabled = false;
            _bear_mouth.GetComponent<Renderer>().enabled = false;

            _bird.GetComponent<Renderer>().enabled = true;
            _bird_beak.GetComponent<Renderer>().enabled = false;
            _bird_shdw.GetComponent<Renderer>().enabled = true;

            _bear_anim.defaultImageAnimIndex = 0;
            _bear_anim.defaultTransformAnimIndex = 0;

            _bird_anim.defaultImageAnimIndex = 7;
            _bird_anim.defaultTransformAnimIndex = 7;

            _bird_shdw_anim.defaultImageAnimIndex = 6;
            _bird_shdw_anim.defaultTransformAnimIndex = 6;

            _bear_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_shdw_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }

        private void playPage14BearLowerHeadAnimation()
        {
            _bear.GetComponent<Renderer>().enabled = true;
            _bear_eyes.GetComponent<Renderer>().enabled = true;
            _bear_mouth.GetComponent<Renderer>().enabled = false;

            _bird.GetComponent<Renderer>().enabled = true;
            _bird_beak.GetComponent<Renderer>().enabled = false;
            _bird_shdw.GetComponent<Renderer>().enabled = true;

            _bear_anim.defaultImageAnimIndex = 2;
            _bear_anim.defaultTransformAnimIndex = 2;

            _bear_eyes_anim.defaultImageAnimIndex = 0;
            _bear_eyes_anim.defaultTransformAnimIndex = 0;

            _bird_anim.defaultImageAnimIndex = 7;
            _bird_anim.defaultTransformAnimIndex = 7;

            _bird_shdw_anim.defaultImageAnimIndex = 6;
            _bird_shdw_anim.defaultTransformAnimIndex = 6;

            _bear_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bear_eyes_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_shdw_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }

        /// <summary>
        /// Shows the mouth, then loops eyes clip 2 and mouth clip 0 while the bear's name clip
        /// plays. The coroutine stops both loops after the clip's length but leaves the mouth
        /// renderer on.
        /// </summary>
        private void playBearTalkAnimation()
        {
            _bear_mouth.GetComponent<Renderer>().enabled = true;

            _bear_eyes_anim.defaultImageAnimIndex = 2;
            _bear_eyes_anim.defaultTransformAnimIndex = 2;

            _bear_mouth_anim.defaultImageAnimIndex = 0;
            _bear_mouth_anim.defaultTransformAnimIndex = 0;
            
            _bear_eyes_anim.PlayDefault(AUAnimations.AnimationType.Loop);
            _bear_mouth_anim.PlayDefault(AUAnimations.AnimationType.Loop);

            bear_name_audio_source.Play();

            // timer for stopping bear animation, run once per talk on Unity's main thread
            StartCoroutine(_bear_name_timer_Elapsed(bear_name_audio_source.clip.length));
        }

        /// <summary>
        /// Swaps the duck body for its head and upper layer while the bird talks. The bird plays
        /// clip 3 once, the beak loops its default, and the duck head plays clip 1 once.
        /// </summary>
        private void playBirdTalkAnimation()
        {
            _bird.GetComponent<Renderer>().enabled = true;
            _bird_beak.GetComponent<Renderer>().enabled = true;
            _bird_shdw.GetComponent<Renderer>().enabled = true;

            _duck.GetComponent<Renderer>().enabled = false;
            _duck_head.GetComponent<Renderer>().enabled = true;
            _duck_ul.GetComponent<Renderer>().enabled = true;

            _bird_anim.defaultImageAnimIndex = 3;
            _bird_anim.defaultTransformAnimIndex = 3;

            _duck_head_anim.defaultImageAnimIndex = 1;
            _duck_head_anim.defaultTransformAnimIndex = 1;

            _bird_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_beak_anim.PlayDefault(AUAnimations.AnimationType.Loop);
            _duck_head_anim.PlayDefault(AUAnimations.AnimationType.Once);

            bird_name_audio_source.Play();

            // timer for stopping bird animation
            StartCoroutine(_bird_name_timer_Elapsed(bird_name_audio_source.clip.length));
            
        }

        /// <summary>
        /// Hides the beak and the duck upper layer and shows the duck body with its head. The head
        /// loops clip 3 while the bird and shadow play clip 4 once.
        /// </summary>
        private void playDuckTalkAnimation()
        {
            _bird.GetComponent<Renderer>().enabled = true;
            _bird_beak.GetComponent<Renderer>().enabled = false;
            _bird_shdw.GetComponent<Renderer>().enabled = true;

            _duck.GetComponent<Renderer>().enabled = true;
            _duck_head.GetComponent<Renderer>().enabled = true;
            _duck_ul.GetComponent<Renderer>().enabled = false;

            _duck_head_anim.defaultImageAnimIndex = 3;
            _duck_head_anim.defaultTransformAnimIndex = 3;

            _bird_anim.defaultImageAnimIndex = 4;
            _bird_anim.defaultTransformAnimIndex = 4;
            
            _bird_shdw_anim.defaultImageAnimIndex = 4;
            _bird_shdw_anim.defaultTransformAnimIndex = 4;

            _duck_head_anim.PlayDefault(AUAnimations.AnimationType.Loop);
            _bird_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _bird_shdw_anim.PlayDefault(AUAnimations.AnimationType.Once);

            duck_name_audio_source.Play();

            // timer for stopping duck animation
            StartCoroutine(_duck_name_timer_Elapsed(duck_name_audio_source.clip.length));
        }

        /// <summary>
        /// Clears the talk lock and stops the eye and mouth loops once the name clip has played.
        /// For example, with a 1.5 second clip, another character can start talking 1.5 seconds
        /// after the bear was touched.
        /// </summary>
        IEnumerator _bear_name_timer_Elapsed(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            _current_talk_status = TalkStatus.AllSilent;
            _bear_eyes_anim.StopAllAnims();
            _bear_mouth_anim.StopAllAnims();
        }

        /// <summary>
        /// Only the looping beak needs stopping; the bird body and duck head were played Once.
        /// Clearing the lock lets the next talk start.
        /// </summary>
        IEnumerator _bird_name_timer_Elapsed(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            _current_talk_status = TalkStatus.AllSilent;
            _bird_beak_anim.StopAllAnims();
        }

        /// <summary>
        /// Stops the looping duck head and clears the lock; the bird and shadow clips were played
        /// Once and end on their own.
        /// </summary>
        IEnumerator _duck_name_timer_Elapsed(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Debug.Log("call _duck_name_timer_Elapsed");
            _current_talk_status = TalkStatus.AllSilent;
            _duck_head_anim.StopAllAnims();
        }
    }
}
