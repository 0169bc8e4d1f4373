using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born {
	/// <summary>
	/// Listenable pattern class. All other classes like AUButton and AUBasicAnim inherits it.
	/// </summary>
	public class AUListenable<T>
	{
		/// <summary>
		/// Stored as UnityEngine.Object so Unity can serialize the list; listeners must be Unity
		/// objects.
		/// </summary>
		[SerializeField]
		private List<UnityEngine.Object> _listeners = new List<UnityEngine.Object>();

		/// <summary>
		/// Array of listeners.
		/// </summary>
		public T[] listeners
		{
			get
			{
				// Returns a fresh array each call, so callers may iterate it while the list
				// changes.
				var result = new T[_listeners.Count];
				for(var i=0; i<_listeners.Count; ++i)
				{
					result[i] = (T)(object)_listeners[i];
				}
				return result;
			}
		}

		/// <summary>
		/// Count of all listeners.
		/// </summary>
		public int listenerCount
		{
			get
			{
				return _listeners.Count;
			}
		}

		/// <summary>
		/// Add a listener that will be notified in a certain case.
		/// </summary>
		/// <param name="listener">Listener object, needs to be MonoBehaviour.</param>
		public void AddListener(T listener)
		{
			// Non-Unity listeners and null are ignored silently.
			if(!(listener is UnityEngine.Object)) return;

			var obj = (UnityEngine.Object)(object)listener;

			// Duplicates are skipped, so each listener is notified once.
			if(!_listeners.Contains(obj))
			{
				_listeners.Add(obj);
			}
		}

		/// <summary>
		/// Remove a listener.
		/// </summary>
		/// <param name="listener">Listener object, needs to be MonoBehaviour.</param>
		public void RemoveListener(T listener)
		{
			if(!(listener is UnityEngine.Object)) return;

			var obj = (UnityEngine.Object)(object)listener;

			_listeners.Remove(obj);
		}

		/// <summary>
		/// Clear all listener.
		/// </summary>
		public void ClearListener()
		{
			_listeners.Clear();
		}

		/// <summary>
		/// Get a listener at given index.
		/// </summary>
		/// <param name="index">Index.</param>
		public T GetListenerAt(int index)
		{
			if(index < 0 || index >= _listeners.Count)
			{
				Debug.LogError("Try to access a listener with an out-of-range index");
				// Out-of-range access logs and yields default(T) instead of throwing.
				return default(T);
			}

			return (T)(object)_listeners[index];
		}
	}
}
