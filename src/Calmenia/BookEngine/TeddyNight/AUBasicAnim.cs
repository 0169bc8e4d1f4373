using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// A timed animation driven by its owner's calls to Update; it starts after its delay and
	/// tells its listeners when it ends. Listeners are kept once each.
	/// </summary>
	public class AUBasicAnim
	{
		public delegate float EasingFunc(float t);

		protected float _timer;
		protected bool _isPlaying;
		private List<AUBasicAnimListener> _listeners = new List<AUBasicAnimListener>();

		public float duration;
		public float delay;
		public EasingFunc easingFunc = EaseNone;

		public static float EaseNone(float t)
		{
			return Mathf.Clamp01(t);
		}

		/// <summary>
		/// The lower half of a 0..2 smoothstep: starts slow and is still speeding up at 1.
		/// </summary>
		public static float EaseIn(float t)
		{
			return Mathf.SmoothStep(0, 2, Mathf.Clamp01(t) / 2.0f);
		}

		/// <summary>
		/// The upper half of a 0..2 smoothstep, less 1: starts fast and flattens at 1.
		/// </summary>
		public static float EaseOut(float t)
		{
			return Mathf.SmoothStep(0, 2, Mathf.Clamp01(t) / 2.0f + 0.5f) - 1;
		}

		public static float EaseInOut(float t)
		{
			return Mathf.SmoothStep(0, 1, Mathf.Clamp01(t));
		}

		public bool isPlaying
		{
			get { return _isPlaying; }
		}

		protected AUBasicAnimListener[] listeners
		{
			get { return _listeners.ToArray(); }
		}

		public virtual void Play(bool reset = true)
		{
			_isPlaying = true;
			if (reset) _timer = 0.0f;
		}

		public void AddListener(AUBasicAnimListener listener)
		{
			if (!_listeners.Contains(listener)) _listeners.Add(listener);
		}

		public void RemoveListener(AUBasicAnimListener listener)
		{
			_listeners.Remove(listener);
		}
	}

	/// <summary>
	/// Moves a float, or a Vector3 (the page transitions), from fromValue to toValue over the
	/// duration, handing each value to the targets.
	/// </summary>
	public class AUBasicAnim<T> : AUBasicAnim
	{
		public T fromValue;
		public T toValue;
		private List<Action<T>> _targets = new List<Action<T>>();

		public void AddTarget(Action<T> target)
		{
			_targets.Add(target);
		}

		/// <summary>
		/// The targets get the from value at once.
		/// </summary>
		public override void Play(bool reset = true)
		{
			base.Play(reset);
			SetTargets(fromValue);
		}

		public void Update()
		{
			if (!_isPlaying) return;
			_timer += Time.deltaTime;
			// The timer counts the delay too.
			if (_timer < delay) return;
			if (_timer - delay >= duration) {
				_timer = duration + delay;
				_isPlaying = false;
			}
			float t = easingFunc(duration > 0 ? (_timer - delay) / duration : 1.0f);
			if (typeof(T) == typeof(Vector3)) {
				SetTargets((T)(object)Vector3.Lerp((Vector3)(object)fromValue, (Vector3)(object)toValue, t));
			} else {
				SetTargets((T)(object)Mathf.Lerp((float)(object)fromValue, (float)(object)toValue, t));
			}
			if (!_isPlaying) {
				foreach (AUBasicAnimListener listener in listeners) listener.OnBasicAnimEnded(this);
			}
		}

		private void SetTargets(T value)
		{
			foreach (Action<T> target in _targets.ToArray()) target(value);
		}
	}
}
