/*
 * Tweens a float, Vector2 or Vector3 from fromValue to toValue over duration seconds after an
 * optional delay, and passes each eased value to the registered callbacks. The non-generic base
 * holds timing, easing and play state. The generic subclass holds the values and targets and does
 * the per-frame work in Update, which moves forward only when its owner calls it and uses
 * Time.deltaTime. Play sends fromValue to the targets at once, and when a run ends the
 * AUListenable listeners get OnBasicAnimEnded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes {

public class AUBasicAnim<T> : AUBasicAnim {
    T _fromValue;
    T _toValue;
    
    /// <summary>
    /// Callbacks that receive each interpolated value. Duplicates are allowed and each copy is
    /// called, while RemoveTarget drops only the first match.
    /// </summary>
    List<Action<T>> _targets = new List<Action<T>>();
    
    public T fromValue {
        get { return _fromValue; }
        set { _fromValue = value; }
    }
    
    public T toValue {
        get { return _toValue; }
        set { _toValue = value; }
    }
    
    public void AddTarget(Action<T> target) {
        _targets.Add(target);
    }
    
    public void RemoveTarget(Action<T> target) {
        _targets.Remove(target);
    }
    
    public void RemoveAllTargets() {
        _targets.Clear();
    }
    
    /// <summary>
    /// Targets get fromValue right away so they show the start state during the delay, since Update
    /// sends nothing until the delay has passed.
    /// </summary>
    public override void Play (bool reset = true) {
        base.Play(reset);
        
        foreach (Action<T> action in _targets) {
            action((T)(object)_fromValue);
        }
    }
    
    public void Update () {
        if (_isPlaying) {
            _timer += Time.deltaTime;
        
            if (_timer < delay) {
                return;
            }
        
            // Clamping at the end makes progress exactly 1. For example, with delay 0.5, duration
            // 2 and timer 2.7, the timer becomes 2.5, so p = (2.5-0.5)/2 = 1 and the targets land
            // on toValue.
            if (_timer-delay >= duration) {
                _timer = duration+delay;
                _isPlaying = false;
            }

            // With duration 0 the division is skipped and progress is 1, so a finished zero-length
            // animation reports toValue.
            float p = easingFunc(duration > 0 ? (_timer-delay)/duration : 1f);

            if (typeof(T) == typeof(float)) {
                float f = (float)(object)_fromValue;
                float t = (float)(object)_toValue;
                float v = Mathf.Lerp(f, t, p);

                foreach (Action<T> action in _targets) {
                    action((T)(object)v);
                }
            } else if (typeof(T) == typeof(Vector2)) {
                Vector2 f = (Vector2)(object)_fromValue;
                Vector2 t = (Vector2)(object)_toValue;
                Vector2 v = Vector2.Lerp(f, t, p);

                foreach (Action<T> action in _targets) {
                    action((T)(object)v);
                }
            } else if (typeof(T) == typeof(Vector3)) {
                Vector3 f = (Vector3)(object)_fromValue;
                Vector3 t = (Vector3)(object)_toValue;
                Vector3 v = Vector3.Lerp(f, t, p);

                foreach (Action<T> action in _targets) {
                    action((T)(object)v);
                }
            } else {
                // With an unsupported type this logs on every frame, but the run still times out
                // and notifies listeners.
                Debug.LogError("AUBasicAnim doesn't support type "+typeof(T).ToString());
            }

            // The timer is reset only after the final value is sent, so a later Play(false) starts
            // from zero instead of staying at the end.
            if (!_isPlaying) {
                _timer = 0;
                foreach (AUBasicAnimListener listener in listeners) {
                    listener.OnBasicAnimEnded(this);
                }
            }
        }
    }
}

public class AUBasicAnim : AUListenable<AUBasicAnimListener> {
    /// <summary>
    /// Maps progress from 0 to 1 onto eased progress. Each built-in easing returns exactly 0 and 1
    /// at and beyond the ends.
    /// </summary>
    public delegate float EasingFunc(float t);

    string _name;
    float _duration;
    protected float _timer;
    protected bool _isPlaying;
    
    float _delay;

    EasingFunc _easingFunc = EaseNone;

    public AUBasicAnim() {
       
    }

    public static float EaseNone(float t) {
        if (t >= 1.0f) return 1.0f;
        if (t <= 0.0f) return 0.0f;
        return t;
    }

    /// <summary>
    /// Gives a slow start by using the first half of a SmoothStep curve that runs from 0 to 2. For
    /// example, t = 0.5 gives 0.3125.
    /// </summary>
    public static float EaseIn(float t) {
        if (t >= 1.0f) return 1.0f;
        if (t <= 0.0f) return 0.0f;
        return Mathf.SmoothStep(0f, 2f, t/2f);
    }

    /// <summary>
    /// Gives a fast start by using the second half of the same curve, shifted down by 1. For
    /// example, t = 0.5 gives 0.6875.
    /// </summary>
    public static float EaseOut(float t) {
        if (t >= 1.0f) return 1.0f;
        if (t <= 0.0f) return 0.0f;
        return Mathf.SmoothStep(0f, 2f, t/2f + 0.5f) - 1f;
    }

    public static float EaseInOut(float t) {
        if (t >= 1.0f) return 1.0f;
        if (t <= 0.0f) return 0.0f;
        return Mathf.SmoothStep(0f, 1f, t);
    }

    public string name {
        get { return _name; }
        set { _name = value; }
    }

    public float duration {
        get { return _duration; }
        set { _duration = value; }
    }

    public EasingFunc easingFunc {
        get { return _easingFunc; }
        set { _easingFunc = value; }
    }

    public bool isPlaying {
        get { return _isPlaying; }
    }
    
    public float delay {
        get { return _delay; }
        set { _delay = value; }
    }

    /// <summary>
    /// With reset false, _timer is kept, so after Stop the run resumes where it paused.
    /// </summary>
    virtual public void Play(bool reset = true) {
        _isPlaying = true;
        if (reset) _timer = 0;
    }

    /// <summary>
    /// Freezes at the current value without resetting the timer or notifying listeners.
    /// </summary>
    public void Stop() {
        _isPlaying = false;
    }
}

}
