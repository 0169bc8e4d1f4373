/*
 * Provides serializable listener lists, a frame-driven tween that eases a float, Vector2 or
 * Vector3 between two values, and a component that sets up a TextMesh at startup. Listeners are
 * stored as UnityEngine.Object and cast back to the listener type T when read, so T is normally an
 * interface that Unity objects implement. AUBasicAnim<T> uses that list to call OnBasicAnimEnded
 * when a run finishes. The tween has no clock of its own: the owner calls Play, then calls Update
 * each frame until isPlaying turns false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.QuickBook
{
	//--------------------------------------
	// MARK: - Listenable -
	//--------------------------------------
	public class AUListenable<T>
	{
		/// <summary>
		/// Each read casts an entry through object to T, which throws InvalidCastException if a
		/// stored object does not implement T.
		/// </summary>
		[SerializeField]
		private List<UnityEngine.Object> _listeners = new List<UnityEngine.Object>();
		
		public AUListenable ()
		{
			
		}

		public T[] listeners
		{
			get {
				// A fresh array is built on every read, so listeners may be added or removed while
				// a caller loops over it.
				T[] listeners = new T[_listeners.Count];
				for( int i = 0; i < _listeners.Count; i++ )
				{
					listeners[i] = (T)(object)_listeners[i];
				}
				return listeners;
			}
		}
		
		public int listenerCount
		{
			get{ return _listeners.Count; }
		}
		
		public void AddListener( T listener )
		{
			// Null and anything that is not a UnityEngine.Object are ignored, since the list holds
			// only Unity objects.
			if( !(listener is UnityEngine.Object ) )
				return;
			
			UnityEngine.Object thisListener = (UnityEngine.Object)(object)listener;
			if( !_listeners.Contains( thisListener ) )
			{
				_listeners.Add( thisListener );
			}
		}

		public void RemoveListener( T listener )
		{
			if( !(listener is UnityEngine.Object ) )
				return;
			
			UnityEngine.Object thisListener = (UnityEngine.Object)(object)listener;
			_listeners.Remove( thisListener );
		}
		
		public T GetListenerAt( int index )
		{
			// An out-of-range index logs an error and returns default(T), which is null for
			// interface or class types.
			if( index < 0 || index >= _listeners.Count )
			{
				Debug.LogError("Try to access a listener with an out-of-range index");
				return default(T);
			}

			return (T)(object)_listeners[ index ];
		}
	}
	
	public class AUListenableMonoBehaviour<T> : MonoBehaviour
	{
		[SerializeField]
		private List<UnityEngine.Object> _listeners = new List<UnityEngine.Object>();

		public T[] listeners
		{
			get {
				T[] listeners = new T[_listeners.Count];
				for( int i = 0; i < _listeners.Count; i++ )
				{
					listeners[i] = (T)(object)_listeners[i];
				}
				return listeners;
			}
		}

		public int listenerCount
		{
			get{ return _listeners.Count; }
		}
		
		public void AddListener( T listener )
		{
			if( !(listener is UnityEngine.Object ) )
				return;

			UnityEngine.Object thisListener = (UnityEngine.Object)(object)listener;
			if( !_listeners.Contains( thisListener ) )
			{
				_listeners.Add( thisListener );
			}
		}
		
		public void RemoveListener( T listener )
		{
			if( !(listener is UnityEngine.Object ) )
				return;
			
			UnityEngine.Object thisListener = (UnityEngine.Object)(object)listener;
			_listeners.Remove( thisListener );
		}
		
		public T GetListenerAt( int index )
		{
			if( index < 0 || index >= _listeners.Count )
			{
				Debug.LogError("Try to access a listener with an out-of-range index");
				return default(T);
			}
			
			return (T)(object)_listeners[ index ];
		}
	}

	//--------------------------------------
	// MARK: - Animation -
	//--------------------------------------
	public class AUBasicAnim : AUListenable< AUBasicAnimListener >
	{
		/// <summary>
		/// Maps normalized progress to eased progress; each built-in curve clamps its input to 0..1
		/// first.
		/// </summary>
		public delegate float EasingFunc( float t );

		private string			_name;
		private float			_duration;
		protected float			_timer;
		protected bool			_isPlaying = false;
		private float			_delay = 0;
		private EasingFunc		_easingFunc = EaseNone;

		public AUBasicAnim ()
		{
		}

		public static float EaseNone( float t )
		{
			if( t >= 1.0f )
				return 1.0f;
			if( t <= 0.0f )
				return 0.0f;
			return t;
		}

		public static float EaseIn( float t )
		{
			if( t >= 1.0f )
				return 1.0f;
			if( t <= 0.0f )
				return 0.0f;
			// Uses the first half of a 0-to-2 SmoothStep, giving a slow start and full speed at
			// the end; t = 0.5 gives SmoothStep(0, 2, 0.25) = 0.3125.
			return Mathf.SmoothStep( 0, 2.0f, t/2.0f );
		}
		
		public static float EaseOut( float t )
		{
			if( t >= 1.0f )
				return 1.0f;
			if( t <= 0.0f )
				return 0.0f;
			// Uses the second half of the same curve, shifted down by 1, giving a fast start and a
			// slow finish; t = 0.5 gives 1.6875 - 1 = 0.6875.
			return Mathf.SmoothStep( 0, 2.0f, t/2.0f + 0.5f ) - 1;
		}
		
		public static float EaseInOut( float t )
		{
			if( t >= 1.0f )
				return 1.0f;
			if( t <= 0.0f )
				return 0.0f;
			return Mathf.SmoothStep( 0, 1, t );
		}
		
		// MARK: - Public Properties -
		public string name
		{
			get{ return _name; }	
			set{ _name = value; }
		}
		
		public float duration
		{
			get{ return _duration; }
			set{ _duration = value; }
		}
		
		public EasingFunc easingFunc
		{
			set{ _easingFunc = value; }
			get{ return _easingFunc; }
		}
		
		public bool isPlaying
		{
			get{ return _isPlaying; }
		}
		
		public float delay
		{
			set { _delay = value; }
			get{ return _delay; }
		}
		
		// MARK: - Public Methods -
		public virtual void Play( bool reset = true )
		{
			// With reset false the timer is kept, so a run halted by Stop resumes where it left
			// off.
			_isPlaying = true;
			if( reset )
				_timer = 0;
		}
		
		public void Stop()
		{
			_isPlaying = false;
		}
	}

	public class AUBasicAnim<T> : AUBasicAnim
	{		
		private T			_fromValue;
		private T			_toValue;
		
		private List< Action<T> > _targets = new List< Action<T> >();

		public AUBasicAnim()
		{
		}
		
		public T fromValue
		{
			get{ return _fromValue; }
			set{ _fromValue = value; }
		}
		
		public T toValue
		{
			get{ return _toValue; }
			set{ _toValue = value; }
		}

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
		
		//-----------------------------------------------
		// MARK: - Public Methods -
		//-----------------------------------------------
		public override void Play(bool reset = true)
		{
			base.Play(reset);
			
			foreach( Action<T> target in _targets )
			{
				// Targets get fromValue at once, even while the delay is still running.
				target( _fromValue );
			}
		}
		
		/// <summary>
		/// This class is not a MonoBehaviour, so Unity never calls this; the owner must call it
		/// each frame.
		/// </summary>
		public void Update()
		{
			if( _isPlaying )
			{
				_timer += Time.deltaTime;
				
				if( _timer < delay )
					return;
				
				// Clamping makes the last frame land exactly on progress 1, and clearing isPlaying
				// lets the end branch below run in this same frame.
				if( _timer - delay >= duration )
				{
					_timer = duration + delay;
					_isPlaying = false;
				}
				// Progress excludes the delay: delay 0.5, duration 2 and timer 1.5 give (1.5 -
				// 0.5) / 2 = 0.5 before easing, and a zero duration jumps straight to 1.
				float t = easingFunc( duration > 0 ? (_timer - delay)/duration : 1.0f );
				
				// Update targets
				if( typeof(T) == typeof(float) )
				{
					float from = (float)(object)_fromValue;
					float to = (float)(object)_toValue;
					float lerpedValue = Mathf.Lerp( from, to, t );
					foreach( Action<T> target in _targets )
					{
						target( (T)(object)lerpedValue );
					}
				}
				else if( typeof(T) == typeof(Vector2) )
				{
					Vector2 from = (Vector2)(object)_fromValue;
					Vector2 to = (Vector2)(object)_toValue;
					Vector2 lerpedValue = Vector2.Lerp( from, to, t );
					foreach( Action<T> target in _targets )
					{
						target( (T)(object)lerpedValue );
					}
				}
				else if( typeof(T) == typeof(Vector3) )
				{
					Vector3 from = (Vector3)(object)_fromValue;
					Vector3 to = (Vector3)(object)_toValue;
					Vector3 lerpedValue = Vector3.Lerp( from, to, t );
					foreach( Action<T> target in _targets )
					{
						target( (T)(object)lerpedValue );
					}
				}
				else
				{
					Debug.LogError( "AUBasicAnim doesn't support type " + typeof(T).ToString() );
				}
				
				if( !_isPlaying )
				{
					// The timer is zeroed before listeners run, so a listener that calls
					// Play(false) still starts from the beginning.
					_timer = 0;
					foreach( AUBasicAnimListener listener in listeners )
					{
						listener.OnBasicAnimEnded( this );
					}
				}
			}
		}
	}
	
	
	//--------------------------------------
	// MARK: - Static Text -
	//--------------------------------------
	public class AUStaticText : MonoBehaviour 
	{
		public string m_text;
		public Font m_font;
		public float m_font_pt_size;
		public Color m_color;
		public Vector3 m_position;
		private TextMesh m_text_mesh;
	
		// Use this for initialization
		void Awake () 
		{
			// Requires a TextMesh and a MeshRenderer on this GameObject and a parent Transform.
			m_text_mesh = GetComponent<TextMesh>();
			m_text_mesh.font = m_font;
			m_text_mesh.text = m_text;
			m_text_mesh.fontSize = (int)m_font_pt_size;
			m_text_mesh.GetComponent<MeshRenderer>().material = m_font.material;
			this.renderer.material.color = new Color(m_color.r, m_color.g, m_color.b, 1);
			// x and y are used as world coordinates, while z is an offset from the parent's z.
			this.transform.position = new Vector3(m_position.x, m_position.y, this.transform.parent.position.z + m_position.z);
		}
		
		// Update is called once per frame
		void Update () 
		{	
			
		}
	}
}
