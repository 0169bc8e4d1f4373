/*
 * Detects one swipe between the start and end of a touch on the layer and reports its direction to
 * the registered listeners. A touch start stores the start point through LocalToScreen and records
 * the start time. A touch end stores the end point and ProcessSwipe classifies the movement. The
 * enable flags gate both steps and decide which axes are reported. Fingers are not tracked
 * separately, so a second finger starting overwrites the stored start point and time.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	[RequireComponent(typeof(AULayer))]
	public class AUSwipe : AUListenableMonoBehaviour<AUSwipeListener>, AUTouchListener
	{
		// Properties
		public bool swipeEnabled
		{
			get 
			{ 
				return _swipeEnabled;
			}
			set 
			{
				// Re-enabling restarts the timer, so a gesture begun while swipes were off is
				// timed from this moment.
				if (_swipeEnabled == value)
					return;
				
				_swipeEnabled = value;
				if (_swipeEnabled)
				{
					PrepareForSwipe();
				}
			}
		}// should our node currently respond to swipe gestures?
		
		public bool horizontalSwipeEnabled
		{
			get 
			{ 
				return _horizontalSwipeEnabled;
			}
			set 
			{
				if (_horizontalSwipeEnabled == value)
					return;
				
				_horizontalSwipeEnabled = value;
				// Turning either axis on also turns swipes on. Turning the last axis off disables
				// swipes while keeping both axis flags.
				if (_horizontalSwipeEnabled || _verticalSwipeEnabled)
				{
					swipeEnabled = true;
					PrepareForSwipe();
				}
				else
				{
					swipeEnabled = false;
				}
			}
		}//should the node respond to horizontal swipes?
		
		public bool verticalSwipeEnabled
		{
			get 
			{ 
				return _verticalSwipeEnabled;
			}
			set 
			{
				if (_verticalSwipeEnabled == value)
					return;
				
				_verticalSwipeEnabled = value;
				if (_horizontalSwipeEnabled || _verticalSwipeEnabled)
				{
					swipeEnabled = true;
					PrepareForSwipe();
				}
				else
				{
					swipeEnabled = false;
				}
			}
		}//should the node respond to vertical swipes?
		
		// Fields
		protected AULayer _layer;
		
		[SerializeField]
		private bool _swipeEnabled = true;// should our node currently respond to swipe gestures?
		[SerializeField]
		private bool _horizontalSwipeEnabled = true; // should the node respond to horizontal swipes?
		[SerializeField]
		private bool _verticalSwipeEnabled = true; // should the node respond to vertical swipes?
		
		float _startTime; 
		Vector2 _initialFingersLocalCenter = Vector2.zero;
		Vector2 _finalFingersLocalCenter = Vector2.zero;

		public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;

			// The start and end points both go through LocalToScreen, so the delta is taken in a
			// single space.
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


		void Start() 
		{
			_layer = GetComponent<AULayer>();
			// _layer is assigned just before registering, and the touch handlers depend on it.
			_layer.AddListener(this);
		}

		protected virtual void OnDisable()
		{

		}

		private void PrepareForSwipe()
		{
			if(!_swipeEnabled)
				return;
			_startTime = Time.time;
		}
		
		private void ProcessSwipe()
		{
			if(!_swipeEnabled)
				return;
			
			// Both ends of the window are open. A touch that starts and ends in the same frame
			// gives 0 because Time.time is constant within a frame, and a hold of 2 seconds or
			// more is ignored.
			float timeSinceStart = Time.time - _startTime;
			
			if( timeSinceStart > 0f && timeSinceStart < 2f )
			{
				float deltaX = _finalFingersLocalCenter.x - _initialFingersLocalCenter.x;
				float deltaY = _finalFingersLocalCenter.y - _initialFingersLocalCenter.y;
				float absX = Mathf.Abs(deltaX);
				float absY = Mathf.Abs(deltaY);
				float max = Mathf.Max(absX, absY);
				
				// For example, start (100, 100) and end (180, 130) give deltas of 80 and 30. The
				// max of 80 passes, x dominates and deltaX > 0, so OnRightSwipe fires.
				if( max > 60)// moved at least this many units
				{
					// The dominant axis decides the direction; a tie goes to vertical, and a
					// swipe along an axis whose flag is off is not reported.
					if (absX > absY)
					{
						if (!_horizontalSwipeEnabled)
							return;
						if( deltaX > 0 )
						foreach (MonoBehaviour l in listeners)
						{
							// Listeners are walked as MonoBehaviour, and only those implementing
							// AUSwipeListener are called.
							if (l is AUSwipeListener)
								((AUSwipeListener)l).OnRightSwipe();
						}
						else
						foreach (MonoBehaviour l in listeners)
						{
							if (l is AUSwipeListener)
								((AUSwipeListener)l).OnLeftSwipe();
						}
						
					} else
					{
						if (!_verticalSwipeEnabled)
							return;
						// A negative deltaY is reported as a down swipe; a positive or zero deltaY
						// is reported as up.
						if ( deltaY < 0 )
						foreach (MonoBehaviour l in listeners)
						{
							if (l is AUSwipeListener)
								((AUSwipeListener)l).OnDownSwipe();
						}
						else
						foreach (MonoBehaviour l in listeners)
						{
							if (l is AUSwipeListener)
								((AUSwipeListener)l).OnUpSwipe();
						}
					}
				}
			}
		}
	}
	
}
