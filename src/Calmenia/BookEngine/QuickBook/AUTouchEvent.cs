/*
 * Carries one finger's id, position and phase through the layer tree; swallowing changes its phase
 * to Canceled, which layers reached later handle as a cancel.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
	public class AUTouchEvent {
		int _fingerId;
		Vector2 _pos;
		TouchPhase _phase;
		
		public AUTouchEvent (int fingerId, Vector2 pos, TouchPhase phase) {
			_fingerId = fingerId;
			_pos = pos;
			_phase = phase;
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
		
		public TouchPhase phase {
			get {
				return _phase;
			}
		}

		public void MakeSwallowed() {
			_phase = TouchPhase.Canceled;
		}
	}
}
