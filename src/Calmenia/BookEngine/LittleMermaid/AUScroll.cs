/*
 * Turns drags on a layer into scrolling with momentum and a snap-back when the content ends up
 * leaving a gap at its parent's edges. The touch callbacks record which fingers began on the layer
 * and set the state to Held. While Held, Update samples the layer's center each frame to estimate
 * a velocity. When the last recorded finger lifts, the content's rotated bounding size is measured
 * and the state becomes Momentum; Update then moves the layer and damps the velocity, much harder
 * once it is out of bounds. When it is slow enough out of bounds, PrepareForBounce plays an eased
 * move to a clamped center, and the animation's end callback puts the state back to None.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid {
	[AddComponentMenu("Calmenia/AU Scroll")]
	public class AUScroll : AUMovable, AUBasicAnimListener {
		/// <summary>
		/// None is idle, Held means at least one recorded finger is down, Momentum is coasting
		/// after release, and Bounce lasts while the snap-back animation runs.
		/// </summary>
		public enum State {
			None,
			Held,
			Momentum,
			// A transitional state.
			Bounce
		}

		/// <summary>
		/// Applied once per frame, not per second, so the decay depends on frame rate: 1000 px/s
		/// falls below STOP_THRESHOLD after 29 frames (1000 × 0.9^29 ≈ 47).
		/// </summary>
		private const float		FRICTION_IN = 0.9f;
		/// <summary>
		/// Out of bounds the damping is far stronger: 1000 px/s becomes 200 and then 40, so after
		/// two frames it drops under BOUNCE_THRESHOLD and the snap-back starts.
		/// </summary>
		private const float		FRICTION_OUT = 0.2f;
		/// <summary>
		/// Both thresholds are in pixels per second and are compared against the velocity's
		/// magnitude.
		/// </summary>
		private const float		BOUNCE_THRESHOLD = 200;
		private const float		STOP_THRESHOLD = 50;
		private const float		BOUNCE_DURATION = 0.2f;

		private State			_state;
		private Vector2			_previousCenter;
		private Vector2			_velocity;		// pixel per seconds.
		private Vector2			_contentSize;
		/// <summary>
		/// Momentum only starts once this list is empty, so lifting one of two fingers keeps the
		/// state Held.
		/// </summary>
		private List<int>		_fingerIds = new List<int>();
		private AUBasicAnim<Vector2> _bounceAnim = new AUBasicAnim<Vector2>();

		/*
		 * Public interface
		 */
		public State			state { get { return _state; } }

		// Lock movement value
		public new bool 		horizontalEnabled { get { return base.horizontalEnabled; } set { base.horizontalEnabled = value; } }
		public new	bool		verticalEnabled { get { return base.verticalEnabled; } set { base.verticalEnabled = value; } }

		/*
		 * Override methods
		 */
		public override bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt) {
			if (!this.enabled) {
				return false;
			}

			// A touch during the snap-back is not recorded, so its later move and end events are
			// dropped by the Contains checks as well.
			if (_state == State.Bounce) {
				return false;
			}

			base.OnLayerTouchBegan (layer, evt);

			_fingerIds.Add (evt.fingerId);
			_state = State.Held;
			// Seeds the sample point so the first Held frame measures only movement made since the
			// touch began.
			_previousCenter = _layer.center;

			return false;
		}


		public override bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt) {
			if (!this.enabled) {
				return false;
			}

			// Ignores fingers that did not begin on this layer or that began during a bounce.
			if (!_fingerIds.Contains (evt.fingerId)) {
				return false;
			}

			base.OnLayerTouchMoved (layer, evt);

			return false;
		}


		public override bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt) {
			if (!this.enabled) {
				return false;
			}

			if (!_fingerIds.Contains (evt.fingerId)) {
				return false;
			}

			base.OnLayerTouchEnded (layer, evt);

			_fingerIds.Remove (evt.fingerId);

			if (_fingerIds.Count == 0) {
				_state = State.Momentum;
				// Content size is measured only at release, so any rotation or scale change during
				// momentum is not reflected in the bounds checks.
				CalculateContentSize ();
			}

			return false;
		}


		public override void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt) {
			// A cancel counts as a lift, so the content still coasts and bounces afterwards.
			OnLayerTouchEnded (layer, evt);
		}


		/// <summary>
		/// Called by _bounceAnim through AddListener in Start, once the snap-back finishes.
		/// </summary>
		public void OnBasicAnimEnded (AUBasicAnim anim) {
			_state = State.None;
		}


		protected override void Start () {
			base.Start ();

			// The animation is configured once, and its target writes each interpolated value
			// directly into the layer's center.
			_bounceAnim.duration = BOUNCE_DURATION;
			_bounceAnim.easingFunc = AUBasicAnim.EaseInOut;
			_bounceAnim.AddTarget ( (val) => {
				_layer.center = val;
			});
			_bounceAnim.AddListener (this);
		}


		protected override void OnDisable () {
			base.OnDisable ();

			// While disabled, OnLayerTouchEnded returns early and never removes fingers, so the
			// list is cleared here to keep stale ids from blocking momentum later.
			_fingerIds.Clear ();
		}

		private void Update () {
			// Ticked every frame whatever the state, so a playing bounce keeps advancing.
			_bounceAnim.Update ();

			if (_state == State.Held)
			{
				// Calculate velocity
				_velocity = (_layer.center - _previousCenter) / Time.deltaTime;
				// Example: a center that moved 10 px during a 0.02 s frame gives a velocity of 500
				// px/s.
				_previousCenter = _layer.center;
			}
			else if (_state == State.Momentum) {
				// Keep moving with inertial.
				_layer.position += _velocity * Time.deltaTime;

				if (!OutOfBoundary ()) {
					_velocity *= FRICTION_IN;
					if (_velocity.magnitude < STOP_THRESHOLD) {
						_velocity = Vector2.zero;
						_state = State.None;
					}
				}
				else
				{
					_velocity *= FRICTION_OUT;
					if (_velocity.magnitude < BOUNCE_THRESHOLD) {
						_velocity = Vector2.zero;
						_state = State.Bounce;

						PrepareForBounce ();
					}
				}
			}
		}

		/// <summary>
		/// Builds the content rectangle around the layer's center from _contentSize. It reports out
		/// of bounds when any content edge sits inside the matching parent edge. If content is
		/// narrower than the parent on an axis, one of that axis's tests always passes, so small
		/// content always ends in a bounce.
		/// </summary>
		private bool OutOfBoundary () {
			AULayer p = _layer.parent as AULayer;

			// Not allow to scroll if scroll view is not attach to parent.
			if (!p) {
				// Without a parent layer the content is never out of bounds, so momentum ends only
				// by friction.
				return false;
			}

			float xMin = _layer.center.x - _contentSize.x / 2.0f;
			float xMax = _layer.center.x + _contentSize.x / 2.0f;
			float yMin = _layer.center.y - _contentSize.y / 2.0f;
			float yMax = _layer.center.y + _contentSize.y / 2.0f;

			switch (p.anchor) {
			case AULayer.Anchor.BottomLeft:
				if (xMin > 0)
					return true;
				
				if (xMax < p.size.x)
					return true;

				if (yMin > 0)
					return true;

				if (yMax < p.size.y)
					return true;
				break;
			case AULayer.Anchor.Center:
				// Center anchor puts the parent's edges at ±size/2: with a parent 800 wide and
				// content 1000 wide at x 150, xMin is −350, which is greater than −400, so the
				// content is out of bounds.
				if (xMin > -p.size.x / 2.0f)
					return true;
				
				if (xMax < p.size.x / 2.0f)
					return true;

				if (yMin > -p.size.y / 2.0f)
					return true;

				if (yMax < p.size.y / 2.0f)
					return true;
				break;
			// Any other anchor is never treated as out of bounds.
			default:
				break;
			}

			return false;
		}

		/// <summary>
		/// Width and height of the axis-aligned box around the scaled, rotated layer: a 100×50
		/// layer at 90° gives 50×100, and at 0° it stays 100×50.
		/// </summary>
		private void CalculateContentSize () {
			float contentWidth = 
				Mathf.Abs (Mathf.Cos (_layer.rotation * Mathf.PI / 180.0f)) * _layer.size.x * _layer.scale.x +
				Mathf.Abs (Mathf.Sin (_layer.rotation * Mathf.PI / 180.0f)) * _layer.size.y * _layer.scale.y;
			
			float contentHeight =
				Mathf.Abs (Mathf.Sin (_layer.rotation * Mathf.PI / 180.0f)) * _layer.size.x * _layer.scale.x +
				Mathf.Abs (Mathf.Cos (_layer.rotation * Mathf.PI / 180.0f)) * _layer.size.y * _layer.scale.y;

			_contentSize = new Vector2 (contentWidth, contentHeight);
		}

		/// <summary>
		/// Chooses the snap-back target one axis at a time. Content smaller than the parent is
		/// centered, a gap on the low side aligns the low edges, a gap on the high side aligns the
		/// high edges, and otherwise the axis keeps its value. Example with a BottomLeft parent 800
		/// wide and content 1000 wide at x 550: xMin is 50 &gt; 0, so newX becomes 500.
		/// </summary>
		private void PrepareForBounce () {
			_bounceAnim.fromValue = _layer.center;

			float xMin = _layer.center.x - _contentSize.x / 2.0f;
			float xMax = _layer.center.x + _contentSize.x / 2.0f;
			float yMin = _layer.center.y - _contentSize.y / 2.0f;
			float yMax = _layer.center.y + _contentSize.y / 2.0f;

			float newX = 0.0f, newY = 0.0f;
			// The parent is not null-checked here because the only caller runs after OutOfBoundary
			// returned true, which requires a parent layer.
			AULayer p = _layer.parent as AULayer;
			switch (p.anchor) {
			case AULayer.Anchor.BottomLeft:
				if (_contentSize.x < p.size.x) 
					newX = p.size.x / 2.0f;
				else if (xMin > 0) 
					newX = _contentSize.x / 2.0f;
				else if (xMax < p.size.x)
					newX = p.size.x - _contentSize.x / 2.0f;
				else
					newX = _layer.center.x;
				
				if (_contentSize.y < p.size.y)
					newY = p.size.y / 2.0f;
				else if (yMin > 0)
					newY = _contentSize.y / 2.0f;
				else if (yMax < p.size.y)
					newY = p.size.y - _contentSize.y / 2.0f;
				else
					newY = _layer.center.y;

				break;
			case AULayer.Anchor.Center:
				if (_contentSize.x < p.size.x) 
					newX = 0;
				else if (xMin > -p.size.x / 2.0f) 
					newX = -p.size.x / 2.0f + _contentSize.x / 2.0f;
				else if (xMax < p.size.x / 2.0f)
					newX = p.size.x / 2.0f - _contentSize.x / 2.0f;
				else
					newX = _layer.center.x;
				
				if (_contentSize.y < p.size.y)
					newY = 0;
				else if (yMin > -p.size.y / 2.0f)
					newY = -p.size.y / 2.0f + _contentSize.y / 2.0f;
				else if (yMax < p.size.y / 2.0f)
					newY = p.size.y / 2.0f - _contentSize.y / 2.0f;
				else
					newY = _layer.center.y;
				break;

			default:
				break;
			}

			// Animates from the current center, which was stored in fromValue above, to the
			// clamped one.
			_bounceAnim.toValue = new Vector2 (newX, newY);
			_bounceAnim.Play (true);
		}
	}
}
