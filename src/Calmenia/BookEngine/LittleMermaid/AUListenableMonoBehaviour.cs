/*
 * Base component that keeps listeners as a serialized list of Unity objects and hands them back
 * cast to T. AddListener ignores anything that is not a Unity object and skips duplicates. Each
 * stored object must implement T, since the casts in listeners and GetListenerAt would otherwise
 * throw.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
    using System.Collections.Generic;

    using UnityEngine;

    public class AUListenableMonoBehaviour<T> : MonoBehaviour
    {
        [SerializeField]
        private List<Object> _listeners = new List<Object>();

        /// <summary>
        /// Builds a new array on every access, so a notification loop over it is unaffected by
        /// listeners added or removed during the loop.
        /// </summary>
        public T[] listeners
        {
            get
            {
                var arr = new T[this._listeners.Count];
                for (int i = 0; i < this._listeners.Count; i++)
                {
                    arr[i] = (T)(object)this._listeners[i];
                }
                return arr;
            }
        }

        public int listenerCount
        {
            get { return this._listeners.Count; }
        }

        public void AddListener(T listener)
        {
            if (!(listener is Object)) return;
            Object lsn = (Object)(object)listener;
            if (!this._listeners.Contains(lsn))
            {
                this._listeners.Add(lsn);
            }
        }

        public void RemoveListener(T listener)
        {
            if (!(listener is Object)) return;
            Object lsn = (Object)(object)listener;
            this._listeners.Remove(lsn);
        }

        public void ClearListener()
        {
            this._listeners.Clear();
        }

        public T GetListenerAt(int index)
        {
            if (index < 0 || index >= this._listeners.Count)
            {
                Debug.LogError("Try to access a listener with an out-of-range index");
                return default(T);
            }
            return (T)(object)this._listeners[index];
        }
    }
}
