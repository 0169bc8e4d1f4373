/*
 * Lets a layer be dragged by touch, keeps it gliding after release, and springs it back when it
 * leaves a gap inside its parent. The touch handlers track which fingers began on the layer and
 * switch the state from Held to Momentum when the last one lifts. Update reads the state each
 * frame to sample velocity, apply friction, or hand over to _bounceAnim, whose end callback
 * returns the state to None. _contentSize is measured at release and must be set before Momentum
 * runs the boundary checks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.QuickBook
{
	[AddComponentMenu("Calmenia/AU Scroll")]
	public class AUScroll : AUMovable, AUBasicAnimListener
	{
		/// <summary>
		/// None is idle, Held tracks a drag, Momentum coasts after release, and Bounce runs the
		/// return animation and blocks new touches.
		/// </summary>
		public enum State
		{
			None,
			Held,
			Momentum,
			Bounce,
		};

		/// <summary>
		/// Per-frame velocity multipliers: inside the bounds a 625 units/s fling drops under
		/// STOP_THRESHOLD after 24 frames (625 × 0.9^24 ≈ 50); outside it falls to 125 in one
		/// frame, which is already under BOUNCE_THRESHOLD.
		/// </summary>
		const float FRICTION_IN = 0.9f;
		const float FRICTION_OUT = 0.2f;
		const float BOUNCE_THRESHOLD = 200.0f;
		const float STOP_THRESHOLD = 50.0f;
		const float BOUNCE_DURATION = 0.2f;

		private State _state;

		public bool horizontalEnabled {
			get {
				return base.horizontalEnabled;
			}
			set {
				base.horizontalEnabled = value;
			}
		}

		public bool verticalEnabled {
			get {
				return base.verticalEnabled;
			}
			set {
				base.verticalEnabled = value;
			}
		}

		public State state {
			get {
				return _state;
			}
		}

		private Vector2 _previousCenter;
		private Vector2 _velocity;

		/// <summary>
		/// Fingers whose touch began here. Moves and ends from other fingers are ignored, and
		/// momentum starts only once this list empties.
		/// </summary>
		private List<int> _fingerIds = new List<int>();

		private AUBasicAnim<Vector2> _bounceAnim = new AUBasicAnim<Vector2>();

		private Vector2 _contentSize;

		public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled) {
				return false;
			}

			// A touch during the return animation is ignored, so a drag cannot compete with the
			// animation's writes to center.
			if (_state == State.Bounce) {
				return false;
			}

			base.OnLayerTouchBegan(layer, evt);

			_fingerIds.Add(evt.fingerId);

			_state = State.Held;
			_previousCenter = _layer.center;

			return false;
		}

		public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled) {
				return false;
			}

			if (!_fingerIds.Contains(evt.fingerId)) {
				return false;
			}

			base.OnLayerTouchMoved(layer, evt);

			return false;
		}

		public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled) {
				return false;
			}

			if (!_fingerIds.Contains(evt.fingerId)) {
				return false;
			}

			base.OnLayerTouchEnded(layer, evt);

			_fingerIds.Remove(evt.fingerId);

			if (_fingerIds.Count == 0) {
				_state = State.Momentum;
				// Measured once per release because both the Momentum boundary checks and
				// PrepareForBounce rely on it.
				CalculateContentSize();
			}

			return false;
		}

		public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			OnLayerTouchEnded(layer, evt);
		}

		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			_state = State.None;
		}

		protected override void Start()
		{
			base.Start();

			_bounceAnim.duration = BOUNCE_DURATION;
			_bounceAnim.easingFunc = AUBasicAnim.EaseInOut;
			_bounceAnim.AddTarget((Vector2 val) => {
				_layer.center = val;
			});

			_bounceAnim.AddListener(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// Ids of fingers still down at disable time would otherwise keep the count above zero
			// after re-enabling, so momentum would never start.
			_fingerIds.Clear();
		}

		void Update()
		{
			_bounceAnim.Update();

			if (_state == State.Held) {
				// Velocity is in units per second: a 10-unit move over a 0.016 s frame gives 625.
				_velocity = ((_layer.center - _previousCenter) / Time.deltaTime);
				_previousCenter = _layer.center;
			}
			else if (_state == State.Momentum) {
				_layer.position += _velocity * Time.deltaTime;

				if (!OutOfBoundary()) {
					_velocity *= FRICTION_IN;
					
					if (_velocity.magnitude < STOP_THRESHOLD) {
						_velocity = Vector2.zero;
						_state = State.None;
					}
				}
				else {
					_velocity *= FRICTION_OUT;

					if (_velocity.magnitude < BOUNCE_THRESHOLD) {
						_velocity = Vector2.zero;
						_state = State.Bounce;
						PrepareForBounce();
					}
				}
			}
		}

		/// <summary>
		/// True when the content's bounding box leaves part of the parent uncovered, for example
		/// when a BottomLeft parent's content has its left edge xMin above 0. With no parent, or an
		/// anchor other than BottomLeft or Center, the content counts as inside.
		/// </summary>
		private bool OutOfBoundary()
		{
			AULayer parent = _layer.parent;
			if (!parent)
				return false;

			float xMin = (_layer.center.x - _contentSize.x / 2);
			float xMax = (_layer.center.x + _contentSize.x / 2);
			float yMin = (_layer.center.y - _contentSize.y / 2);
			float yMax = (_layer.center.y + _contentSize.y / 2);

			switch (parent.anchor) {
				case AULayer.Anchor.BottomLeft: {
					if (xMin > 0.0f)
						return true;
					if (xMax < parent.size.x)
						return true;
					if (yMin > 0.0f)
						return true;
					if (yMax < parent.size.y)
						return true;

					break;
				}
				case AULayer.Anchor.Center: {
					if (xMin > (-parent.size.x / 2))
						return true;
					if (xMax < (parent.size.x / 2))
						return true;
					if (yMin > (-parent.size.y / 2))
						return true;
					if (yMax < (parent.size.y / 2))
						return true;

					break;
				}
			}
			return false;
		}

		/// <summary>
		/// Axis-aligned size of the rotated, scaled layer: a 100×50 layer at 0° gives 100×50, and
		/// at 90° it gives 50×100.
		/// </summary>
		private void CalculateContentSize()
		{
			float width = Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x
				+ Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;
			float height = Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x
				+ Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;

			_contentSize = new Vector2(width, height);
		}

		/// <summary>
		/// Chooses the center to animate to, one axis at a time. Content smaller than the parent is
		/// centered; otherwise the edge that left a gap snaps to the parent's edge, and an axis
		/// with no gap keeps its center. Example: a BottomLeft parent 300 wide and content 500 wide
		/// centered at 280 give xMin = 30 &gt; 0, so tx = 250 and the left edge lands on 0.
		/// </summary>
		private void PrepareForBounce()
		{
			_bounceAnim.fromValue = _layer.center;

			float xMin = (_layer.center.x - _contentSize.x / 2);
			float xMax = (_layer.center.x + _contentSize.x / 2);
			float yMin = (_layer.center.y - _contentSize.y / 2);
			float yMax = (_layer.center.y + _contentSize.y / 2);

			float tx = 0.0f; // Target center X
			float ty = 0.0f; // Target center Y
			
			AULayer parent = _layer.parent;
			switch (parent.anchor) {
				case AULayer.Anchor.BottomLeft: {
					if (_contentSize.x < parent.size.x)
						tx = parent.size.x / 2;
					else if (xMin > 0.0f)
						tx = _contentSize.x / 2;
					else if (xMax < parent.size.x)
						tx = parent.size.x - _contentSize.x / 2;
					else
						tx = _layer.center.x;

					if (_contentSize.y < parent.size.y)
						ty = parent.size.y / 2;
					else if (yMin > 0.0f)
						ty = _contentSize.y / 2;
					else if (yMax < parent.size.y)
						ty = parent.size.y - _contentSize.y / 2;
					else
						ty = _layer.center.y;

					break;
				}
				case AULayer.Anchor.Center: {
					if (_contentSize.x < parent.size.x)
						tx = 0.0f;
					else if (xMin > (-parent.size.x / 2))
						tx = (-parent.size.x / 2) + _contentSize.x / 2;
					else if (xMax < (parent.size.x / 2))
						tx = (parent.size.x / 2) - _contentSize.x / 2;
					else
						tx = _layer.center.x;
					
					if (_contentSize.y < parent.size.y)
						ty = 0.0f;
					else if (yMin > (-parent.size.y / 2))
						ty = (-parent.size.y / 2) + _contentSize.y / 2;
					else if (yMax < (parent.size.y / 2))
						ty = (parent.size.y / 2) - _contentSize.y / 2;
					else
						ty = _layer.center.y;

					break;
				}
			}
			
			_bounceAnim.toValue = new Vector2(tx, ty);
			
			_bounceAnim.Play(true);
		}
	}
}
