/*
 * Keeps a duplicate-free list of listeners for either a plain class or a MonoBehaviour. The
 * listeners are stored as UnityEngine.Object so Unity can serialize the list, and they are cast
 * back to T on the way out. Both classes hold identical logic, and only the base type differs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes {
public class AUListenable<T> {
    //This is needed in order to be serializable by Unity
    [SerializeField]
    List<Object> _listeners = new List<Object>();

    /// <summary>
    /// Builds a fresh array on each read, so callers can iterate it while listeners add or remove
    /// themselves.
    /// </summary>
    public T[] listeners {
        get {
            T[] t = new T[_listeners.Count];
            for (int i=0; i<_listeners.Count; i++) {
                t[i] = (T)(object)_listeners[i];
            }
            return t;
        }
    }
    
    public int listenerCount {
        get { return _listeners.Count; }
    }
    
    /// <summary>
    /// A listener that is not a Unity object is dropped without notice, because the serialized list
    /// can hold only UnityEngine.Object. Adding the same one twice does nothing.
    /// </summary>
    public void AddListener(T listener) {
        if (!(listener is Object)) {
            return;
        }
        
        Object o = (Object)(object)listener;			
        if (!_listeners.Contains(o)) {
            _listeners.Add(o);
        }
    }
    
    public void RemoveListener(T listener) {
        if (!(listener is Object)) {
            return;
        }
        
        Object o = (Object)(object)listener;
        
        _listeners.Remove(o);
    }
    
    public void ClearListener() {
        _listeners.Clear();
    }
    
    /// <summary>
    /// An out-of-range index logs an error and returns default(T) instead of throwing.
    /// </summary>
    public T GetListenerAt(int index) {
        if (index<0 || index>=_listeners.Count) {
            Debug.LogError("Try to access a listener with an out-of-range index");
            return default(T);
        }
        
        return (T)(object)_listeners[index];
    }
}

/// <summary>
/// Uses the same listener storage as AUListenable, for types that must themselves be MonoBehaviour
/// components.
/// </summary>
public class AUListenableMonoBehaviour<T> : MonoBehaviour {
    //This is needed in order to be serializable by Unity
    [SerializeField]
    List<Object> _listeners = new List<Object>();

    public T[] listeners {
        get {
            T[] t = new T[_listeners.Count];
            for (int i=0; i<_listeners.Count; i++) {
                t[i] = (T)(object)_listeners[i];
            }
            return t;
        }
    }
    
    public int listenerCount {
        get { return _listeners.Count; }
    }
    
    public void AddListener(T listener) {
        if (!(listener is Object)) {
            return;
        }
        
        Object o = (Object)(object)listener;			
        if (!_listeners.Contains(o)) {
            _listeners.Add(o);
        }
    }
    
    public void RemoveListener(T listener) {
        if (!(listener is Object)) {
            return;
        }
        
        Object o = (Object)(object)listener;
        
        _listeners.Remove(o);
    }
    
    public void ClearListener() {
        _listeners.Clear();
    }
    
    public T GetListenerAt(int index) {
        if (index<0 || index>=_listeners.Count) {
            Debug.LogError("Try to access a listener with an out-of-range index");
            return default(T);
        }
        
        return (T)(object)_listeners[index];
    }
}

}
