/*
 * Carries one touch's finger id, position and phase. The phase is the only value that can change
 * afterwards, and MakeSwallowed can only set it to Canceled.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
    public class AUTouchEvent
    {
        private int _fingerId;
        private Vector2 _pos;

		private TouchPhase _phase;
        public AUTouchEvent(int fingerId, Vector2 pos, TouchPhase phase)
        {
            _fingerId = fingerId;
            _pos = pos;
            _phase = phase;
        }

        public int fingerId{get{return _fingerId;}}
        public Vector2 pos{get{return _pos;}}
        public TouchPhase phase{get{return _phase;}}

        public void MakeSwallowed()
        {
            _phase = TouchPhase.Canceled;
        }
    }
}
