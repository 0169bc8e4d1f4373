/*
 * Keeps a list of listeners of interface type T, stored as UnityEngine.Object, so only Unity
 * objects can register. AddListener ignores null, non-Unity objects and duplicates. The listeners
 * property returns a new array on each read, so callers can iterate while the list changes.
 */
namespace Calmenia.BookEngine.Abc
{
  using System.Collections.Generic;
  using UnityEngine;

  public class AUListenable<T>
  {
    [SerializeField]
    private List<Object> _listeners = new List<Object>();

    public AUListenable()
    {
    }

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
    /// An index outside 0..listenerCount−1 logs an error and returns default(T), which is null for
    /// interface types.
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
