/*
 * Holds one touch, a finger id and a position, for touch-listener callbacks. AUMovable treats the
 * position as layer-local. The second constructor copies another event.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class AUTouchEvent
	{
		private int _fingerId;
		private Vector2 _pos;
		
		public AUTouchEvent (int fingerId, Vector2 pos)
		{
			_fingerId = fingerId;
			_pos = pos;
		}
		
		public AUTouchEvent (AUTouchEvent evt)
		{
			_fingerId = evt.fingerId;
			_pos = evt.pos;
		}
		
		public int fingerId {
			get {
				return _fingerId;
			}
		}
		
		public Vector2 pos {
			get {
				return _pos;
			}
		}
	}
}
