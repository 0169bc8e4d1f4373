/*
 * Detects quick swipes on a layer and reports their direction to listeners. A touch begin stores
 * the touch position converted with LocalToScreen and restarts the timer; a touch end stores the
 * end position and lets ProcessSwipe classify the gesture. A swipe counts when it ends within 2
 * seconds and moves more than 60 units along its dominant axis, and that axis must be enabled. The
 * sign of the movement then picks right or left, or up or down. The three enable flags are linked,
 * so turning off both directions turns swiping off.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid {
	[RequireComponent(typeof(AULayer))]
	public class AUSwipe : AUListenableMonoBehaviour<AUSwipeListener>, AUTouchListener {
		[SerializeField]
		private bool				_swipeEnabled = true;

		[SerializeField]
		private bool				_horizontalSwipeEnabled = true;

		[SerializeField]
		private bool				_verticalSwipeEnabled = true;

		/// <summary>
		/// Set in Start, so the touch handlers depend on Start having run.
		/// </summary>
		protected AULayer			_layer;

		private Vector2				_initialFingersLocalCenter = Vector2.zero;
		private Vector2				_finalFingersLocalCenter = Vector2.zero;
		private float				_startTime;

		public bool swipeEnabled {
			get {
				return _swipeEnabled;
			}
			set {
				if (_swipeEnabled == value) {
					return;
				}
				_swipeEnabled = value;

				// Re-enabling restarts the timer, so time spent disabled does not count toward the
				// 2-second limit.
				if (_swipeEnabled) {
					PrepareForSwipe ();
				}
			}
		}

		public bool horizontalSwipeEnabled {
			get {
				return _horizontalSwipeEnabled;
			}

			set {
				if (_horizontalSwipeEnabled == value) {
					return;
				}

				_horizontalSwipeEnabled = value;

				// Turning either direction on re-enables swiping and restarts the timer; turning
				// the last one off disables swiping.
				if (_horizontalSwipeEnabled || _verticalSwipeEnabled) {
					swipeEnabled = true;
					PrepareForSwipe ();
				}
				else {
					swipeEnabled = false;
				}
			}
		}

		public bool verticalSwipeEnabled {
			get {
				return _verticalSwipeEnabled;
			}
			
			set {
				if (_verticalSwipeEnabled == value) {
					return;
				}
				
				_verticalSwipeEnabled = value;

				if (_horizontalSwipeEnabled || _verticalSwipeEnabled) {
					swipeEnabled = true;
					PrepareForSwipe ();
				}
				else {
					swipeEnabled = false;
				}
			}
		}

		/*
		 * 	Monobehaviour methods
		 */
		private void Start () {
			_layer = GetComponent<AULayer> ();
			// Registers with the layer so its touches are routed to the handlers below.
			_layer.AddListener (this);
		}

		protected virtual void OnDisable () {
			
		}

		// AUTouchListener methods
		public virtual bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt) {
			if (!this.enabled) {
				return false;
			}
			
			// Only this event's single position is used, whichever finger it came from.
			_initialFingersLocalCenter = _layer.LocalToScreen (evt.pos);
			PrepareForSwipe ();
			
			return false;
		}

		public virtual bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt) {
			if (!this.enabled) {
				return false;
			}

			return false;
		}

		public virtual bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt) {
			if (!this.enabled) {
				return false;
			}

			_finalFingersLocalCenter = _layer.LocalToScreen (evt.pos);
			ProcessSwipe ();

			return false;
		}

		public virtual void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt) {
			// A cancel is treated as a lift, so a canceled touch can still fire a swipe.
			OnLayerTouchEnded (layer, evt);
		}

		private void PrepareForSwipe () {

			if (!_swipeEnabled) {
				return;
			}
			_startTime = Time.time;
		}

		private void ProcessSwipe () {

			if (!_swipeEnabled) {
				return;
			}

			float elapsedTime = Time.time - _startTime;
			
			// Example: a touch at time 10.0 lifted at 10.5 gives 0.5 and is considered; a begin
			// and end in the same frame give 0 and are ignored.
			if ( elapsedTime > 0 && elapsedTime < 2 ) {
				// this provides the delta value of the movement. We do not want to know how many
				// fingers participated in the movement so we do not use the circle function.
				float deltaX = _finalFingersLocalCenter.x - _initialFingersLocalCenter.x;
				float deltaY = _finalFingersLocalCenter.y - _initialFingersLocalCenter.y;
				
				
				float distanceX = Mathf.Abs (deltaX);
				float distanceY = Mathf.Abs (deltaY);
				
				// Example: deltaX −80 and deltaY 30 give a largest distance of 80, which is over
				// 60. X dominates and deltaX is negative, so OnLeftSwipe fires. Equal distances go
				// to the vertical branch.
				float biggestDistanceMoved = Mathf.Max (distanceX, distanceY);
				
				// will cause the given amount of pixels to be scrolled. Only do this when the fingers
				// moved almost right or left so we can easily scroll horizontal and vertical
				if ( biggestDistanceMoved > 60.0f ) {
					// Horizontal
					if ( distanceX > distanceY ) {
						// If the dominant axis is disabled, nothing fires, even when the other
						// axis also moved.
						if (!_horizontalSwipeEnabled) {
							return;
						}
						if ( deltaX > 0 ) {	
							// Listeners are type-checked one at a time, so entries that are not
							// swipe listeners are skipped.
							foreach (MonoBehaviour obj in listeners) {
								if (obj is AUSwipeListener) {
									(obj as AUSwipeListener).OnRightSwipe ();
								}
							}
						} else {
							foreach (MonoBehaviour obj in listeners) {
								if (obj is AUSwipeListener) {
									(obj as AUSwipeListener).OnLeftSwipe ();
								}
							}
						}
					}
					// Vertical
					else {
						if (!_verticalSwipeEnabled) {
							return;
						}
						// A negative Y delta is a down swipe; a zero or positive delta counts as
						// up.
						if (deltaY < 0) {
							foreach (MonoBehaviour obj in listeners) {
								if (obj is AUSwipeListener) {
									(obj as AUSwipeListener).OnDownSwipe ();
								}
							}
						}
						else {
							foreach (MonoBehaviour obj in listeners) {
								if (obj is AUSwipeListener) {
									(obj as AUSwipeListener).OnUpSwipe ();
								}
							}
						}
					}
				}
			}
		}
	}
}
