using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// A component with listeners, kept as UnityEngine.Object so the scene can set them; anything
	/// else is dropped in silence, and a listener is kept once.
	/// </summary>
	public class AUListenableMonoBehaviour<T> : MonoBehaviour
	{
		[SerializeField]
		List<Object> _listeners = new List<Object>();

		/// <summary>
		/// A copy, so listeners may be added or removed while it is walked.
		/// </summary>
		public T[] listeners
		{
			get { return _listeners.ConvertAll(listener => (T)(object)listener).ToArray(); }
		}

		public void AddListener(T listener)
		{
			Object objectListener = listener as Object;
			if (objectListener != null && !_listeners.Contains(objectListener)) {
				_listeners.Add(objectListener);
			}
		}

		public void RemoveListener(T listener)
		{
			_listeners.Remove(listener as Object);
		}

		public void ClearListener()
		{
			_listeners.Clear();
		}
	}
}
