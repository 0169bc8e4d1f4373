using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/// <summary>
	/// Maintains a list of listeners. Here is a base class for any Objects that the designer wants to
	/// build a set of listeners to listen to all events of the object, like a UIButton listens to a 
	/// UIButtonListener.
	/// For each customized listener, must make a custom Listenable by extends this base class.
	/// The listener list is serializable
	/// </summary>
	public class AUListenableMonoBehaviour<T> : MonoBehaviour
	{
		/// <summary>
		/// The listeners.
		/// List<T> cannot be serialized in custom inspector, so must store Object.
		/// Don't know why, nore, why we cannot store an Object directly, have to store a list.
		/// if store an Object directly, will lost the reference after editor recompile.
		/// </summary>
		[SerializeField]
		private List<Object> _listeners = new List<Object>(); 
		
		/// <summary>
		/// Gets the listeners.
		/// </summary>
		/// <value>The listeners.</value>
		public T[] listeners {
			get {
				// A fresh array is built on every read, so callers may add or remove listeners
				// while iterating the result.
				T[] tmp = new T[_listeners.Count];
				
				for(int i = 0; i < _listeners.Count; ++i) {
					// The double cast through object lets a stored UnityEngine.Object become the
					// generic T; an entry that does not implement T throws InvalidCastException
					// here.
					tmp[i] = (T)(object)_listeners[i];
				}
				
				return tmp;
			}
		}
		
		/// <summary>
		/// Gets the listener count.
		/// </summary>
		/// <value>The listener count.</value>
		public int listenerCount {
			get {
				return _listeners.Count;
			}
		}
		
		/// <summary>
		/// Adds the listener if the listener is not exist.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void AddListener(T listener)
		{
			// Only UnityEngine.Object listeners are kept, because the serialized list can hold
			// nothing else; other implementations of T are silently ignored.
			if((object)listener is Object) {
				Object obj = (Object)(object)listener;

				// Duplicates are refused, so a listener is notified at most once per event.
				if(!_listeners.Contains(obj)) {
					_listeners.Add(obj);
				}
			}
		}
		
		/// <summary>
		/// Removes the listener.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void RemoveListener(T listener)
		{
			if((object)listener is Object) {
				Object obj = (Object)(object)listener;
				_listeners.Remove(obj);
			}
		}
		
		/// <summary>
		/// Clears the listeners.
		/// </summary>
		public void ClearListener()
		{
			_listeners.Clear();
		}
		
		/// <summary>
		/// Gets the listener at specified index
		/// </summary>
		/// <returns>The listener at.</returns>
		/// <param name="index">Index.</param>
		public T GetListenerAt(int index)
		{
			T tmp = default(T);
			
			// Out-of-range indexes log an error and return default(T), which is null for interface
			// listeners, instead of throwing.
			if(index < 0 || index >= _listeners.Count) {
				Debug.LogError("Try to access a listener with an out-of-range index");
			} else {
				tmp = (T)(object)_listeners[index];
			}
			
			return tmp;
		}
	}
}
