/*
 * Runs an interactive page with a bird, a tree full of flying birds and a moon. Touching the bird
 * loops its animation and its shadow's while the personalized name plays. Touching the tree tints
 * the flock birds one shared random colour and starts each after its own random delay, and
 * touching the moon makes it glow during the whisper clip. System.Timers.Timer callbacks run on
 * thread-pool threads, so they only enqueue actions in _mainThreadActions, which Update drains on
 * the main thread before any other work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Calmenia.BookEngine.AppModules;

namespace Calmenia.BookEngine.Born
{
    /// <summary>
    /// Born page05.
    /// </summary>
    public class BrimeNiaPage05 : MonoBehaviour, AUTouchListener
    {
        private AUAnimations _birdFlyAnim;
        private AUAnimations _birdAnim;
        private AUAnimations _birdShadowAnim;

        private AUAnimations _moonGlowAnim;
        
        private System.Timers.Timer _name_timer;

        /// <summary>
        /// Holds work posted by timer callbacks; every access is made under a lock on the queue
        /// itself.
        /// </summary>
        private readonly Queue<System.Action> _mainThreadActions = new Queue<System.Action>();

        private AUTextFxManager _text_fx_manager;
        
        public AudioSource name_audio_source;
        public AudioSource reader_audio_source;
        public AudioSource whisperer_audio_source;
        public AudioSource background_audio_source;
        
        /// <summary>
        /// Filled in Awake with the flock birds matched by name; playBirdFlyingAnim tints and
        /// starts each one.
        /// </summary>
        private List<GameObject> _birds = new List<GameObject>();
        
        private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();
        
        private void CreateDisplayer()
        {
            List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
            
            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"StarBgStar"}, 1, false, AUAnimations.AnimationType.Loop, "Background"));
            elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_bird_shdw_01", "_bird_01"}, 1, true, AUAnimations.AnimationType.Once, "Background"));
            _displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
        }

        void Awake()
        {
            _birds.Clear();
            // FindObjectsOfType returns only active objects, so an inactive flock bird is left out
            // of the list.
            foreach (GameObject go in FindObjectsOfType(typeof(GameObject)) as GameObject[])
            {
                if (go.name == "_11_pg05_Rbird01_01" || go.name == "_12_pg05_Rbird02_01" ||
                    go.name == "_13_pg05_Rbird03_01" || go.name == "_14_pg05_Rbird04_01")
                {
                    _birds.Add(go);
                }
            }

            _birdAnim = GameObject.Find("_16_pg05_bird_01").GetComponent<AUAnimations>();
            _birdShadowAnim = GameObject.Find("_15_pg05_bird_shdw_01").GetComponent<AUAnimations>();
            // One flock bird also serves as the busy check for the whole flock on tree touches.
            _birdFlyAnim = GameObject.Find("_12_pg05_Rbird02_01").GetComponent<AUAnimations>();
            _moonGlowAnim = GameObject.Find("_5_pg05_moon_glow").GetComponent<AUAnimations>();
            
            if (PersonalizationData.Instance.IsMusicEnabled)
            {
                background_audio_source.Play();
            }
        }


        void Start()
        {
            _text_fx_manager = 
                (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
            
           
            bool userRecording = PersonalizationData.Instance.LoadReaderAudio(5, reader_audio_source, (bool val) =>
                {
                    _text_fx_manager.LoadAudio(0, false, val);
                    _text_fx_manager.PlayEffect(0, 0.5f, 1);
                });
            
            PersonalizationData.Instance.LoadNameAudio(name_audio_source, "duck");
            
            whisperer_audio_source = 
                GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
            PersonalizationData.Instance.LoadWhispererAudio(5, whisperer_audio_source);

            CreateDisplayer();
            StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
        }

        void Update()
        {
            // Dequeues one action at a time under the lock and runs it outside the lock, so an
            // action can enqueue more without deadlocking; the loop runs until the queue is empty,
            // including actions added meanwhile.
            while (true)
            {
                System.Action action;
                lock (_mainThreadActions)
                {
                    if (_mainThreadActions.Count == 0)
                    {
                        break;
                    }
                    action = _mainThreadActions.Dequeue();
                }
                action();
            }

            if (gameObject.GetComponent<BrimeNiaPageTransition>().disabled)
            {
                return;
            }
        }
        
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            if (layer.name == "_16_pg05_bird_01")
            {
                if (!_birdAnim.isPlayingAnim)
                {
                    // Switches the bird and its shadow to animation 1 and loops both; the name
                    // timer stops them later.
                    _birdAnim.defaultImageAnimIndex = 1;
                    _birdAnim.defaultTransformAnimIndex = 1;
                    _birdShadowAnim.defaultImageAnimIndex = 1;
                    _birdShadowAnim.defaultTransformAnimIndex = 1;
                
                    _birdAnim.PlayDefault(AUAnimations.AnimationType.Loop);
                    _birdShadowAnim.PlayDefault(AUAnimations.AnimationType.Loop);

                    name_audio_source.Play();
                    // The one-shot timer waits the name clip's length converted from seconds to
                    // milliseconds, so a 2.4 s clip gives 2400 ms.
                    _name_timer = new System.Timers.Timer(name_audio_source.clip.length * 1000);    
                    _name_timer.Elapsed += _name_timer_Elapsed;
                    _name_timer.AutoReset = false;
                    _name_timer.Enabled = true;
                }
            }
            else if(layer.name == "_9_pg05_tree")
            {
                // A new flight starts only when the checked flock bird is idle; the others may
                // still be finishing.
                if (!_birdFlyAnim.isPlayingAnim)
                {
                    playBirdFlyingAnim();
                }
            }
            else if (layer.name == "_6_pg05_moon")
            {
                if (!_moonGlowAnim.isPlayingAnim)
                {
                    whisperer_audio_source.Play();
                    PlayMoonAnim();
                    StartCoroutine(StopMoonAnim());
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


        private void PlayMoonAnim()
        {
            _moonGlowAnim.gameObject.renderer.enabled = true;
            _moonGlowAnim.PlayDefault(AUAnimations.AnimationType.Loop);
        }
        private IEnumerator StopMoonAnim()
        {
            yield return new WaitForSeconds(whisperer_audio_source.clip.length);
            _moonGlowAnim.StopAllAnims();
            _moonGlowAnim.gameObject.renderer.enabled = false;
        }
        

        private void playBirdFlyingAnim()
        {
            // One colour, with random red, green and blue and full alpha, is shared by the whole
            // flock.
            Color color = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 1);
            
            foreach (GameObject bird in _birds)
            {
                AUSprite sprite = bird.GetComponent<AUSprite>();
                AUAnimations anim = bird.GetComponent<AUAnimations>();
                
                sprite.renderer.material.color = color;
                
                // The delay is 1 to 2999 ms because the integer Range excludes its maximum, so the
                // birds take off at staggered times; AutoReset false makes each timer fire once.
                System.Timers.Timer timer = new System.Timers.Timer(UnityEngine.Random.Range(1, 3000));
                timer.AutoReset = false;
                // anim is declared inside the loop body, so each handler captures its own bird's
                // animation.
                timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) => { _timer_Elapsed(sender, e, anim); };
                timer.Enabled = true;
            }
        }
        
        /// <summary>
        /// Runs on a thread-pool thread and only queues the PlayDefault call for Update.
        /// </summary>
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e, AUAnimations anim)
        {
            lock (_mainThreadActions)
            {
                _mainThreadActions.Enqueue(() => { anim.PlayDefault(); });
            }
        }
        
        /// <summary>
        /// Queues the stop of the bird and its shadow for the main thread, ending the loop started
        /// by the bird touch.
        /// </summary>
        private void _name_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (_mainThreadActions)
            {
                _mainThreadActions.Enqueue(() =>
                {
                    _birdAnim.StopAllAnims();
                    _birdShadowAnim.StopAllAnims();
                });
            }
        }
    }
}
