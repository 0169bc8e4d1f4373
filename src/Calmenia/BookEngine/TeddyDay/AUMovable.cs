/*
 * Drags a layer with one or more fingers. Touch callbacks from the layer record each tracked
 * finger's screen position by finger id. Each touch begin or end re-anchors by storing the
 * fingers' average as a layer-local point. Each move shifts the layer's screen position so that
 * local point lands on the fingers' new screen average, then undoes any locked axis. Start must
 * run before any touch arrives, since it fetches the layer that the handlers rely on.
 */
namespace Calmenia.BookEngine.TeddyDay
{
	using UnityEngine;
	using System.Collections.Generic;
	
	[RequireComponent(typeof(AULayer))]
	public class AUMovable : MonoBehaviour, AUTouchListener
	{
		protected AULayer _layer;
		/// <summary>
		/// Screen position of each tracked finger, keyed by finger id; only fingers that began on
		/// this layer while it was enabled are tracked.
		/// </summary>
		private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();

		[SerializeField]
		private bool _moveEnabled = true;

		[SerializeField]
		private bool _horizontalEnabled = true;

		[SerializeField]
		private bool _verticalEnabled = true;

		/// <summary>
		/// Layer-local point under the fingers' average at the last re-anchor; moving keeps this
		/// point under the fingers.
		/// </summary>
		private Vector2 _initialFingersLocalCenter = Vector2.zero;


		protected bool moveEnabled {
			get { return _moveEnabled;}
			set {
				if (_moveEnabled == value)
				{
					return;
				}
				_moveEnabled = value;
				if (_moveEnabled) 
				{
					// Moves keep updating finger positions while moving is off, so re-enabling
					// re-anchors at the current fingers and the layer does not jump.
					PrepareForMove ();
				}
			}
		}

		protected bool horizontalEnabled {
			get { return _horizontalEnabled;}
			set {
				if (_horizontalEnabled == value)
				{
					return;
				}
				_horizontalEnabled = value;
				// Moving stays on while at least one axis is free; turning both axes off turns
				// moving off entirely.
				if (_horizontalEnabled || _verticalEnabled) {
					moveEnabled = true;
					PrepareForMove ();
				} else {
					moveEnabled = false;
				}
			}
		}

		protected bool verticalEnabled {
			get { return _verticalEnabled;}
			set {
				if (_verticalEnabled == value)
				{
					return;
				}
				_verticalEnabled = value;
				if (_horizontalEnabled || _verticalEnabled) 
				{
					moveEnabled = true;
					PrepareForMove ();
				}
				else
				{
					moveEnabled = false;
				}
			}
		}

		public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled)
			{
				return false;
			}

			// Dictionary.Add throws if this finger id is already tracked, so a finger must end or
			// cancel before its id begins again.
			_fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
			// Re-anchor so that adding a finger changes the average without moving the layer.
			PrepareForMove ();
			return false;
		}

		public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled)
			{
				return false;
			}

			// Ignores fingers that did not begin here, such as ones that began while disabled.
			if (!_fingersScreenPos.ContainsKey (evt.fingerId)) 
			{
				return false;
			}

			_fingersScreenPos [evt.fingerId] = _layer.LocalToScreen (evt.pos);
			ProcessMove ();
			return false;
		}

		public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled)
			{
				return false;
			}

			if (!_fingersScreenPos.ContainsKey (evt.fingerId)) 
			{
				return false;
			}

			_fingersScreenPos.Remove(evt.fingerId);
			// Re-anchor on the remaining fingers so that lifting one does not make the layer jump.
			PrepareForMove ();
			return false;
		}

		public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			OnLayerTouchEnded (layer, evt);
		}

		protected virtual void Start()
		{
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
		}

		protected virtual void OnDisable()
		{
			// The handlers ignore touches while disabled, so ends that arrive then would leave
			// stale fingers; clearing drops them.
			_fingersScreenPos.Clear ();
		}

		private void PrepareForMove()
		{
			if (!_moveEnabled) {
				return;
			}
			Vector2 avgScreenPosCenter = Vector2.zero;
			var fingerIter = _fingersScreenPos.GetEnumerator ();
			while (fingerIter.MoveNext()) {
				// Averages in layer-local space, so the anchor is a point on the layer rather than
				// a point on the screen.
				avgScreenPosCenter += _layer.ScreenToLocal (fingerIter.Current.Value);
			}
			_initialFingersLocalCenter = avgScreenPosCenter/_fingersScreenPos.Count;
		}

		private void ProcessMove()
		{
			if (!_moveEnabled) {
				return;
			}

			Vector2 avgScreenPosCenter = Vector2.zero;
			var fingerIter = _fingersScreenPos.GetEnumerator ();
			while (fingerIter.MoveNext()) {
				avgScreenPosCenter += fingerIter.Current.Value;
			}
			// Average finger position in screen space; for example, fingers at (100,40) and
			// (140,60) give (120,50).
			Vector2 currScreenPosCenter = avgScreenPosCenter/_fingersScreenPos.Count;

			Vector2 oldLayerCenter = _layer.center;
			// If the anchor now maps to screen (110,50) and the fingers average (120,50), the
			// layer's screen position moves by (10,0).
			MatchLayerLocalScreen (_initialFingersLocalCenter, currScreenPosCenter);
			// A locked axis keeps the center component from before the move, which discards that
			// part of the shift.
			if (!horizontalEnabled) {
				_layer.center = new Vector2 (oldLayerCenter.x, _layer.center.y);
			}
			if (!verticalEnabled) {
				_layer.center = new Vector2 (_layer.center.x, oldLayerCenter.y);
			}
		}

		private void MatchLayerLocalScreen(Vector2 local, Vector2 screen)
		{
			_layer.screenPosition += screen - _layer.LocalToScreen (local);
		}
	}
}
