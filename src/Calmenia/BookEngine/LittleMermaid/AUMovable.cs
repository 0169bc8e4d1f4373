/*
 * Lets one or more fingers drag the AULayer on the same GameObject. Start registers this component
 * as a touch listener. The touch callbacks keep a screen position for each finger id. Whenever a
 * finger joins or leaves, the average finger point is captured in layer-local space. On each move,
 * the layer's screenPosition is shifted so that captured point sits under the current average
 * screen point. The horizontal and vertical flags pin their axis of layer.center after each shift,
 * and clearing both flags turns moving off.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	[RequireComponent(typeof(AULayer))]
	public class AUMovable : MonoBehaviour, AUTouchListener
	{
		/// <summary>
		/// Last known screen position per finger id; both averages are taken over this map.
		/// </summary>
		private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
		[SerializeField]
		private bool _moveEnabled = true;
		[SerializeField]
		private bool _horizontalEnabled = true;
		[SerializeField]
		private bool _verticalEnabled = true;
		/// <summary>
		/// Average finger point in layer-local space, captured when fingers join or leave; it is
		/// the point held under the fingers while dragging.
		/// </summary>
		private Vector2 _initialFingersLocalCenter = Vector2.zero;
		protected AULayer _layer;
		
		protected bool moveEnabled {
			get {
				return _moveEnabled;
			}
			set
			{
				if (_moveEnabled == value) {
					return;
				}
				
				_moveEnabled = value;
				
				if (_moveEnabled) {
					PrepareForMove();
				}
			}
		}
		
		protected bool horizontalEnabled {
			get {
				return _horizontalEnabled;
			}
			set
			{
				if (_horizontalEnabled == value) {
					return;
				}
					
				_horizontalEnabled = value;
				
				// Moving stays on while either axis is enabled. PrepareForMove is also called
				// directly because the moveEnabled setter returns early when moving is already on.
				if (_horizontalEnabled || _verticalEnabled) {
					moveEnabled = true;
					PrepareForMove();
				} else {
					moveEnabled = false;
				}
			}
		}
		
		protected bool verticalEnabled {
			get {
				return _verticalEnabled;
			}
			set
			{
				if (_verticalEnabled == value) {
					return;
				}
					
				_verticalEnabled = value;
				
				if (_horizontalEnabled || _verticalEnabled) {
					moveEnabled = true;
					PrepareForMove();
				} else {
					moveEnabled = false;
				}
			}
		}
		
		public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled) {
				return false;
			}
			
			// Dictionary.Add throws if the same finger id begins again without an end or cancel in
			// between.
			_fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
			// Re-capturing the local average here makes an added finger change the grab point
			// instead of making the layer jump.
			PrepareForMove();
			
			return false;
		}
		
		public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled) {
				return false;
			}
			
			if (!_fingersScreenPos.ContainsKey(evt.fingerId)) {
				return false;
			}
			
			_fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);
			
			ProcessMove();
			
			return false;
		}
		
		public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled) {
				return false;
			}
			
			if (!_fingersScreenPos.ContainsKey(evt.fingerId)) {
				return false;
			}
			
			_fingersScreenPos.Remove(evt.fingerId);
			
			// Lifting a finger shifts the average, so it is captured again from the fingers that
			// remain.
			PrepareForMove();
			
			return false;
		}
		
		public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			OnLayerTouchEnded(layer, evt);
		}
		
		protected virtual void Start()
		{
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
		}
		
		protected virtual void OnDisable()
		{
			_fingersScreenPos.Clear();
		}
		
		private void PrepareForMove()
		{
			if (!_moveEnabled) {
				return;
			}
			
			Vector2 center = Vector2.zero;
			
			foreach (KeyValuePair<int, Vector2> valor in _fingersScreenPos) {
				center += _layer.ScreenToLocal(valor.Value);
			}
			
			_initialFingersLocalCenter = center / (float)_fingersScreenPos.Count;
		}
		
		private void ProcessMove()
		{
			if (!_moveEnabled) {
				return;
			}
			
			Vector2 center = Vector2.zero;
			
			foreach (KeyValuePair<int, Vector2> valor in _fingersScreenPos) {
				center += valor.Value;
			}
			
			Vector2 currentFingersScreenCenter = center / (float)_fingersScreenPos.Count;
			
			// Saved so that an axis with movement disabled can be restored after the shift.
			Vector2 initialLayerCenter = _layer.center;
			
			MatchLayerLocalScreen(_initialFingersLocalCenter, currentFingersScreenCenter);
			
			if (!horizontalEnabled) {
				_layer.center = new Vector2(initialLayerCenter.x, _layer.center.y);
			}
			
			if (!verticalEnabled) {
				_layer.center = new Vector2(_layer.center.x, initialLayerCenter.y);
			}
		}
		
		private void MatchLayerLocalScreen(Vector2 local, Vector2 screen) {
			// The shift is the gap between the target screen point and where the local point now
			// maps. Example: the point maps to (150,100) and the fingers average (160,100), so
			// screenPosition gains (10,0).
			_layer.screenPosition += screen - _layer.LocalToScreen(local);
		}
	}
}
