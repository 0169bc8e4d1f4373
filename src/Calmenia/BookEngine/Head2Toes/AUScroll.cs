/*
 * Adds a fling and a bounce to a layer moved by touch. Touch callbacks track the pressed fingers
 * and pass touches to the base class, and while Held, Update turns the center's movement each
 * frame into a velocity. When the last finger lifts, the content's extent is measured. Update then
 * moves the layer with friction and brakes harder once an edge leaves the parent. Motion ends when
 * the layer stops, or when a short eased animation carries the center back in bounds and its end
 * callback returns the state to None.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Head2Toes
{
	[AddComponentMenu("Calmenia/AU Scroll")]
	public class AUScroll : AUMovable, AUBasicAnimListener
	{
		public enum State
		{
			None,
			Held,
			Momentum,
			Bounce
		}
		
		/// <summary>
		/// Friction factors are applied once per Update frame regardless of deltaTime, and the
		/// thresholds are speeds in layer units per second.
		/// </summary>
		const float FRICTION_IN = 0.9f;
		const float FRICTION_OUT = 0.2f;
		const float BOUNCE_THRESHOLD = 200;
		const float STOP_THRESHOLD = 50;
		
		const float BOUNCE_DURATION = 0.2f;
		
		State _state = State.None;
		
		Vector2 _previousCenter;
		Vector2 _velocity;		
		Vector2 _contentSize;
		/// <summary>
		/// Fingers pressed on this scroller; the layer starts coasting only when this list empties.
		/// </summary>
		List<int> _fingerIds = new List<int>();
		
		AUBasicAnim<Vector2> _bounceAnim = new AUBasicAnim<Vector2>();
		
		new public bool horizontalEnabled
		{
			get
			{
				return base.horizontalEnabled;
			}
			set
			{
				base.horizontalEnabled = value;
			}
		}
		
		new public bool verticalEnabled
		{
			get
			{
				return base.verticalEnabled;
			}
			set
			{
				base.verticalEnabled = value;
			}
		}
		
		public State state
		{
			get
			{
				return _state;
			}
		}
		
		public override bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;
			
			// Touches are ignored while bouncing, and the layer can be grabbed again once
			// OnBasicAnimEnded sets the state to None.
			if (_state == State.Bounce)
				return false;
			
			base.OnLayerTouchBegan (layer, evt);
			
			_fingerIds.Add(evt.fingerId);
			_state = State.Held;
			// Starting the sample here keeps earlier movement out of the first velocity.
			_previousCenter = _layer.center;
			
			return false;
		}
		
		public override bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;
			
			if (!_fingerIds.Contains(evt.fingerId))
				return false;
			
			base.OnLayerTouchMoved(layer, evt);
			
			return false;
		}

		public override bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;
			
			if (!_fingerIds.Contains(evt.fingerId))
				return false;
			
			base.OnLayerTouchEnded(layer, evt);
			
			_fingerIds.Remove(evt.fingerId);
			
			// The size is measured at release, so rotation or scale changes made while coasting do
			// not move the bounds.
			if (_fingerIds.Count == 0)
			{
				_state = State.Momentum;
				CalculateContentSize();
			}
			
			return false;
		}
		
		public override void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
			OnLayerTouchEnded(layer, evt);
		}
		
		public void OnBasicAnimEnded (AUBasicAnim anim)
		{
			_state = State.None;
		}
		
		protected override void Start ()
		{
			base.Start ();
			
			_bounceAnim.duration = BOUNCE_DURATION;
			_bounceAnim.easingFunc = AUBasicAnim.EaseInOut;
			_bounceAnim.AddTarget(delegate(Vector2 val) {
				_layer.center = val;
			});
			_bounceAnim.AddListener(this);
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			_fingerIds.Clear();
		}
		
		void Update ()
		{	
			_bounceAnim.Update();
		
			switch (_state)
			{
				case State.Held:
				{
					// For example, 10 units moved in 0.02 s gives 500 per second; the last sample
					// before release becomes the fling speed.
					_velocity = (_layer.center - _previousCenter) / Time.deltaTime;
					_previousCenter = _layer.center;
					break;
				}
				case State.Momentum:
				{
					_layer.position += _velocity * Time.deltaTime;
					
					// Inside bounds a speed of 60 becomes 54, then 48.6, and stops; outside, 1000
					// becomes 200, then 40, which starts the bounce.
					if (!OutOfBoundary())
					{
						_velocity *= FRICTION_IN;
						
						if (_velocity.magnitude < STOP_THRESHOLD)
						{
							_velocity = Vector2.zero;
							_state = State.None;
						}
					}
					else
					{
						_velocity *= FRICTION_OUT;
						
						if (_velocity.magnitude < BOUNCE_THRESHOLD)
						{
							_velocity = Vector2.zero;
							_state = State.Bounce;
							PrepareForBounce();
						}
					}
					
					break;
				}
			}
		}
		
		/// <summary>
		/// The anchor sets the parent's span: 0..size for BottomLeft and -size/2..size/2 for
		/// Center, while other anchors or no parent count as in bounds. Content smaller than the
		/// parent is always out: width 100 in a width of 300 has left &gt; 0 or right &lt; 300 for
		/// any center.
		/// </summary>
		bool OutOfBoundary ()
		{
			AULayer parentLayer = _layer.parent;
			
			if (!parentLayer)
				return false;
			
			float left = _layer.center.x - _contentSize.x / 2;
			float right = _layer.center.x + _contentSize.x / 2;
			float bottom = _layer.center.y - _contentSize.y / 2;
			float top = _layer.center.y + _contentSize.y / 2;
			
			switch (parentLayer.anchor)
			{
				case AULayer.Anchor.BottomLeft:
				{
					if (left > 0)
						return true;
					
					if (right < parentLayer.size.x)
						return true;
					
					if (bottom > 0)
						return true;
					
					if (top < parentLayer.size.y)
						return true;
					
					break;
				}
				case AULayer.Anchor.Center:
				{
					if (left > -parentLayer.size.x / 2)
						return true;
					
					if (right < parentLayer.size.x / 2)
						return true;
					
					if (bottom > -parentLayer.size.y / 2)
						return true;
					
					if (top < parentLayer.size.y / 2)
						return true;
					
					break;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Axis-aligned extent of the scaled, rotated rectangle: at 90 degrees the axes swap, and
		/// at 45 degrees a 100 by 100 layer spans about 141 each way.
		/// </summary>
		void CalculateContentSize ()
		{
			float angleInRadians = _layer.rotation * Mathf.Deg2Rad;
			float xInLocal = Mathf.Abs(Mathf.Cos(angleInRadians)) * _layer.size.x * _layer.scale.x + Mathf.Abs(Mathf.Sin(angleInRadians)) * _layer.size.y * _layer.scale.y;
			float yInLocal = Mathf.Abs(Mathf.Sin(angleInRadians)) * _layer.size.x * _layer.scale.x + Mathf.Abs(Mathf.Cos(angleInRadians)) * _layer.size.y * _layer.scale.y;
			_contentSize = new Vector2(xInLocal, yInLocal);
		}
		
		/// <summary>
		/// Per axis, smaller content is centered, a gap on the low side aligns the low edges, a gap
		/// on the high side aligns the high edges, and otherwise the axis stays. For example, with
		/// a BottomLeft parent 800 wide and content 1000 wide at center 600, left is 100, so xTo is
		/// 500. A parent is assumed because this runs only after OutOfBoundary returned true.
		/// </summary>
		void PrepareForBounce ()
		{
			_bounceAnim.fromValue = _layer.center;
			
			float left = _layer.center.x - _contentSize.x / 2;
			float right = _layer.center.x + _contentSize.x / 2;
			float bottom = _layer.center.y - _contentSize.y / 2;
			float top = _layer.center.y + _contentSize.y / 2;
			
			float xTo = 0;
			float yTo = 0;
			
			AULayer parentLayer = _layer.parent;
			
			switch (parentLayer.anchor)
			{
				case AULayer.Anchor.BottomLeft:
				{	
					if (_contentSize.x < parentLayer.size.x)
						xTo = parentLayer.size.x / 2;
					else if (left > 0)
						xTo = _contentSize.x / 2;
					else if (right < parentLayer.size.x)
						xTo = parentLayer.size.x - _contentSize.x / 2;
					else
						xTo = _layer.center.x;
					
					if (_contentSize.y < parentLayer.size.y)
						yTo = parentLayer.size.y / 2;
					else if (bottom > 0)
						yTo = _contentSize.y / 2;
					else if (top < parentLayer.size.y)
						yTo = parentLayer.size.y - _contentSize.y / 2;
					else
						yTo = _layer.center.y;
					
					break;
				}
				case AULayer.Anchor.Center:
				{
					if (_contentSize.x < parentLayer.size.x)
						xTo = 0;
					else if (left > -parentLayer.size.x / 2)
						xTo = -parentLayer.size.x / 2 + _contentSize.x / 2;
					else if (right < parentLayer.size.x / 2)
						xTo = parentLayer.size.x / 2 - _contentSize.x / 2;
					else
						xTo = _layer.center.x;
					
					if (_contentSize.y < parentLayer.size.y)
						yTo = 0;
					else if (bottom > -parentLayer.size.y / 2)
						yTo = -parentLayer.size.y / 2 + _contentSize.y / 2;
					else if (top < parentLayer.size.y / 2)
						yTo = parentLayer.size.y / 2 - _contentSize.y / 2;
					else
						yTo = _layer.center.y;
					
					break;
				}
			}
			
			_bounceAnim.toValue = new Vector2(xTo, yTo);
			_bounceAnim.Play(true);
		}
	}
}
