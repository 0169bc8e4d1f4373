/*
 * Runs an interactive page with a dolphin, waves, drifting clouds and a moon. The dolphin body's
 * current image animation index doubles as the state of a small cycle. OnAnimationEnded moves from
 * set A (index 0) to looping set B (1), and a touch during B starts looping set C (4) with the
 * personalized name clip. A one-shot System.Timers.Timer then flags Update to replay C once; the
 * end of that replay leads to set D (3) and then back to A. Clouds start scrolling three seconds
 * after Start and wrap around, and the moon glows while the whisperer clip plays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Calmenia.BookEngine.AppModules;


namespace Calmenia.BookEngine.Born
{
    /// <summary>
    /// Born page04.
    /// </summary>
    public class BrimeNiaPage04 : MonoBehaviour, AUAnimationsListener, AUTouchListener
    {
        private AUTextFxManager _text_fx_manager;

        public AudioSource name_audio_source;
        public AudioSource reader_audio_source;
        public AudioSource whisperer_audio_source;
        public AudioSource background_audio_source;

        private System.Timers.Timer _name_timer;
        /// <summary>
        /// Written by the name timer on a thread-pool thread and read and cleared by Update on the
        /// main thread, hence volatile.
        /// </summary>
        private volatile bool _name_timer_fired;

        private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();
        
        private AULayer _moon;
        private AUAnimations _moon_glow_anim;
        

        private AULayer _dolphinSplash;
        private AULayer _dolphinRipple;
        private AULayer _dolphinBody;
        private AULayer _dolphinFin;
        private AULayer _waveLayer;
        private AUAnimations _dolphinSplashAnim;
        private AUAnimations _dolphinRippleAnim;
        private AUAnimations _dolphinBodyAnim;
        private AUAnimations _dolphinFinAnim;
        
        
        /// <summary>
        /// False until SetStartCloudAnimation's delay has passed; Update moves no clouds before
        /// then.
        /// </summary>
        private bool _start_cloud_animation;
        private List<GameObject> _clouds = new List<GameObject>();
        /// <summary>
        /// Horizontal speed in local units per second; the negative sign moves the clouds left.
        /// </summary>
        private float _cloud_speed = -10f;
        
        private float _start_cloud_animation_delay = 3f;
      
        /// <summary>
        /// Describes the star background, the wave layers and the dolphin body for
        /// BornIncrementalDisplayer; the wave entry is the only one passing 2 as its count.
        /// </summary>
        private void CreateDisplayer()
        {
            List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
            
            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"StarBgStar"}, 1, false, AUAnimations.AnimationType.Loop, "Background"));
            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_wave_"}, 2, true, AUAnimations.AnimationType.Loop, "Background"));
            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_dollfin_body_"}, 1, true, AUAnimations.AnimationType.Once, "Background"));
            _displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
        }


        void Awake()
        {
            _moon = GameObject.Find("_3_pg04_moon").GetComponent<AULayer>();
            // Each dolphin part is looked up twice: once for its AULayer, used for renderers and
            // touch identity, and once for its AUAnimations on the same object.
            _dolphinSplash = GameObject.Find("_20_pg04_dollfin_splash_01").GetComponent<AULayer>();
            _dolphinRipple = GameObject.Find("_21_pg04_dollfin_ripple_01").GetComponent<AULayer>();
            _dolphinBody = GameObject.Find("_22_pg04_dollfin_body_05").GetComponent<AULayer>();
            _dolphinFin = GameObject.Find("_23_pg04_dollfin_fin_02").GetComponent<AULayer>();
            _waveLayer = GameObject.Find("_15_pg04_wave_01").GetComponent<AULayer>();
            
            _moon_glow_anim = GameObject.Find("_2_pg04_moon_glow").GetComponent<AUAnimations>();
            _dolphinSplashAnim = GameObject.Find("_20_pg04_dollfin_splash_01").GetComponent<AUAnimations>();
            _dolphinRippleAnim = GameObject.Find("_21_pg04_dollfin_ripple_01").GetComponent<AUAnimations>();
            _dolphinBodyAnim = GameObject.Find("_22_pg04_dollfin_body_05").GetComponent<AUAnimations>();
            _dolphinFinAnim = GameObject.Find("_23_pg04_dollfin_fin_02").GetComponent<AUAnimations>();
            

            // Both cloud sets are moved together in Update, and each wraps on its own.
            _clouds.Add(GameObject.Find("_8_pg04_clouds_set1"));
            _clouds.Add(GameObject.Find("_8_pg04_clouds_set2"));

            if (PersonalizationData.Instance.IsMusicEnabled)
            {
                background_audio_source.Play();
            }
        }
        
        

        /// <summary>
        /// Coroutine that turns on cloud scrolling after _start_cloud_animation_delay seconds, 3 by
        /// default.
        /// </summary>
        private IEnumerator SetStartCloudAnimation()
        {
            yield return new WaitForSeconds(_start_cloud_animation_delay);
            _start_cloud_animation = true;
        }
        void Start()
        {
            _text_fx_manager = 
                (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
            
           
            bool userRecording = PersonalizationData.Instance.LoadReaderAudio(4, reader_audio_source, (bool val) =>
                {
                    _text_fx_manager.LoadAudio(0, false, val);
                    _text_fx_manager.PlayEffect(0, 0.5f, 1);
                });

            // Only the name clip is loaded here, with the "duck" argument; playAnimationSetC reads
            // its length to time the replay.
            PersonalizationData.Instance.LoadNameAudio(name_audio_source, "duck");

            whisperer_audio_source = 
                GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
            PersonalizationData.Instance.LoadWhispererAudio(4, whisperer_audio_source);
            
            
            // Splash, ripple and fin start hidden; only the body is shown in state A.
            _dolphinSplash.GetComponent<Renderer>().enabled = false;
            _dolphinRipple.GetComponent<Renderer>().enabled = false;
            _dolphinFin.GetComponent<Renderer>().enabled = false;
            
            // Index 0 marks state A, so the first end of the body animation leads OnAnimationEnded
            // into set B.
            _dolphinBodyAnim.defaultImageAnimIndex = 0;
            _dolphinBodyAnim.defaultTransformAnimIndex = 0;
            
            _start_cloud_animation = false;
            
            CreateDisplayer();
            StartCoroutine(SetStartCloudAnimation());
            StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
        }

        void Update()
        {
            // Checked before the disabled test, so a timer that fires during a page transition is
            // still consumed and replays set C.
            if (_name_timer_fired)
            {
                _name_timer_fired = false;
                ReplayNameClips();
            }

            if (gameObject.GetComponent<BrimeNiaPageTransition>().disabled)
            {
                return;
            }
            
            if (!_start_cloud_animation)
            {
                return;
            }

            // The distance scales with frame time: at -10 units per second, a 0.02 second frame
            // moves each set 0.2 units left.
            float move_act_distance = _cloud_speed * Time.deltaTime;
           
            for (int i = 0; i < _clouds.Count; i++)
            {
                Vector3 pos = _clouds[i].transform.localPosition + new Vector3(move_act_distance, 0, 0);

                // 3000 / 2 is integer division, giving 1500; a set reaching x = -1500 or less
                // jumps 3000 to the right, so -1500.2 becomes 1499.8 and the clouds loop over a
                // 3000-unit span.
                if (pos.x <= -3000 / 2)
                {
                    pos.x += 3000;
                }

                _clouds[i].transform.localPosition = pos;
            }
        }

        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            // Moon taps are ignored while the glow plays; StopMoonAnim ends the glow after the
            // whisper clip's length.
            if (layer == _moon)
            {
                if (!_moon_glow_anim.isPlayingAnim)
                {
                    whisperer_audio_source.Play();
                    PlayMoonAnim();
                    StartCoroutine(StopMoonAnim());
                }
            }
            else if (animationSetBIsPlaying())
            {
                playAnimationSetC(AUAnimations.AnimationType.Loop);
            }

            
            return false;
        }

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            return false;
        }
        
        /// <summary>
        /// Waves react when a touch ends rather than when it begins, and an already playing wave
        /// animation is not restarted.
        /// </summary>
        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            if (layer == _waveLayer)
            {
                AUAnimations anim = _waveLayer.GetComponent<AUAnimations>();
                if (!anim.isPlayingAnim)
                {
                    anim.PlayDefault(AUAnimations.AnimationType.Loop);
                }
            }
            return false;
        }
        
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
        }                
        /// <summary>
        /// Advances the dolphin cycle from the body's current image index: 0 (end of A) goes to
        /// looping B, 4 (end of the replayed C) goes to one-shot D, and 3 (end of D) goes to
        /// one-shot A. Index 1 matches no branch, so an end reported during B changes nothing.
        /// </summary>
        public void OnAnimationEnded(AUAnimations anim)
        {            
            if (_dolphinBodyAnim.defaultImageAnimIndex == 0)
            {
                playAnimationSetB(AUAnimations.AnimationType.Loop);
            }
            else
            {
                if (_dolphinBodyAnim.defaultImageAnimIndex == 4)
                {
                    playAnimationSetD(AUAnimations.AnimationType.Once);
                }
                else
                {
                    if (_dolphinBodyAnim.defaultImageAnimIndex == 3)
                    {
                        playAnimationSetA(AUAnimations.AnimationType.Once);
                    }
                }
            }  
        }
        
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            StopMoonAnim();
        }
        

        
        private void PlayMoonAnim()
        {
            _moon_glow_anim.gameObject.renderer.enabled = true;
            _moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
        }
        /// <summary>
        /// Waits one whisperer clip length, then stops the glow and hides it; it is started right
        /// after PlayMoonAnim.
        /// </summary>
        private IEnumerator StopMoonAnim()
        {
            yield return new WaitForSeconds(whisperer_audio_source.clip.length);
            _moon_glow_anim.StopAllAnims();
            _moon_glow_anim.gameObject.renderer.enabled = false;
        }
        
        /// <summary>
        /// Set A hides the splash, ripple and fin and plays body animation 0 alone, returning the
        /// cycle to its start.
        /// </summary>
        private void playAnimationSetA(AUAnimations.AnimationType animType)
        {
            _dolphinSplash.GetComponent<Renderer>().enabled = false;
            _dolphinRipple.GetComponent<Renderer>().enabled = false;
            _dolphinFin.GetComponent<Renderer>().enabled = false;
            
            _dolphinBodyAnim.defaultImageAnimIndex = 0;
            _dolphinBodyAnim.defaultTransformAnimIndex = 0;
            
            _dolphinBodyAnim.PlayDefault(animType);
        }
        
        /// <summary>
        /// Set B shows the ripple and fin, plays ripple and fin animation 0 with body animation 1,
        /// and body index 1 is what animationSetBIsPlaying checks.
        /// </summary>
        private void playAnimationSetB(AUAnimations.AnimationType animType)
        {
            _dolphinRipple.GetComponent<Renderer>().enabled = true;
            _dolphinFin.GetComponent<Renderer>().enabled = true;
            
            _dolphinRippleAnim.defaultImageAnimIndex = 0;
            _dolphinFinAnim.defaultImageAnimIndex = 0;
            _dolphinBodyAnim.defaultImageAnimIndex = 1;

            _dolphinRippleAnim.defaultTransformAnimIndex = 0;
            _dolphinFinAnim.defaultTransformAnimIndex = 0;
            _dolphinBodyAnim.defaultTransformAnimIndex = 1;

            _dolphinRippleAnim.PlayDefault(animType);
            _dolphinFinAnim.PlayDefault(animType);
            _dolphinBodyAnim.PlayDefault(animType);
        }

        /// <summary>
        /// Set C shows the splash, hides the fin, and sets splash 0, ripple 1, fin 1 and body 4
        /// before playing all four; it then starts the name clip and a one-shot timer of the clip's
        /// length.
        /// </summary>
        private void playAnimationSetC(AUAnimations.AnimationType animType)
        {
            _dolphinSplash.GetComponent<Renderer>().enabled = true;
            _dolphinFin.GetComponent<Renderer>().enabled = false;
            
            _dolphinSplashAnim.defaultImageAnimIndex = 0;
            _dolphinRippleAnim.defaultImageAnimIndex = 1;
            _dolphinFinAnim.defaultImageAnimIndex = 1;
            _dolphinBodyAnim.defaultImageAnimIndex = 4;

            _dolphinSplashAnim.defaultTransformAnimIndex = 0;
            _dolphinRippleAnim.defaultTransformAnimIndex = 1;
            _dolphinFinAnim.defaultTransformAnimIndex = 1;
            _dolphinBodyAnim.defaultTransformAnimIndex = 4;
            
            
            _dolphinSplashAnim.PlayDefault(animType, 0);
            _dolphinRippleAnim.PlayDefault(animType, 0);
            _dolphinFinAnim.PlayDefault(animType, 0);
            _dolphinBodyAnim.PlayDefault(animType, 0);

            name_audio_source.Play();
            // Clip length is in seconds and the timer in milliseconds, so a 1.8 second clip gives
            // an 1800 ms wait; AutoReset false makes the timer fire once.
            _name_timer = new System.Timers.Timer(name_audio_source.clip.length * 1000);    
            _name_timer.Elapsed += _name_timer_Elapsed;
            _name_timer.AutoReset = false;
            _name_timer.Enabled = true;
        }
        
        /// <summary>
        /// Set D shows the fin again and plays splash 1, ripple 2, fin 2 and body 3; body index 3
        /// sends the next OnAnimationEnded into set A.
        /// </summary>
        private void playAnimationSetD(AUAnimations.AnimationType animType)
        {
            _dolphinFin.GetComponent<Renderer>().enabled = true;
            
            _dolphinSplashAnim.defaultImageAnimIndex = 1;
            _dolphinRippleAnim.defaultImageAnimIndex = 2;
            _dolphinFinAnim.defaultImageAnimIndex = 2;
            _dolphinBodyAnim.defaultImageAnimIndex = 3;

            _dolphinSplashAnim.defaultTransformAnimIndex = 1;
            _dolphinRippleAnim.defaultTransformAnimIndex = 2;
            _dolphinFinAnim.defaultTransformAnimIndex = 2;
            _dolphinBodyAnim.defaultTransformAnimIndex = 3;
            
            _dolphinSplashAnim.PlayDefault(animType);
            _dolphinRippleAnim.PlayDefault(animType);
            _dolphinFinAnim.PlayDefault(animType);
            _dolphinBodyAnim.PlayDefault(animType);
        }


        /// <summary>
        /// True exactly when the body's image index is 1, which only playAnimationSetB sets.
        /// </summary>
        private bool animationSetBIsPlaying()
        {
            if (_dolphinBodyAnim.defaultImageAnimIndex == 1)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Runs on a thread-pool thread, so it only raises the flag for Update.
        /// </summary>
        private void _name_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _name_timer_fired = true;
        }

        /// <summary>
        /// Replays all four parts once with the indices set C left in place; the body index is
        /// still 4, so the end of this replay triggers set D.
        /// </summary>
        private void ReplayNameClips()
        {
            _dolphinSplashAnim.PlayDefault(AUAnimations.AnimationType.Once);
            _dolphinRippleAnim.PlayDefault(AUAnimations.AnimationType.Once);
            _dolphinFinAnim.PlayDefault(AUAnimations.AnimationType.Once);
            _dolphinBodyAnim.PlayDefault(AUAnimations.AnimationType.Once);
        }
    }
}
