/*
 * Tweens a transform offset and an alpha value between serialized start and end values. Each frame
 * Update calls update, which advances the clock, waits out the delay and normalizes time to t in
 * [0, 1]. It optionally reverses t, passes it through the chosen easing curve and lerps position,
 * rotation, scale and alpha, then counts finished cycles and stops after the loop limit. Update
 * then writes the captured initial transform plus the current offsets back every frame, even when
 * not playing. State changes are broadcast to enabled AUScalarAnimationsListener components on the
 * same GameObject.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(AUSprite))]
	[AddComponentMenu("Calmenia/AU Scalar Animations")]
	public class AUScalarAnimations : MonoBehaviour
	{
		public enum AnimationType
		{
			None = 0,
			Once,            //< 1 time
			Loop,            //< Repeat
			PingPongOnce,    //< 1 round trip
			PingPongLoop     //< Repeat round trip
		}

		public enum EasingType
		{
			EaseLinear = 0,
			EaseInQuadratic,
			EaseOutQuadratic,
			EaseInOutQuadratic,
			EaseInCubic,
			EaseOutCubic,
			EaseInOutCubic,
			EaseOutBounce,
			EaseInplaceBounce,
			EaseCirc,
			EaseInOutCirc
		}

		public enum ScalarAnimationState
		{
			StateStarted,
			StatePaused,
			StateStopped,
			StateResumed,
			StateUpdated,
		}

		//Animation properties
		[SerializeField]
		private float m_duration = 1.0f;

		/// <summary>
		/// Number of cycles to run. Any negative value loops without end, and 0 behaves like 1
		/// because the count is checked only after a cycle ends.
		/// </summary>
		[SerializeField]
		private int m_loop_num = 1;

		/// <summary>
		/// Seconds waited before each cycle, since starting a new cycle resets the clock to zero.
		/// </summary>
		[SerializeField]
		private float m_delay;

		[SerializeField]
		private bool m_play_default_at_begin = false;

		[SerializeField]
		private EasingType m_easing_type = EasingType.EaseLinear;

		/// <summary>
		/// When set, t is flipped before easing, so the tween runs from the end values to the start
		/// values.
		/// </summary>
		[SerializeField]
		private bool m_reverse_direction = false;

		// Current cycle 
		private int m_cur_loop = 0;

		//Transform variables
		[SerializeField]
		private Vector3 m_start_pos = new Vector3(0, 0, 0);

		[SerializeField]
		private Vector3 m_end_pos = new Vector3(0, 0, 0);

		[SerializeField]
		private Vector3 m_start_rotation = new Vector3(0, 0, 0);

		[SerializeField]
		private Vector3 m_end_rotation = new Vector3(0, 0, 0);

		[SerializeField]
		private Vector3 m_start_scale = new Vector3(0, 0, 0);

		[SerializeField]
		private Vector3 m_end_scale = new Vector3(0, 0, 0);

		[SerializeField]
		private float m_start_alpha = 1.0f;

		[SerializeField]
		private float m_end_alpha = 1.0f;

		/// <summary>
		/// play sets this false, and only stop, the finished setter or the last cycle set it true;
		/// pause leaves it alone, which lets paused tell a paused animation from a stopped one.
		/// </summary>
		private bool m_is_finished = true;

		private Vector3 m_cur_pos;
		private Vector3 m_cur_rotation;
		private Vector3 m_cur_scale;
		private float  m_cur_alpha;

		private bool m_is_playing = false;

		/// <summary>
		/// Seconds since the current cycle began, including the delay.
		/// </summary>
		private float m_current_time = 0;

		/// <summary>
		/// When true, the transform values read in Start are the base the offsets are added to;
		/// when false, the base is zero and the start and end values become absolute.
		/// </summary>
		[SerializeField]
		private bool m_delta_transform = true;

		//Should be initialized at beginning
		private Vector3 m_init_pos = new Vector3(0, 0, 0);

		private Vector3 m_init_rotation = new Vector3(0, 0, 0);

		private Vector3 m_init_scale = new Vector3(0, 0, 0);

		private static float EPSILON = 0.001f;

		private void Awake()
		{
          
		}

		// Use this for initialization
		private void Start()
		{ 
			// Rotation is captured and written as world-space euler angles, while position and
			// scale are local.
			if (m_delta_transform)
			{
				m_init_pos = transform.localPosition;
				m_init_rotation = transform.eulerAngles;
				m_init_scale = transform.localScale;
			}
			else
			{
				m_init_pos = new Vector3(0, 0, 0);
				m_init_rotation = new Vector3(0, 0, 0);
				m_init_scale = new Vector3(0, 0, 0);
			}		

			//Initialize m_current_time to 0
			m_current_time = 0;
			m_cur_loop = 0;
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
		private void Update()
		{
			// Runs the tween first so the transform reflects this frame's values; the write below
			// happens even when stopped or paused, holding the last offsets.
			update(Time.deltaTime);

			//Set the position and scale
			transform.localPosition = m_init_pos + m_cur_pos;
			transform.eulerAngles = m_init_rotation + m_cur_rotation;
			transform.localScale = m_init_scale + m_cur_scale;
          
		}
      
		/////////////////////////////////
		///////Setters and Getters///////
		/////////////////////////////////
		public EasingType easing_type
		{
			get { return m_easing_type; }
			set { m_easing_type = value; }
		}

		public Vector3 start_pos
		{
			get { return m_start_pos; }
			set { m_start_pos = value; }
		}

		public Vector3 start_rotation
		{
			get { return m_start_rotation; }
			set { m_start_rotation = value; }
		}

		public Vector3 start_scale
		{
			get { return m_start_scale; }
			set { m_start_scale = value; }
		}
		public float start_alpha
		{
			get { return m_start_alpha; }
			set { m_start_alpha = value; }
		}
		public Vector3 end_pos
		{
			get { return m_end_pos; }
			set { m_end_pos = value; }
		}

		public Vector3 end_rotation
		{
			get { return m_end_rotation; }
			set { m_end_rotation = value; }
		}

		public Vector3 end_scale
		{
			get { return m_end_scale; }
			set { m_end_scale = value; }
		}
		public float end_alpha
		{
			get { return m_end_alpha; }
			set { m_end_alpha = value; }
		}
		public Vector3 current_pos
		{
			get { return m_cur_pos; }
			set { m_cur_pos = value; }
		}

		public Vector3 current_rotation
		{
			get { return m_cur_rotation; }
			set { m_cur_rotation = value; }
		}

		public Vector3 current_scale
		{
			get { return m_cur_scale; }
			set { m_cur_scale = value; }
		}

		public float current_alpha
		{
			get { return m_cur_alpha; }
			set { m_cur_alpha = value; }
		}

		public float current_time
		{
			get { return m_current_time; }
			set { m_current_time = value; }
		}

		public float duration
		{
			get { return m_duration; }
			set { m_duration = value; }
		}

		public float delay
		{
			get { return m_delay; }
			set { m_delay = value; }
		}

		public int loop_number
		{
			get { return m_loop_num; }
			set { m_loop_num = value; }
		}

		/// <summary>
		/// The index of the animation's cycle, zero-based, automatically updated.
		/// </summary>
		public int current_loop
		{
			get { return m_cur_loop; }
		}

		public bool finished
		{
			get { return m_is_finished; }
			// Setting finished to true also clears playing, but unlike stop it sends no
			// notification.
			set
			{ 
				m_is_finished = value;
				if (m_is_finished)
				{
					m_is_playing = false;
				}
			}
		}
		public bool paused
		{
			get { return m_is_finished == false && m_is_playing == false; }
		}

		public bool playing
		{
			get { return m_is_playing; }
		}

		public bool play_at_begin
		{
			get { return m_play_default_at_begin; }
			set { m_play_default_at_begin = value; }
		}

		public bool delta_transform
		{
			get { return m_delta_transform; }
			set { m_delta_transform = value; }
		}

		public bool reverse_direction
		{
			get { return m_reverse_direction; }
			set { m_reverse_direction = value; }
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

		/// <summary>
		/// Gives a t in [0, 1], calculates the easing value for EasingType easeType.
		/// </summary>
		/// <param name="type"> Easing type. </param>
		/// <param name="a"> A value between 0 and 1. </param>
		private float easing_function(EasingType type, float a)
		{
			float ret = a;

			switch (type)
			{
				case EasingType.EaseLinear:
					ret = a;
					break;
				// Four parabolic pieces meet at 4/11, 8/11 and 10/11, each rising to a smaller
				// bump. At a = 1 the last piece gives 7.5625 × 0.0455² + 0.984375 ≈ 1.
				case EasingType.EaseOutBounce:
					if (a < (4 / 11.0f))
					{
						ret = (121 * a * a) / 16.0f;
					}
					else if (a < (8 / 11.0f))
					{
						ret = 7.5625f * (a - (0.54545456f)) * (a - (0.54545456f)) + 0.75f;
					}
					else if (a < (10 / 11.0f))
					{
						ret = 7.5625f * (a - (0.8181818f)) * (a - (0.8181818f)) + 0.9375f;
					}
					else
					{
						ret = 7.5625f * (a - (0.95454544f)) * (a - (0.95454544f)) + 0.984375f;
					}
					break;
				case EasingType.EaseInCubic:
					ret = a * a * a;
					break;
				case EasingType.EaseOutCubic:
					ret = 1 + ((a - 1) * (a - 1) * (a - 1));
					break;
				case EasingType.EaseInQuadratic:
					ret = a * a;
					break;
				case EasingType.EaseOutQuadratic:
                    ret = -a * (a - 2);
					break;
				case EasingType.EaseInOutQuadratic:
                    // Doubles a to pick a half. For a = 0.25 the first half gives 0.5 × 0.5² =
                    // 0.125, and for a = 0.75 the second gives −0.5 × (0.5 × −1.5 − 1) = 0.875.
                    ret = a * 2;
                    if (ret < 1)
                    {
                        ret = 0.5f * ret * ret;
                    }
                    else
                    {
                        --ret;
                        ret = -0.5f * (ret * (ret - 2) - 1);
                    }
                    break;
				case EasingType.EaseInOutCubic:
                    ret = a * 2;
                    if (ret < 1)
                    {
                        ret = 0.5f * ret * ret * ret;
                    }
					else
					{
						ret -= 2;
						ret = 0.5f * (ret * ret * ret + 2);
					}
					break;
				case EasingType.EaseInplaceBounce:
					// Three full sine periods over the cycle. Vector3.Lerp and Mathf.Lerp clamp t
					// to [0, 1], so the negative half of each period holds the start values and
					// the tween ends back at the start.
					ret = Mathf.Sin(((float)Math.PI * 6) * a);
					break;
				case EasingType.EaseCirc:
					// A quarter circle that rises fast and flattens near 1.
					ret = Mathf.Sqrt(1 - ((1 - a) * (1 - a)));	
					break;
				case EasingType.EaseInOutCirc:
                    // At a = 0.5 the second branch gives ret = −1 and 0.5 × (1 + 0) = 0.5, so the
                    // two halves meet.
                    ret = a * 2;
                    if (ret < 1)
                    {
                        ret = 0.5f * (1 - Mathf.Sqrt(1 - ret * ret));
                    }
                    else
                    {
                        ret -= 2;
                        ret = 0.5f * (1 + Mathf.Sqrt(1 - ret * ret));
                    }
					break;
			}

			return ret;
		}

		/// <summary>
		/// Updates the animation
		/// </summary>
		/// <param name="dt"> time elapsed since last frame. </param>
		public void update(float dt)
		{
			//Do nothing if not started
			if (m_is_playing == false)
			{
				return;
			}

			//Update current time
			m_current_time += dt;

			//Tweening
			//Wait if delay is nonzero
			if (m_current_time < m_delay)
			{
				return;
			}

			//Normalize time
			float t = Mathf.Min(1.0f, (m_current_time - m_delay) / m_duration);
			if (m_reverse_direction)
			{
				//Goes from end to start
				t = 1.0f - t;
			}
			t = easing_function(m_easing_type, t);

			//Animate
			m_cur_pos = Vector3.Lerp(m_start_pos, m_end_pos, t);
			m_cur_rotation = Vector3.Lerp(m_start_rotation, m_end_rotation, t);
			m_cur_scale = Vector3.Lerp(m_start_scale, m_end_scale, t);
			m_cur_alpha = Mathf.Lerp(m_start_alpha, m_end_alpha, t);
          

			//Check for loop
			if (m_current_time - m_delay > m_duration)
			{
				//Start next loop
				m_cur_loop++;

				// When the limit is not reached, the clock goes back to zero rather than keeping
				// the overrun, so the next cycle waits out the delay again.
				if ((m_loop_num >= 0) && (m_cur_loop >= m_loop_num))
				{
					m_is_finished = true;
				}
				else
				{
					//Reset current time to 0.0f to start new loop

					m_current_time = 0.0f;
				}
			}

			//Stop if finished
			if (m_is_finished)
			{
				// On the final frame, listeners hear Stopped before the Updated sent below.
				stop();
			}

			NotifyListeners(ScalarAnimationState.StateUpdated);
		}


		/// <summary>
		/// Starts the animation. Sets starting position and rotation.
		/// </summary>
		public void play()
		{
			m_is_finished = false;
			m_is_playing = true;
			m_current_time = .0f;
			m_cur_loop = 0;
			m_cur_pos = m_start_pos;
			m_cur_rotation = m_start_rotation;
			m_cur_scale = m_start_scale;
			m_cur_alpha = m_start_alpha;

			//Update to the current position
			update(0);
          
			// update(0) above recomputes values for time zero. With no delay and reverse_direction
			// set, this jumps to the end values and sends Updated before this Started. With a
			// delay, it returns early and leaves the start values.
			NotifyListeners(ScalarAnimationState.StateStarted);
		}

		/// <summary>
		/// Ends the animation.
		/// </summary>
		public void stop()
		{
			// Clears playing too, so update returns early until play or resume.
			m_is_finished = true;
			m_is_playing = false;
			NotifyListeners(ScalarAnimationState.StateStopped);
		}

		/// <summary>
		/// Pauses the animation.
		/// </summary>
		public void pause()
		{
			//Stop updating
			m_is_playing = false;
			// Only playing is cleared; finished stays false, so paused reports true and resume
			// carries on from the stored time.
			NotifyListeners(ScalarAnimationState.StatePaused);
		}

		/// <summary>
		/// Resumes the animation.
		/// </summary>
		public void resume()
		{
			m_is_playing = true;
			NotifyListeners(ScalarAnimationState.StateResumed);
		}


		//Check if current position is start position
		public bool at_start_position()
		{
			//Check distance to start position
			if (Vector3.Distance(m_cur_pos, m_start_pos) < EPSILON)
			{
				// Only position is compared, within a distance of EPSILON = 0.001; rotation, scale
				// and alpha are ignored.
				return true;
			}

			return false;
		}

		//Check if current position is end position
		public bool at_end_position()
		{
			//Check distance to end position
          
			if (Vector3.Distance(m_cur_pos, m_end_pos) < EPSILON)
			{
				return true;
			}

			return false;
		}

		private void NotifyListeners(ScalarAnimationState s)
		{
			// Components are fetched on every call, so listeners added or enabled later are picked
			// up. They are called in GetComponents order, and disabled ones are skipped.
			MonoBehaviour[] behaviours = GetComponents<MonoBehaviour>();
			
			foreach (var c in behaviours)
			{
				if (c is AUScalarAnimationsListener && c.enabled)
				{
					var listener = (AUScalarAnimationsListener)c;
					
					switch (s)
					{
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
	}
}
