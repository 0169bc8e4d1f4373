/*
 * Tweens offsets for position, rotation and scale, plus an alpha value, from start to end values
 * over a duration. Each pass follows a delay, is shaped by an easing curve and can be repeated.
 * Start records the transform's current pose as a base when m_delta_transform is set, and may call
 * play. Update advances the tween every frame, then writes base plus current offset to the
 * transform whether or not it is playing. Alpha is only computed and exposed, not applied here.
 * Each play, pause, resume, stop and update step is announced to enabled components on the same
 * object that implement AUScalarAnimationsListener.
 */
namespace Calmenia.BookEngine.Born {
  using UnityEngine;

  [RequireComponent(typeof(AULayer))]
  [RequireComponent(typeof(AUSprite))]
  [AddComponentMenu("Calmenia/AU Scalar Animations")]
  public class AUScalarAnimations : MonoBehaviour {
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

    public enum AnimationType
    {
      None = 0,
      Once,
      Loop,
      PingPongOnce,
      PingPongLoop,
    }

    public enum ScalarAnimationState
    {
      StateStarted = 0,
      StatePaused,
      StateStopped,
      StateResumed,
      StateUpdated
    }

    [SerializeField] float m_delay;
    [SerializeField] bool  m_play_default_at_begin;

    [SerializeField] EasingType m_easing_type;
    [SerializeField] float      m_duration   = 1.0f;
    /// <summary>
    /// A negative count repeats forever. Values 0 and 1 both stop after one pass, because the count
    /// is checked only once a pass completes.
    /// </summary>
    [SerializeField] int        m_loop_num   = 1;

    // Target start values, the value goes from start to end
    // CAUTION: start and end are intended Scale in current local space(relative to the center), rather than scale values.
    [SerializeField] Vector3 m_start_pos      = new Vector3(0, 0, 0);
    [SerializeField] Vector3 m_end_pos        = new Vector3(0, 0, 0);
    [SerializeField] Vector3 m_start_rotation = new Vector3(0, 0, 0);
    [SerializeField] Vector3 m_end_rotation   = new Vector3(0, 0, 0);
    [SerializeField] Vector3 m_start_scale    = new Vector3(0, 0, 0);
    [SerializeField] Vector3 m_end_scale      = new Vector3(0, 0, 0);
    [SerializeField] float   m_start_alpha    = 1f;
    [SerializeField] float   m_end_alpha      = 1f;

    // We ask the instance to use the state we given, as the real transform's starting state.
    [SerializeField] bool  m_delta_transform = true;
    /// <summary>
    /// Flips time before easing, so the tween runs from the end values back to the start values.
    /// </summary>
    [SerializeField] bool  m_reverse_direction;

    private int     m_cur_loop;
    /// <summary>
    /// Starts true, so a tween that never played reads as finished rather than paused.
    /// </summary>
    private bool    m_is_finished      = true;

    private Vector3 m_init_pos = new Vector3(0, 0, 0);
    private Vector3 m_init_rotation = new Vector3(0, 0, 0);
    private Vector3 m_init_scale = new Vector3(0, 0, 0);
    private float   m_init_alpha = 1.0f;

    private Vector3 m_cur_pos;
    private Vector3 m_cur_rotation;
    private Vector3 m_cur_scale;
    private float   m_cur_alpha;

    private bool    m_is_playing;
    /// <summary>
    /// Seconds since play or since the last loop restart, with the delay included.
    /// </summary>
    private float   m_current_time;

    /// <summary>
    /// Distance tolerance for the two position checks.
    /// </summary>
    private static float EPSILON = 0.001f;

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

    public int current_loop
    {
      get { return m_cur_loop; }
    }

    /// <summary>
    /// Setting true halts playback without sending a Stopped notification, and setting false alone
    /// does not resume playback.
    /// </summary>
    public bool finished
    {
      get { return m_is_finished; }
      set {
        m_is_finished = value;
        if ( m_is_finished ) {
          m_is_playing = false;
        }
      }
    }

    /// <summary>
    /// True when a started tween has neither finished nor is playing, which is the state pause
    /// leaves.
    /// </summary>
    public bool paused
    {
      get { return ! m_is_finished && ! m_is_playing; }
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

    // @param a: value of user time between 0.0f and 1.0f
    // @return value of change time between 0.0f and 1.0f
    float easing_function(EasingType type, float a)
    {
      // Input is not clamped. Most curves map 0 to 0 and 1 to 1.
      float retValue = a;
      switch ( type )
        {
        case EasingType.EaseLinear:
          retValue = a;
          break;
        case EasingType.EaseOutBounce:
          // Four parabolic arcs. The first reaches 1 at a = 4/11, since 121·(16/121)/16 = 1, and
          // the last ends at exactly 1 at a = 1, since 7.5625·(1/22)² + 0.984375 = 1.
          if ( a < (4 / 11f) ) {
            retValue = (121 * a * a) / 16f;
          }
          else if ( a < (8 / 11f) ) {
            retValue = a - (6 / 11f);
            retValue = 7.5625f * retValue * retValue + 0.75f;
          }
          else if ( a < (10 / 11f) ) {
            retValue = a - (9 / 11f);
            retValue = 7.5625f * retValue * retValue + 0.9375f;
          }
          else {
            retValue = a - (21 / 22f);
            retValue = 7.5625f * retValue * retValue + 0.984375f;
          }
          break;
        case EasingType.EaseInCubic:
          retValue = a*a*a;
          break;
        case EasingType.EaseOutCubic:
          retValue = 1+(a-1)*(a-1)*(a-1);
          break;
        case EasingType.EaseInQuadratic:
          retValue = a*a;
          break;
        case EasingType.EaseOutQuadratic:
          retValue = -a*(a-2);
          break;
        case EasingType.EaseInOutQuadratic:
          // Eases in over the first half and out over the second; a = 0.25 gives 0.125, and a =
          // 0.75 gives 0.875.
          retValue = a * 2;
          if ( retValue < 1 ) {
            retValue = 0.5f * retValue * retValue;
          }
          else{
            retValue --;
            retValue = -0.5f * ((retValue) * (retValue-2) - 1);
          }
          break;
        case EasingType.EaseInOutCubic:
          // For example, a = 0.25 gives 0.0625, and a = 0.75 gives 0.9375.
          retValue = a * 2;
          if ( retValue < 1 ) {
            retValue = 0.5f * retValue * retValue * retValue;
          }
          else {
            retValue -= 2;
            retValue = 0.5f * ( retValue * retValue * retValue + 2);
          }
          break;
        case EasingType.EaseInplaceBounce:
          // Three sine humps that are 0 at both ends, so the value swings out and returns to
          // start. The negative halves hold at start because Lerp clamps t to 0–1.
          retValue = Mathf.Sin( 6 * Mathf.PI * a );
          break;
        case EasingType.EaseCirc:
          // Circular ease-out that starts steep and flattens; a = 0.5 gives about 0.866.
          retValue = Mathf.Sqrt( 1 - ( (1 - a) * (1 - a) ) );
          break;
        case EasingType.EaseInOutCirc:
          retValue = a * 2;
          if ( retValue < 1 ) {
            retValue = 0.5f * ( 1 - Mathf.Sqrt( 1 - retValue * retValue ) );
          }
          else {
            retValue -= 2;
            retValue = 0.5f * ( 1 + Mathf.Sqrt( 1 - retValue * retValue ) );
          }
          break;
        }
      

      return retValue;
    }

    public void update(float dt)
    {
      if ( !m_is_playing ) {
        return;
      }

      m_current_time += dt;
      if ( m_current_time < m_delay ) {  // Not exceeding delay yet
        return;
      }

      // Progress after the delay, capped at 1. For example, delay 0.5 and duration 2 give a = 0.25
      // at 1.0 s.
      float a = Mathf.Min(1f, (m_current_time - m_delay) / m_duration);

      if ( m_reverse_direction ) {
        a = 1.0f - a;
      }

      a = easing_function(m_easing_type, a);

      m_cur_pos      = Vector3.Lerp(m_start_pos, m_end_pos, a);
      m_cur_rotation = Vector3.Lerp(m_start_rotation, m_end_rotation, a);
      m_cur_scale    = Vector3.Lerp(m_start_scale, m_end_scale, a);
      
      m_cur_alpha = Mathf.Lerp(m_start_alpha, m_end_alpha, a);

      // The values for a = 1 were already set above. Resetting to 0 discards any overshoot and
      // makes every loop wait through the delay again.
      if ( m_current_time - m_delay > m_duration ) {
        m_cur_loop++;

        if ( m_loop_num >= 0 && m_cur_loop >= m_loop_num ) {
          m_is_finished = true;
        } else {
          m_current_time = 0f;
        }
      }

      if ( m_is_finished ) {
        // On the final pass, listeners hear Stopped before the Updated for the same frame.
        stop();
      }

      NotifyListeners(ScalarAnimationState.StateUpdated);
    }

    public void play()
    {
      m_is_finished  = false;
      m_is_playing   = true;
      m_current_time = 0f;
      m_cur_loop     = 0;

      m_cur_pos      = m_start_pos;
      m_cur_rotation = m_start_rotation;
      m_cur_scale    = m_start_scale;
      m_cur_alpha    = m_start_alpha;

      // With no delay, this applies a = 0 at once and sends Updated before Started. With a delay,
      // it returns early and only Started is sent.
      update(0f);
      NotifyListeners(ScalarAnimationState.StateStarted);
    }

    public void stop()
    {
      m_is_finished = true;
      m_is_playing  = false;
      NotifyListeners(ScalarAnimationState.StateStopped);
    }

    public void pause()
    {
      m_is_playing = false;
      NotifyListeners(ScalarAnimationState.StatePaused);
    }

    public void resume()
    {
      // Continues from m_current_time and leaves m_is_finished unchanged.
      m_is_playing = true;
      NotifyListeners(ScalarAnimationState.StateResumed);
    }

    /// <summary>
    /// Compares position only; rotation, scale and alpha are ignored.
    /// </summary>
    public bool at_start_position() {
      if ( Vector3.Distance(m_cur_pos, m_start_pos) < EPSILON ) {
        return true;
      }
      return false;
    }

    public bool at_end_position() {
      if ( Vector3.Distance(m_cur_pos, m_end_pos) < EPSILON ) {
        return true;
      }
      return false;
    }

    void NotifyListeners(ScalarAnimationState s) {
      // The listeners are gathered afresh on each notification, so newly added or disabled
      // components take effect immediately.
      MonoBehaviour[] listeners = GetComponents<MonoBehaviour>();

      foreach ( MonoBehaviour c in listeners ) {
        if ( c is AUScalarAnimationsListener && c.enabled ) {
          AUScalarAnimationsListener l = c as AUScalarAnimationsListener;

          switch ( s )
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

    void Awake() {
    }

    void Start() {
      // The base pose is captured once. Rotation uses world Euler angles, while position and scale
      // are local. Scale offsets are added, so end_scale (1,1,1) on a unit-scale object ends at
      // (2,2,2).
      if ( m_delta_transform ) {
        m_init_pos      = transform.localPosition;
        m_init_rotation = transform.eulerAngles;
        m_init_scale    = transform.localScale;
        m_init_alpha    = 1.0f;
      } else {
        // Without delta the base is zero, so start and end values are the absolute pose, and a
        // zero scale offset means zero scale.
        m_init_pos      = new Vector3(0, 0, 0);
        m_init_rotation = new Vector3(0, 0, 0);
        m_init_scale    = new Vector3(0, 0, 0);
        m_init_alpha    = 1;
      }

      m_current_time = 0f;
      m_cur_loop     = 0;

      // Seeding the current values with the start values makes Update hold the start pose before
      // play is called.
      m_cur_pos      = m_start_pos;
      m_cur_rotation = m_start_rotation;
      m_cur_scale    = m_start_scale;
      m_cur_alpha    = m_start_alpha;

      if ( m_play_default_at_begin ) {
        play();
      }
    }

    // Update is called once per frame
    void Update() {
      // Runs every frame even when stopped or paused, so this component keeps overwriting the
      // transform with base plus current offset.
      update(Time.deltaTime);
      transform.localPosition = m_init_pos + m_cur_pos;
      transform.eulerAngles   = m_init_rotation + m_cur_rotation;
      transform.localScale    = m_init_scale + m_cur_scale;
    }
  }
}
