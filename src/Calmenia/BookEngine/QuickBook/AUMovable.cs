/*
 * Lets one or more fingers drag a layer so that the point first under the fingers' average stays
 * under them. The AULayer reports touches to this listener, which Start registers, and the touches
 * fill a map of finger screen positions. Each begin or end re-takes the fingers' average in
 * layer-local space, and each move shifts the layer so that point lands on the new screen average.
 * Axis flags then undo the shift on a locked axis.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.QuickBook {
	[RequireComponent(typeof(AULayer))]
	public class AUMovable : MonoBehaviour, AUTouchListener {
		
		protected AULayer _layer;
		/// <summary>
		/// Screen space is used because a local position would change as the layer itself moves
		/// under the finger.
		/// </summary>
		private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
		
		[SerializeField]
		private bool _moveEnabled = true;
		[SerializeField]
		private bool _horizontalEnabled = true;
		[SerializeField]
		private bool _verticalEnabled = true;
		
		private Vector2 _initialFingersLocalCenter = Vector2.zero;

		protected bool moveEnabled { 
			get { return _moveEnabled; }
			set { 
				if(_moveEnabled == value) return;
				_moveEnabled = value;
				if(_moveEnabled) PrepareForMove(); 
			}
		}
		
		
		protected bool horizontalEnabled { 
			get { return _horizontalEnabled; }
			set {
				if(_horizontalEnabled == value) return;
				_horizontalEnabled = value; 
				if(_horizontalEnabled || _verticalEnabled) {
					moveEnabled = true;
					PrepareForMove();
				} else {
					moveEnabled = false;
				}
			}
		}
		
		
		protected bool verticalEnabled { 
			get { return _verticalEnabled; }
			set {
				if(_verticalEnabled == value) return;
				_verticalEnabled = value;
				if(_horizontalEnabled || _verticalEnabled) {
					moveEnabled = true;
					PrepareForMove();
				} else {
					moveEnabled = false;
				}
			}
		}
		
		
		public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)	{
			if(enabled == false) return false;
			// Dictionary.Add throws on a fingerId that is already tracked, so a finger must end or
			// cancel before it begins again.
			_fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
			PrepareForMove();
			return false;
		}
		
		
		public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)	{
			if(enabled == false) return false;
			if(_fingersScreenPos.ContainsKey(evt.fingerId) == false) return false;
			_fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);
			ProcessMove();
			return false;
		}
		
		
		public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)	{
			if(enabled == false) return false;
			if(_fingersScreenPos.ContainsKey(evt.fingerId) == false) return false;
			_fingersScreenPos.Remove(evt.fingerId);
			// Re-taking the baseline here keeps the layer still, although the average jumps to the
			// fingers that remain.
			PrepareForMove();
			return false;
		}
		
		
		public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			OnLayerTouchEnded(layer, evt);
		}
		
		
		protected virtual void Start() {
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
		}
		
		
		protected virtual void OnDisable() {
			// Touches that end while the component is disabled fail the enabled checks, so
			// leftover fingers are dropped here.
			_fingersScreenPos.Clear();
		}
		
		
		private void PrepareForMove() {
			if(!_moveEnabled) return;
			Vector2 sum = Vector2.zero;
			foreach(KeyValuePair<int, Vector2> kp in _fingersScreenPos) 
				sum += _layer.ScreenToLocal(kp.Value);
			_initialFingersLocalCenter = sum / (float)_fingersScreenPos.Count;
		}
		
		
		private void ProcessMove() {
			if(!_moveEnabled) return;
			Vector2 sum = Vector2.zero;
			foreach(KeyValuePair<int, Vector2> kp in _fingersScreenPos)
				sum += kp.Value;
			Vector2 currentScreenFingersCenter = sum / (float)_fingersScreenPos.Count;
			
			// Saved before the move so that a locked axis can be put back afterwards.
			Vector2 layerCenter = _layer.center;
			
			MatchLayerLocalScreen(_initialFingersLocalCenter, currentScreenFingersCenter);
			if(!horizontalEnabled)
				_layer.center = new Vector2(layerCenter.x, _layer.center.y);
			if(!verticalEnabled) 
				_layer.center = new Vector2(_layer.center.x, layerCenter.y);
		}
		
		
		private void MatchLayerLocalScreen(Vector2 local, Vector2 screen) {
			// Example: if the baseline point is drawn at (100, 50) and the fingers' average is at
			// (120, 40), screenPosition changes by (20, -10).
			_layer.screenPosition += screen - _layer.LocalToScreen(local);
		}
	}
}
