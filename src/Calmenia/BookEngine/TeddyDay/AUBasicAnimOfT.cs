using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class AUBasicAnim<T> : AUBasicAnim 
	{
		// Variables
		private T _fromValue;
		private T _toValue;

		// Lerp targets
		private List<Action<T>> _targets = new List<Action<T>>();

		// Public Generic Methods
		public T fromValue
		{
			get
			{
				return _fromValue;
			}
			set
			{
				_fromValue = value;
			}
		}
		
		public T toValue
		{
			get
			{
				return _toValue;
			}
			set
			{
				_toValue = value;
			}
		}
		
		public void AddTarget(Action<T> target)
		{
			_targets.Add(target);
		}

		public void RemoveTarget(Action<T> target)
		{
			_targets.Remove(target);
		}

		public void RemoveAllTargets()
		{
			_targets.Clear();
		}

		/// <summary>
		/// Targets receive the from value at once, before the first Update, so nothing shows a
		/// stale value during the delay.
		/// </summary>
		public override void Play(bool reset = true)
		{
			base.Play(reset);

			foreach (Action<T> target in _targets)
			{
				target(_fromValue);
			}
		}

		/// <summary>
		/// Must be called every frame by the owner; the class is not a MonoBehaviour, so Unity
		/// never calls it.
		/// </summary>
		public void Update()
		{
			if (_isPlaying == true)
			{
				// Increment the timer with deltaTime since the last
				// animation update
				_timer += Time.deltaTime;

				// Wait until the delay has passed
				if (_timer < delay) return;

				// Check if the animation has reached the duration
				if ((_timer - delay) >= duration)
				{
					// Set the timer to the duration
					_timer = duration + delay;

					// Animation complete
					_isPlaying = false;
				}

				// Calculate the current lerp value using the easing function
                float t = easingFunc(duration > 0.0f ? (_timer - delay) / duration : 1.0f);
				
				// Check if T is a float
				if (typeof(T) == typeof(float))
				{
					// Cast the _fromValue & _toValue to floats
					float fromFloat = (float)(object)_fromValue;
					float toFloat = (float)(object)_toValue;
					
					// Lerp
					float lerpFloat = Mathf.Lerp(fromFloat, toFloat, t);
					
					// Update all the targets
					foreach (Action<T> target in _targets )
					{
						target((T)(object)lerpFloat);
					}
				}
				else if (typeof(T) == typeof(Vector2))
				{
					// Cast the _fromValue & _toValue to Vector2s
					Vector2 fromVector2 = (Vector2)(object)_fromValue;
					Vector2 toVector2 = (Vector2)((object)_toValue);
					
					// Lerp
					Vector2 lerpVector2 = Vector2.Lerp(fromVector2, toVector2, t);
					
					// Update all the targets
					foreach (Action<T> target in _targets )
					{
						target((T)(object)lerpVector2);
					}
				}
				else if (typeof(T) == typeof(Vector3))
				{
					// Cast the _fromValue & _toValue to Vector3s
					Vector3 fromVector3 = (Vector3)(object)_fromValue;
					Vector3 toVector3 = (Vector3)(object)_toValue;
					
					// Lerp
					Vector3 lerpVector3 = Vector3.Lerp(fromVector3, toVector3, t);
					
					// Update all the targets
					foreach (Action<T> target in _targets )
					{
						target((T)(object)lerpVector3);
					}
				}
				else
				{
					Debug.LogError("AUBasicAnim doesn't support type " + typeof(T));
				}

				// Check if the animation is complete
				if (_isPlaying == false)
				{
					// Clear the timer
					_timer = 0.0f;
					
					// Inform all the listeners
					foreach( AUBasicAnimListener listener in listeners)
					{
						listener.OnBasicAnimEnded(this);
					}
				}
			}
		}
	}
}
