/*
 * Runs an interactive page where two instrument layers can be dragged onto a moon, the moon can be
 * tapped to whisper, and two giraffe layers can be tapped to animate. Awake looks up the scene
 * layers by name and wires two position tweens. Start loads narration and whisper audio and starts
 * the incremental displayer, and Update steps the tweens each frame. The touch callbacks share the
 * two snap rectangles. Dropping an instrument inside its rectangle seats it, sends the other one
 * home and starts its sound, while dragging or dropping it outside runs its move-out handler.
 * OnLayerTouchEnded and OnLayerTouchCanceled carry the same logic, so a change to one belongs in
 * both.
 */
using UnityEngine;
using System.Collections;
using System.Timers;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
		public class BrimeNiaPage16 : MonoBehaviour , AUTouchListener
		{
				public AudioSource name_audio_source;
				public AudioSource reader_audio_source;
				public AudioSource whisperer_audio_source;
				public AudioSource background_audio_source;

                public AudioSource instrument01_audio_source;
                public AudioSource instrument02_audio_source;

                /// <summary>
                /// Its volume is halved while an instrument is seated and set back to 1 when a
                /// playing instrument is moved out. It is separate from background_audio_source,
                /// which Awake starts.
                /// </summary>
                public AudioSource backgroun_audio_source;

				private AUTextFxManager _text_fx_manager;
				private Timer _moon_timer;

				private AULayer _moon;
				private AULayer _instrument01;
				private AULayer _instrument02;
        private AULayer _giraffeLayer01;
        private AULayer _giraffeLayer02;

				/// <summary>
				/// Point an instrument is tweened to when it is dropped in its slot; only the
				/// matching rectangle decides whether the drop counts.
				/// </summary>
				private Vector2 _instrument01_snap_position = new Vector2(817, 429);
                private Vector2 _instrument02_snap_position = new Vector2(933, 242);

                /// <summary>
                /// Recorded in Awake from the scene layout and used to send an instrument home when
                /// the other one takes the moon.
                /// </summary>
                private Vector2 _instrument01_original_position;
                private Vector2 _instrument02_original_position;        

                /// <summary>
                /// Slots as (minX, minY, maxX, maxY), tested by insideRect with strict bounds: for
                /// instrument01, (760, 400) is inside while (750, 400) lies on the edge and counts
                /// as outside.
                /// </summary>
                private Vector4 _instrument01_snap_rect = new Vector4(750, 380, 900, 520);
                private Vector4 _instrument02_snap_rect = new Vector4(860, 200, 1020, 350);
                /// <summary>
                /// Half-second ease-in-out tweens whose targets write the value into the layer
                /// position; they advance only when Update steps them.
                /// </summary>
                private AUBasicAnim<Vector3> _instrument01_anim = new AUBasicAnim<Vector3>();
                private AUBasicAnim<Vector3> _instrument02_anim = new AUBasicAnim<Vector3>();
                private AUAnimations _moon_eyes_anim;
                private AUAnimations _moon_mouth_anim;
                private AUAnimations _moon_glow_anim;

                private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

                /// <summary>
                /// Builds two displayer elements with the same settings and the last argument
                /// "Background", and stores the resulting list for Start to pass to
                /// BornIncrementalDisplayer.Display. It must run before that coroutine starts.
                /// </summary>
                private void CreateDisplayer()
                {
                    List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> tmp_list = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
                    tmp_list.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] { "StarBgStar"}, 1.0f, false, AUAnimations.AnimationType.Loop, "Background"));
                    tmp_list.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] { "_text"}, 1.0f, false, AUAnimations.AnimationType.Loop, "Background"));
                    
                    _displayer = BornIncrementalDisplayer.CreateDisplayer(tmp_list);
                }

				/// <summary>
				/// Each lookup calls GetComponent directly on the GameObject.Find result, so a name
				/// missing from the scene throws here.
				/// </summary>
				void Awake(){
					_moon = GameObject.Find("_9_pg16_moon").GetComponent<AULayer>();
					_instrument01 = GameObject.Find("_13_pg16_instrument01").GetComponent<AULayer>();
					_instrument02 = GameObject.Find("_15_pg16_instrument02").GetComponent<AULayer>();
                    _moon_mouth_anim = GameObject.Find("_10_pg16_lip_whisp_01").GetComponent<AUAnimations>();
                    _giraffeLayer01 = GameObject.Find("_17_pg16_giraffe01_01").GetComponent<AULayer>();
                    _giraffeLayer02 = GameObject.Find("_18_pg16_giraffe02_01").GetComponent<AULayer>();
                    
                    // Captured before any drag, so the send-home tweens in the touch handlers have
                    // a fixed target.
                    _instrument01_original_position = _instrument01.position;
                    _instrument02_original_position = _instrument02.position;

                    // Casting the tweened Vector3 to Vector2 drops z, so only x and y reach the
                    // layer.
                    _instrument01_anim.AddTarget(delegate(Vector3 val) { _instrument01.position = (Vector2)val; });
                    _instrument02_anim.AddTarget(delegate(Vector3 val) { _instrument02.position = (Vector2)val; });

                    _instrument01_anim.duration = 0.5f;
                    _instrument02_anim.duration = 0.5f;
                    _instrument01_anim.easingFunc = AUBasicAnim.EaseInOut;
                    _instrument02_anim.easingFunc = AUBasicAnim.EaseInOut;

                    _moon_eyes_anim = GameObject.Find("_12_pg16_eye_01").GetComponent<AUAnimations>();
                    _moon_mouth_anim = GameObject.Find("_10_pg16_lip_whisp_01").GetComponent<AUAnimations>();
                    _moon_glow_anim = GameObject.Find("_8_pg16_moon_glow").GetComponent<AUAnimations>();
                     
					// Background music starts only when the personalization setting allows it at
					// load time.
					if (PersonalizationData.Instance.IsMusicEnabled)
							background_audio_source.Play ();

				}

				void Start(){
						_text_fx_manager = (AUTextFxManager)GameObject.Find ("BrimeNiaTextFxWord_Manager").GetComponent (typeof (AUTextFxManager));
						// Narration runs through a callback: once reader audio for page 16 has
						// loaded, its result flag is passed to the text effect manager, which then
						// plays effect 0.
						bool succ = PersonalizationData.Instance.LoadReaderAudio (16, reader_audio_source, delegate(bool val) {
								_text_fx_manager.LoadAudio (0, false, val);
								_text_fx_manager.PlayEffect (0,0.5f,1.0f);
						});
         
                        // The whisperer source is taken from the scene object, replacing any value
                        // set on the public field, and loaded with page 16 audio; StopMoonAnim
                        // later reads its clip length.
                        whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
                        PersonalizationData.Instance.LoadWhispererAudio(16, whisperer_audio_source);

                        // The displayer list must be built before the coroutine that walks it is
                        // started.
                        CreateDisplayer();
                        StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
		}

        void Update()
        {
          
            // While the transition component reports disabled, the tweens stay frozen mid-flight.
            // The component must sit on this same object, or GetComponent returns null.
            if (GetComponent<BrimeNiaPageTransition>().disabled)
                return;

            _instrument01_anim.Update();
            _instrument02_anim.Update();

        }

        /// <summary>
        /// Handles instrument01 leaving its slot. Only if its sound is still playing does it stop
        /// that sound, restore background volume and reset the moon sprites. The idle moon
        /// animation is replayed only when instrument02 is not seated either, so a seated partner
        /// keeps the moon animating. It is called on every move event outside the slot, so the
        /// animations restart on each one.
        /// </summary>
        void Instrument01MoveOut()
        {

            if (instrument01_audio_source.isPlaying)
            {
                instrument01_audio_source.Stop();
                 backgroun_audio_source.volume = 1.0f;
                 reset_moon_eye_lips();
            }

            if (!insideRect(_instrument02.position, _instrument02_snap_rect))
            {
                _moon_eyes_anim.StopAllAnims();
                _moon_mouth_anim.StopAllAnims();
                
                _moon_eyes_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 14, 15);
                _moon_eyes_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 14, 15);

                _moon_mouth_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 0, 1);
                _moon_mouth_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 0, 1);
            }
        }

        /// <summary>
        /// Same as Instrument01MoveOut with the roles of the two instruments swapped.
        /// </summary>
        void Instrument02MoveOut()
        {

             if (instrument02_audio_source.isPlaying)
            {
                instrument02_audio_source.Stop();
                 backgroun_audio_source.volume = 1.0f;
                 reset_moon_eye_lips();
            }
            
            if (!insideRect(_instrument01.position, _instrument01_snap_rect))
            {
                _moon_eyes_anim.StopAllAnims();
                _moon_mouth_anim.StopAllAnims();

                _moon_eyes_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 14, 15);
                _moon_eyes_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 14, 15);

                _moon_mouth_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 0, 1);
                _moon_mouth_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 0, 1);
            }
        }

        /// <summary>
        /// Tapping the moon plays the whisper and shows the glow. While the glow animation is
        /// playing, further taps are ignored, so the whisper is not restarted over itself.
        /// StopMoonAnim hides the glow after the clip length, and the method always returns false.
        /// </summary>
        public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
        {

            if (layer == _moon)
            {

                if(!_moon_glow_anim.isPlayingAnim)
                {
					whisperer_audio_source.Play();

                    PlayMoonAnim();


                    StartCoroutine(StopMoonAnim());
                }

              
              
            }
            return false;
            
        }

        /// <summary>
        /// During a drag, the move-out handler runs as soon as the layer position leaves its slot;
        /// positions inside the slot do nothing until the touch ends.
        /// </summary>
        public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
        {


            if (layer == _instrument01)
            {
                if (!insideRect(_instrument01.position, _instrument01_snap_rect))
                {
                    Instrument01MoveOut();
                }
                
            }
            else if (layer == _instrument02)
            {
                if (!insideRect(_instrument02.position, _instrument02_snap_rect))
                {
                    Instrument02MoveOut();
                }
            }
            return false;
            
        }

        /// <summary>
        /// On release inside the slot, the instrument is tweened to its snap point and background
        /// volume is halved. If the other instrument was seated, it is sent home and its sound
        /// stopped. Moon animation index 1 is then looped and this instrument's sound started.
        /// Outside the slot the move-out handler runs, so after a drop at most one instrument stays
        /// seated.
        /// </summary>
        public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
        {
            
            if (layer == _instrument01)
            {
                if (insideRect(_instrument01.position, _instrument01_snap_rect))
                {
                    _instrument01_anim.fromValue = _instrument01.position;
                    _instrument01_anim.toValue = _instrument01_snap_position;
                    _instrument01_anim.Play(true);

                    backgroun_audio_source.volume = 0.5f;

                    // The partner is tested at its current position, which is its snap point if it
                    // was seated earlier.
                    if (insideRect(_instrument02.position, _instrument02_snap_rect))
                    {
                        _instrument02_anim.fromValue = _instrument02.position;
                        _instrument02_anim.toValue = _instrument02_original_position;
                        _instrument02_anim.Play(true);
                        instrument02_audio_source.Stop();
                    }

                    // Index 1 is made the default for both eyes and mouth so PlayDefault loops it;
                    // PlayMoonAnim sets these back to 0.
                    _moon_eyes_anim.defaultImageAnimIndex = 1;
                    _moon_eyes_anim.defaultTransformAnimIndex = 1;
                    _moon_mouth_anim.defaultImageAnimIndex = 1;
                    _moon_mouth_anim.defaultTransformAnimIndex = 1;

                    _moon_eyes_anim.PlayDefault(AUAnimations.AnimationType.Loop);
                    _moon_mouth_anim.PlayDefault(AUAnimations.AnimationType.Loop);

                    // The isPlaying guard keeps a re-drop of an already seated instrument from
                    // restarting its sound.
                    if (!instrument01_audio_source.isPlaying)
                    {
                        instrument01_audio_source.Play();
                    }

                 
                }
                else
                {
                    Instrument01MoveOut();
                }
            }
            else if (layer == _instrument02)
            {
                
                if (insideRect(_instrument02.position, _instrument02_snap_rect))
                {
                    _instrument02_anim.fromValue = _instrument02.position;
                    _instrument02_anim.toValue = _instrument02_snap_position;
                    _instrument02_anim.Play(true);

                     backgroun_audio_source.volume = 0.5f;


                    if (insideRect(_instrument01.position, _instrument01_snap_rect))
                    {
                        _instrument01_anim.fromValue = _instrument01.position;
                        _instrument01_anim.toValue = _instrument01_original_position;
                        _instrument01_anim.Play(true);
                        instrument01_audio_source.Stop();
                    }

                    _moon_eyes_anim.defaultImageAnimIndex = 1;
                    _moon_eyes_anim.defaultTransformAnimIndex = 1;
                    _moon_mouth_anim.defaultImageAnimIndex = 1;
                    _moon_mouth_anim.defaultTransformAnimIndex = 1;

                    _moon_eyes_anim.PlayDefault(AUAnimations.AnimationType.Loop);
                    _moon_mouth_anim.PlayDefault(AUAnimations.AnimationType.Loop);

                    if (!instrument02_audio_source.isPlaying)
                    {
                        instrument02_audio_source.Play();
                    }

                   
                }
                else
                {

                    Instrument02MoveOut();
                }
            }
            else if(layer == _giraffeLayer01 || layer == _giraffeLayer02)
            {
               AUAnimations _ani1 = _giraffeLayer01.GetComponent<AUAnimations>();

                if(!_ani1.isPlayingAnim)
                {
                    AUAnimations _ani2 = _giraffeLayer02.GetComponent<AUAnimations>();
                    
                    _ani1.PlayDefault(AUAnimations.AnimationType.Loop);
                    _ani2.PlayDefault(AUAnimations.AnimationType.Loop);
                }
               

            }
            return false;
        }

        /// <summary>
        /// Sets the mouth and eye sprites back to fixed images, looking the objects up by name on
        /// each call.
        /// </summary>
        private void reset_moon_eye_lips()
        {
            GameObject.Find("_10_pg16_lip_whisp_01").GetComponent<AUSprite>().SetImage("pg16_lip_whisp_01");
            GameObject.Find("_12_pg16_eye_01").GetComponent<AUSprite>().SetImage("pg16_eye_03");
        }

        /// <summary>
        /// Same handling as OnLayerTouchEnded, so an interrupted touch is treated as a release at
        /// the layer's current position.
        /// </summary>
        public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
        {
            
                  if (layer == _instrument01)
            {
                if (insideRect(_instrument01.position, _instrument01_snap_rect))
                {
                    _instrument01_anim.fromValue = _instrument01.position;
                    _instrument01_anim.toValue = _instrument01_snap_position;
                    _instrument01_anim.Play(true);

                    backgroun_audio_source.volume = 0.5f;

                    if (insideRect(_instrument02.position, _instrument02_snap_rect))
                    {
                        _instrument02_anim.fromValue = _instrument02.position;
                        _instrument02_anim.toValue = _instrument02_original_position;
                        _instrument02_anim.Play(true);
                        instrument02_audio_source.Stop();
                    }

                    _moon_eyes_anim.defaultImageAnimIndex = 1;
                    _moon_eyes_anim.defaultTransformAnimIndex = 1;
                    _moon_mouth_anim.defaultImageAnimIndex = 1;
                    _moon_mouth_anim.defaultTransformAnimIndex = 1;

                    _moon_eyes_anim.PlayDefault(AUAnimations.AnimationType.Loop);
                    _moon_mouth_anim.PlayDefault(AUAnimations.AnimationType.Loop);

                   if (!instrument01_audio_source.isPlaying)
                    {
                        instrument01_audio_source.Play();
                    }

                  
                }
                else
                {
                    Instrument01MoveOut();
                }
            }
            else if (layer == _instrument02)
            {
                
                if (insideRect(_instrument02.position, _instrument02_snap_rect))
                {
                    _instrument02_anim.fromValue = _instrument02.position;
                    _instrument02_anim.toValue = _instrument02_snap_position;
                    _instrument02_anim.Play(true);

                         backgroun_audio_source.volume = 0.5f;



                    if (insideRect(_instrument01.position, _instrument01_snap_rect))
                    {
                        _instrument01_anim.fromValue = _instrument01.position;
                        _instrument01_anim.toValue = _instrument01_original_position;
                        _instrument01_anim.Play(true);
                        instrument01_audio_source.Stop();
                    }

                    _moon_eyes_anim.defaultImageAnimIndex = 1;
                    _moon_eyes_anim.defaultTransformAnimIndex = 1;
                    _moon_mouth_anim.defaultImageAnimIndex = 1;
                    _moon_mouth_anim.defaultTransformAnimIndex = 1;

                    _moon_eyes_anim.PlayDefault(AUAnimations.AnimationType.Loop);
                    _moon_mouth_anim.PlayDefault(AUAnimations.AnimationType.Loop);

                    if (!instrument02_audio_source.isPlaying)
                    {
                      instrument02_audio_source.Play();
                     }

                 
                }
                else
                {

                    Instrument02MoveOut();
                }
            }
            else if(layer == _giraffeLayer01 || layer == _giraffeLayer02)
            {
               AUAnimations _ani1 = _giraffeLayer01.GetComponent<AUAnimations>();

                if(!_ani1.isPlayingAnim)
                {
                    AUAnimations _ani2 = _giraffeLayer02.GetComponent<AUAnimations>();
                    
                    _ani1.PlayDefault(AUAnimations.AnimationType.Loop);
                    _ani2.PlayDefault(AUAnimations.AnimationType.Loop);
                }
               

            }
           
        }

        /// <summary>
        /// Reads rect as (minX, minY, maxX, maxY) with strict comparisons, so border points are
        /// outside: with instrument02's rect, (860, 300) is outside and (861, 300) inside.
        /// </summary>
        private bool insideRect(Vector2 pos, Vector4 rect)
        {
            if (pos.x > rect.x && pos.x < rect.z && pos.y > rect.y && pos.y < rect.w)
                return true;

            return false;
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopMoonAnim();
        }

        /// <summary>
        /// Sets the eye and mouth default indices to 0 without playing them, then makes the glow
        /// visible and loops it. The glow stays on until StopMoonAnim runs.
        /// </summary>
        void PlayMoonAnim()
        {

        
            _moon_eyes_anim.defaultImageAnimIndex = 0;
            _moon_eyes_anim.defaultTransformAnimIndex = 0;
            _moon_mouth_anim.defaultImageAnimIndex = 0;
            _moon_mouth_anim.defaultTransformAnimIndex = 0;
            
            _moon_glow_anim.gameObject.renderer.enabled = true;
             
            
       
            _moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
        }

        /// <summary>
        /// Started right after the whisper begins in OnLayerTouchBegan. It waits the clip's length,
        /// so the glow ends about when the clip does, then stops and hides the glow. The clip must
        /// be assigned by then, or reading its length throws.
        /// </summary>
        IEnumerator StopMoonAnim()
        {
            yield return new WaitForSeconds(whisperer_audio_source.clip.length);
            _moon_glow_anim.StopAllAnims();
            _moon_glow_anim.gameObject.renderer.enabled = false;
        }  
}
}
