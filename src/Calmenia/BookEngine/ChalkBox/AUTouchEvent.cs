/*
 * One touch passed through the layer tree; swallowing rewrites its phase to Canceled, which every
 * layer visited afterwards treats as a cancel.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class AUTouchEvent {

		private int _fingerId;


		private Vector2 _pos;


		private TouchPhase _phase;


		public AUTouchEvent(int fingerId, Vector2 pos, TouchPhase phase) {
			_fingerId = fingerId;
			_pos = pos;
			_phase = phase;
		}

		public int fingerId { get { return _fingerId; } }

		public Vector2 pos { get { return _pos; } }

		public TouchPhase phase { get { return _phase; } }

		public void MakeSwallowed() {
			_phase = TouchPhase.Canceled;
		}
	}
}
