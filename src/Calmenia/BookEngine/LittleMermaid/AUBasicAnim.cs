/*
 * Animates a value of type T from fromValue to toValue over duration seconds, after a wait of
 * delay seconds, shaped by an easing function. Nothing advances it by itself: its owner calls
 * Play, then Update once per frame, which moves the timer by Time.deltaTime and passes the
 * interpolated value to every target. Only float, Vector2 and Vector3 are interpolated; other
 * types are logged on each frame. On the frame the run ends, the timer returns to 0 and each
 * listener is told.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	//----------------------------------------------------
	public class AUBasicAnim<T> : AUBasicAnim
	{
		//----- PUBLIC MEMBER VARIABLES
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

		//----- PRIVATE MEMBER VARIABLES
		private T _fromValue;
		private T _toValue;
		
		private List<Action<T>> _targets = new List<Action<T>>();
		
		//----- PUBLIC MEMBER FUNCTIONS
		public void AddTarget( Action<T> target )
		{
			_targets.Add( target );
		}
		
		public void RemoveTarget( Action<T> target )
		{
			_targets.Remove( target );
		}
		
		public void RemoveAllTargets()
		{
			_targets.Clear();
		}
		
		public override void Play( bool reset = true )
		{
			base.Play( reset );
			
			// Targets receive the start value at once, so they hold it through the delay.
			foreach( Action<T> target in _targets )
			{
				target( _fromValue );
			}
		}
		
		public void Update(  )
		{
			if( _isPlaying )
			{
				_timer += Time.deltaTime;
				
				// a bit of delay before starting the animation, can be helpful to sync animation properties
				if( _timer < delay )
				{
					return;
				}
				
				// Clamping puts progress at exactly 1 on the last frame, so targets end on
				// toValue: with duration 2 and delay 0.5, a timer of 2.7 becomes 2.5.
				if( (_timer - delay) >= duration )
				{
					_timer = duration + delay;
					_isPlaying = false;
				}
				
				// Progress runs 0..1; duration 0 counts as already finished, so progress is 1.
				float x = easingFunc( duration > 0.0f ? (_timer - delay) / duration : 1.0f );
				// T can't be interpolated directly, so each branch boxes through object to reach
				// the concrete type.
				if( typeof( T ) == typeof( float ) )
				{
					float fromValue = (float)(object)_fromValue;
					float toValue = (float)(object)_toValue;
					float value = Mathf.Lerp( fromValue, toValue, x );
					
					foreach( Action<T> target in _targets )
					{
						target( (T)(object)value );
					}
				}
				else if( typeof( T ) == typeof( Vector2 ) )
				{
					Vector2 fromValue = (Vector2)(object)_fromValue;
					Vector2 toValue = (Vector2)(object)_toValue;
					Vector2 value = Vector2.Lerp( fromValue, toValue, x );
					
					foreach( Action<T> target in _targets )
					{
						target( (T)(object)value );
					}
				}
				else if( typeof( T ) == typeof( Vector3 ) )
				{
					Vector3 fromValue = (Vector3)(object)_fromValue;
					Vector3 toValue = (Vector3)(object)_toValue;
					Vector3 value = Vector3.Lerp( fromValue, toValue, x );
					
					foreach( Action<T> target in _targets )
					{
						target( (T)(object)value );
					}
				}
				else
				{
					Debug.LogError( "AUBasicAnim doesn't support type " + typeof( T ).ToString() );
				}
				
				// Listeners hear of the end only after the targets got the final value.
				if( !_isPlaying )
				{
					this._timer = 0;
					foreach( AUBasicAnimListener listener in this.listeners )
					{
						listener.OnBasicAnimEnded( this );
					}
				}
			}
		}
	}

	//----------------------------------------------------
	public class AUBasicAnim : AUListenable<AUBasicAnimListener>
	{
		//-------- PUBLIC MEMBER VARIABLES
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}
		
		public float duration
		{
			get { return _duration; }
			set { _duration = value; }
		}
		
		public EasingFunc easingFunc
		{
			get { return _easingFunc; }
			set { _easingFunc = value; }
		}
		
		public bool isPlaying
		{
			get { return _isPlaying; }
		}
		
		public float delay
		{
			get { return _delay; }
			set { _delay = value; }
		}
		
		//-------- PRIVATE MEMBER VARIABLES
		private string _name;
		private float _duration;
		/// <summary>
		/// The default easing is linear, clamped to 0..1.
		/// </summary>
		private EasingFunc _easingFunc = new EasingFunc( EaseNone );
		
		protected float _timer = 0.0f;
		protected bool _isPlaying = false;
		private float _delay = 0.0f;

		//----- PUBLIC MEMBER FUNCTIONS
		public virtual void Play( bool reset = true )
		{
			// With reset false the timer keeps its count, so Play(false) after Stop resumes where
			// it left off.
			_isPlaying = true;
			
			if( reset )
			{
				_timer = 0;
			}
		}
		
		public void Stop()
		{
			// Stopping tells no listener.
			_isPlaying = false;
		}

		// Easing functions
		public delegate float EasingFunc( float t );
		
		public static float EaseNone( float t )
		{			
			if( t >= 1.0f ) { return 1.0f; }
			else if( t <= 0.0f ) { return 0.0f; }
			else { return t; }
		}
		
		/// <summary>
		/// Uses the first half of a 0..2 smooth step, so it starts slow: t 0.5 gives 0.3125.
		/// </summary>
		public static float EaseIn( float t )
		{
			if( t >= 1.0f ) { return 1.0f; }
			else if( t <= 0.0f ) { return 0.0f; }
			else { return Mathf.SmoothStep( 0.0f, 2.0f, (t/2.0f) ); }
		}
		
		/// <summary>
		/// Uses the second half of that step, shifted down by 1, so it starts fast: t 0.5 gives
		/// 0.6875.
		/// </summary>
		public static float EaseOut( float t )
		{
			if( t >= 1.0f ) { return 1.0f; }
			else if( t <= 0.0f ) { return 0.0f; }
			else { return Mathf.SmoothStep( 0.0f, 2.0f, (t/2.0f)+0.5f ) - 1.0f; }
		}
		
		public static float EaseInOut( float t )
		{
			if( t >= 1.0f ) { return 1.0f; }
			else if( t <= 0.0f ) { return 0.0f; }
			else { return Mathf.SmoothStep( 0.0f, 1.0f, t ); }
		}
	}
}
