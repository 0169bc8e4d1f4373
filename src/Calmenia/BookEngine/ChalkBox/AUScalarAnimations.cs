/*
 * Runs a tween over duration seconds after delay seconds. It eases a progress value from 0 to 1
 * and interpolates position, rotation, scale and alpha between start and end values. Every frame,
 * Update advances update(dt), which also pushes the alpha straight to the AULayer's opacity, and
 * then writes the transform as the transform captured at Start plus the current offsets. Passes
 * repeat until loop_number is reached, and a negative loop_number repeats forever. play, stop,
 * pause, resume and every update notify each enabled component on the same GameObject that
 * implements AUScalarAnimationsListener. The finished and playing flags together encode stopped,
 * playing and paused.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
    [AddComponentMenu("Calmenia/AU Scalar Animations")]
    [RequireComponent(typeof(AULayer))]
    [RequireComponent(typeof(AUSprite))]
    public class AUScalarAnimations : MonoBehaviour {
        public enum AnimationType {
            None,
            Once,
            Loop,
            PingPongOnce,
            PingPongLoop,
        }

        public enum EasingType {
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
        /// One state per notification; the control methods and update each send exactly one, except
        /// when update also triggers stop.
        /// </summary>
        public enum ScalarAnimationState {
            StateStarted,
            StatePaused,
            StateStopped,
            StateResumed,
            StateUpdated
        }
        [SerializeField]
        private float m_duration = 1.0f;
        [SerializeField]
        private float m_delay = 0.0f;
        /// <summary>
        /// A negative value loops without end; 0 behaves like 1, because the completion check runs
        /// after the counter is incremented.
        /// </summary>
        [SerializeField]
        private int m_loop_num = 1;
        [SerializeField]
        private bool m_play_default_at_begin = false;
        /// <summary>
        /// Counts completed passes; play and Start reset it to zero.
        /// </summary>
        private int m_cur_loop = 0;
        [SerializeField]
        private EasingType m_easing_type = EasingType.EaseLinear;

        #region Animation Parameters
        [SerializeField]
        private Vector3 m_start_pos = new Vector3(0, 0, 0);
        [SerializeField]
        private Vector3 m_end_pos = new Vector3(0, 0, 0);

        [SerializeField]
        private Vector3 m_start_rotation = new Vector3(0, 0, 0);
        [SerializeField]
        private Vector3 m_end_rotation = new Vector3(0, 0, 0);

        /// <summary>
        /// The default of zero makes scale an offset that adds nothing to the captured scale when
        /// delta_transform is on.
        /// </summary>
        [SerializeField]
        private Vector3 m_start_scale = new Vector3(0, 0, 0);
        [SerializeField]
        private Vector3 m_end_scale = new Vector3(0, 0, 0);

        [SerializeField]
        private float m_start_alpha = 1.0f;
        [SerializeField]
        private float m_end_alpha = 1.0f;

        /// <summary>
        /// These are written by update and read by Update, which turns them into the transform.
        /// </summary>
        private Vector3 m_cur_pos = new Vector3(0, 0, 0);
        private Vector3 m_cur_rotation = new Vector3(0, 0, 0);
        private Vector3 m_cur_scale = new Vector3(0, 0, 0);
        private float m_cur_alpha = 0;
        #endregion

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

        public Vector3 end_pos {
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

        private float m_current_time = 0;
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

        //controls
        private bool m_is_finished = true;
        public bool finished {
            get { return m_is_finished; }
            set {
                // Setting finished to true also clears playing, whereas setting it to false does
                // not start playback.
                m_is_finished = value;
                if (m_is_finished == true) {
                    m_is_playing = false;
                }
            }
        }
        public bool paused {
            // Paused means neither finished nor playing, which is the state pause() leaves behind;
            // stop() leaves finished true, so it does not count as paused.
            get { return (m_is_finished == false) && (m_is_playing == false); }
        }

        private bool m_is_playing = false;
        public bool playing {
            get { return m_is_playing; }
        }

        public bool play_at_begin
        {
            get { return m_play_default_at_begin; }
            set { m_play_default_at_begin = value; }
        }
        /// <summary>
        /// When true, the tween values are offsets added to the transform captured at Start; when
        /// false, the captured base is zero, so position, rotation and scale are written as
        /// absolute values.
        /// </summary>
        [SerializeField]
        private bool m_delta_transform = true;
        public bool delta_transform
        {
            get { return m_delta_transform; }
            set { m_delta_transform = value; }
        }
        /// <summary>
        /// Progress is flipped to 1 - u before easing, so the tween runs from the end values back
        /// to the start values.
        /// </summary>
        [SerializeField]
        private bool m_reverse_direction = false;
        public bool reverse_direction {
            get { return m_reverse_direction; }
            set { m_reverse_direction = value; }
        }
        /// <summary>
        /// While set, Update writes the captured initial transform every frame, even though the
        /// clock and the alpha keep advancing.
        /// </summary>
        private bool m_reset_default = false;
        public bool resetToDefault {
            set { m_reset_default = value; }
        }

        //public methods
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
        /// <summary>
        /// Maps progress u in [0,1] to a curve value. Every type except EaseInplaceBounce sends 0
        /// to 0 and 1 to 1, and an unlisted type falls through as linear.
        /// </summary>
        private float easing_function(EasingType type, float a) {
            float result = a;
            switch (type) {
                case EasingType.EaseLinear:
                    result = a;
                    break;
                case EasingType.EaseOutBounce://EaseOutBounce;
                    // The bounce curve is built from four parabolic arcs that rise to 0.75,
                    // 0.9375, 0.984375 and 1; for example, a = 0.5 falls in the second arc and
                    // gives about 0.766.
                    if (a < (1 / 2.75f)) {
                        result = 7.5625f * a * a;
                    } else if (a < (2 / 2.75f)) {
                        result = a - (1.5f / 2.75f);
                        result = 7.5625f * result * result + 0.75f;
                    } else if (a < (2.5f / 2.75f)) {
                        result = a - (2.25f / 2.75f);
                        result = 7.5625f * result * result + 0.9375f;
                    } else {
                        result = a - (2.625f / 2.75f);
                        result = 7.5625f * result * result + 0.984375f;
                    }
                    break;
                case EasingType.EaseInCubic://EaseInCubic
                    result = a * a * a;
                    break;
                case EasingType.EaseOutCubic://EaseOutCubic
                    result = 1 + (a - 1) * (a - 1) * (a - 1);
                    break;
                case EasingType.EaseInQuadratic:
                    result = a * a;
                    break;
                case EasingType.EaseOutQuadratic:
                    result = -1 * a * (a - 2);
                    break;
                case EasingType.EaseInOutQuadratic:
                    // Each half gets its own curve: a = 0.25 gives 0.125 and a = 0.75 gives 0.875.
                    result = a * 2;
                    if (result < 1)
                        result = 0.5f * result * result;
                    else {
                        result--;
                        result = -0.5f * (result * (result - 2) - 1);
                    }
                    break;
                case EasingType.EaseInOutCubic:
                    result = a * 2;
                    if (result < 1)
                        result = 0.5f * result * result * result;
                    else {
                        result -= 2;
                        result = 0.5f * (result * result * result + 2);
                    }
                    break;
                case EasingType.EaseInplaceBounce:
                    // This curve runs three full sine periods and ends back at 0, swinging between
                    // -1 and 1, so the interpolation overshoots past both the start and the end
                    // values.
                    result = Mathf.Sin(6 * Mathf.PI * a);
                    break;
                case EasingType.EaseCirc:
                    result = Mathf.Sqrt(1 - (1 - a) * (1 - a));
                    break;
                case EasingType.EaseInOutCirc:
                    // Each half follows a circular arc; the second half shifts its input by -2 so
                    // that a = 1 lands exactly on 1.
                    result = 2 * a;
                    if (result < 1)
                        result = 0.5f * (1 - Mathf.Sqrt(1 - result * result));
                    else {
                        result -= 2;
                        result = 0.5f * (Mathf.Sqrt(1 - result * result) + 1);
                    }
                    break;
            }
            return result;
        }

        public void update(float dt) {
            if (m_is_playing == false)
                return;

            // The clock runs from the call to play, so the delay is part of each pass, and during
            // the delay the current values keep whatever play or Start set.
            m_current_time += dt;

            if (m_current_time < m_delay)
                return;

            //animation progress 0-->1
            float u = Mathf.Min(1, (m_current_time - m_delay) / m_duration);

            if (m_reverse_direction == true) {
                u = 1 - u;
            }

            //make our curve
            u = easing_function(m_easing_type, u);

            //animation curve 
            m_cur_pos = Vector3.Lerp(m_start_pos, m_end_pos, u);
            m_cur_rotation = Vector3.Lerp(m_start_rotation, m_end_rotation, u);
            m_cur_scale = Vector3.Lerp(m_start_scale, m_end_scale, u);
            m_cur_alpha = Mathf.Lerp(m_start_alpha, m_end_alpha, u);
            // Alpha goes straight to the layer's opacity, while position, rotation and scale reach
            // the transform only in Update.
            GetComponent<AULayer>().opacity = m_cur_alpha;

            // The strict > means a frame landing exactly on delay + duration samples u = 1 and
            // counts the pass on a later frame. Resetting the clock to 0 repeats the delay on
            // every pass: with loop_number 2, the first completion resets the clock and the second
            // finishes.
            if (m_current_time > m_delay + m_duration) {
                m_cur_loop++;
                if (m_loop_num >= 0 && m_cur_loop >= m_loop_num) {
                    m_is_finished = true;
                } else {
                    m_current_time = 0;
                }
            }

            if (m_is_finished == true) {
                // On the finishing frame, listeners receive StateStopped before StateUpdated.
                stop();
            }

            NotifyListeners(ScalarAnimationState.StateUpdated);
        }

        public void play() {
            m_is_finished = false;
            m_is_playing = true;
            m_current_time = 0;
            m_cur_loop = 0;

            //moves the tween to get cur values
            m_cur_pos = m_start_pos;
            m_cur_rotation = m_start_rotation;
            m_cur_scale = m_start_scale;
            m_cur_alpha = m_start_alpha;
            // update(0) takes the first sample at once when there is no delay, so listeners see
            // StateUpdated before StateStarted.
            update(0);

            NotifyListeners(ScalarAnimationState.StateStarted);
        }

        public void stop() {
            m_is_finished = true;
            m_is_playing = false;
            NotifyListeners(ScalarAnimationState.StateStopped);
        }

        public void pause() {
            // pause clears only playing and keeps the clock, so resume continues from the same
            // moment.
            m_is_playing = false;
            NotifyListeners(ScalarAnimationState.StatePaused);
        }
        public void resume() {
            // resume sets playing without touching finished or the clock.
            m_is_playing = true;
            NotifyListeners(ScalarAnimationState.StateResumed);
        }

        private static float EPSILON = 0.001f;
        /// <summary>
        /// Only position is compared, within a distance of 0.001.
        /// </summary>
        public bool at_start_position() {
            if (Vector3.Distance(m_cur_pos, m_start_pos) < EPSILON)
                return true;
            else
                return false;
        }
        public bool at_end_position() {
            if (Vector3.Distance(m_cur_pos, m_end_pos) < EPSILON)
                return true;
            else
                return false;
        }

        private void NotifyListeners(ScalarAnimationState s) {
            // The listener components are looked up again on each notification, so components
            // added or enabled later are picked up.
            MonoBehaviour[] behaviours = GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours) {
                if ((behaviour is AUScalarAnimationsListener) && behaviour.enabled) {
                    AUScalarAnimationsListener listener = (AUScalarAnimationsListener)behaviour;
                    switch (s) {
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

        private Vector3 m_init_pos = new Vector3(0, 0, 0);
        private Vector3 m_init_rotation = new Vector3(0, 0, 0);
        private Vector3 m_init_scale = new Vector3(0, 0, 0);
        private float m_init_alpha = 1.0f;

        // Use this for initialization
        void Awake() {

        }

        void Start() {
            if (m_delta_transform == true) {
                // Position and scale are captured in local space but rotation as world
                // eulerAngles, and Update writes them back the same way.
                m_init_pos = transform.localPosition;
                m_init_rotation = transform.eulerAngles;
                m_init_scale = transform.localScale;
                m_init_alpha = 1.0f;
            } else {
                m_init_pos = new Vector3(0, 0, 0);
                m_init_rotation = new Vector3(0, 0, 0);
                m_init_scale = new Vector3(0, 0, 0);
                m_init_alpha = 1.0f;
            }

            m_current_time = 0;
            m_cur_loop = 0;

            //moves the tween to get cur values
            m_cur_pos = m_start_pos;
            m_cur_rotation = m_start_rotation;
            m_cur_scale = m_start_scale;
            m_cur_alpha = m_start_alpha;

            if (m_play_default_at_begin == true) {
                play();
            }
        }

        // Update is called once per frame
        void Update() {
            // update returns at once when not playing, but the transform is still rewritten every
            // frame, so other changes to it are overwritten.
            update(Time.deltaTime);

            if (m_reset_default)
            {
                transform.localPosition = m_init_pos;
                transform.eulerAngles = m_init_rotation;
                transform.localScale = m_init_scale;
            }
            else
            {
                transform.localPosition = m_init_pos + m_cur_pos;
                transform.eulerAngles = m_init_rotation + m_cur_rotation;
                transform.localScale = m_init_scale + m_cur_scale;
            }
        }
    }
}
