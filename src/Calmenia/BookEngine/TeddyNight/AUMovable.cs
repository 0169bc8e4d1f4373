using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Makes a layer movable with the fingers of the user
	/// </summary>
	[RequireComponent(typeof(AULayer))]
	public class AUMovable : MonoBehaviour, AUTouchListener
	{
		/// <summary>
		/// Assigned only in Start, so touch callbacks that arrive before Start would dereference a
		/// null layer.
		/// </summary>
		protected AULayer _layer;
		/// <summary>
		/// Keyed by finger id and stored in screen space, so positions stay valid while the layer
		/// itself moves under the fingers.
		/// </summary>
		private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
		
		/** Enable or disable movement by user. */
		[SerializeField] private bool _moveEnabled = true;
		protected bool moveEnabled
		{
			get { return _moveEnabled; }
			set
			{
				if(_moveEnabled == value) // no change
					return;
				
				_moveEnabled = value;
				
				if(_moveEnabled)
					PrepareForMove();
			}
		}
		
		/** Enable or disable horizontal movement by user. */
		[SerializeField] private bool _horizontalEnabled = true;
		protected bool horizontalEnabled
		{
			get { return _horizontalEnabled; }
			set
			{
				if(_horizontalEnabled == value) // no change
					return;
				
				_horizontalEnabled = value;
				
				// Turning an axis on re-enables movement as a whole; turning off the last axis
				// disables it, so moveEnabled always follows the two axis flags.
				if(_horizontalEnabled || _verticalEnabled)
				{
					moveEnabled = true;
					PrepareForMove();
				}
				else
				{
					moveEnabled = false;
				}	
			}
		}
		
		/** Enable or disable vertical movement by user. */
		[SerializeField] private bool _verticalEnabled = true;
		protected bool verticalEnabled
		{
			get { return _verticalEnabled; }
			set
			{
				if(_verticalEnabled == value) // no change
					return;
				
				_verticalEnabled = value;
				
				if(_horizontalEnabled || _verticalEnabled)
				{
					moveEnabled = true;
					PrepareForMove();
				}
				else
				{
					moveEnabled = false;
				}
			}
		}

		/// <summary>
		/// The fingers local center at the beginning of current move.
		/// </summary>
		private Vector2 _initialFingersLocalCenter = Vector2.zero;

		#region AUTouchListener implementation

		/// <summary>
		/// Raises a new touch began event.
		/// </summary>
		public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) return false;
			
			// a new finger comes down
			_fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
			// Re-anchor on every added finger so the layer does not jump when the finger average
			// shifts to include the new one.
			PrepareForMove();
			return false;
		}

		/// <summary>
		/// Raises a touch moved event.
		/// </summary>
		public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) return false;
			
			// ignore if we did not track this finger's movements
			if(!_fingersScreenPos.ContainsKey(evt.fingerId))
				return false;
			
			// track latest finger position
			_fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);

			// move
			ProcessMove();
			return false;
		}

		/// <summary>
		/// Delegate called whenever a touch ended event happen.
		/// </summary>
		public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) return false;
			
			// ignore if we did not track this finger's movements
			if(!_fingersScreenPos.ContainsKey(evt.fingerId)) 
				return false;
			
			// this finger has gone up already
			_fingersScreenPos.Remove(evt.fingerId);

			// Re-anchor over the remaining fingers so lifting one finger does not make the layer
			// leap toward the new average.
			PrepareForMove();
			return false;
		}

		/// <summary>
		/// Delegate called whenever a touch has been canceled.
		/// </summary>
		public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			// treat like ended touch
			OnLayerTouchEnded(layer, evt);
		}
		#endregion

		#region MonoBehaviour implementation

		/// <summary>
		/// Called after Awake() but before first Update()
		/// </summary>
		protected virtual void Start()
		{
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
		}

		/// <summary>
		/// Called when this script component becomes deactivated
		/// </summary>
		protected virtual void OnDisable()
		{
			// in case we get disabled when there are still some fingers down
			_fingersScreenPos.Clear(); // stop tracking any active finger
		}
		#endregion

		/// <summary>
		/// Called to remember current fingers local center. This will be
		/// the center relative to which finger movement will be interpreted.
		/// It is called in the beginning of a move (each time a finger is added or lifted)
		/// </summary>
		private void PrepareForMove()
		{
			if(!_moveEnabled)
				return;

			// find current center, in LOCAL coordinates of OUR LAYER
			// It's the hard way, recalculating each time instead of caching, but 
			// this code is not called very often (fingers coming down or up)
			Vector2 screenCenter = Vector2.zero;
			foreach(KeyValuePair<int, Vector2> pair in _fingersScreenPos)
				screenCenter += _layer.ScreenToLocal(pair.Value); // accumulate
			// With no fingers left the count is zero and the division yields NaN; that value is
			// never read because ProcessMove only runs for a tracked finger, and the next touch
			// began recomputes it.
			_initialFingersLocalCenter = screenCenter / (float)_fingersScreenPos.Count;
		}

		/// <summary>
		/// Called when any finger moves and performs logic
		/// to move the layer according to the finger(s) movement
		/// </summary>
		private void ProcessMove()
		{
			if(!_moveEnabled)
				return;

			// find current SCREEN center + screen size
			Vector2 screenCenter = Vector2.zero;
			foreach(KeyValuePair<int, Vector2> pair in _fingersScreenPos)
				screenCenter += pair.Value; // accumulate
			// Count is at least one here because the moved finger was just found in the
			// dictionary.
			screenCenter /= (float)_fingersScreenPos.Count; // average them
			
			// save current center in case we have to discard vert/hor move
			Vector2 currCenter = _layer.center;
			
			// match the layer center to the finger(s) center
			MatchLayerLocalScreen(_initialFingersLocalCenter, screenCenter);

			// did we shift vertical or horizontal?
			if(!horizontalEnabled)
				_layer.center = new Vector2(currCenter.x, _layer.center.y);
			// With both axes disabled moveEnabled is already false and ProcessMove returns early,
			// so at most one of these restores runs.
			if(!verticalEnabled)
				_layer.center = new Vector2(_layer.center.x, currCenter.y);
		}
	
		/// <summary>
		/// Makes a screen position in the screen to correspond with a local position
		/// of our layer. This move is done by adjusting the layer's screen position.
		/// For example, calling MatchLayerLocalScreen(new Vector2(0,0), new Vector2(160,60));
		/// will ensure that the layer's local (0,0) corresponds to the screen's (160,60);
		/// </summary>
		/// <param name='local'>
		/// Local to match. 
		/// </param>
		/// <param name='screen'>
		/// Screen position to match
		/// </param>
		private void MatchLayerLocalScreen(Vector2 local, Vector2 screen)
		{
			// unlike many other such methods, we don't need to understand how the layer is positioned
			// relative to its parent because we don't ask questions in terms of local or parent space.
			// we just want to translate by some amount so that two screen points correspond - in this
			// case, the local and screen ones given as parameter.
			_layer.screenPosition += (screen - _layer.LocalToScreen(local));
		}
	}
}
