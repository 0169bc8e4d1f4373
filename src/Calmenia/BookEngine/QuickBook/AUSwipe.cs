/*
 * Detects one swipe on a layer from where a touch begins and ends, and reports its direction to a
 * single listener set through setListener. Start registers with the layer. Touch began records the
 * screen position and start time, and touch ended records the end position and runs ProcessSwipe.
 * The axis flags can mute a direction, and turning both off disables detection entirely.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	[RequireComponent(typeof(AULayer))]
	public class AUSwipe : AUListenableMonoBehaviour<AUSwipeListener>, AUTouchListener
	{
		[SerializeField]
		private bool _swipeEnabled = true;
		
		[SerializeField]
		private bool _horizontalSwipeEnabled = true;

		[SerializeField]
		private bool _verticalSwipeEnabled = true;

		public bool swipeEnabled {
			get {
				return _swipeEnabled;
			}
			set {
				if (_swipeEnabled == value)
					return;
				
				_swipeEnabled = value;

				// Enabling restarts the timing window from the current time.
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
				if (_horizontalSwipeEnabled == value)
					return;
				
				_horizontalSwipeEnabled = value;
				
				// With both axes off the whole detector is turned off; with either axis on it is
				// turned back on.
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
				if (_verticalSwipeEnabled == value)
					return;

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

		public void setListener(AUSwipeListener listener)
		{
			_listener = listener;
		}

		public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;

			// Only the beginning and ending touch positions matter; moves in between are ignored.
			_initialFingersLocalCenter = _layer.LocalToScreen(evt.pos);
			PrepareForSwipe();
			return false;
		}

		public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;

			return false;
		}

		public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;

			_finalFingersLocalCenter = _layer.LocalToScreen(evt.pos);
			ProcessSwipe();

			return false;
		}

		public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			OnLayerTouchEnded(layer, evt);
		}

		/// <summary>
		/// Set in Start; the touch handlers dereference it, so they depend on Start having run.
		/// </summary>
		protected AULayer _layer;
		
		private float _startTime;
		private AUSwipeListener _listener;
		
		private Vector2 _initialFingersLocalCenter = Vector2.zero;
		private Vector2 _finalFingersLocalCenter = Vector2.zero;
		
		private void Start()
		{
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
		}

		protected virtual void OnDisable()
		{	
		}

		private void PrepareForSwipe()
		{
			if (!_swipeEnabled)
				return;

			_startTime = Time.time;
		}
		
		private void ProcessSwipe()
		{
			if (!_swipeEnabled)
				return;

			float _endTime = Time.time;
			// The gesture must last more than 0 and less than 2 seconds, and its larger axis must
			// move more than 60 units. Example: (100,100) to (180,130) gives 80 across versus 30
			// up, so OnRightSwipe fires. Equal moves take the vertical branch, where a negative y
			// reports a down swipe.
			if (_endTime - _startTime > 0 && _endTime - _startTime < 2) {
				float horizontal = _finalFingersLocalCenter.x - _initialFingersLocalCenter.x;
				float vertical = _finalFingersLocalCenter.y - _initialFingersLocalCenter.y;
				float absHorizontal = Mathf.Abs(horizontal);
				float absVertical = Mathf.Abs(vertical);
				
				float maxDirection = Mathf.Max(absHorizontal, absVertical);
				if (maxDirection > 60.0f && _listener != null) {
					if (absHorizontal > absVertical) {
						// A disabled dominant axis ends processing without trying the other axis.
						if (!_horizontalSwipeEnabled)
							return;
						if (horizontal > 0.0f)
							_listener.OnRightSwipe();
						else
							_listener.OnLeftSwipe();
					}
					else {
						if (!_verticalSwipeEnabled)
							return;
						if (vertical < 0.0f)
							_listener.OnDownSwipe();
						else
							_listener.OnUpSwipe();
					}
				}
			}
		}
	}
}
