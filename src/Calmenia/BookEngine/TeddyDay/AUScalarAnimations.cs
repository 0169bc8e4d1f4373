/*
 * Tweens offsets for position, rotation, scale and alpha from start values to end values. The
 * tween runs over a duration, after a delay, with an easing curve, optional reversal and a loop
 * count. Each frame, Update advances the clock through update and then writes the transform as the
 * initial values captured in Start plus the current offsets, whether or not the tween is playing.
 * Alpha is only computed and exposed for others to read. play, pause, resume and stop change the
 * playing and finished flags. Each of these, and each step past the delay, is reported to the
 * enabled components on the same object that implement the listener interface.
 */
namespace Calmenia.BookEngine.TeddyDay
{
	using UnityEngine;
	
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(AUSprite))]
	[AddComponentMenu("Calmenia/AU Scalar Animations")]
	public class AUScalarAnimations : MonoBehaviour 
	{
		public enum AnimationType
		{
		    None = 0,
		    Once = 1,
		    Loop = 2,
		    PingPongOnce = 3,
		    PingPongLoop = 4
		}


		public enum EasingType
		{
		    EaseLinear = 0,
		    EaseInQuadratic = 1, 
		    EaseOutQuadratic = 2,
		    EaseInOutQuadratic = 3,
		    EaseInCubic = 4,
		    EaseOutCubic = 5,
		    EaseInOutCubic = 6,
		    EaseOutBounce = 7,
		    EaseInplaceBounce = 8,
		    EaseCirc = 9,
		    EaseInOutCirc = 10,
		}


		public enum  ScalarAnimationState
		{
		    StateStarted = 0,
		    StatePaused = 1,
		    StateStopped = 2,
		    StateResumed = 3,
		    StateUpdated = 4,
		}

		/// <summary>
		/// Distance tolerance used by the start and end position checks.
		/// </summary>
		static float EPSILON = 0.001f;


		[SerializeField]
		private EasingType m_easing_type;
		
		public EasingType easing_type { get { return m_easing_type; } set { m_easing_type = value; }}

		
		[SerializeField]
		private Vector3 m_start_pos = new Vector3(0.0f,0.0f,0.0f);

		public Vector3 start_pos { get { return m_start_pos; } set { m_start_pos = value; }}


		[SerializeField]
		private Vector3 m_start_rotation = new Vector3(0.0f,0.0f,0.0f);

		public Vector3 start_rotation { get { return m_start_rotation; } set { m_start_rotation = value; }}
		

		[SerializeField]
		private Vector3 m_start_scale = new Vector3(0.0f,0.0f,0.0f);

		public Vector3 start_scale { get { return m_start_scale; } set { m_start_scale = value; }}


		[SerializeField]
		private float m_start_alpha = 1.0f;

		public float start_alpha { get { return m_start_alpha; } set { m_start_alpha = value; }}


		[SerializeField]
		private Vector3 m_end_pos = new Vector3(0.0f,0.0f,0.0f);

		public Vector3 end_pos { get { return m_end_pos; } set { m_end_pos = value; }}
		

		[SerializeField]
		private Vector3 m_end_rotation = new Vector3(0.0f,0.0f,0.0f);

		public Vector3 end_rotation { get { return m_end_rotation; } set { m_end_rotation = value; }}


		[SerializeField]
		private Vector3 m_end_scale = new Vector3(0.0f,0.0f,0.0f);

		public Vector3 end_scale { get { return m_end_scale; } set { m_end_scale = value; }}


		[SerializeField]
		private float m_end_alpha = 1.0f;

		public float end_alpha { get { return m_end_alpha; } set { m_end_alpha = value; }}


		/// <summary>
		/// Offsets produced by the last step; Update adds them to the base transform.
		/// </summary>
		private Vector3 m_cur_pos;
		public Vector3 current_pos { get { return m_cur_pos; } set { m_cur_pos = value; }}
		
		private Vector3 m_cur_rotation;
		public Vector3 current_rotation { get { return m_cur_rotation; } set { m_cur_rotation = value; }}

		private Vector3 m_cur_scale;
		public Vector3 current_scale { get { return m_cur_scale; } set { m_cur_scale = value; }}

		private float m_cur_alpha;
		public float current_alpha { get { return m_cur_alpha; } set { m_cur_alpha = value; }}


		[SerializeField]
		private float m_duration = 1.0f;
		public float duration { get { return m_duration; } set { m_duration = value; }}
		
		
		[SerializeField]
		private float m_delay = 0.0f;
		public float delay { get { return m_delay; } set { m_delay = value; }}

		/// <summary>
		/// A negative count loops forever; 0 and 1 both finish after the first pass.
		/// </summary>
		[SerializeField]
		private int m_loop_num = 1;
		public int loop_number { get { return m_loop_num; } set { m_loop_num = value; }}

		private int m_cur_loop = 0;
		public int current_loop { get { return m_cur_loop; } }
		
		/// <summary>
		/// Starts as finished, so a new component is neither playing nor paused until play is
		/// called.
		/// </summary>
		private bool m_is_finished = true;
		public bool finished { get { return m_is_finished; } set { m_is_finished = value; if (m_is_finished) m_is_playing = false; }}

		/// <summary>
		/// Paused means started and not finished but not currently playing, which is the state
		/// pause leaves.
		/// </summary>
		public bool paused { get { return !m_is_finished && !m_is_playing; }}

		private bool m_is_playing = false;
		public bool playing { get { return m_is_playing; }}
		
		[SerializeField]
		private bool m_play_default_at_begin = false;
		public bool play_at_begin { get { return m_play_default_at_begin; } set { m_play_default_at_begin = value ; }}
		

		/// <summary>
		/// When on, Start captures the current transform as the base for the offsets. When off, the
		/// base is zero, so the offsets become absolute values and a zero scale offset gives a zero
		/// scale.
		/// </summary>
		[SerializeField]
		private bool m_delta_transform = true;
		public bool delta_transform { get { return m_delta_transform; } set { m_delta_transform = value; }}
		
		[SerializeField]
		private bool m_reverse_direction = false;
		public bool reverse_direction { get { return m_reverse_direction; } set { m_reverse_direction = value; }}

		/// <summary>
		/// Seconds since play or since the last loop restart, with the delay included.
		/// </summary>
		private float m_current_time = 0;
		public float current_time { get { return m_current_time; } set { m_current_time = value; }}

		/// <summary>
		/// Base transform that the offsets are added to, captured in Start.
		/// </summary>
		private Vector3 m_init_pos = new Vector3(0.0f,0.0f,0.0f);
		private Vector3 m_init_rotation = new Vector3(0.0f,0.0f,0.0f);
		private Vector3 m_init_scale = new Vector3(0.0f,0.0f,0.0f);
		private float m_init_alpha = 1.0f;
		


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


		/// <summary>
		/// Maps progress a in [0,1] to an eased fraction. Every curve except EaseInplaceBounce
		/// returns 0 at 0 and 1 at 1; EaseInplaceBounce swings between -1 and 1 and ends near 0. An
		/// out-of-range type value is returned unchanged.
		/// </summary>
		private float easing_function (EasingType type, float a)
		{
			float value = a;
			switch(type)
			{
				case EasingType.EaseLinear:
					value = a;
					break;

				case EasingType.EaseOutBounce:
					// Four parabolic arcs in steps of 1/2.75, each landing higher. The last arc
					// reaches exactly 1 at a = 1, since 7.5625 × (1 − 2.625/2.75)² + 0.984375 =
					// 0.015625 + 0.984375.
					if (a < (1/2.75f)) 
					{
						value = 7.5625f*a*a;
					} 
					else if (a < (2/2.75f)) 
					{
						value = (a - (1.5f/2.75f));
						value = 7.5625f*value*value + .75f;
					} 
					else if (a < (2.5f/2.75f)) 
					{
						value =(a - (2.25f/2.75f));
						value = 7.5625f*value*value + .9375f;
					} 
					else 
					{
						value =(a - (2.625f/2.75f));
						value = 7.5625f*value*value + .984375f;
					}
					break;

				case EasingType.EaseInCubic:
					value = a*a*a;
					break;

				case EasingType.EaseOutCubic:
					value = ((a-1)*(a-1)*(a-1) + 1);
					break;

				case EasingType.EaseInQuadratic:
					value = a*a;
					break;

				case EasingType.EaseOutQuadratic:
					value = -a*(a-2);
					break;

				case EasingType.EaseInOutQuadratic:
					// The first half rises as 2a², and the second half mirrors it. For example, a
					// = 0.75 gives 1.5, then 0.5 after the decrement, then -0.5 × (0.5 × (-1.5) −
					// 1) = 0.875.
					value = a*2;
					if (value < 1) 
					{
						value = (0.5f*value*value);
					} 
					else 
					{
						value--;
						value = (-0.5f * (value*(value-2) - 1));
					}
					break;

				case EasingType.EaseInOutCubic:	
					value = a*2;
					if (value < 1) 
					{
						value = (0.5f*value*value*value);
					}
					else 
					{
						value -= 2;
						value = (0.5f*(value*value*value + 2));
					}
					break;

				case EasingType.EaseInplaceBounce:
					// Three full sine cycles across the tween, ending near 0.
					value = Mathf.Sin( 6 * Mathf.PI * a);
					break;

				case EasingType.EaseCirc:
					value =Mathf.Sqrt(1-(1-a)*(1-a));
					break;

				case EasingType.EaseInOutCirc:
					value = a*2;
					if (value < 1) 
					{
						value = (0.5f * (1-Mathf.Sqrt(1-value*value)));
					}
					else
					{
						value -= 2;
						value = (0.5f * (1+Mathf.Sqrt(1-value*value)));
					}
					break;
				default:
					break;
			}

			return value;
		}



		public void update(float dt)
		{
			// When not playing, including paused or finished, time and offsets stay frozen.
			if(!m_is_playing)
			{
				return;
			}
			
			m_current_time += dt;
			
			// During the delay the offsets keep their previous values, which after play are the
			// start values.
			if(m_current_time < m_delay)
			{
				return;
			}

			// For example, delay 0.5, duration 2 and time 1.5 give 0.5; EaseInQuadratic turns that
			// into 0.25, so a position going from (0,0,0) to (4,0,0) sits at (1,0,0). Past the
			// end, the fraction stays at 1.
			float delta = Mathf.Min(1,(m_current_time-m_delay)/m_duration);
			if (m_reverse_direction) 
			{
				// Reversal flips progress before easing, so the curve runs from its end value back
				// to its start value.
				delta = 1 - delta;
			}
			delta = easing_function(m_easing_type,delta);
			
			// Lerp clamps its fraction to [0,1], so negative curve values, such as the lower half
			// of each EaseInplaceBounce cycle, hold at the start value.
			m_cur_pos = Vector3.Lerp(m_start_pos,m_end_pos,delta);
			m_cur_rotation = Vector3.Lerp(m_start_rotation,m_end_rotation,delta);
			m_cur_scale = Vector3.Lerp(m_start_scale,m_end_scale,delta);
			m_cur_alpha = Mathf.Lerp(m_start_alpha,m_end_alpha,delta);
			
			// A pass completes on the first step strictly past delay plus duration. The restart
			// sets time to 0, so the delay repeats on every loop and the overshoot time is
			// dropped.
			if(m_current_time > m_delay + m_duration)
			{
				m_cur_loop ++;
				if( m_loop_num >= 0 && m_cur_loop  >= m_loop_num)
				{
					m_is_finished = true;
				}
				else
				{
					m_current_time = 0;
				}
			}
			
			if(m_is_finished)
			{
				// stop sends the Stopped notification, and the Updated notification below still
				// follows it on the same step.
				stop();
			}

			// notify listeners
			NotifyListeners(ScalarAnimationState.StateUpdated);
		}

		public void play()
		{
			m_is_finished = false;
			m_is_playing = true;
			m_current_time = 0;
			
			m_cur_loop = 0;
			m_cur_pos = m_start_pos;
			m_cur_rotation = m_start_rotation;
			m_cur_scale = m_start_scale;
			m_cur_alpha = m_start_alpha;

			// With zero delay, this step sends Updated before the Started notification below; with
			// a positive delay, it returns before notifying.
			update (0);

			// notify listeners
			NotifyListeners(ScalarAnimationState.StateStarted);
		}
		
		public void stop()
		{
			m_is_finished = true;
			m_is_playing = false;
			
			NotifyListeners(ScalarAnimationState.StateStopped);
		}
		
		public void pause()
		{
			// finished stays false, so paused reads true and resume continues from the same time.
			m_is_playing = false;

			NotifyListeners(ScalarAnimationState.StatePaused);
		}
		
		public void resume()
		{
			m_is_playing = true;

			NotifyListeners(ScalarAnimationState.StateResumed);
		}


		public bool at_start_position()
		{
			// Only position is compared, within 0.001 units.
			if (Vector3.Distance(m_cur_pos, m_start_pos) < EPSILON) 
			{
				return true;
			} 
			else 
			{
				return false;
			}
		}

		public bool at_end_position()
		{
			if (Vector3.Distance(m_cur_pos, m_end_pos) < EPSILON) 
			{
				return true;
			} 
			else 
			{
				return false;
			}
		}
		
	
		private void NotifyListeners (ScalarAnimationState s)
		{
			// Components are looked up on each notification, so listeners that are added, removed,
			// enabled or disabled take effect at the next one.
			MonoBehaviour[] _scripts = GetComponents<MonoBehaviour>();
			
			foreach (MonoBehaviour _mono in _scripts)
			{
				if(_mono is AUScalarAnimationsListener && _mono.enabled)
				{
					AUScalarAnimationsListener lvl_al = (AUScalarAnimationsListener)_mono;
					
					switch(s)
					{
						case ScalarAnimationState.StateStarted:
							lvl_al.OnAnimationStarted();
							break;
						case ScalarAnimationState.StatePaused:
							lvl_al.OnAnimationPaused();
							break;
						case ScalarAnimationState.StateStopped:
							lvl_al.OnAnimationStopped();
							break;
						case ScalarAnimationState.StateResumed:
							lvl_al.OnAnimationResumed();
							break;		
						case ScalarAnimationState.StateUpdated:
							lvl_al.OnAnimationUpdated();
							break;	
					}
				}
			}
		}

		void Awake () 
		{
			
		}
		
		// Use this for initialization
		void Start () 
		{
			// Captures the base before the first Update writes the transform.
			if(m_delta_transform)
			{
				m_init_pos = transform.localPosition;
				m_init_rotation = transform.eulerAngles;
				m_init_scale = transform.localScale;
				m_init_alpha = 1.0f;
			}
			else
			{
				m_init_pos = new Vector3(0.0f,0.0f,0.0f);
				m_init_rotation = new Vector3(0.0f,0.0f,0.0f);
				m_init_scale = new Vector3(0.0f,0.0f,0.0f);
				m_init_alpha = 1.0f;
			}
			
			
			m_current_time = 0;
			m_cur_loop = 0;
			

			// Offsets start at the start values, so the first Update applies them even if play is
			// never called.
			m_cur_pos = m_start_pos;
			m_cur_rotation = m_start_rotation;
			m_cur_scale = m_start_scale;
			m_cur_alpha = m_start_alpha;
			
			if (m_play_default_at_begin)
			{
				play();
			}
		}

		// Update is called once per frame
		void Update () 
		{
			update (Time.deltaTime);

			// These transform properties are overwritten every frame, even when stopped or paused.
			// Rotation uses world Euler angles, while position and scale are local.
			transform.localPosition = m_init_pos + m_cur_pos;
			transform.eulerAngles = m_init_rotation + m_cur_rotation;
			transform.localScale = m_init_scale + m_cur_scale;
		}

	}
}
