/*
 * The same duplicate-free listener registry as the plain serializable class, but built as a
 * MonoBehaviour. A component can therefore own listeners directly, with the list serialized as
 * Unity objects and cast to T when read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{	
	//----------------------------------------------------
	public class AUListenableMonoBehaviour<T> : MonoBehaviour
	{
		//-------- PUBLIC MEMBER VARIABLES
		[SerializeField] private List<UnityEngine.Object> _listeners = new List<UnityEngine.Object>();
		public T[] listeners
		{
			get 
			{
				// Reading listeners allocates a new array on every call. This keeps iteration
				// unaffected by later adds or removes.
				T[] a = new T[_listeners.Count];
				for( int _i=0; _i<_listeners.Count; _i++ )
				{
					a[_i] = (T)(object)_listeners[_i];
				}
				return a; 
			}
		}
		
		public int listenerCount
		{
			get { return _listeners.Count; }
		}
		
		//-------- PUBLIC MEMBER FUNCTIONS
		public void AddListener( T listener )
		{
			// Only Unity objects fit the serialized list, so any other listener is ignored without
			// an error.
			if( !(listener is UnityEngine.Object) )
			{
				return;
			}
			
			UnityEngine.Object uObjectListener = (UnityEngine.Object)(object)listener;
			// The Contains check keeps each listener to one entry.
			if( !_listeners.Contains( uObjectListener ) )
			{
				_listeners.Add( uObjectListener );
			}
		}
		
		public void RemoveListener( T listener )
		{
			if( !(listener is UnityEngine.Object) )
			{
				return;
			}
			
			UnityEngine.Object uObjectListener = (UnityEngine.Object)(object)listener;
			_listeners.Remove( uObjectListener );
		}
		
		public void ClearListener()
		{
			_listeners.Clear();
		}
		
		public T GetListenerAt( int index )
		{
			// An invalid index is reported in the log and yields default(T) rather than an
			// exception.
			if( index < 0 || index >= _listeners.Count )
			{
				Debug.LogError( "Try to access a listener with an out-of-range index" );
				return default(T);
			}
			
			return (T)(object)_listeners[index];
		}
	}
}
