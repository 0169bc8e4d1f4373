using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/**
	 * @brief Scalar layer animations.
	 * 
	 * Animate object between two transform positions.
	 */
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Scalar Animations")]
	[RequireComponent(typeof(AUSprite))]
	public class AUScalarAnimations : MonoBehaviour
	{
                        /* internal finite state machine state */
		public enum ScalarAnimationState {
			StateStarted, StatePaused, StateStopped, StateResumed, StateUpdated
		}

		/* easing function definitions */
		public enum EasingType {
			EaseLinear,
			EaseInQuadratic, EaseOutQuadratic, EaseInOutQuadratic,	
			EaseInCubic, EaseOutCubic, EaseInOutCubic,
			EaseOutBounce,
			EaseInplaceBounce,
			EaseCirc, EaseInOutCirc
		}

		/* animation loop definitions */
		public enum AnimationType {
			None, Once, Loop, PingPongOnce, PingPongLoop
		};

		[SerializeField]
		private float m_duration = 1.0f; // animation duration

		[SerializeField]
		private float m_delay; // how long to wait before animation start

		[SerializeField]
		private int m_loop_num = 1; // how many times to play animation

		[SerializeField]
		private bool m_play_default_at_begin = false;  // if true, then automatically start animation during start ()
		
		[SerializeField]
		private EasingType m_easing_type = EasingType.EaseLinear; // easing function

		#region Easing_type
		public EasingType easing_type {
			get { return m_easing_type; }
			set { m_easing_type = value; }
		}
		#endregion

		#region Start_pos
		[SerializeField]
		private Vector3 m_start_pos = new Vector3(0.0f, 0.0f, 0.0f); // start position
		public Vector3 start_pos {
			get { return m_start_pos; }
			set { m_start_pos = value; }
		}
		#endregion

		#region Start_rotation
		[SerializeField]
		private Vector3 m_start_rotation = new Vector3(0.0f, 0.0f, 0.0f); // rotation
		public Vector3 start_rotation {
			get { return m_start_rotation; }
			set { m_start_rotation = value; }
		}
		#endregion

		#region Start_scale
		[SerializeField]
		private Vector3 m_start_scale = new Vector3(0.0f, 0.0f, 0.0f); // scale
		public Vector3 start_scale {
			get { return m_start_scale; }
			set { m_start_scale = value; }
		}
		#endregion

		#region Start_alpha
		[SerializeField]
		private float m_start_alpha = 1.0f; // alpha
		public float start_alpha {
			get { return m_start_alpha; }
			set { m_start_alpha = value; }
		}
		#endregion

		#region End_pos
		[SerializeField]
		private Vector3 m_end_pos = new Vector3(0.0f, 0.0f, 0.0f); // end position
		public Vector3 end_pos {
			get { return m_end_pos; }
			set { m_end_pos = value; }
		}
		#endregion

		#region End_rotation
		[SerializeField]
		private Vector3 m_end_rotation = new Vector3(0.0f, 0.0f, 0.0f); // rotation
		public Vector3 end_rotation {
			get { return m_end_rotation; }
			set { m_end_rotation = value; }
		}
		#endregion

		#region End_scale
		[SerializeField]
		private Vector3 m_end_scale = new Vector3(0.0f, 0.0f, 0.0f); // scale
		public Vector3 end_scale {
			get { return m_end_scale; }
			set { m_end_scale = value; }
		}
		#endregion

		#region End_alpha
		[SerializeField]
		private float m_end_alpha = 1.0f; // alpha
		public float end_alpha {
			get { return m_end_alpha; }
			set { m_end_alpha = value; }
		}
		#endregion

		#region Current_pos
		private Vector3 m_cur_pos; // current position
		public Vector3 current_pos {
			get { return m_cur_pos; }
			set { m_cur_pos = value; }
		}
		#endregion

		#region Current_rotation
		private Vector3 m_cur_rotation; // current rotation
		public Vector3 current_rotation {
			get { return m_cur_rotation; }
			set { m_cur_rotation = value; }
		}
		#endregion

		#region Current_scale
		private Vector3 m_cur_scale; // current scale
		public Vector3 current_scale {
			get { return m_cur_scale; }
			set { m_cur_scale = value; }
		}
		#endregion

		#region Current_alpha
		private float m_cur_alpha; // current alpha
		public float current_alpha {
			get { return m_cur_alpha; }
			set { m_cur_alpha = value; }
		}
		#endregion

		private int m_cur_loop; // current loop position
		
		private bool m_is_finished = true;  // if true, then animation is finished
		
		private bool m_is_playing; // if true, animation is playing
		
		#region Current_time
		private float m_current_time; // current animation time
		public float current_time {
			get { return m_current_time; }
			set { m_current_time = value; }
		}
		#endregion

		#region Duration
		public float duration {
			get { return m_duration; }
			set { m_duration = value; }
		}
		#endregion

		#region Delay
		public float delay {
			get { return m_delay; }
			set { m_delay = value; }
		}
		#endregion

		#region Loop_number
		public int loop_number {
			get { return m_loop_num; }
			set { m_loop_num = value; }
		}
		#endregion

		#region Current_loop
		public int current_loop {
			get { return m_cur_loop; }
		}
		#endregion

		#region Finished
		public bool finished {
			get { return m_is_finished; }
			set { 
				m_is_finished = value; 
				if (m_is_finished) {
					m_is_playing = false;
				}
			}
		}
		#endregion

		#region Paused
		public bool paused {
			get { return (m_is_finished == false && m_is_playing == false); }
		}
		#endregion

		#region Playing
		public bool playing {
			get { return m_is_playing; }
		}
		#endregion

		#region Play_at_begin
		public bool play_at_begin {
			get { return m_play_default_at_begin; }
			set { m_play_default_at_begin = value; }
		}
		#endregion

		#region Delta_transform

		[SerializeField]
		private bool m_delta_transform = true;
		private Vector3 m_init_pos = new Vector3(0.0f, 0.0f, 0.0f);    // object's initial position
		private Vector3 m_init_rotation = new Vector3(0.0f, 0.0f, 0.0f);    // object's initial rotation
		private Vector3 m_init_scale = new Vector3(0.0f, 0.0f, 0.0f); // object's initial scale
		private float m_init_alpha = 1.0f;  // object's initial alpha
		public bool delta_transform {
			get { return m_delta_transform; }
			set { m_delta_transform = value; }
		}
		#endregion

		#region Reverse_direction
		private static float EPSILON = 0.001f;            // some little number..
		[SerializeField]
		private bool m_reverse_direction = false;
		public bool reverse_direction {
			get { return m_reverse_direction; }
			set { m_reverse_direction = value; }
		}
		#endregion

		/** Set starting animation parameters. */
		public void set_start(Vector3 pos, Vector3 r, Vector3 s, float a) {
			m_start_pos = pos;
			m_start_rotation = r;
			m_start_scale = s;
			m_start_alpha = a;
		}

		/** Set animation end point parameters. */
		public void set_end(Vector3 pos, Vector3 r, Vector3 s, float a) {
			m_end_pos = pos;
			m_end_rotation = r;
			m_end_scale = s;
			m_end_alpha = a;
		}

		/** Directly set current animation parameters. */
		public void set_current(Vector3 pos, Vector3 r, Vector3 s, float a) {
			m_cur_pos = pos;
			m_cur_rotation = r;
			m_cur_scale = s;
			m_cur_alpha = a;
		}

		/** Calculate the easing function.  Pass one value 'a' in range [0, 1], obtain the other value*/
		private float easing_function(EasingType type, float a) {
			float result = a;

			switch (type) {
				case EasingType.EaseLinear: {
					result = a;
					break;
				}
				
				case EasingType.EaseOutBounce: {
					// Piecewise parabolas split at 4/11, 8/11, 10/11, each lifted to reach 1 at
					// its end; for example a = 1 gives 7.5625*(1/22)^2 + 0.984375 = 1.
					if (a < 0.36363637f) {  // 4/11
						result = 7.5625f * a * a;
					}
					else {
						if (a < 0.72727275f) { // 8/11
							result = a - 0.54545456f; // 6/11
							result = 7.5625f * result * result + 0.75f;
						}
						else {
							if (a < 0.90909094f) { // 10/11
								result = a - 0.8181818f; // 9/11
								result = 7.5625f * result * result + 0.9375f;
							}
							else {                     
								result = a - 0.95454544f; // 21/22
								result = 7.5625f * result * result + 0.984375f;
							}    
						}
					}
					break;
				}
					
				case EasingType.EaseInCubic: {
					result =  a * a * a;
					break;
				}
					
				case EasingType.EaseOutCubic: {
					result =  1.0f + (a - 1.0f) * (a - 1.0f) * (a - 1.0f); 
					break;
				}
					
				case EasingType.EaseInQuadratic: {
					result =  a * a;
					break;
				}
					
				case EasingType.EaseOutQuadratic: {
					result = -a * (a - 2.0f);
					break;
				}
					
				case EasingType.EaseInOutQuadratic: {
					result = a * 2.0f;
					if (result < 1.0f) { 
						result = 0.5f * result*result; 
					}
					else {
						result--;                  
						result = -0.5f * (result * (result - 2.0f) - 1.0f);
					}
					break;
				}

				case EasingType.EaseInOutCubic: {
					result = a * 2.0f;
					if (result < 1.0f) {        
						result = 0.5f * result * result * result;
					}
					else {
						result -= 2.0f;
						result = 0.5f * (result * result * result + 2.0f);
					}
					break;
				}

				case EasingType.EaseInplaceBounce: {         
					// Three full sine periods that end back at zero, so the tween swings about the
					// start and returns to it instead of reaching the end values.
					result = Mathf.Sin(6.0f * Mathf.PI * a);        
					break;
				}

				case EasingType.EaseCirc: {
					result = Mathf.Sqrt(1.0f - (1.0f - a) * (1.0f - a));
					break;
				}

				case EasingType.EaseInOutCirc: {
					result = a * 2.0f;
					if (result < 1.0f) {        
						result =  0.5f * (1.0f - Mathf.Sqrt(1.0f - result * result));
					}
					else {
						result -= 2.0f;
						result = 0.5f * (1 + Mathf.Sqrt(1.0f - result * result));
					}
					break;
				}
			}

			return result;
		}

		/** Main play function. */
		public void update(float dt)
		{
			// check paused return.
			if (m_is_playing == false)
				return;

			// increment current time 
			m_current_time += dt;

			// check delay
			if (m_current_time < m_delay)
				return;

			// check end point:
			float a = Mathf.Min(1.0f, (m_current_time-m_delay) / m_duration);

			// if reversing direction (animation hasn't been defined)
			// change the flow from end_pos to start_pos and vice versa
			if (m_reverse_direction) 
				a = 1.0f - a;

			// do easing function
			a = easing_function(m_easing_type, a);

			// update positions
			m_cur_pos = Vector3.Lerp(m_start_pos, m_end_pos, a);
			m_cur_rotation = Vector3.Lerp(m_start_rotation, m_end_rotation, a);
			m_cur_scale = Vector3.Lerp(m_start_scale, m_end_scale, a);
			m_cur_alpha = Mathf.Lerp(m_start_alpha, m_end_alpha, a);

			// currently hard coding animation types to see if making these various choices
			// is sane or if it would be best to allow it as input options
			if (m_current_time - m_delay > m_duration) {

				m_cur_loop++;

				// check number of loops
				if (m_loop_num >= 0 && m_cur_loop >= m_loop_num) {
					m_is_finished = true;
				} 
				else {
					// Resetting to zero means the delay is waited out again before every repeat.
					m_current_time = 0;
				}
			}

			// Stop sends Stopped before the Updated notice of this same final frame.
			if (m_is_finished) 
				stop();

			NotifyListeners (ScalarAnimationState.StateUpdated);
		}

		/** Start animation. */
		public void play()
		{
			m_is_finished = false;
			m_is_playing = true;

			// reset
			m_current_time = 0;
			m_cur_loop = 0;

			// start at the beginning
			m_cur_pos = m_start_pos;
			m_cur_rotation = m_start_rotation;
			m_cur_scale = m_start_scale;
			m_cur_alpha = m_start_alpha;

			// interpolate immediately without waiting until next loop
			update (0);

			NotifyListeners (ScalarAnimationState.StateStarted);
		}

		/** Stop animation. */
		public void stop()
		{
			m_is_finished = true;
			m_is_playing = false;

			NotifyListeners (ScalarAnimationState.StateStopped);
		}

		/** Pause animation. */
		public void pause()
		{
			// A paused tween keeps its time and loop count, and resume continues from them;
			// calling pause after finish leaves paused false because finished stays true.
			m_is_playing = false;

			NotifyListeners (ScalarAnimationState.StatePaused);
		}

		/** Unpause animation. */
		public void resume()
		{
			m_is_playing = true;

			NotifyListeners (ScalarAnimationState.StateResumed);
		}

		/** Check if it is at the beginning point of the animation. */
		public bool at_start_position() {

			if (Vector3.Distance(m_cur_pos, m_start_pos) < EPSILON) {
				return true;
			}

			return false;
		}

		/** Check if it is at the end point of the animation. */
		public bool at_end_position() {

			if (Vector3.Distance(m_cur_pos, m_end_pos) < EPSILON) {
				return true;
			}

			return false;
		}

		/** Notify listener of a scalar animation change. */
		private void NotifyListeners(ScalarAnimationState s)
		{
			// get all the components attached to the object this script is attached to
			MonoBehaviour[] components = this.GetComponents<MonoBehaviour> ();
			
			// for all components
			foreach (MonoBehaviour component in components)
			{
				// of which we are a listener of
				if (component is AUScalarAnimationsListener && component.enabled)
				{
					AUScalarAnimationsListener l = (AUScalarAnimationsListener)component;
					
					// send an event of the appropriate type
					switch (s)
					{
				    case ScalarAnimationState.StateStarted:
						l.OnAnimationStarted();
						break;
						
					case ScalarAnimationState.StatePaused:
						l.OnAnimationPaused();
						break;
						
					case ScalarAnimationState.StateStopped:
						l.OnAnimationStopped();
						break;
						
					case ScalarAnimationState.StateResumed:
						l.OnAnimationResumed();
						break;

					case ScalarAnimationState.StateUpdated:
						l.OnAnimationUpdated();
						break;
					}
				}
			}
		}


		#region MonoBehaviors
		void Awake()
		{
		}

		void Start()
		{
			// grab the current (initial) object position, rotation and scale
			if (m_delta_transform) {
				m_init_pos = transform.localPosition;
				m_init_rotation = transform.eulerAngles;
				m_init_scale = transform.localScale;
				m_init_alpha = 1.0f;
			}
			else {
				m_init_pos = new Vector3(0.0f, 0.0f, 0.0f);
				m_init_rotation = new Vector3(0.0f, 0.0f, 0.0f);
				m_init_scale = new Vector3(0.0f, 0.0f, 0.0f);
				m_init_alpha = 1.0f;
			}

			// do animation parameter initialization
			m_current_time = 0.0f;
			m_cur_loop = 0;
			m_cur_pos = m_start_pos;
			m_cur_rotation = m_start_rotation;
			m_cur_scale = m_start_scale;
			m_cur_alpha = m_start_alpha;

			// if animation will start by default
			if (m_play_default_at_begin) {
				play();
			}
		}
		
		// Update is called once per frame
		void Update () 
		{
			// has delay, animation is not stopped or paused, then do interpolation
			update(Time.deltaTime);
			
			// update object's transform components (offset by initial values)
			transform.localPosition = m_init_pos + m_cur_pos;
			// World euler angles are used here while position and scale are local, so a rotated
			// parent changes the result.
			transform.eulerAngles = m_init_rotation + m_cur_rotation;
			transform.localScale = m_init_scale + m_cur_scale;
		}
		#endregion
	}
}
