/*
 * Tweens a float, Vector2 or Vector3 between two values over a duration and hands each step to
 * registered callbacks. The non-generic base holds the duration, timer, playing flag and easing
 * function, plus the easing curves; AUBasicAnim<T> adds the values, the callbacks and the
 * per-frame step. Nothing advances by itself: the owner calls Play and then Update every frame.
 * Once the timer reaches the duration, the final value is pushed and every listener gets
 * OnBasicAnimEnded.
 */
namespace Calmenia.BookEngine.Abc
{
  using UnityEngine;
  using System.Collections.Generic;

  public interface AUBasicAnimListener
  {
    void OnBasicAnimEnded(AUBasicAnim anim);
  }

  /// <summary>
  /// Only float, Vector2 and Vector3 are interpolated; any other T logs an error on each Update
  /// while playing.
  /// </summary>
  public class AUBasicAnim<T> : AUBasicAnim
  {
    // Start and end values of the animation
    private T _fromValue;
    public T fromValue
    {
      get { return _fromValue; }
      set { _fromValue = value; }
    }
    private T _toValue;
    public T toValue
    {
      get { return _toValue; }
      set { _toValue = value; }
    }

    // Any object with things to animate can register to this
    private List<System.Action<T>> _targets = new List<System.Action<T>>();

    // The constructor
    public AUBasicAnim()
    {
    }

    /// <summary>
    /// Duplicates are allowed and each copy is called; RemoveTarget drops only the first match.
    /// </summary>
    public void AddTarget(System.Action<T> target)
    {
      _targets.Add(target);
    }

    public void RemoveTarget(System.Action<T> target)
    {
      _targets.Remove(target);
    }

    public void RemoveAllTargets()
    {
      _targets.Clear();
    }

    /// <summary>
    /// Pushes fromValue to every target at once, so they show the start value before the first
    /// Update.
    /// </summary>
    public override void Play(bool reset = true)
    {
      base.Play(reset);
      foreach (System.Action<T> target in _targets)
      {
        target(_fromValue);
      }
    }

    /// <summary>
    /// Example: duration 0.5 with frames of 0.2 gives timers 0.2, 0.4, then 0.6 clamped to 0.5, so
    /// linear progress runs 0.4, 0.8, 1.0 and the last step lands on toValue. A duration of 0 ends
    /// on the first call at progress 1.
    /// </summary>
    public void Update()
    {
      if (_isPlaying)
      {
        _timer += Time.deltaTime;
        if (_timer >= duration)
        {
          _timer = duration;
          _isPlaying = false;  // Stop()
        }

        // Type Specific updates
        if (typeof(T) == typeof(float))
        {
          // Calculate current value t
          float fromFloat = (float)(object)_fromValue;
          float toFloat = (float)(object)_toValue;
          float t = fromFloat + (toFloat-fromFloat) * easingFunc(duration > 0.0f ? _timer/duration : 1.0f);

          // Set current value t
          foreach (System.Action<T> target in _targets)
          {
            // T only converts to and from a concrete type by way of object, hence the boxing
            // casts.
            target((T)(object)t);
          }
        }
        else if (typeof(T) == typeof(Vector2))
        {
          // Calculate current value t
          Vector2 fromVector2 = (Vector2)(object)_fromValue;
          Vector2 toVector2 = (Vector2)(object)_toValue;
          Vector2 t = fromVector2 + (toVector2-fromVector2) * easingFunc(duration > 0.0f ? _timer/duration : 1.0f);

          // Set current value t
          foreach (System.Action<T> target in _targets)
          {
            target((T)(object)t);
          }
        }
        else if (typeof(T) == typeof(Vector3))
        {
          // Calculate current value t
          Vector3 fromVector3 = (Vector3)(object)_fromValue;
          Vector3 toVector3 = (Vector3)(object)_toValue;
          Vector3 t = fromVector3 + (toVector3-fromVector3) * easingFunc(duration > 0.0f ? _timer/duration : 1.0f);

          // Set current value t
          foreach (System.Action<T> target in _targets)
          {
            target((T)(object)t);
          }
        }
        else
        {
          Debug.LogError("AUBasicAnim doesn't support type " + typeof(T).ToString());
        }

        // The timer is reset before listeners run, and listeners is a fresh array, so a listener
        // may restart animations or unregister itself during the callback.
        if (!_isPlaying)  // Hasn't set a new value
        {
          _timer = 0;
          foreach (AUBasicAnimListener listener in listeners)
          {
            listener.OnBasicAnimEnded(this);
          }
        }
      }
    }
  }

  public class AUBasicAnim : AUListenable<AUBasicAnimListener>
  {
    // Each BasicAnim will have name
    private string _name;
    public string name
    {
      get { return _name; }
      set { _name = value; }
    }

    // Duration of the animation
    private float _duration;
    public float duration
    {
      get { return _duration; }
      set { _duration = value; }
    }

    protected float _timer = 0;
    protected bool _isPlaying = false;
    public bool isPlaying
    {
      get { return _isPlaying;}
    }

    public delegate float EasingFunc(float t);
    /// <summary>
    /// Must map progress 0..1 to an interpolation factor; all four built-ins clamp input outside
    /// that range to 0 or 1.
    /// </summary>
    private EasingFunc _easingFunc = EaseNone;
    public EasingFunc easingFunc
    {
      get { return _easingFunc; }
      set { _easingFunc = value; }
    }

    /*
    The next value is calculated by
      fromValue + (toValue-fromValue) * easingFunc(timer/duration)
    */

    // Virtual methods to be implmented if necessary
    public virtual void Play(bool reset = true)
    {
      _isPlaying = true;
      if (reset)
      {
        _timer = 0;
      }
    }

    /// <summary>
    /// Halts without resetting the timer or notifying listeners.
    /// </summary>
    public void Stop()
    {
      _isPlaying = false;
    }

    // Easing Functions
    public static float EaseNone(float t)
    {
      if (t >= 1.0f)
      {
        return 1.0f;
      }
      else if (t <= 0.0f)
      {
        return 0.0f;
      }
      else
      {
        return t;
      }
    }

    /// <summary>
    /// Works out to 1.5t² − 0.5t³, a slow start: 0.3125 at t = 0.5.
    /// </summary>
    public static float EaseIn(float t)
    {
      if (t >= 1.0f)
      {
        return 1.0f;
      }
      else if (t <= 0.0f)
      {
        return 0.0f;
      }
      else
      {
        return Mathf.SmoothStep(0.0f, 2.0f, (t/2.0f));
      }
    }

    /// <summary>
    /// The upper half of the same 0-to-2 curve shifted down by 1, a fast start: 0.6875 at t = 0.5.
    /// </summary>
    public static float EaseOut(float t)
    {
      if (t >= 1.0f)
      {
        return 1.0f;
      }
      else if (t <= 0.0f)
      {
        return 0.0f;
      }
      else
      {
        return (Mathf.SmoothStep(0.0f, 2.0f, (t/2.0f+0.5f)) - 1.0f);
      }
    }

    /// <summary>
    /// Standard smoothstep 3t² − 2t³, giving 0.5 at t = 0.5.
    /// </summary>
    public static float EaseInOut(float t)
    {
      if (t >= 1.0f)
      {
        return 1.0f;
      }
      else if (t <= 0.0f)
      {
        return 0.0f;
      }
      else
      {
        return Mathf.SmoothStep(0.0f, 1.0f, t);
      }
    }
  }
}
