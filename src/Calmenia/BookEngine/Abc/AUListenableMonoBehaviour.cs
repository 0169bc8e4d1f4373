/*
 * Does the same listener bookkeeping as AUListenable, but as a MonoBehaviour, so the list belongs
 * to a component on a GameObject. Only UnityEngine.Object listeners are kept, each once; null and
 * other objects are skipped. The listeners property copies the list into a new array on every
 * read.
 */
namespace Calmenia.BookEngine.Abc {
  using System.Collections.Generic;
  using UnityEngine;

  public class AUListenableMonoBehaviour<T> : MonoBehaviour {
    [SerializeField]
    private List<Object> _listeners = new List<Object>();

    public T[] listeners
    {
      get {
        T[] ls = new T[_listeners.Count];
        for (int i = 0; i < _listeners.Count; ++i)
        {
          ls[i] = (T)(object)_listeners[i];
        }
        return ls;
      }
    }

    public int listenerCount
    {
      get { return _listeners.Count; }
    }

    public void AddListener(T listener)
    {
      if (!(listener is Object))  // If "listener" is null, it returns false
      {
        return;
      }

      Object obj = (Object)(object)listener;
      if (!_listeners.Contains(obj))
      {
        _listeners.Add(obj);
      }
    }

    public void RemoveListener(T listener)
    {
      if (!(listener is Object))
      {
        return;
      }

      Object obj = (Object)(object)listener;
      _listeners.Remove(obj);
    }

    /// <summary>
    /// Out-of-range indices log an error and yield default(T).
    /// </summary>
    public T GetListenerAt(int index)
    {
      if (index < 0 || index >= _listeners.Count)
      {
        Debug.LogError("Try to access a listener with an out-of-range index");
        return default(T);
      }
      else
      {
        return (T)(object)_listeners[index];
      }
    }
  }
}
