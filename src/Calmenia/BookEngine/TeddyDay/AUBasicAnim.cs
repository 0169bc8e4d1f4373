/*
 * Base animation state: a name, duration, start delay, timer, playing flag and an easing curve
 * that maps progress clamped to [0,1]. Play and Stop only set the flag and the timer. Nothing here
 * advances _timer; it and _isPlaying are protected so derived classes can use them.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class AUBasicAnim : AUListenable<AUBasicAnimListener>
	{
		// Delegates
		public delegate float EasingFunc(float t);
		
		// Variables
		private string _name;
		private float _duration;
		protected float _timer;
		protected bool _isPlaying;
		private float _delay;
		private EasingFunc _easingFunc = EaseNone;

		#region Public Methods
		// Public Static Methods
		public static float EaseNone(float t)
		{
			if (t >= 1.0f) return 1.0f;
			if (t <= 0.0f) return 0.0f;

			return t;
		}

		public static float EaseIn(float t)
		{
			if (t >= 1.0f) return 1.0f;
			if (t <= 0.0f) return 0.0f;

			// The first half of a 0-to-2 smoothstep gives a slow start: t = 0.5 maps to 0.3125,
			// and t = 1 maps to 1.
			return Mathf.SmoothStep(0, 2, (t / 2.0f));	
		}

		public static float EaseOut(float t)
		{
			if (t >= 1.0f) return 1.0f;
			if (t <= 0.0f) return 0.0f;
			
			// The second half of that curve, shifted down by 1, gives a fast start: t = 0.5 maps
			// to 0.6875.
			return (Mathf.SmoothStep(0, 2, ((t / 2.0f) + 0.5f)) - 1);	
		}

		public static float EaseInOut(float t)
		{
			if (t >= 1.0f) return 1.0f;
			if (t <= 0.0f) return 0.0f;

			return Mathf.SmoothStep(0, 1, t);
		}

		// Public Methods
		public virtual void Play(bool reset = true)
		{
			// Flag animation as playing
			_isPlaying = true;

			// With reset false the timer keeps its value, so playback resumes where it stopped.
			if (reset == true)
			{
				// Reset the timer
				_timer = 0.0f;
			}
		}

		public void Stop()
		{
			_isPlaying = false;
		}
     
		public string name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public float duration
		{
			get
			{
				return _duration;
			}
			set
			{
				_duration = value;
			}
		}

		public EasingFunc easingFunc
		{
			get
			{
				return _easingFunc;
			}
			set
			{
				_easingFunc = value;
			}
		}

		public bool isPlaying
		{
			get
			{
				return _isPlaying;
			}
		}

		public float delay
		{
			get
			{
				return _delay;
			}
			set
			{
				_delay = value;
			}
		}
		#endregion
	}
}
