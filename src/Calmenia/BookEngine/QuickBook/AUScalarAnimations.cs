using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
	[RequireComponent(typeof(AUSprite))]
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Scalar Animations")]
	public class AUScalarAnimations : MonoBehaviour {
	
		private static float EPSILON = 0.001f;
		
		public enum ScalarAnimationState {
			StateStarted =0 , /* < The Scalar started playing*/
			StatePaused, 	/* < The Scalar is discontinued, but will be resumed */
			StateStopped,	/* < The Scalar stopped playing */
			StateResumed, 	/* < The Scalar is playing again */
			StateUpdated	/* < The Scalar is updated */
		};
		
		public enum AnimationType {
			None = 0, 			/* < The Scalar (!!) should not be animated */
			Once = 1, 			/* < The Scalar will be represented one time, after it is removed */
			Loop = 2, 			/* < The Scalar will represented repeatedly */
			PingPongOnce = 3,	/* < The state of the component is ping- pong between start- and end state,
											The Animation will be represented one cycle and then removed */
			PingPongLoop = 4		/* < The state of the component is ping- pong between start- and end state,
								   	The Animation will be represented repeatedly */
		};
		
		public enum EasingType {
			EaseLinear = 0, 		/* < Linear, uniform animation */
			EaseInQuadratic = 1, 	/* < Slow movement at beginning, fastest at end, so fast movement at beginning, deceleration at end */
			EaseOutQuadratic = 2, 	/* < Fastest movement at beginning, slowest at end, so deceleration at beginning, slow movement at end */
			EaseInOutQuadratic = 3, /* < Movement at begining is like our easeInQuad, then in the middle, movement turns like our easOutQuad; wich means, less quickly in the middle */
			EaseInCubic = 4, 		/* < Basically, a controlled acceleration movement */
			EaseOutCubic = 5, 		/* < Basically, a controlled deceleration movement */
			EaseInOutCubic = 6, 	/* < Slow in at the start and at the end, fast in midle */
			EaseOutBounce = 7, 		/* < Simple linear movement and then bounces back and fort to reach the end  */
			EaseInplaceBounce = 8, 	/* < Simple linear movement and then stays on start point and bounces back and fort to reach the end  */
			EaseCirc = 9,			/* < Circular easing function  */
			EaseInOutCirc = 10		/* < In/Out circular easing function  */ 
		};
		
		//set in editor
		[SerializeField]
		private float m_duration = 1.0f;
		[SerializeField]
		private float m_delay = 0.0f;
		[SerializeField]
		private int m_loop_num  = 1;
		[SerializeField]
		private bool m_play_default_at_begin = false;
		[SerializeField]
		private EasingType m_easing_type = EasingType.EaseLinear;	 
		[SerializeField]
		private bool m_reverse_direction = false;
		[SerializeField]
		private Vector3 m_start_pos = new Vector3(0.0f, 0.0f, 0.0f);
		[SerializeField]
		private Vector3 m_end_pos = new Vector3(0.0f, 0.0f, 0.0f);
		[SerializeField]
		private Vector3 m_start_rotation = new Vector3(0.0f, 0.0f, 0.0f);
		[SerializeField]
		private Vector3 m_end_rotation = new Vector3(0.0f, 0.0f, 0.0f);
		[SerializeField]
		private Vector3 m_start_scale = new Vector3(0.0f, 0.0f, 0.0f);
		[SerializeField]
		private Vector3 m_end_scale = new Vector3(0.0f, 0.0f, 0.0f);
		[SerializeField]
		private float m_start_alpha = 1.0f;
		[SerializeField]
		private float m_end_alpha = 1.0f;
		[SerializeField]
		private bool m_delta_transform = true;
		
		//self variables
		private int m_cur_loop;
		private Vector3 m_cur_pos;
		private Vector3 m_cur_rotation;
		private Vector3 m_cur_scale;
		private float m_cur_alpha;
		private bool m_is_finished = true;
		private bool m_is_playing;
		private float m_current_time;
		
		private Vector3 m_init_pos = new Vector3(0.0f, 0.0f, 0.0f);
		private Vector3 m_init_rotation = new Vector3(0.0f, 0.0f, 0.0f);
		private Vector3 m_init_scale = new Vector3(0.0f, 0.0f, 0.0f);
		private float m_init_alpha = 1.0f;
		
		// get/set start transform
		public EasingType easing_type {
			get { return m_easing_type; }
			set { m_easing_type = value; }
		}
		
		public Vector3 start_pos {
			get { return m_start_pos; }
			set { m_start_pos = value; }
		}
		
		public Vector3 start_rotation {
			get { return m_start_rotation; }
			set { m_start_rotation = value; }
		}
		
		public Vector3 start_scale {
			get { return m_start_scale; }
			set { m_start_scale = value; }
		}
		
		public float start_alpha {
			get { return m_start_alpha; }
			set { m_start_alpha = value; }
		}
		
		// get/set end transform
		public Vector3 end_pos  {
			get { return m_end_pos; }
			set { m_end_pos = value; }
		}
		
		public Vector3 end_rotation {
			get { return m_end_rotation; }
			set { m_end_rotation = value; }
		}
		
		public Vector3 end_scale {
			get { return m_end_scale; }
			set { m_end_scale = value; }
		}
		
		public float end_alpha {
			get { return m_end_alpha; }
			set { m_end_alpha = value; }
		}
		
		// get/set current transform, this is implictely also used for animation set the position over time
		public Vector3 current_pos {
			get { return m_cur_pos; }
			set { m_cur_pos = value; }
		}
		
		public Vector3 current_rotation {
			get { return m_cur_rotation; }
			set { m_cur_rotation = value; }
		}
		
		public Vector3 current_scale {
			get { return m_cur_scale; }
			set { m_cur_scale = value; }
		}
		
		public float current_alpha {
			get { return m_cur_alpha; }
			set { m_cur_alpha = value; }
		}
		
		public float current_time {
			get { return m_current_time; }
			set { m_current_time = value; }
		}
		
		public float duration {
			get { return m_duration; }
			set { m_duration = value; }
		}
		
		public float delay {
			get { return m_delay; }
			set { m_delay = value; }
		}
		
		public int loop_number {
			get { return m_loop_num; }
			set { m_loop_num = value; }
		}
		
		public int current_loop {
			get { return m_cur_loop; }
		}
		
		public bool finished {
			get { return m_is_finished; }
			// Setting finished to true also clears playing, but sends no notification.
			set { m_is_finished = value; if(m_is_finished) m_is_playing = false;} 
		}
		
		public bool paused {
			// Paused means neither finished nor playing.
			get { return (!m_is_finished && !m_is_playing); }
		}
		
		public bool playing {
			get { return m_is_playing; }
		}
		
		public bool play_at_begin {
			get { return m_play_default_at_begin; }
			set { m_play_default_at_begin = value; }
		}
		
		public bool delta_transform {
			get { return m_delta_transform; }
			set { m_delta_transform = value; }
		}
		
		public bool reverse_direction {
			get { return m_reverse_direction; }
			set { m_reverse_direction = value; }
		}
		
		public void set_start(Vector3 pos, Vector3 r, Vector3 s, float a) {
			m_start_pos = pos;
			m_start_rotation = r;
			m_start_scale = s;
			m_start_alpha = a;
		}
		
		public void set_end(Vector3 pos, Vector3 r, Vector3 s, float a) {
			m_end_pos = pos;
			m_end_rotation = r;
			m_end_scale = s;
			m_end_alpha = a;
		}

		public void set_current(Vector3 pos, Vector3 r, Vector3 s, float a) {
			m_cur_pos = pos;
			m_cur_rotation = r;
			m_cur_scale = s;
			m_cur_alpha = a;
		}
		
		float easing_function(EasingType type, float a) {
			float retValue = a;	
			
			switch(type) {
				case EasingType.EaseLinear : 					
					retValue = a; //linear is the "standard" between 0 and 1
					break;
				// Four parabola pieces with shrinking bounce heights; each piece meets 1 at its
				// peak, and a = 1 gives 1.
				case EasingType.EaseOutBounce : 
					//OutBounce
					//linear with bounce function
					if (a < (1.0f/2.75f)) {
						retValue = 7.5625f*a*a;
					} else if (a < (2.0f/2.75f)) {
						retValue = (a- (1.5f/2.75f));
						retValue = 7.5625f*retValue*retValue + .75f;
					} else if (a < (2.5f/2.75f)) {
						retValue = (a -(2.25f/2.75f));
						retValue = 7.5625f*retValue*retValue + .9375f;
					} else {
						retValue = (a -(2.625f/2.75f));
						retValue = 7.5625f*retValue*retValue + .984375f;
					}
					break;
				case EasingType.EaseInCubic : 					
					retValue = a*a*a;
					break;
				case EasingType.EaseOutCubic : 					
					retValue = (1.0f + ((a-1.0f)*(a-1.0f)*(a-1.0f)));
					break;
				case EasingType.EaseInQuadratic : 					
					retValue = a*a;
					break;
				case EasingType.EaseOutQuadratic : 					
					retValue = (-1.0f * a * (a-2.0f));
					break;
				case EasingType.EaseInOutQuadratic : 
					retValue = a*2.0f;
					if (retValue < 1.0f) {
						retValue = (0.5f*retValue*retValue);
					} else  {
						retValue = (retValue - 1.0f);
						retValue = (-0.5f * (retValue*(retValue-2.0f) - 1.0f));
					}
					break;
				case EasingType.EaseInOutCubic : 
					retValue = a*2.0f;
					if (retValue < 1.0f) {
						retValue = (0.5f*retValue*retValue*retValue);
					} else  {
						retValue = (retValue - 2.0f);
						retValue = (0.5f*(retValue*retValue*retValue+2.0f));
					}
					break;
				case EasingType.EaseInplaceBounce : 
					// Three full sine cycles that end back at 0 rather than 1, with negative
					// values in between, so the position swings around the start point.
					retValue = Mathf.Sin(6.0f * Mathf.PI * a);
					break;
				case EasingType.EaseCirc : 
					retValue = Mathf.Sqrt( 1.0f - ( (1.0f - a) * (1.0f - a) ) );
					break;
				case EasingType.EaseInOutCirc :  
					retValue = a*2.0f;
					if (retValue < 1.0f) {
						retValue = (-0.5f * (Mathf.Sqrt( 1.0f - ( retValue * retValue )) - 1.0f));
					} else  {
						retValue = (retValue - 2.0f);
						retValue = (0.5f * (Mathf.Sqrt( 1.0f - ( retValue * retValue )) + 1.0f));
					}						
					break;
				default: break;
			}
			
			return retValue;
		}
		
		public void update(float dt) {
				
			if(!m_is_playing) return;
			//check for delay
			m_current_time += dt;
			if(m_current_time < m_delay) return;
				
			// Progress after the delay, capped at 1. Example: duration 2, delay 0.5 and time 1.5
			// give t = 0.5.
			float t = Mathf.Min(1.0f, (m_current_time-m_delay) / m_duration); // make sure that it stops at 1:0
			
			// Reversal happens before easing, so the eased curve is mirrored in time.
			if(m_reverse_direction == true)
				t = 1.0f - t;
			
			//set t between 0 and 1 
			t = easing_function(m_easing_type, t);

			m_cur_pos = Vector3.Lerp(m_start_pos, m_end_pos, t);
			m_cur_rotation = Vector3.Lerp(m_start_rotation, m_end_rotation, t);
			m_cur_scale = Vector3.Lerp(m_start_scale, m_end_scale, t);
			m_cur_alpha = Mathf.Lerp(m_start_alpha, m_end_alpha, t);
			
			//check for next loop
			if(m_current_time - m_delay > m_duration) {
				m_cur_loop++;
				// check for supported automatical loops
				if(m_loop_num >= 0 && m_cur_loop >= m_loop_num) {
					m_is_finished = true;
				} else { // reset counting and go back to  start state
					// Time goes back to zero, so the delay is waited out again on every loop.
					m_current_time = 0.0f;
				}		
			}

			// stop sends Stopped before the Updated notification of this same frame.
			if(m_is_finished) stop();
			
			NotifyListeners(ScalarAnimationState.StateUpdated);
		}
		
		
		public void play() {
			m_is_finished = false;
			m_is_playing = true;
			m_current_time = 0.0f;
			m_cur_loop = 0;
			m_cur_pos = m_start_pos;
			m_cur_rotation = m_start_rotation;
			m_cur_scale = m_start_scale;
			m_cur_alpha = m_start_alpha;
			// Applies the t = 0 values before listeners hear Started. With a positive delay,
			// update returns early and the start values set above remain.
			update(0.0f);
			NotifyListeners(ScalarAnimationState.StateStarted);
		}
		
		public void stop() {
			m_is_finished = true;
			m_is_playing = false;
			NotifyListeners(ScalarAnimationState.StateStopped);
		}
		
		public void pause() {
			m_is_playing = false;
			NotifyListeners(ScalarAnimationState.StatePaused);
		}
		
		public void resume() {
			// Resumes from the stored time and loop count without resetting either.
			m_is_playing = true;
			NotifyListeners(ScalarAnimationState.StateResumed);
		}
		
		public bool at_start_position() {
			// Compares only position, within 0.001 world units; rotation, scale and alpha are
			// ignored.
			if(Vector3.Distance(m_cur_pos, m_start_pos) < EPSILON)
				return true;
			return false;
		}
		
		public bool at_end_position() {
			if(Vector3.Distance(m_cur_pos, m_end_pos) < EPSILON)
				return true;
			return false;
		}
		
		void NotifyListeners(ScalarAnimationState s) {
			// Listeners are looked up on every notification: each enabled component on the same
			// object that implements the listener interface.
			MonoBehaviour[] components = GetComponents<MonoBehaviour>();
			foreach(MonoBehaviour component in components) {
				if((component is AUScalarAnimationsListener) && component.enabled) {
					AUScalarAnimationsListener listener = (AUScalarAnimationsListener)component;
				
					switch(s) {
						case ScalarAnimationState.StateStarted : listener.OnAnimationStarted(); break;
						case ScalarAnimationState.StatePaused : listener.OnAnimationPaused(); break;
						case ScalarAnimationState.StateStopped : listener.OnAnimationStopped(); break;
						case ScalarAnimationState.StateResumed : listener.OnAnimationResumed(); break;
						case ScalarAnimationState.StateUpdated : listener.OnAnimationUpdated(); break;
					}
				}
			}
		}
		
		void Awake() {
		}
		
		// Use this for initialization
		void Start () {
			// save init values first
			if(m_delta_transform) {
				m_init_pos = transform.localPosition;
				m_init_rotation = transform.eulerAngles;
				m_init_scale = transform.localScale;
				// Alpha is kept but never written to the transform here.
				m_init_alpha = 1.0f;
			} else { // not use init values, animate from zero
				m_init_pos = new Vector3(0.0f, 0.0f, 0.0f);
				m_init_rotation = new Vector3(0.0f, 0.0f, 0.0f);
				m_init_scale = new Vector3(0.0f, 0.0f, 0.0f);
				m_init_alpha = 1.0f;
			}
			// init internal values
			m_current_time  = 0.0f;
			m_cur_loop = 0;
			m_cur_pos = m_start_pos;
			m_cur_rotation = m_start_rotation;
			m_cur_scale = m_start_scale;
			m_cur_alpha = m_start_alpha;
			if(m_play_default_at_begin) play();
		}
		
		// Update is called once per frame
		void Update () {
			update(Time.deltaTime);
			// Current values are offsets added to the values saved in Start. With delta_transform
			// off the saved values are zero, so the animated values become absolute.
			transform.localPosition = (m_init_pos + m_cur_pos);
			transform.eulerAngles = (m_init_rotation + m_cur_rotation);
			transform.localScale = (m_init_scale + m_cur_scale);
		}
	}
}
