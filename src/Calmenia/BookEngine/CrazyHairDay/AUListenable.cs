/*
 * Keeps a serialized list of listeners with no duplicates. Callers add and remove them as T, and
 * listeners returns a fresh array cast back to T.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	[Serializable]
	public class AUListenable<T>
	{
		[SerializeField] private List<UnityEngine.Object> _listeners = new List<UnityEngine.Object>();
		public T[] listeners
		{
			get
			{
				T[] a = new T[_listeners.Count];
				for( int _i=0; _i<_listeners.Count; _i++ )
				{
					a[_i] = (T)(object)_listeners[_i];
				}
				return a;
			}
		}

		public void AddListener( T listener )
		{
			// Listeners that are not Unity objects are silently ignored, since the serialized list
			// can only hold Unity objects.
			if( !(listener is UnityEngine.Object) )
			{
				return;
			}

			UnityEngine.Object uObjectListener = (UnityEngine.Object)(object)listener;
			if( !_listeners.Contains( uObjectListener ) )
			{
				_listeners.Add( uObjectListener );
			}
		}

		public void ClearListener()
		{
			_listeners.Clear();
		}

		public void RemoveListener( T listener )
		{
			if( !(listener is UnityEngine.Object) )
			{
				return;
			}

			_listeners.Remove( (UnityEngine.Object)(object)listener );
		}
	}
}
