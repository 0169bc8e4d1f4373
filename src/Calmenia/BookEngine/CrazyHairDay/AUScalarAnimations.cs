/*
 * Tweens the position, rotation, scale and opacity of this object between start and end values.
 * Each frame Unity's Update calls update with the frame time. That call waits out the delay, turns
 * elapsed time into an eased fraction, interpolates the current values, counts finished loops and
 * notifies every enabled AUScalarAnimationsListener on the same object. Update then writes the
 * current values onto the transform and the AULayer opacity, added to base values captured in
 * Start. play, stop, pause and resume change the playing and finished flags, reset time where
 * needed and notify listeners.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Scalar Animations")]
	[RequireComponent(typeof(AUSprite))]
	public class AUScalarAnimations : MonoBehaviour {
	    
	    #region enums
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
	        EaseInOutCirc = 10
	    }
	    
	    public enum ScalarAnimationState
		{
			StateStarted = 0,
			StatePaused = 1,
			StateStopped = 2,
			StateResumed = 3,
			StateUpdated = 4
		}
		#endregion
	    #region configurations
		[SerializeField]private float m_duration=1;
		/// <summary>
		/// Loops to run; a negative value loops forever, since update only finishes when this is
		/// zero or more.
		/// </summary>
		[SerializeField]private int m_loop_num=1;
		[SerializeField]private float m_delay;
		[SerializeField]private bool m_play_default_at_begin;
	    [SerializeField]private EasingType m_easing_type;
		/// <summary>
		/// When set, the time fraction is flipped before easing, so the tween runs from end to
		/// start.
		/// </summary>
		[SerializeField]private bool m_reverse_direction;
		#endregion
		#region starting values
		[SerializeField]private Vector3 m_start_pos = new Vector3(0,0,0);
		[SerializeField]private Vector3 m_end_pos = new Vector3(0,0,0);
		
		[SerializeField]private Vector3 m_start_rotation = new Vector3(0,0,0);
		[SerializeField]private Vector3 m_end_rotation = new Vector3(0,0,0);
		
		[SerializeField]private Vector3 m_start_scale = new Vector3(0,0,0);
		[SerializeField]private Vector3 m_end_scale = new Vector3(0,0,0);
		
		[SerializeField]private float m_start_alpha=1;
		[SerializeField]private float m_end_alpha=1;
		
		/// <summary>
		/// When set, animated values are offsets added to the transform captured in Start;
		/// otherwise they are used as absolute values.
		/// </summary>
		[SerializeField]private bool m_delta_transform=true;
		#endregion
	    #region current value
		private int m_cur_loop;
		private bool m_is_finished = true;
		
		//current position
		private Vector3 m_cur_pos;
		private Vector3 m_cur_rotation;
		private Vector3 m_cur_scale;
		private float m_cur_alpha;
		private bool m_is_playing;
		private float m_current_time;
		#endregion
		#region initial values
		/// <summary>
		/// Base values the current values are added to each frame; chosen in Start from
		/// delta_transform.
		/// </summary>
		private Vector3 m_init_pos = new Vector3(0,0,0);
		private Vector3 m_init_rotation = new Vector3(0,0,0);
		private Vector3 m_init_scale = new Vector3(0,0,0);
		private float m_init_alpha=1;
		#endregion
		
		/// <summary>
		/// Distance tolerance for at_start_position and at_end_position.
		/// </summary>
		private static float EPSILON = 0.001f;

		#region accessors
		public EasingType easing_type{
			get{return m_easing_type;}
			set{m_easing_type = value;}
		}
		
        public Vector3 start_pos {
			get {return m_start_pos;}
			set {m_start_pos = value;}
		}
		
		public Vector3 start_rotation {
			get {return m_start_rotation;}
			set {m_start_rotation = value;}
		}
		
		public Vector3 start_scale {
			get {return m_start_scale;}
			set {m_start_scale = value;}
		}
		
		public float start_alpha {
			get {return m_start_alpha;}
			set {m_start_alpha = value;}
		}
		
		public Vector3 end_pos {
			get {return m_end_pos;}
			set {m_end_pos = value;}
		}
		
		public Vector3 end_rotation {
			get {return m_end_rotation;}
			set {m_end_rotation = value;}
		}
		
		public Vector3 end_scale {
			get {return m_end_scale;}
			set {m_end_scale = value;}
		}
		
		public float end_alpha {
			get {return m_end_alpha;}
			set {m_end_alpha = value;}
		}
		
		public Vector3 current_pos {
			get {return m_cur_pos;}
			set {m_cur_pos = value;}
		}
		
		public Vector3 current_rotation {
			get {return m_cur_rotation;}
			set {m_cur_rotation = value;}
		}
		
		public Vector3 current_scale {
			get {return m_cur_scale;}
			set {m_cur_scale = value;}
		}
		
		public float current_alpha {
			get {return m_cur_alpha;}
			set {m_cur_alpha = value;}
		}
		
		public float current_time {
			get {return m_current_time;}
			set {m_current_time = value;}
		}
		
		public float duration 
		{
			get{return m_duration;}
			set{m_duration = value;}
		}
		
		public float delay {get{return m_delay;}set{m_delay= value;}}
		
		public int loop_number { get { return m_loop_num; } set { m_loop_num = value; } }
		
		public int current_loop { get { return m_cur_loop; } }
		
		public bool finished { get { return m_is_finished; } set { 
				m_is_finished = value; 
				// Setting finished to true also stops playback but, unlike stop, notifies no
				// listener.
				if(m_is_finished) 
					m_is_playing = false;
			}
		}
		
		/// <summary>
		/// Paused means neither finished nor playing, the state pause leaves behind after play.
		/// </summary>
		public bool paused { get { return !m_is_finished && !m_is_playing; } }
		
		public bool playing { get { return m_is_playing; } }
		
		public bool play_at_begin { get { return m_play_default_at_begin; } set{m_play_default_at_begin=value;} }
		
		public bool delta_transform { get { return m_delta_transform; } set{m_delta_transform = value;} }
		
		public bool reverse_direction { get { return m_reverse_direction; } set{m_reverse_direction = value;} }
		#endregion
		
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
		#region easing funtions
		// Acceleration functions...
		private float easing_function(EasingType type, float a)
		{
		    // Maps a fraction in 0..1 to an eased fraction; an unlisted type returns the input
		    // unchanged.
		    float ret = a;
		    
			switch(type)
			{
				case EasingType.EaseLinear:
					ret = a;
					break;
					
				case EasingType.EaseOutBounce:
					// Four parabolic arcs; e.g. a = 1 falls in the last branch, a - 2.625/2.75 ≈
					// 0.0455, and 7.5625 × 0.0455² + 0.984375 = 1.
					if( a < ( 1/2.75f ) ){
						ret = ( 7.5625f * a * a );
					
					} else if( a < ( 2/2.75f ) ){
						a -= ( 1.5f/2.75f );
						ret = ( 7.5625f * ( a ) * a + .75f );
						
					} else if( a < ( 2.5f/2.75f ) ){
						a -= ( 2.25f/2.75f );
						ret = ( 7.5625f * ( a ) * a + .9375f );
						
					} else {
						a -= ( 2.625f/2.75f );
						ret = ( 7.5625f * ( a ) * a + .984375f );
					}
					break;
					
			    case EasingType.EaseInCubic:
					ret = a * a * a;
					break;
					
			    case EasingType.EaseOutCubic:
		            // e.g. a = 0.5 gives 1 - 0.125 = 0.875.
		            ret = 1 + ((a-1) * (a-1) * (a-1));
			        break;
			        
			    case EasingType.EaseInQuadratic:
					ret = a * a;
					break;
			        
			    case EasingType.EaseOutQuadratic:
			        ret = -a * (a - 2);
			        break;
			        
			    case EasingType.EaseInOutQuadratic:
			        // Each half is scaled to 0..1; e.g. a = 0.75 becomes 1.5, then 0.5, giving
			        // -0.5 × (0.5 × -1.5 - 1) = 0.875.
			        a *= 2;
				    if (a < 1) {
		                ret = 0.5f * a * a;
		            } else {
			            a--;
		                ret = -0.5f * (a * (a - 2) - 1);
		            }
			        break;
			        
			    case EasingType.EaseInOutCubic:
			        a *= 2;
			        if (a < 1) {
		                ret = 0.5f * a * a * a;
		            } else 
		            {
			            a -= 2 ;
		                ret = 0.5f * (a * a * a + 2);
		            }
			        break;
			        
			   case EasingType.EaseInplaceBounce:
			       // Runs three full sine cycles, 0 at both ends and between -1 and 1 in between,
			       // so the value swings past both start and end and comes back to start.
			       ret = Mathf.Sin(6 * Mathf.PI * a);
			       break;
			       
			    case EasingType.EaseCirc:
			        ret = Mathf.Sqrt( 1 - ( 1 - a)*( 1 - a ) );
			        break;
			        
			    case EasingType.EaseInOutCirc:
			        a *= 2;
			        if( a < 1 )
			            ret = -0.5f * ( Mathf.Sqrt( 1 - a * a ) - 1 );
			        else 
			        {
			            a -= 2;
			            ret = 0.5f * ( Mathf.Sqrt( 1 - a * a ) + 1 );
			        }
			        break;
		    }
		    
		    return ret;
		}
		#endregion
		
		public void update(float dt){
			if(m_is_playing == false)
				return;
			
			
			m_current_time += dt;
			
			// The delay counts from the start of each loop, since current_time is reset to 0 on
			// every repeat.
			if(m_current_time < m_delay)
				return;
			
			// Elapsed time after the delay over duration, capped at 1; e.g. duration 2, delay 0.5
			// and current_time 1.5 give 0.5.
			float eps = Mathf.Min(1,(m_current_time-m_delay)/m_duration);
			if(m_reverse_direction)
				eps = 1-eps;
			eps = easing_function(m_easing_type, eps);
			// Values are interpolated before the loop check, so the frame that ends a loop still
			// applies the fraction capped at 1.
			m_cur_pos = Vector3.Lerp(m_start_pos, m_end_pos, eps);
			m_cur_rotation = Vector3.Lerp(m_start_rotation, m_end_rotation, eps);
			m_cur_scale = Vector3.Lerp(m_start_scale, m_end_scale, eps);
			m_cur_alpha = Mathf.Lerp(m_start_alpha, m_end_alpha, eps);		
			
			// Strictly greater: a loop ends on the first frame after the elapsed time passes
			// duration.
			if(m_current_time - m_delay > m_duration){
				m_cur_loop++;

				// e.g. loop_num 2: the first pass sets current_loop to 1 and restarts, the second
				// sets it to 2 and finishes.
				if(m_loop_num>=0 && m_cur_loop>=m_loop_num)
					m_is_finished=true;
				else{
					m_current_time = 0;
				}
			}
		
			if(m_is_finished){
				this.stop();
			}
			
			// Listeners get the Updated notice after any Stopped notice from this frame.
			this.NotifyListeners(ScalarAnimationState.StateUpdated);
		}
		#region configuration functions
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
			
			// Running update(0) computes the current values at once, so listeners hear Updated
			// before Started.
			this.update(0);
			this.NotifyListeners(ScalarAnimationState.StateStarted);
		}
		
		public void stop()
		{
			m_is_finished = true;
			m_is_playing = false;
			
	
			this.NotifyListeners(ScalarAnimationState.StateStopped);
		}
		
		public void pause()
		{
			// Time and values are left as they are, so resume continues from the same point.
			m_is_playing = false;
			this.NotifyListeners(ScalarAnimationState.StatePaused);
	
		}
		
		public void resume()
		{
			m_is_playing = true;
			this.NotifyListeners(ScalarAnimationState.StateResumed);
		}
		#endregion

		public bool at_start_position()
		{
			if(Vector3.Distance(m_cur_pos, m_start_pos) < EPSILON)
				return true;
			return false;
		}
		
		public bool at_end_position()
		{
			if(Vector3.Distance(m_cur_pos, m_end_pos) < EPSILON)
				return true;
			return false;
		}
	    #region notify listeners
		private void NotifyListeners(ScalarAnimationState s)	//observer
		{
			// Listeners are looked up anew on each notification among this object's components;
			// disabled ones are skipped.
			MonoBehaviour[] listeners = GetComponents<MonoBehaviour>();
			
			foreach(MonoBehaviour listener in listeners)
			{
				if(listener is AUScalarAnimationsListener && listener.enabled == true)
				{
					AUScalarAnimationsListener obj = (AUScalarAnimationsListener)listener;
					
					switch(s)
					{
						case ScalarAnimationState.StateStarted: obj.OnAnimationStarted(); break;
						case ScalarAnimationState.StatePaused:  obj.OnAnimationPaused(); break;
						case ScalarAnimationState.StateStopped: obj.OnAnimationStopped(); break;
						case ScalarAnimationState.StateResumed: obj.OnAnimationResumed(); break;
						case ScalarAnimationState.StateUpdated: obj.OnAnimationUpdated(); break;
						default: break;
					}
				}
			}
		}
		#endregion
	    #region mono
		void Awake()
		{
		
		}
		
		void Start()
		{
			// Delta mode uses the transform as placed in the scene as its base, with base alpha 1.
			if(m_delta_transform){
				m_init_pos = transform.localPosition;
				m_init_rotation = transform.eulerAngles;
				m_init_scale = transform.localScale;
				m_init_alpha = 1;
			}
			else{
				m_init_pos = new Vector3(0,0,0);
				m_init_rotation = new Vector3(0,0,0);
				m_init_scale = new Vector3(0,0,0);
				m_init_alpha = 0;
			}
			
			m_current_time = 0;
			m_cur_loop = 0;
			
			// Current values begin at the start values so Update shows the start pose even if play
			// is never called.
			m_cur_pos = m_start_pos;
			m_cur_rotation = m_start_rotation;
			m_cur_scale = m_start_scale;
			m_cur_alpha = m_start_alpha;
			
			if(m_play_default_at_begin)
				play();
		}
		
		
	    void Update()
	    {
	        update( Time.deltaTime );

			// Written every frame, playing or not; rotation uses world eulerAngles while position
			// and scale are local.
			transform.localPosition = m_init_pos+m_cur_pos;
			transform.eulerAngles = m_init_rotation+m_cur_rotation;
			transform.localScale = m_init_scale+m_cur_scale;
			// Initial alpha is 1 in delta mode, so there a current alpha of 0 yields an opacity
			// of 1.
			GetComponent<AULayer>().opacity = m_init_alpha+m_cur_alpha;
	    }
	    #endregion
	}
}
