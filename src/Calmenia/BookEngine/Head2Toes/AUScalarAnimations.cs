/*
 * Tweens position, rotation, scale and alpha between start and end values over time. update
 * advances a clock, waits out the delay, and maps elapsed time to 0..1. It then applies optional
 * reversal and an easing curve and interpolates all four values. When a pass ends, it either
 * counts a loop and restarts the clock or stops. Unity's Update drives this with the frame delta
 * and writes position, rotation and scale onto the transform, as offsets from a pose captured in
 * Start when delta_transform is set. Each state change is broadcast to enabled listener components
 * on the same GameObject.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
    [AddComponentMenu("Calmenia/AU Scalar Animations")]
    [RequireComponent(typeof(AULayer))]
    [RequireComponent(typeof(AUSprite))]
    public class AUScalarAnimations : MonoBehaviour
    {
        /// <summary>
        /// Distance tolerance used by at_start_position and at_end_position.
        /// </summary>
        private static float EPSILON = 0.001f;

        public enum AnimationType
        {
            None,
            Once,
            Loop,
            PingPongOnce,
            PingPongLoop,
        }
        
        public enum EasingType
        {
            EaseLinear,
            EaseInQuadratic,
            EaseOutQuadratic,
            EaseInOutQuadratic,
            EaseInCubic,
            EaseOutCubic,
            EaseInOutCubic,
            EaseOutBounce,
            EaseInplaceBounce,
            EaseCirc,
            EaseInOutCirc,
        }

    	/// <summary>
    	/// States passed to NotifyListeners; each maps to one listener callback.
    	/// </summary>
    	public enum ScalarAnimationState
    	{
    		StateStarted,
    		StatePaused,
    		StateStopped,
    		StateResumed,
    		StateUpdated,
    	}
        
        [SerializeField]
        private float m_delay = 0f;
        [SerializeField]
        private float m_duration = 1f;

        /// <summary>
        /// Number of passes before finishing. A negative value never finishes, and 0 acts like 1
        /// because the check runs after the count is incremented.
        /// </summary>
        [SerializeField]
        private int m_loop_num = 1;

        [SerializeField]
        private bool m_play_default_at_begin = false;

        [SerializeField]
        private EasingType m_easing_type = EasingType.EaseLinear;

        /// <summary>
        /// Plays end-to-start by flipping t before easing.
        /// </summary>
        [SerializeField]
        private bool m_reverse_direction = false;
        private int m_cur_loop = 0;

        [SerializeField]
        private Vector3 m_start_pos = new Vector3(0, 0, 0);
        [SerializeField]
        private Vector3 m_end_pos = new Vector3(0, 0, 0);
        [SerializeField]
        private Vector3 m_start_rotation = new Vector3(0, 0, 0);
        [SerializeField]
        private Vector3 m_end_rotation = new Vector3(0, 0, 0);
        /// <summary>
        /// Start and end scale default to zero. With delta_transform these are offsets added to the
        /// captured scale.
        /// </summary>
        [SerializeField]
        private Vector3 m_start_scale = new Vector3(0, 0, 0);
        [SerializeField]
        private Vector3 m_end_scale = new Vector3(0, 0, 0);
        [SerializeField]
        private float m_start_alpha = 1f;
        [SerializeField]
        private float m_end_alpha = 1f;
        /// <summary>
        /// Current interpolated values, written by update, play and Start and exposed through the
        /// current_* properties.
        /// </summary>
        private Vector3 m_cur_pos = new Vector3(0, 0, 0);
        private Vector3 m_cur_rotation = new Vector3(0, 0, 0);
        private Vector3 m_cur_scale = new Vector3(0, 0, 0);
        private float m_cur_alpha = 1f;

        /// <summary>
        /// When true, Start captures the transform's pose and the animated values are added to it.
        /// When false, they are added to zero, so they act as absolute values.
        /// </summary>
        [SerializeField]
        private bool m_delta_transform = true;
        private bool m_is_playing = false;
        /// <summary>
        /// Starts true, so a fresh component is neither playing nor paused.
        /// </summary>
        private bool m_is_finished = true;
        private float m_current_time = 0f;

        /// <summary>
        /// Base pose from Start; Update applies only its position, rotation and scale.
        /// </summary>
        private Vector3 m_init_pos = new Vector3(0, 0, 0);
        private Vector3 m_init_rotation = new Vector3(0, 0, 0);
        private Vector3 m_init_scale = new Vector3(0, 0, 0);
        private float m_init_alpha = 1f;

        public EasingType easing_type{
            get{
                return m_easing_type;
            }
            set{
                m_easing_type = value;
            }
        }

        public Vector3 start_pos{
            get{
                return m_start_pos;
            }
            set{
                m_start_pos = value;
            }
        }

        public Vector3 start_rotation{
            get{
                return m_start_rotation;
            }
            set{
                m_start_rotation = value;
            }
        }

        public Vector3 start_scale{
            get{
                return m_start_scale;
            }
            set{
                m_start_scale = value;
            }
        }

        public float start_alpha{
            get{
                return m_start_alpha;
            }
            set{
                m_start_alpha = value;
            }
        }

        public Vector3 end_pos{
            get{
                return m_end_pos;
            }
            set{
                m_end_pos = value;
            }
        }

        public Vector3 end_rotation{
            get{
                return m_end_rotation;
            }
            set{
                m_end_rotation = value;
            }
        }

        public Vector3 end_scale{
            get{
                return m_end_scale;
            }
            set{
                m_end_scale = value;
            }
        }

        public float end_alpha{
            get{
                return m_end_alpha;
            }
            set{
                m_end_alpha = value;
            }
        }

        public Vector3 current_pos{
            get{
                return m_cur_pos;
            }
            set{
                m_cur_pos = value;
            }
        }

        public Vector3 current_rotation{
            get{
                return m_cur_rotation;
            }
            set{
                m_cur_rotation = value;
            }
        }

        public Vector3 current_scale{
            get{
                return m_cur_scale;
            }
            set{
                m_cur_scale = value;
            }
        }

        public float current_alpha{
            get{
                return m_cur_alpha;
            }
            set{
                m_cur_alpha = value;
            }
        }

        public float current_time{
            get{
                return m_current_time;
            }
            set{
                m_current_time = value;
            }
        }

        public float duration{
            get{
                return m_duration;
            }
            set{
                m_duration = value;
            }
        }

        public float delay{
            get{
                return m_delay;
            }
            set{
                m_delay = value;
            }

        }

        public int loop_number{
            get{
                return m_loop_num;
            }
            set{
                m_loop_num = value;
            }
        }

        public int current_loop{
            get{
                return m_cur_loop;
            }
        }

        /// <summary>
        /// Setting finished to true also clears playing, but sends no notification, unlike stop.
        /// </summary>
        public bool finished{
            get{
                return m_is_finished;
            }
            set{
                m_is_finished = value;
                if (m_is_finished){
                    m_is_playing = false;
                }
            }
        }

        public bool paused{
            get{
                return (!m_is_finished) && (!m_is_playing);//paused is not finished and not playing
            }
        }

        public bool playing{
            get{
                return m_is_playing;
            }
        }

        public bool play_at_begin{
            get{
                return m_play_default_at_begin;
            }
            set{
                m_play_default_at_begin = value;
            }
        }

        public bool delta_transform{
            get{
                return m_delta_transform;
            }
            set{
                m_delta_transform = value;
            }
        }

        public bool reverse_direction{
            get{
                return m_reverse_direction;
            }
            set{
                m_reverse_direction = value;
            }
        }

        /// <summary>
        /// Setting start, end or current values does not touch the clock; new endpoints take effect
        /// on the next update.
        /// </summary>
        public void set_start(Vector3 pos,Vector3 r,Vector3 s,float a){
            m_start_pos = pos;
            m_start_rotation = r;
            m_start_scale = s;
            m_start_alpha = a;
        }

        public void set_end(Vector3 pos,Vector3 r,Vector3 s,float a){
            m_end_pos = pos;
            m_end_rotation = r;
            m_end_scale = s;
            m_end_alpha = a;
        }

        public void set_current(Vector3 pos, Vector3 r, Vector3 s, float a){
            m_cur_pos = pos;
            m_cur_rotation = r;
            m_cur_scale = s;
            m_cur_alpha = a;
        }

        /// <summary>
        /// Maps normalized progress to eased progress. Most curves send 0 to 0 and 1 to 1, while
        /// the in-place bounce returns to 0 at 1 and goes negative in between.
        /// </summary>
        private float easing_function(EasingType type,float a){
            float b = a;
            switch (type){
            case EasingType.EaseLinear:
                b = a;
                break;
            case EasingType.EaseOutBounce:
                // Four parabolic arcs. Example: a = 0.5 falls in the second arc, where 0.5 − 6/11
                // ≈ −0.0455; squared and multiplied by 7.5625 this gives about 0.0156, and adding
                // 0.75 gives about 0.766.
                if (a < (4 / 11.0f))
                {
                    b = 7.5625f * a * a;
                }
                else if (a < (8 / 11.0f))
                {
                    b = a - (6 / 11.0f);
                    b = 7.5625f * b * b + 0.75f;
                }
                else if (a < (10 / 11.0f))
                {
                    b = a - (9 / 11.0f);
                    b = 7.5625f * b * b + 0.9375f;
                }
                else
                {
                    b = a - (10.5f / 11.0f);
                    b = 7.5625f * b * b + 0.984375f;
                }
                break;
            case EasingType.EaseInCubic:
                b = a * a * a;
                break;
            case EasingType.EaseOutCubic:
                b = (a - 1) * (a - 1) * (a - 1) + 1;
                break;
            case EasingType.EaseInQuadratic:
                b = a * a;
                break;
            case EasingType.EaseOutQuadratic:
                b = -a * (a - 2);
                break;
            case EasingType.EaseInOutQuadratic:
                // Example: a = 0.25 gives b = 0.5, which is below 1, so the result is 0.5 × 0.25 =
                // 0.125.
                b = a * 2;
                if (b < 1)
                    b = 0.5f * b * b;
                else
                {
                    b--;
                    b = -0.5f * (b * (b - 2) - 1);
                }
                break;
            case EasingType.EaseInOutCubic:
                b = a * 2;
                if (b < 1)
                    b = 0.5f * b * b * b;
                else
                {
                    b = b - 2;
                    b = 0.5f * (b * b * b + 2);
                }
                break;
            case EasingType.EaseInplaceBounce:
                // Three full sine periods over one pass, swinging between −1 and 1.
                b = Mathf.Sin(6 * Mathf.PI * a);
                break;
            case EasingType.EaseCirc:
                // Example: a = 0.5 gives sqrt(1 − 0.25) ≈ 0.866.
                b = Mathf.Sqrt(1f - (1f - a) * (1f - a));
                break;
            case EasingType.EaseInOutCirc:
                b = a * 2;
                if (b < 1)
                    b = -0.5f * (Mathf.Sqrt(1 - b * b) - 1);
                else
                {
                    b = b - 2;
                    b = 0.5f * (Mathf.Sqrt(1f - b * b) + 1);
                }
                break;
            
            }
            return b;
        }

        public void update(float dt){
            // Paused or stopped animations keep their current values. During the delay the clock
            // still advances, but nothing is interpolated.
            if (m_is_playing){
                m_current_time += dt;
                if (m_current_time < m_delay)
                    return;
            }
            else
            {
                return;
            }

            // t is clamped above at 1, so the last frame of a pass lands on the end values.
            // Example: delay 0.5, duration 2 and time 1.5 give t = 0.5.
            float t = Mathf.Min(1, (m_current_time - m_delay) / m_duration);
            if (m_reverse_direction)
            {
                t = 1 - t;
            }

            t = easing_function(m_easing_type, t);
            
            // Vector3.Lerp and Mathf.Lerp clamp t to 0..1, so eased values below 0 give the start
            // values and values above 1 give the end values.
            m_cur_pos = Vector3.Lerp(m_start_pos, m_end_pos, t);
            m_cur_rotation = Vector3.Lerp(m_start_rotation, m_end_rotation, t);
            m_cur_scale = Vector3.Lerp(m_start_scale, m_end_scale, t);
            m_cur_alpha = Mathf.Lerp(m_start_alpha, m_end_alpha, t);

            // Compares raw time with the delay plus the duration; after a restart the delay runs
            // again, since time resets to 0.
            if (m_current_time > m_delay + m_duration)
            {
                m_cur_loop += 1;
                // Example with loop_num 2: the first pass sets the current loop to 1 and resets
                // the time; the second pass sets it to 2 and finishes.
                if ((m_loop_num >= 0) && (m_cur_loop >= m_loop_num))
                {
                    m_is_finished = true;
                }
                else
                {
                    m_current_time = 0;
                }
            }
            
            // Listeners get StateStopped before the StateUpdated of the same frame.
            if (m_is_finished)
            {
                stop();
            }

            NotifyListeners(ScalarAnimationState.StateUpdated);
            return;
        }

        /// <summary>
        /// Resets the clock, the loop count and the current values to the start values, then runs
        /// update(0) so that a zero delay takes effect at once. In that case listeners see
        /// StateUpdated before StateStarted.
        /// </summary>
        public void play(){
            m_is_finished = false;
            m_is_playing = true;
            m_current_time = 0f;

            m_cur_loop = 0;

            m_cur_pos = m_start_pos;
            m_cur_rotation = m_start_rotation;
            m_cur_scale = m_start_scale;
            m_cur_alpha = m_start_alpha;

            update(0);
            NotifyListeners(ScalarAnimationState.StateStarted);
        }
        
        /// <summary>
        /// Leaves the current values where they are.
        /// </summary>
        public void stop(){
            m_is_finished = true;
            m_is_playing = false;
            NotifyListeners(ScalarAnimationState.StateStopped);
        }

        /// <summary>
        /// Only clears the playing flag; the clock and the loop count stay, so resume continues
        /// from the same point.
        /// </summary>
        public void pause(){
            m_is_playing = false;
            NotifyListeners(ScalarAnimationState.StatePaused);
        }

        /// <summary>
        /// Continues from the stored clock without resetting the time or the loop count.
        /// </summary>
        public void resume(){
            m_is_playing = true;
            NotifyListeners(ScalarAnimationState.StateResumed);
        }

        /// <summary>
        /// Compares position only; rotation, scale and alpha are not checked.
        /// </summary>
        public bool at_start_position()
        {
            if (Vector3.Distance(m_cur_pos, m_start_pos) < EPSILON)
            {
                return true;
            }
            return false;
        }

        public bool at_end_position()
        {
            if (Vector3.Distance(m_cur_pos, m_end_pos) < EPSILON)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches all MonoBehaviours on this GameObject on every call, this one included. It
        /// notifies, in component order, those that implement the listener interface and are
        /// enabled.
        /// </summary>
        private void NotifyListeners(ScalarAnimationState s)
    	{
            MonoBehaviour[] listeners = GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour listener in listeners)
    		{
                if (listener is AUScalarAnimationsListener && listener.enabled)
    			{
                    AUScalarAnimationsListener castedListener = (AUScalarAnimationsListener)listener;
    				switch (s)
    				{
                        case ScalarAnimationState.StateStarted:
    						castedListener.OnAnimationStarted();	
    						break;
                        case ScalarAnimationState.StatePaused:
    						castedListener.OnAnimationPaused();	
    						break;
                        case ScalarAnimationState.StateStopped:
    						castedListener.OnAnimationStopped();	
    						break;
                        case ScalarAnimationState.StateResumed:
    						castedListener.OnAnimationResumed();	
    						break;                        
                        case ScalarAnimationState.StateUpdated:
    						castedListener.OnAnimationUpdated();	
    						break;
    						
    				}
    			}
    		}
    	}

        void Awake()
        {
        }

        /// <summary>
        /// Captures the base pose once; changing delta_transform later does not change it.
        /// </summary>
        void Start()
        {
            if (m_delta_transform)
            {
                m_init_pos = transform.localPosition;
                // Rotation is captured, and later written, as world Euler angles, while position
                // and scale use local values.
                m_init_rotation = transform.eulerAngles;
                m_init_scale = transform.localScale;
                m_init_alpha = 1;
            }
            else
            {
                m_init_pos = new Vector3(0, 0, 0);
                m_init_rotation = new Vector3(0, 0, 0);
                m_init_scale = new Vector3(0, 0, 0);
                m_init_alpha = 1;
            }

            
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

        /// <summary>
        /// Runs every frame, so the transform is rewritten from base plus current values even while
        /// paused or stopped.
        /// </summary>
        void Update()
        {
            update(Time.deltaTime);


            transform.localPosition = (m_init_pos + m_cur_pos);
            transform.eulerAngles = (m_init_rotation + m_cur_rotation);
            transform.localScale = (m_init_scale + m_cur_scale);
        }
    }

}
