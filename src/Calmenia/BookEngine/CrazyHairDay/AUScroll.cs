/*
 * Adds inertial scrolling with a snap-back bounce on top of the base AUMovable touch handling. The
 * touch handlers track which fingers are down, and the state moves from Held to Momentum when the
 * last finger lifts. Update turns the per-frame drift of the layer's center into a velocity while
 * Held. While in Momentum it moves the layer by that velocity and damps it every frame. When the
 * content leaves a gap inside its parent and has slowed enough, PrepareForBounce animates the
 * center back into range, and the animation's end callback returns the state to None.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	[AddComponentMenu("Calmenia/AU Scroll")]
	public class AUScroll : AUMovable, AUBasicAnimListener
	{
		public new bool horizontalEnabled
		{
			get { return base.horizontalEnabled; }
			set { base.horizontalEnabled = value; }
		}
	
		public new bool verticalEnabled
		{
			get { return base.verticalEnabled; }
			set { base.verticalEnabled = value; }
		}
	
		/*
		 * This emun indicates what the state of the scroll is at the moment.
		 */
		public enum State
		{
			None,
			Held,
			Momentum,
			Bounce
		};
		/// <summary>
		/// Read-only from outside; it is changed only by the touch handlers, Update and the bounce
		/// animation's end callback.
		/// </summary>
		public State state
		{
			get { return _state; }
		}
	
		private const float FRICTION_IN = 0.9f; // 摩擦力，快拖动结束时，网格继续移动，与速度(velocity)相乘
		private const float FRICTION_OUT = 0.2f; // 摩擦力，已超出边界，网格将要回弹，与速度(velocity)相乘
		private const float BOUNCE_THRESHOLD = 200f; // 网格速度小于该值且已超出边界，网格回弹，单位像素/秒
		private const float STOP_THRESHOLD = 50f; // 网格速度小于该值，网格停止移动，单位像素/秒
		private const float BOUNCE_DURATION = 0.2f; // 回弹效果持续时间
	
		List<int> _fingerIds = new List<int>(); // 用于存储当前正在触摸的手指触控点id
		State _state;
		Vector2 _previousCenter; // 前一帧网格center
		Vector2 _velocity; // 当前网格移动速度
		Vector2 _contentSize; // 旋转之后的网格尺寸
		AUBasicAnim<Vector2> _bounceAnim = new AUBasicAnim<Vector2>(); // 回弹效果

		public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;

			// If still doing bounce effect, don't do other interactions, keep the effect continuing
			if (_state == State.Bounce)
				return false;
		
			base.OnLayerTouchBegan(layer, evt);
		
			// Recording each finger that starts here lets later move and end events ignore fingers
			// that began elsewhere or during a bounce.
			_fingerIds.Add(evt.fingerId);
		
			_state = State.Held;
			// Seeding the previous center makes the first Held frame measure only movement since
			// this touch, not leftover distance from earlier motion.
			_previousCenter = _layer.center;
			return false;
		}

		public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) 
		{
			if (!enabled)
				return false;
		
			// Check if the finger is existing
			if (!_fingerIds.Contains(evt.fingerId))
				return false;
		
			base.OnLayerTouchMoved(layer, evt);
		
			return false;
		}

		public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;		

			if (!_fingerIds.Contains(evt.fingerId))
				return false;
		
			base.OnLayerTouchEnded(layer, evt);

			// List.Remove drops one occurrence, so momentum starts only once every recorded finger
			// has lifted.
			_fingerIds.Remove(evt.fingerId);
		
			if (_fingerIds.Count == 0) {
				_state = State.Momentum;
				// The rotated size is taken once per release and reused by OutOfBoundary and
				// PrepareForBounce for the whole momentum and bounce phase.
				CalculateContentSize();
			}
		
			return false;
		}

		public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) 
		{
			// A cancel goes through the same path as a release, so a canceled drag still coasts.
			OnLayerTouchEnded(layer, evt);
		}
	
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			// In the shown code only _bounceAnim registers this object as a listener, so this runs
			// when the snap-back finishes.
			_state = State.None;
		}

	
		protected override void Start() 
		{
			base.Start();

			_bounceAnim.duration = BOUNCE_DURATION;
			_bounceAnim.easingFunc = AUBasicAnim.EaseInOut;
			// The animation writes the layer's center directly on each update; fromValue and
			// toValue are filled later by PrepareForBounce.
			_bounceAnim.AddTarget(val => _layer.center = val);
			_bounceAnim.AddListener(this);
		}

		protected override void OnDisable() 
		{
			base.OnDisable();
		
			_fingerIds.Clear();
		}
	
	
		/// <summary>
		/// The bounce animation is advanced every frame whatever the state, because setting _state
		/// does not stop it.
		/// </summary>
		void Update()
		{
			// Update current bounce anim
			_bounceAnim.Update();

			// Calculate current velocity
			if (_state == State.Held) 
			{
				// Velocity is the center's displacement over the last frame divided by that
				// frame's duration; e.g. a 10-unit move in a 0.02 s frame gives 500 per second.
				_velocity = (_layer.center - _previousCenter) / Time.deltaTime;
				_previousCenter = _layer.center;			

			} else if (_state == State.Momentum) 
			{
				_layer.position += _velocity * Time.deltaTime;

				if (!OutOfBoundary())
				{
					// Is inside the boundary

					_velocity *= FRICTION_IN; // reduce current speed
					// Friction is applied once per frame rather than scaled by time. From 1000,
					// the value 1000·0.9^n first drops below 50 at n = 29, so the content coasts
					// for 29 frames.
					if (_velocity.magnitude < STOP_THRESHOLD)
					{
						_velocity = Vector2.zero;
						_state = State.None;
					}
				}
				else
				{
					// Is outside the boundary

					_velocity *= FRICTION_OUT;
					// Outside the bounds the damping is much stronger. 1000 becomes 200 after one
					// frame, which is not yet below the threshold, and 40 after the second frame,
					// which starts the bounce.
					if (_velocity.magnitude < BOUNCE_THRESHOLD)
					{
						_velocity = Vector2.zero;
						_state = State.Bounce;
						PrepareForBounce();
					}
				}
			}
		}

		/// <summary>
		/// Returns true when any edge of the rotated content box leaves a gap inside the parent,
		/// for the two anchors handled. Any other anchor, or no parent, counts as inside. Content
		/// narrower than the parent always leaves a gap: at width 600 in an 800-wide BottomLeft
		/// parent, left ≤ 0 forces right ≤ 600 &lt; 800, so it always bounces.
		/// </summary>
		private bool OutOfBoundary()
		{
			AULayer parent = _layer.parent;
			if (!parent)
				return false;
		
			// top is center.y minus half the height, so it is the smaller y value and bottom is
			// the larger one.
			float left = _layer.center.x - _contentSize.x / 2f;
			float right = _layer.center.x + _contentSize.x / 2f;
			float top = _layer.center.y - _contentSize.y / 2f;
			float bottom = _layer.center.y + _contentSize.y / 2f;
		
			switch (parent.anchor)
			{
			case AULayer.Anchor.BottomLeft:
				if (left > 0f)// Is on the left side
					return true;
				if (right < parent.size.x)// Is on the right side
					return true;
				if (top > 0f)// Is on the bottom
					return true;
				if (bottom < parent.size.y)// Is on the top
					return true;
				break;
			case AULayer.Anchor.Center:
				if (left > -parent.size.x / 2f)// Is on the left side
					return true;
				if (right < parent.size.x / 2f)// Is on the right side
					return true;
				if (top > -parent.size.y / 2f)// Is on the bottom
					return true;
				if (bottom < parent.size.y / 2f) // Is on the top
					return true;
				break;
			}
		
			return false;
		}
	
		// Get rotated size of a layer
		private void CalculateContentSize()
		{
			// Gives the axis-aligned bounding box of the scaled layer after rotating it by the
			// given degrees. A 200×100 layer at 90° gives 100×200; at 45° both sides become about
			// 0.707·300 ≈ 212.
			float newWidth = Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x
				+ Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;
			float newHeight = Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x 
				+ Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;
		
			_contentSize = new Vector2(newWidth, newHeight);
		}
	
		/// <summary>
		/// This runs only after OutOfBoundary returned true, which requires a parent, so parent is
		/// not null-checked here. Each axis is chosen separately: content smaller than the parent
		/// is centered, otherwise the edge showing a gap is snapped flush, and an axis with no gap
		/// keeps its position.
		/// </summary>
		private void PrepareForBounce()
		{
			_bounceAnim.fromValue = _layer.center;
		
			// Create target bounce position
			float left = _layer.center.x - _contentSize.x / 2f;
			float right = _layer.center.x + _contentSize.x / 2f;
			float top = _layer.center.y - _contentSize.y / 2f;
			float bottom = _layer.center.y + _contentSize.y / 2f;
		
			float bounceX = 0f;
			float bounceY = 0f;
		
			AULayer parent = _layer.parent;
			switch (parent.anchor)
			{
			case AULayer.Anchor.BottomLeft:
				// For example, with a BottomLeft parent 800 wide and content 1000 wide with its
				// left edge at 50, the content is not smaller and left > 0, so bounceX = 500 and
				// the left edge lands at 0.
				if (_contentSize.x < parent.size.x)
					bounceX = parent.size.x / 2f;
				else if (left > 0f)
					bounceX = _contentSize.x / 2f;
				else if (right < parent.size.x)
					bounceX = parent.size.x - _contentSize.x / 2f;
				else
					bounceX = _layer.center.x;

				if (_contentSize.y < parent.size.y)
					bounceY = parent.size.y / 2f;
				else if (top > 0f)
					bounceY = _contentSize.y / 2f;
				else if (bottom < parent.size.y)
					bounceY = parent.size.y - _contentSize.y / 2f;
				else
					bounceY = _layer.center.y;
				break;
			case AULayer.Anchor.Center:
				// The same rules apply with the parent's origin at its middle, so centering means
				// 0 and flush edges sit at plus or minus half the parent size.
				if (_contentSize.x < parent.size.x)
					bounceX = 0f;
				else if (left > -parent.size.x / 2f)
					bounceX = -parent.size.x / 2f + _contentSize.x / 2f;
				else if (right < parent.size.x / 2f)
					bounceX = parent.size.x / 2f - _contentSize.x / 2f;
				else
					bounceX = _layer.center.x;

				if (_contentSize.y < parent.size.y)
					bounceY = 0f;
				else if (top > -parent.size.y / 2f)
					bounceY = -parent.size.y / 2f + _contentSize.y / 2f;
				else if (bottom < parent.size.y / 2f)
					bounceY = parent.size.y / 2f - _contentSize.y / 2f;
				else
					bounceY = _layer.center.y;
				break;
			}
		
			_bounceAnim.toValue = new Vector2(bounceX, bounceY);
			_bounceAnim.Play(true);
		}
	
	}
}
