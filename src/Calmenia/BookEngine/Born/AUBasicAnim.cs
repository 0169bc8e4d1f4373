using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born {
	/// <summary>
	/// Base class for all AUBasicAnim objects.
	/// </summary>
	public class AUBasicAnim : AUListenable<AUBasicAnimListener>
	{
		/// <summary>
		/// Maps normalized time in [0,1] to eased progress; the built-in ones clamp to 0 and 1
		/// outside that range.
		/// </summary>
		public delegate float EasingFunc(float t);

		private string		_name;
		private float		_duration;
		/// <summary>
		/// Defaults to linear so an animation with no easing set still moves.
		/// </summary>
		private EasingFunc	_easingFunc = EaseNone;
		
		/// <summary>
		/// Counts seconds since Play, including the delay period.
		/// </summary>
		protected float		_timer;
		protected bool		_isPlaying;

		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Easing function to use for animating.
		/// Looks in the AUBasicAnim class for some generic easing functions, or you can create your own.
		/// </summary>
		public EasingFunc easingFunc
		{
			get { return _easingFunc; }
			set { _easingFunc = value; }
		}

		/// <summary>
		/// Duration of the animation. (unit is second)
		/// </summary>
		public float duration
		{
			get { return _duration; }
			set { _duration = value; }
		}

		/// <summary>
		/// Determines if the animation is playing or not.
		/// </summary>
		public bool isPlaying
		{
			get { return _isPlaying; }
		}

		private float _delay;

		/// <summary>
		/// Delay before animation begins. (unit is second)
		/// </summary>
		public float delay
		{
			get { return _delay; }
			set { _delay = value; }
		}

		/// <summary>
		/// EaseNone easing function. Can be used to avoid easing.
		/// </summary>
		/// <param name="t">Normalized time.</param>
		public static float EaseNone(float t)
		{
			if(t >= 1.0f) return 1.0f;
			if(t <= 0.0f) return 0.0f;
			return t;
		}

		/// <summary>
		/// Ease-in easing function.
		/// </summary>
		/// <param name="t">Normalized time.</param>
		public static float EaseIn(float t)
		{
			if(t >= 1.0f) return 1.0f;
			if(t <= 0.0f) return 0.0f;
			// SmoothStep over 0..2 sampled on the first half gives a curve that starts slow and
			// reaches exactly 1 at t=1.
			return Mathf.SmoothStep(0.0f, 2.0f, t*0.5f);
		}

		/// <summary>
		/// Ease-out easing function.
		/// </summary>
		/// <param name="t">Normalized time.</param>
		public static float EaseOut(float t)
		{
			if(t >= 1.0f) return 1.0f;
			if(t <= 0.0f) return 0.0f;
			// Samples the second half of the 0..2 curve and shifts it down by 1, so it starts fast
			// and ends at 1.
			return Mathf.SmoothStep(0.0f, 2.0f, t*0.5f+0.5f) - 1.0f;
		}

		/// <summary>
		/// Ease-in-out easing function.
		/// </summary>
		/// <param name="t">Normalized time.</param>
		public static float EaseInOut(float t)
		{
			if(t >= 1.0f) return 1.0f;
			if(t <= 0.0f) return 0.0f;
			return Mathf.SmoothStep(0.0f, 1.0f, t);
		}

		/// <summary>
		/// Plays the animation with reset option, set this parameter to false to keep playing the animation if it's already playing.
		/// </summary>
		/// <param name="reset">If set to <c>true</c> reset.</param>
		public virtual void Play(bool reset=true)
		{
			// With reset false a running animation keeps its elapsed time and only the playing
			// flag is set again.
			_isPlaying = true;

			// reset the timer
			if(reset == true)
			{
				_timer = 0.0f;
			}
		}

		/// <summary>
		/// Stop the animation. The target property value stops changing then.
		/// </summary>
		public void Stop()
		{
			_isPlaying = false;
		}
	}

	/// <summary>
	/// AUBasicAnim sub-class for animating different value types. T can be float, Vector2 or Vector3.
	/// Every objects in Calmenia can be animated because AUBasicAnim simply animate a value every frame,
	/// which can used for adjusting position, rotation, scale, color, frame, visibility, etc.
	/// </summary>
	public class AUBasicAnim<T> : AUBasicAnim
	{
		// about value
		private T			_fromValue;
		private T			_toValue;

		// about targets
		private List<Action<T>> _targets = new List<Action<T>>();

		public T fromValue
		{
			get { return _fromValue; }
			set { _fromValue = value; }
		}

		public T toValue
		{
			get { return _toValue; }
			set { _toValue = value; }
		}

		/// <summary>
		/// Add a value receiver the anim object. The value will be automatically sent to all targets during the animation.
		/// </summary>
		/// <param name="target">An action, typically a property, that can receive a T typed value.</param>
		public void AddTarget(Action<T> target)
		{
			_targets.Add(target);
		}

		/// <summary>
		/// Remove receiver from the anim object.
		/// </summary>
		/// <param name="target">An action, typically a property, that can receive a T typed value.</param>
		public void RemoveTarget(Action<T> target)
		{
			_targets.Remove(target);
		}

		/// <summary>
		/// Remove all receivers.
		/// </summary>
		public void RemoveAllTargets()
		{
			_targets.Clear();
		}

		/// <summary>
		/// Plays the animation with reset option and sends the start value to all targets.
		/// </summary>
		/// <param name="reset">If set to <c>true</c> reset.</param>
		public override void Play(bool reset=true)
		{
			// Base runs first so the timer is reset before targets receive the start value.
			base.Play(reset);

			foreach(var target in _targets)
			{
				// Pushes fromValue at once so targets do not show a stale value during the delay.
				target(_fromValue);
			}
		}

		/// <summary>
		/// Must be called every frame by the owner; this class is not a MonoBehaviour and gets no
		/// Unity callbacks.
		/// </summary>
		public void Update()
		{
			if(_isPlaying)
			{
				// advance the timer
				_timer += Time.deltaTime;

				// While still inside the delay nothing is sent to the targets.
				if(_timer < delay) return;

				// Clamps the timer to the exact end so the last value sent is toValue even when a
				// frame overshoots.
				if(_timer - delay >= duration)
				{
					_timer   = duration+delay;
					_isPlaying = false;
				}

				// With duration 0 the normalized time is taken as 1 so the end value is sent.
				var t = easingFunc(duration > 0.0f ? (_timer-delay) / duration : 1.0f);

				// Runtime type checks choose the matching Lerp; the casts through object are
				// needed because T is unconstrained.
				if(typeof(T) == typeof(float))
				{
					var from   = (float)(object)_fromValue;
					var to     = (float)(object)_toValue;
					var result = Mathf.Lerp(from, to, t);
					foreach(var target in _targets)
					{
						target((T)(object)result);
					}
				}
				else if(typeof(T) == typeof(Vector2))
				{
					var from   = (Vector2)(object)_fromValue;
					var to     = (Vector2)(object)_toValue;
					var result = Vector2.Lerp(from, to, t);
					foreach(var target in _targets)
					{
						target((T)(object)result);
					}
				}
				else if(typeof(T) == typeof(Vector3))
				{
					var from   = (Vector3)(object)_fromValue;
					var to     = (Vector3)(object)_toValue;
					var result = Vector3.Lerp(from, to, t);
					foreach(var target in _targets)
					{
						target((T)(object)result);
					}
				}
				else
				{
					// Any other T logs every frame but still finishes and notifies listeners.
					Debug.LogError("AUBasicAnim doesn't support type "+typeof(T));
				}

				// already finished? send notification
				if(_isPlaying == false)
				{
					// Resets the timer so Play(false) after the end starts from the beginning.
					_timer = 0;
					// Takes a copy so listeners can add or remove listeners while being notified.
					foreach(var listener in listeners)
					{
						listener.OnBasicAnimEnded(this);
					}
				}
			}
		}
	}
}
