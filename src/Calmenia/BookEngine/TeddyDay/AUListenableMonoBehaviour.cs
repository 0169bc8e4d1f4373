using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	/// <summary>
	/// Same listener rules as AUListenable, kept as a component so the list can be edited in the
	/// Inspector.
	/// </summary>
	public class AUListenableMonoBehaviour <T> : MonoBehaviour
	{
		[SerializeField]
		List<Object> _listeners = new List<Object>();
		
		// Properties
		public T[] listeners
		{
			// Returns a copy, so changing the list during notification does not affect the array
			// being iterated.
			get
			{
				// Create and array of the correct type and size
				T[] ret = new T[_listeners.Count];
				
				// Copy the array
				for (int i = 0; i < _listeners.Count; i++)
				{
					ret[i] = (T)(object)(_listeners[i]);
				}
				
				// Return the array
				return ret;
			}
		}
		
		public int listenerCount
		{
			get
			{
				return _listeners.Count;
			}
		}
		
		
		// Public Methods
		public void AddListener(T listener)
		{
			// Check that this listener is a type of 'Object'
			if (!(listener is Object))
			{
				// Listeners that are not a UnityEngine.Object, null among them, are ignored
				// without a message.
				return;
			}
			
			// Cast the listener to an 'Object'
			Object objectListener = (Object)(object)listener;
			
			// Adding the same listener twice keeps one entry, so it is notified once.
			if ( _listeners.Contains(objectListener) == false )
			{
				// Add the new listener to the list of known listeners
				_listeners.Add(objectListener);
			}
		}
		
		public void RemoveListener(T listener)
		{
			// Check that this listener is a type of 'Object'
			if (!(listener is Object))
			{
				return;
			}
			
			// Cast the listener to an 'Object'
			Object objectListener = (Object)(object)listener;
			
			// Remove the listener from the list
			_listeners.Remove(objectListener);
		}
		
		public void ClearListener()
		{
			// Remove all listeners from the list
			_listeners.Clear();
		}
		
		public T GetListenerAt(int index)
		{
			// Out of range logs an error and returns default(T), not an exception.
			if (index < 0 || index >= _listeners.Count)
			{
                Debug.LogError("Try to access a listener with an out-of-range index");
				return default(T);
			}
			
			return (T)(object)_listeners[index];
		}
	}
}
