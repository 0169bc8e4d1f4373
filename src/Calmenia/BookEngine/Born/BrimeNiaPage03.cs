/*
 * Drives one interactive book page with an owl, a moon and a cowboy. Awake caches the scene's
 * animation components and starts the background music. Start loads the personalized reader, name
 * and whisperer audio and starts the incremental displayer coroutine. When an animation reported
 * to this listener ends, the owl is marked landed and its idle set B starts. A repeating
 * System.Timers.Timer raises a flag from a worker thread, and Update reads that flag on the main
 * thread to replay set B every 10 to 20 seconds; touches trigger the owl talk set C, the moon glow
 * with the whisper, or a random cowboy sound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Calmenia.BookEngine.AppModules;


namespace Calmenia.BookEngine.Born
{
    /// <summary>
    /// Born page03.
    /// </summary>
    public class BrimeNiaPage03 : MonoBehaviour, AUAnimationsListener, AUTouchListener
    {
        private AUTextFxManager _text_fx_manager;

        public AudioSource name_audio_source;
        public AudioSource owl_name_audio_source;
        public AudioSource reader_audio_source;
        public AudioSource whisperer_audio_source;
        public AudioSource owl_vo_audio_source;
        public AudioSource background_audio_source;
        public AudioSource whistle_audio_source;

        /// <summary>
        /// Guards _shouldPlayAnim, which the timer callback writes on a thread-pool thread and
        /// Update clears on the main thread.
        /// </summary>
        private UnityEngine.Object _lock = new UnityEngine.Object();

        /// <summary>
        /// Replaced in CreateDisplayer by the list built from the page's element descriptions, then
        /// handed to the Display coroutine in Start.
        /// </summary>
        private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();
        
        private AULayer _moon;
        private AUAnimations _moon_glow_anim;
        
        private AUAnimations _owlBodyAnim;
        private AUAnimations _owlAnim;
        private AUAnimations _owlHeadAnim;
        private AUAnimations _owlBeakAnim;
        private AUAnimations _owlEyeAnim;
        /// <summary>
        /// False from Start until OnAnimationEnded runs; owl touches are ignored while it is false,
        /// so set C cannot start before the landing animation finishes.
        /// </summary>
        private bool _is_owl_landed;
        

        /// <summary>
        /// Builds element descriptions for the star background, the text, and the owl body with the
        /// first owl frame, in that order, and lets BornIncrementalDisplayer turn them into
        /// displayers; the owl entry is the only one with the true flag and a Once animation type.
        /// </summary>
        private void CreateDisplayer()
        {
            List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
            
            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"StarBgStar"}, 1, false, AUAnimations.AnimationType.Loop, "Background"));
            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_text"}, 1, false, AUAnimations.AnimationType.Loop, "Background"));
            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_owl_body", "_owl_01"}, 1, true, AUAnimations.AnimationType.Once, "Background"));
            _displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
        }

        void Awake()
        {
            // Objects are looked up by their exact scene names, so renaming a layer in the scene
            // breaks these lookups at page load.
            _moon = GameObject.Find("_3_pg03_moon").GetComponent<AULayer>();
            _moon_glow_anim = GameObject.Find("_2_pg03_moon_glow").GetComponent<AUAnimations>();

            _owlBodyAnim = GameObject.Find("_7_pg03_owl_body01").GetComponent<AUAnimations>();
            _owlAnim = GameObject.Find("_8_pg03_owl_01").GetComponent<AUAnimations>();
            _owlHeadAnim = GameObject.Find("_10_pg03_owl_head_01").GetComponent<AUAnimations>();
            _owlBeakAnim = GameObject.Find("_13_pg03_owl_beak_01").GetComponent<AUAnimations>();
            _owlEyeAnim = GameObject.Find("_14_pg03_owl_eye_01").GetComponent<AUAnimations>();
            
            // Interval is a random whole number of milliseconds from 10000 to 19999, because the
            // integer overload of Random.Range excludes its maximum; AutoReset keeps its default,
            // so the timer keeps firing.
            _timer = new System.Timers.Timer(UnityEngine.Random.Range(10000, 20000));
            _timer.Elapsed += _timer_Elapsed;
            _timer.Enabled = true;

            if (PersonalizationData.Instance.IsMusicEnabled)
            {
                background_audio_source.Play();
            }
        
        }

        void Start()
        {
            _text_fx_manager = 
                (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
            
           
            // The callback receives a flag that is forwarded to the text effect manager's
            // LoadAudio before the word effect starts, so the highlighting begins only once the
            // reader audio has been handled.
            bool userRecording = PersonalizationData.Instance.LoadReaderAudio(3, reader_audio_source, (bool val) =>
                {
                    _text_fx_manager.LoadAudio(0, false, val);
                    _text_fx_manager.PlayEffect(0, 0.5f, 1);
                });


            // The owl voice loads the name recording with the extra "bear" argument, while the
            // cowboy's source uses the default overload.
            PersonalizationData.Instance.LoadNameAudio(owl_name_audio_source, "bear");
            PersonalizationData.Instance.LoadNameAudio(name_audio_source);

            whisperer_audio_source = 
                GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
            PersonalizationData.Instance.LoadWhispererAudio(3, whisperer_audio_source);
            
            // The head stays hidden while the flight animation on _owlAnim plays; OnAnimationEnded
            // swaps the two renderers.
            _owlHeadAnim.GetComponent<Renderer>().enabled = false;
            _is_owl_landed = false;

            CreateDisplayer();
            StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
        }

        /// <summary>
        /// Runs the timer-driven idle replay and hides the eye and beak once the talk set finishes;
        /// nothing runs while the page transition component reports disabled.
        /// </summary>
        void Update()
        {
            if (gameObject.GetComponent<BrimeNiaPageTransition>().disabled)
            {
                return;
            }
            
            if(_shouldPlayAnim)
            {
                // Set B is skipped if the body is still busy, for example during set C, but the
                // flag is still cleared, so the replay waits for the next tick.
                if (_owlBodyAnim.isPlayingAnim == false)
                {
                    playAnimationSetB();
                }
                // Assigning Interval to an enabled System.Timers.Timer restarts its count, so each
                // replay picks a fresh 10 to 20 second wait.
                _timer.Interval = UnityEngine.Random.Range(10000, 20000);
                
                lock (_lock)
                {
                    _shouldPlayAnim = false;
                }
            }

            // Only set C shows the eye and beak; once the eye animation stops, both are hidden
            // again so the idle owl shows just its body and head.
            if ((_owlEyeAnim.isPlayingAnim == false) && _owlEyeAnim.renderer.enabled)
            {
                _owlEyeAnim.renderer.enabled = false;
                _owlBeakAnim.renderer.enabled = false;
            }
        }
        
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
             // Touching the body or the head starts set C only after landing and while the body is
             // idle, so repeated taps do not restart the talk.
             if (layer.name == "_7_pg03_owl_body01" || layer.name == "_10_pg03_owl_head_01")
            {
                if (_owlBodyAnim.isPlayingAnim == false && _is_owl_landed)
                {
                    playAnimationSetC();
                }
                
            }
            else if (layer == _moon)
            {
                // The glow doubles as a busy flag: a moon tap while it plays is ignored, and
                // StopMoonAnim ends it after the whisper clip's length.
                if (!_moon_glow_anim.isPlayingAnim)
                {
                    whisperer_audio_source.Play();
                    PlayMoonAnim();
                    StartCoroutine(StopMoonAnim());
                }
            }
            else if (layer.name == "_15_pg03_cowboy")
            {
                if (!name_audio_source.isPlaying)
                {
                    // Range(0, 2) on integers returns 0 or 1, giving an even chance of the name
                    // clip or the whistle; neither plays while the name clip is still playing.
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        name_audio_source.Play();
                    }
                    else
                    {
                        whistle_audio_source.Play();
                    }
                }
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

        /// <summary>
        /// Any animation end reported to this listener runs this body: it makes the head visible,
        /// hides the flying owl, marks the owl landed and starts idle set B.
        /// </summary>
        public void OnAnimationEnded(AUAnimations anim)
        {
            _owlHeadAnim.GetComponent<Renderer>().enabled = true;
            _owlAnim.GetComponent<Renderer>().enabled = false;
            _is_owl_landed = true;
            playAnimationSetB();
        }
        
        private System.Timers.Timer _timer;
        private bool _shouldPlayAnim = false;
        /// <summary>
        /// Called on a thread-pool thread, so it only sets the flag under the lock and leaves all
        /// Unity calls to Update.
        /// </summary>
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (_lock)
            {
                _shouldPlayAnim = true;
            }
        }
        
        private void _moon_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            StopMoonAnim();
        }
        
        /// <summary>
        /// Waits the given number of seconds, then stops all four owl animations, which ends set C.
        /// </summary>
        private IEnumerator _name_timer_Elapsed(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            stopAnimationSetC();
        }


        
        private void PlayMoonAnim()
        {
            _moon_glow_anim.gameObject.renderer.enabled = true;
            _moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
        }
        /// <summary>
        /// Coroutine that waits one whisperer clip length, then stops the glow and hides its
        /// renderer; PlayMoonAnim must show the glow first.
        /// </summary>
        private IEnumerator StopMoonAnim()
        {
            yield return new WaitForSeconds(whisperer_audio_source.clip.length);
            _moon_glow_anim.StopAllAnims();
            _moon_glow_anim.gameObject.renderer.enabled = false;
        }
        
        
        /// <summary>
        /// Idle set: body on image and transform animation 1, head on 0, both played with the
        /// default type.
        /// </summary>
        private void playAnimationSetB()
        {
            _owlBodyAnim.defaultImageAnimIndex = 1;
            _owlBodyAnim.defaultTransformAnimIndex = 1;
            _owlHeadAnim.defaultImageAnimIndex = 0;
            _owlHeadAnim.defaultTransformAnimIndex = 0;
            
            _owlBodyAnim.PlayDefault();
            _owlHeadAnim.PlayDefault();
        }
        
        /// <summary>
        /// Talk set: body on 2, head on 1, eye and beak made visible, and all four played once.
        /// </summary>
        private void playAnimationSetC()
        {
            _owlBodyAnim.defaultImageAnimIndex = 2;
            _owlBodyAnim.defaultTransformAnimIndex = 2;
            _owlHeadAnim.defaultImageAnimIndex = 1;
            _owlHeadAnim.defaultTransformAnimIndex = 1;
            _owlBeakAnim.renderer.enabled = true;
            _owlEyeAnim.renderer.enabled = true;
            
            _owlBodyAnim.PlayDefault(AUAnimations.AnimationType.Once);
            _owlHeadAnim.PlayDefault(AUAnimations.AnimationType.Once);
            _owlBeakAnim.PlayDefault(AUAnimations.AnimationType.Once);
            _owlEyeAnim.PlayDefault(AUAnimations.AnimationType.Once);

            // A coin flip picks the owl voice-over or the personalized name, and the chosen clip's
            // length sets when _name_timer_Elapsed stops the set.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                owl_vo_audio_source.Play();
                // The coroutine waits the clip length in seconds on Unity's main thread.
                StartCoroutine(_name_timer_Elapsed(owl_vo_audio_source.clip.length));
            }
            else
            {
                owl_name_audio_source.Play();
                StartCoroutine(_name_timer_Elapsed(owl_name_audio_source.clip.length));
            }
        }

        private void stopAnimationSetC()
        {
            _owlBodyAnim.StopAllAnims();
            _owlHeadAnim.StopAllAnims();
            _owlBeakAnim.StopAllAnims();
            _owlEyeAnim.StopAllAnims();
        }







        public void voiceoverLoad()
        {
        }
        public void voiceoverStarted()
        {
        }
        public void voiceoverStopped()
        {
        }
    }
}
