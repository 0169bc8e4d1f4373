/*
 * Tweens position, rotation, scale and alpha between configured start and end values and drives
 * the Transform from the result. update advances time only while playing, turns elapsed time into
 * an eased 0..1 ratio and lerps the current values. It also counts finished loops and stops once
 * the loop count is reached. Every state change goes to each enabled component on this GameObject
 * that implements AUScalarAnimationsListener. Each frame, Unity's Update feeds Time.deltaTime to
 * update, then writes base value plus current value into localPosition, eulerAngles and
 * localScale; alpha is only computed and exposed.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Scalar Animations")]
	[RequireComponent(typeof(AUSprite))]
	public class AUScalarAnimations : MonoBehaviour
		{
			/// <summary>
			/// Distance tolerance used by at_start_position and at_end_position.
			/// </summary>
			static float EPSILON = 0.001f;
			
			// public definitions
			public enum ScalarAnimationState
			{
				/// <summary>
				/// One value per listener callback; NotifyListeners maps each value to its method.
				/// </summary>
				StateStarted,       
		        StatePaused,        
		        StateStopped,       
		        StateResumed,       
		        StateUpdated        
			};
				
		    public enum EasingType
		    {
		    	/// <summary>
		    	/// Unity serializes enum fields by their numeric value, so renumbering these
		    	/// changes what saved components play.
		    	/// </summary>
		    	EaseLinear      = 0,       //Constant motion from start to finish
		        EaseInQuadratic = 1,       //Speeds the animation up over time
		        EaseOutQuadratic= 2,       //Slows down the animation over time
		        EaseInOutQuadratic= 3,     //Starts slow and builds up to top speed
		        EaseInCubic     = 4,       //Starts faster than EaseInQuadratic
		        EaseOutCubic    = 5,       //Same as EaseOutQuadratic but faster
		        EaseInOutCubic  = 6,       //Same as ease in/out quadratic but faster
		        EaseOutBounce   = 7,       //Bounce effect- reaching the end and bouncing back two times.
		        EaseInplaceBounce=8,       //Gradually add a shake to it
		        EaseCirc        = 9,       //circ
		        EaseInOutCirc   = 10,      //circ
		    };
		    
		    public enum AnimationType
            {
		    	None,
		        Once,
		        Loop,
		        PingPongOnce,
		        PingPongLoop,
            };
		    
		    [SerializeField]
		    private float m_duration = 1.0f;        // (unit: second)
		    [SerializeField]
            private float m_delay = 0.0f;
            [SerializeField]
            private bool m_play_default_at_begin = false;           // Auto start
            [SerializeField]
            private EasingType m_easing_type = EasingType.EaseLinear;
            [SerializeField]
            private bool m_reverse_direction = false;
            /// <summary>
            /// Number of loops before finishing. Any negative value never finishes, and zero or one
            /// both finish after the first loop.
            /// </summary>
            [SerializeField]
            private int m_loop_num = 1;
            
            // infomration for timely update
            private int   m_cur_loop;                                       // Computed in the update function
            private Vector3 m_cur_pos;
            private Vector3 m_cur_rotation;
            private Vector3 m_cur_scale;
            private float m_cur_alpha;
            
            // states
            private bool  m_is_playing;
            /// <summary>
            /// Time since play or the last loop restart, including the delay.
            /// </summary>
            private float m_current_time;
            
            [SerializeField]
            private Vector3 m_start_pos = new Vector3(0.0f, 0.0f, 0.0f);
            [SerializeField]
            private Vector3 m_end_pos   = new Vector3(0.0f, 0.0f, 0.0f);
            
            [SerializeField]
            private Vector3 m_start_rotation = new Vector3(0.0f, 0.0f, 0.0f);
            [SerializeField]
            private Vector3 m_end_rotation   = new Vector3(0.0f, 0.0f, 0.0f);
            
            [SerializeField]
            private Vector3 m_start_scale = new Vector3(0.0f, 0.0f, 0.0f);
            [SerializeField]
            private Vector3 m_end_scale   = new Vector3(0.0f, 0.0f, 0.0f);
            
            [SerializeField]
            private float m_start_alpha = 1.0f;
            [SerializeField]
            private float m_end_alpha   = 1.0f;
            
            /// <summary>
            /// Starts true, so before the first play the component reports neither playing nor
            /// paused.
            /// </summary>
            private bool m_is_finished = true;
            [SerializeField]
            private bool m_delta_transform = true;
            
            /// <summary>
            /// Base values added to the animated ones in Update; with delta_transform off they stay
            /// zero.
            /// </summary>
            private Vector3 m_init_pos = new Vector3(0.0f, 0.0f, 0.0f);
            private Vector3 m_init_rotation = new Vector3(0.0f, 0.0f, 0.0f);
            private Vector3 m_init_scale = new Vector3(0.0f, 0.0f, 0.0f);
            private float m_init_alpha = 1.0f;
            
            //------------------------------------------------------------------
            // getter and setter
            //------------------------------------------------------------------
             
            public EasingType easing_type
            {
                get {
                        return m_easing_type;
                }
                set {
                        m_easing_type = value;
                    }
            }
            
            public Vector3 start_pos
            {
                get {
                        return m_start_pos;
                }
                set {
                        m_start_pos = value;
                    }
            }
            
            public Vector3 start_rotation
            {
                get {
                        return m_start_rotation;
                }
                set {
                        m_start_rotation = value;
                    }
            }
            
            public Vector3 start_scale
            {
                get {
                        return m_start_scale;
                }
                set {
                        m_start_scale = value;
                    }
            }
            
            public float start_alpha
            {
                get {
                        return m_start_alpha;
                }
                set {
                        m_start_alpha= value;
                    }
            }
            
            public Vector3 end_pos
            {
                get {
                        return m_end_pos;
                }
                set {
                        m_end_pos = value;
                    }
            }
            
            public Vector3 end_rotation
            {
                get {
                        return m_end_rotation;
                }
                set {
                        m_end_rotation = value;
                    }
            }
            
            public Vector3 end_scale
            {
                get {
                        return m_end_scale;
                }
                set {
                        m_end_scale = value;
                    }
            }
            
            public float end_alpha
            {
                get {
                        return m_end_alpha;
                }
                set {
                        m_end_alpha= value;
                    }
            }
            
            public Vector3 current_pos
            {
                get {
                        return m_cur_pos;
                }
                set {
                        m_cur_pos = value;
                    }
            }
            
            public Vector3 current_rotation
            {
                get {
                        return m_cur_rotation;
                }
                set {
                        m_cur_rotation = value;
                    }
            }
            
            public Vector3 current_scale
            {
                get {
                        return m_cur_scale;
                }
                set {
                        m_cur_scale = value;
                    }
            }
            
            public float current_alpha
            {
                get {
                        return m_cur_alpha;
                }
                set {
                        m_cur_alpha = value;
                    }
            }
            
            public float current_time
            {
                get {
                        return m_current_time;
                }
                set {
                        m_current_time= value;
                    }
            }
            
            public float duration
            {
                get {
                        return m_duration;
                }
                set {
                        m_duration = value;
                    }
            }
            
            public float delay
            {
                get {
                        return m_delay;
                }
                set {
                        m_delay = value;
                    }
            }
            
            public int loop_number
            {
                get {
                        return m_loop_num;
                }
                set {
                        m_loop_num= value;
                    }
            }
            
            public int current_loop
            {
                get {
                        return m_cur_loop;
                }
            }
            
            public bool finished
            {
                get {
                        return m_is_finished;
                }
                // Marking finished also stops playback, but unlike stop it sends no notification.
                set {
                        m_is_finished= value; 
                        if(m_is_finished)  
                            m_is_playing = false;
                    }
            }
            
            public bool paused
            {
                get {
                        // True after pause; false before the first play and after stop, because
                        // both leave m_is_finished true.
                        return !m_is_finished && !m_is_playing;
                }
            }
            
            public bool playing
            {
                get {
                        return m_is_playing;
                }
            }
            
            public bool play_at_begin
            {
                get { return m_play_default_at_begin; }
                set { m_play_default_at_begin = value;}
            }
            
            public bool delta_transform
            {
                get { return m_delta_transform; }
                set { m_delta_transform = value;}
            }
            
            public bool reverse_direction
            {
                get { return m_reverse_direction; }
                set { m_reverse_direction = value;}
            }
            
            public void set_start(Vector3 pos, Vector3 r, Vector3 s, float a)
            {
            	m_start_pos = pos;
                m_start_rotation = r;
                m_start_scale = s;
            	m_start_alpha = a;
            }
            
            public void set_end(Vector3 pos, Vector3 r, Vector3 s, float a)
            {
            	m_end_pos = pos;
                m_end_rotation = r;
                m_end_scale = s;
            	m_end_alpha = a;
            }
            
            public void set_current(Vector3 pos, Vector3 r, Vector3 s, float a)
            {
            	m_cur_pos = pos;
                m_cur_rotation = r;
                m_cur_scale = s;
            	m_cur_alpha = a;
            }
            
            //
            // Easing Function
            // returns various interpolations of the animation ratio depending on type
            private float easing_function(EasingType type, float a)
            {
                // Maps the ratio a (0..1) to an eased ratio. An enum value with no case returns a
                // unchanged. Examples at a = 0.5: InQuadratic 0.25, OutQuadratic 0.75, InCubic
                // 0.125, OutCubic 0.875.
                float retVal = a;

                switch (type)
                {
                	case (EasingType.EaseLinear):
                	{
                		retVal = a;
                    	break;
                	}
                    case (EasingType.EaseOutBounce):
                    {
                        // Four parabolic arcs. Each branch shifts a to its own arc and adds an
                        // offset, and the last arc ends at exactly 1 when a is 1. Example: a =
                        // 0.25 falls in the first arc and gives about 0.473.
                        if (a < (1.0f / 2.75f))
                        {
                            retVal = 7.5625f * a * a;
                        }
                        else if (a < (2.0f / 2.75f))
                        {
                            retVal = a - (1.5f / 2.75f);
                            retVal = (7.5625f * retVal * retVal) + 0.75f;
                        }
                        else if (a < (2.5f / 2.75f))
                        {
                            retVal = a - (2.25f / 2.75f);
                            retVal = (7.5625f * retVal * retVal) + 0.9375f;
                        }
                        else
                        {
                            retVal = a - (2.625f / 2.75f);
                            retVal = (7.5625f * retVal * retVal) + 0.984375f;
                        }
                        break;
                    }
                    case (EasingType.EaseInCubic):
                    {
                        retVal = a * a * a;
                        break;
                    }
                    case (EasingType.EaseOutCubic):
                    {
                        retVal = (1.0f + (a - 1.0f) * (a - 1.0f) * (a - 1.0f));
                        break;
                    }
                    case (EasingType.EaseInQuadratic):
                    {
                        retVal = a * a;
                        break;
                    }
                    case (EasingType.EaseOutQuadratic):
                    {
                        retVal = -(a * (a - 2));
                        break;
                    }
                    case (EasingType.EaseInOutQuadratic):
                    {
                        // The first half runs the doubled ratio quadratically and the second half
                        // mirrors it. a = 0.5 gives 0.5, and a = 0.75 gives 0.875.
                        retVal = a * 2f;
                        if (retVal < 1) retVal = 0.5f * retVal * retVal;
                        else
                        {
                            retVal--;
                            retVal = -0.5f * ((retVal) * (retVal - 2.0f) - 1.0f);
                        }
                        break;
                    }
                    case (EasingType.EaseInOutCubic):
                    {
                        // Same split as the quadratic case but cubed: a = 0.25 gives 0.0625 and a
                        // = 0.75 gives 0.9375.
                        retVal = a * 2;
                        if (retVal < 1) retVal = 0.5f * retVal * retVal * retVal;
                        else
                        {
                            retVal -= 2;
                            retVal = 0.5f * (retVal * retVal * retVal + 2.0f);
                        }
                        break;
                    }
                    case (EasingType.EaseInplaceBounce):
                    {
                        // The result swings between -1 and 1. Vector3.Lerp and Mathf.Lerp clamp t
                        // to 0..1, so the negative half of each swing holds the values at the
                        // start.
                        retVal = Mathf.Sin(18.849556f * a);
                        break;
                    }
                    case (EasingType.EaseCirc):
                    {
                        // Quarter-circle curve that starts fast; a = 0.5 gives about 0.866.
                        retVal = Mathf.Sqrt(1.0f - (1.0f - a) * (1.0f - a));
                        break;
                    }
                    case (EasingType.EaseInOutCirc):
                    {
                        // Circular ease on each half of the doubled ratio; a = 0.25 gives about
                        // 0.067, and the second half mirrors it up to 1.
                        retVal = a * 2f;
                        if (retVal < 1.0f) 
                            retVal = 0.5f * (1.0f - Mathf.Sqrt(1.0f - retVal * retVal));
                        else
                        {
                            retVal -= 2;
                            retVal = 0.5f * (1.0f + Mathf.Sqrt(1.0f - retVal * retVal));
                        }   
                        break;
                    }
                }
                return retVal;
            }
            
            public void update(float dt)
			{
				// While paused or stopped nothing advances and the current values keep what they
				// last held.
				if (!m_is_playing)
 					return;
 					
 				m_current_time += dt;
 				
 				// During the delay the values are not recomputed and no StateUpdated is sent.
 				if (m_current_time < m_delay) {
					return;
				}
  					
  				// Example: delay 0.5, duration 2 and time 1.5 give ratio 0.5. Past the end the
  				// ratio is held at 1, so the last frame lands on the end values.
  				float ratio = Mathf.Min(1.0f, (m_current_time - m_delay) / m_duration);
  					
  				// The ratio is flipped before easing, so a reversed run goes from the end values
  				// to the start values.
  				if (m_reverse_direction) {
					ratio = 1.0f - ratio;
				}
  					
  				ratio = easing_function(m_easing_type, ratio);
				
				m_cur_pos      = Vector3.Lerp(m_start_pos, m_end_pos, ratio);
				m_cur_rotation = Vector3.Lerp(m_start_rotation, m_end_rotation, ratio);
				m_cur_scale    = Vector3.Lerp(m_start_scale, m_end_scale, ratio);
				m_cur_alpha    = Mathf.Lerp(m_start_alpha, m_end_alpha, ratio);

  				// A loop counts only once elapsed time exceeds the duration; a frame landing
  				// exactly on it computes ratio 1 without counting the loop.
  				if (m_current_time - m_delay > m_duration) {
  					m_cur_loop++;
  					
  					if ((m_loop_num >= 0) && (m_cur_loop >= m_loop_num)) {
  						m_is_finished = true;
  					} else {
  						// Restarting drops any time past the end and begins the delay again.
  						m_current_time = 0.0f;
  					}
  				}
  				
  				// stop sends StateStopped before the StateUpdated below, so on the final frame
  				// listeners see the stop first.
  				if (m_is_finished) {
  					stop();
  				}	
  				
  				NotifyListeners(ScalarAnimationState.StateUpdated);
			}
			
			public void play()
			{		
				// Resets time, loop count and current values to the start state before the first
				// update.
				m_is_finished = false;
                m_is_playing = true;
				m_current_time = 0.0f;
				m_cur_loop = 0;
				
				m_cur_pos      = m_start_pos;
				m_cur_rotation = m_start_rotation;
				m_cur_scale    = m_start_scale;
				m_cur_alpha    = m_start_alpha;
                                  
				// With no delay this computes the ratio-0 values (the end values when reversed)
				// and sends StateUpdated before StateStarted; with a delay it returns without
				// notifying.
				update(0.0f);    // draw it at the initial state first 
				NotifyListeners(ScalarAnimationState.StateStarted);
			}
			
			public void stop()
			{			
				// The current values are left where they are, not reset to start or end.
				m_is_finished = true;
                m_is_playing = false;
                NotifyListeners(ScalarAnimationState.StateStopped);
			}

            public void pause()
            {
                m_is_playing = false;
                NotifyListeners(ScalarAnimationState.StatePaused);
            }

            public void resume()
            {
                // Continues from the stored time and loop count.
                m_is_playing = true;
                NotifyListeners(ScalarAnimationState.StateResumed);
            }
            
            public bool at_start_position()
            {
                // Compares position only; rotation, scale and alpha are ignored.
                if (Vector3.Distance(m_cur_pos, m_start_pos) < EPSILON)
                    return true;
                return false;
            }
            
            public bool at_end_position()
            {
                if (Vector3.Distance(m_cur_pos, m_end_pos) < EPSILON)
                    return true;
                return false;
            }
            
            //---------------------------------
			// Notify the listeners
			//---------------------------------
			private void NotifyListeners(ScalarAnimationState s)
			{
				// Listeners are found by scanning this GameObject's components on every
				// notification. A listener added or disabled at runtime therefore takes effect
				// from the next event.
				MonoBehaviour[] list = GetComponents<MonoBehaviour>();
				
				foreach (MonoBehaviour cp in list) {
				 	if (cp is AUScalarAnimationsListener && cp.enabled) {
				 		AUScalarAnimationsListener listener = (AUScalarAnimationsListener)cp;
						switch(s) {
						case ScalarAnimationState.StateStarted:
							listener.OnAnimationStarted();
							break;
						case ScalarAnimationState.StatePaused:
							listener.OnAnimationPaused();
							break;
						case ScalarAnimationState.StateStopped:
							listener.OnAnimationStopped();
							break;
						case ScalarAnimationState.StateResumed:
							listener.OnAnimationResumed();
							break;
						case ScalarAnimationState.StateUpdated:
							listener.OnAnimationUpdated();
							break;
						}
					}
				}
			}
			
			//------------------------------------------------------------------
			// Life cycle
			//------------------------------------------------------------------
            void Awake()
            {
            }

            // Use this for initialization
            void Start()
            {
            	if (m_delta_transform) {
                    m_init_pos   = transform.localPosition;
                    // The rotation base is taken from eulerAngles, the world-space rotation, which
                    // matches what Update writes back.
                    m_init_rotation = transform.eulerAngles;
                    m_init_scale = transform.localScale;
                    
                    m_init_alpha = 1.0f;
                } else {
            		m_init_pos   = new Vector3(0.0f, 0.0f, 0.0f);
                    m_init_rotation = new Vector3(0.0f, 0.0f, 0.0f);
                    m_init_scale = new Vector3(0.0f, 0.0f, 0.0f);
                    
                    m_init_alpha = 1.0f;
            	}
                    
                m_current_time = 0.0f;
                m_cur_loop = 0;
                
                // Starting from the start values lets Update place the transform even before play
                // is called.
                m_cur_pos      = m_start_pos;
                m_cur_rotation = m_start_rotation;
                m_cur_scale    = m_start_scale;
                m_cur_alpha    = m_start_alpha;
                                
                if (m_play_default_at_begin)
                    play();
            }

            // ulitmate transform will be defined as init_value + animator_value
            void Update()
            {
                // Runs every frame even when not playing, so position, rotation and scale are
                // rewritten from the current values and any outside change to them is overwritten.
                update(Time.deltaTime);

                // Example: with delta_transform on, a base localPosition of (1,0,0) plus a current
                // position of (0,2,0) gives (1,2,0).
                transform.localPosition = m_init_pos +  m_cur_pos;

                transform.eulerAngles   = m_init_rotation + m_cur_rotation;

                // With delta_transform off the base scale is zero, so the default zero start and
                // end scales leave the object at scale zero.
                transform.localScale    = m_init_scale    +  m_cur_scale;
            }
		}
}
