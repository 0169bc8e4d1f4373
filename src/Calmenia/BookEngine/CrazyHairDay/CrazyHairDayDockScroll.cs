/*
 * Makes a content layer drag-scrollable, with momentum, edge bounce and grid snap, on top of the
 * dragging AUMovable already does. A touch puts it in Held, where each frame samples velocity.
 * When the last tracked finger lifts it enters Momentum and keeps moving while friction slows it.
 * Inside the parent bounds it snaps x to a multiple of SNAP_GRID once slow; outside them it tweens
 * back inside. Both tweens report their end to OnBasicAnimEnded, which returns to None. Touches
 * are ignored while disabled or bouncing.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay {
public class CrazyHairDayDockScroll : AUMovable, AUBasicAnimListener
{
	/// <summary>
	/// Multiplied into velocity every Momentum frame. Inside, 1000 drops below the 50 stop
	/// threshold after 29 frames; outside, 1000 becomes 200 and then 40, falling under the 200
	/// bounce threshold on the third frame.
	/// </summary>
	private const float FRICTION_IN = 0.9f;
	private const float FRICTION_OUT = 0.2f;
	private const float BOUNCE_THRESHOLD = 200.0f;
	private const float STOP_THRESHOLD = 50.0f;
	private const float BOUNCE_DURATION = 0.2f;
	private const float SNAP_DURATION = 0.2f;
	
	public enum State
	{
		None,
		Held,
		Momentum,
		Bounce,
		Snap
	}
	
	/// <summary>
	/// Fingers whose touch began on this layer; moves and ends from other fingers are ignored.
	/// </summary>
	private System.Collections.Generic.List<int> _fingerIds = new System.Collections.Generic.List<int>();
	
	private State _state;
	private Vector2 _previousCenter;
	private Vector2 _velocity;
	private Vector2 _contentSize;
	
	private AUBasicAnim<Vector2> _bounceAnim = new AUBasicAnim<Vector2>();
	/// <summary>
	/// Public, so Unity serializes it and it can be set per scene.
	/// </summary>
	public float SNAP_GRID = 85f;
	private AUBasicAnim<Vector2> _snapAnim = new AUBasicAnim<Vector2>();
	
	// Constructor
	public CrazyHairDayDockScroll () {}
	
	#region Properties
	public new bool horizontalEnabled
	{
		get {return base.horizontalEnabled;}
		set {base.horizontalEnabled = value;}
	}
	
	public new bool verticalEnabled
	{
		get {return base.verticalEnabled;}
		set {base.verticalEnabled = value;}
	}
	
	public State state
	{
		get {return _state;}
	}
	#endregion
	#region LayerListener
	public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
	{
		if (!base.enabled)
		{
			return false;
		}
		if (_state == State.Bounce)
		{
			return false;
		}
	   	base.OnLayerTouchBegan(layer,evt);
		_fingerIds.Add(evt.fingerId);
		_state = State.Held;
		// Baseline for the first velocity sample in Update.
		_previousCenter = _layer.center;
		return false;
	}
	
	public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
	{
		if (!base.enabled)
		{
			return false;
		}
		if (_fingerIds.Contains(evt.fingerId) == false)
		{
			return false;
		}
		
		base.OnLayerTouchMoved(layer, evt);
		
		return false;
	}
	
	public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
	{
		if (!base.enabled)
		{
			return false;
		}
		if (_fingerIds.Contains(evt.fingerId) == false)
		{
			return false;
		}
		
		base.OnLayerTouchEnded(layer,evt);
		
		_fingerIds.Remove(evt.fingerId);
		
		// Momentum starts only when no tracked finger remains, and the content size used by the
		// boundary tests is measured at that moment.
		if (_fingerIds.Count == 0)
		{
			_state = State.Momentum;
			CalculateContentSize();
		}
		
		return false;
	}
	
	public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
	{
		// A canceled touch is handled as an ended one so its finger id is removed.
		OnLayerTouchEnded(layer, evt);
	}
	#endregion
	
	#region AUBasicAnimListener
	public void OnBasicAnimEnded(AUBasicAnim anim)
	{
		// Either tween ending returns the scroller to None.
		_state = State.None;
	}
	#endregion
	
	protected override void Start()
	{
		base.Start ();
		
		_bounceAnim.duration = BOUNCE_DURATION;
		_bounceAnim.easingFunc = AUBasicAnim.EaseInOut;
		_bounceAnim.AddTarget((Vector2 val) => {_layer.center = val;});
		_bounceAnim.AddListener(this);

		_snapAnim.duration = SNAP_DURATION;
		_snapAnim.easingFunc = AUBasicAnim.EaseInOut;
		_snapAnim.AddTarget((Vector2 val) => {_layer.position = val;});
		_snapAnim.AddListener(this);
		
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		// CrazyHairDayDock disables this component during its slide; clearing here stops a touch
		// begun before then from being followed afterward.
		_fingerIds.Clear();	
	}
	
	private void Update ()
	{
		_bounceAnim.Update();
		_snapAnim.Update();
		
		if (_state == State.Held)
		{
			// Example: moving 10 units in a 0.016 s frame gives 625 units per second.
			_velocity = (_layer.center - _previousCenter) / Time.deltaTime;
			_previousCenter = _layer.center;
		}
		else if (_state == State.Momentum)
		{
			_layer.position += _velocity * Time.deltaTime;
			
			if (!OutOfBoundary())
			{	
				_velocity *= FRICTION_IN;
					
				if (_velocity.magnitude < STOP_THRESHOLD)
				{
					_velocity = Vector2.zero;
					_state = State.Snap;
					PrepareForSnap();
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
			
		}
	}
	
	/// <summary>
	/// True when any edge of the content leaves the parent's area, tested in the parent's own
	/// coordinates. Content smaller than the parent always counts as out. With no parent, or an
	/// anchor other than BottomLeft or Center, it is false.
	/// </summary>
	private bool OutOfBoundary()
	{
		AULayer parent = _layer.parent;
		if(!parent)
		{
			return false;
		}
		
		// Out of boundary of the 4 sides
		float leftMost = _layer.center.x - _contentSize.x/2;
		float rightMost = _layer.center.x + _contentSize.x/2;
		float bottomMost = _layer.center.y - _contentSize.y/2;
		float topMost = _layer.center.y + _contentSize.y/2;
		
		switch(parent.anchor){
			case AULayer.Anchor.BottomLeft:
				if (leftMost > 0)
				{
					return true;
				}
				if (rightMost < parent.size.x)
				{
					return true;
				}
				if (bottomMost > 0)
				{
					return true;
				}
				if (topMost < parent.size.y)
				{
					return true;
				}
			break;
			case AULayer.Anchor.Center:
				if (leftMost > -parent.size.x/2)
				{
					return true;
				}
				if (rightMost < parent.size.x/2)
				{
					return true;
				}
				if (bottomMost > -parent.size.y/2)
				{
					return true;
				}
				if (topMost < parent.size.y/2)
				{
					return true;
				}
			break;
			default:
			break;
		}
		return false;
	}
	
	private void CalculateContentSize()
	{
		// Axis-aligned box of the rotated, scaled layer: 1000×100 at 0° stays 1000×100, and at 90°
		// becomes 100×1000.
		Vector2 size = new Vector2(
			Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x + 
			Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y,
			
			Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x + 
			Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y
		);
		_contentSize = size;
	}
	
	
	private void PrepareForBounce()
	{
		// Example for a BottomLeft parent 800 wide with content 2000 wide centered at 1100: the
		// left edge 100 is past 0, so the new center is 1000, putting the left edge at 0. Content
		// narrower than the parent is centered instead.
		_bounceAnim.fromValue = _layer.center;
			
		// To find the left most and right most of the content
			
		float leftMost = _layer.center.x - _contentSize.x/2;
		float rightMost = _layer.center.x + _contentSize.x/2;
		float bottomMost = _layer.center.y - _contentSize.y/2;
		float topMost = _layer.center.y + _contentSize.y/2;
		float newX = 0,newY = 0;
			
		AULayer parent = _layer.parent;
		switch(parent.anchor)
		{
			case AULayer.Anchor.BottomLeft:
				if (_contentSize.x < parent.size.x)
				{
					newX = parent.size.x/2;
				}
				else
				{
					if (leftMost > 0)
					{
						newX = _contentSize.x/2;
					}
					else if (rightMost < parent.size.x)
					{
						newX = parent.size.x - _contentSize.x/2;
					}
					else
					{
						newX = _layer.center.x;
					}
				}
				
				if (_contentSize.y < parent.size.y)
				{
					newY = parent.size.y/2;
				}
				else
				{
					if (bottomMost > 0)
					{
						newY = _contentSize.y/2;
					}
					else if (topMost < parent.size.y)
					{
						newY = parent.size.y - _contentSize.y/2;
					}
					else
					{
						newY = _layer.center.y;
					}
				}
			break;
			case AULayer.Anchor.Center:
				if (_contentSize.x < parent.size.x)
				{
					newX = 0;
				}
				else
				{
					if (leftMost > -parent.size.x/2)
					{
						newX = -parent.size.x/2+_contentSize.x/2;
					}
					else if (rightMost < parent.size.x/2)
					{
						newX = parent.size.x/2 - _contentSize.x/2;
					}
					else
					{
						newX = _layer.center.x;
					}
				}
				
				if (_contentSize.y < parent.size.y)
				{
					newY = 0;
				}
				else
				{
					if (bottomMost > -parent.size.y/2)
					{
						newY = -parent.size.y/2+_contentSize.y/2;
					}
					else if (topMost < parent.size.y/2)
					{
						newY = parent.size.y/2 - _contentSize.y/2;
					}
					else 
					{
						newY = _layer.center.y;
					}
				}
			break;
			default:
			break;
		}

		_bounceAnim.toValue = new Vector2(newX, newY);
		_bounceAnim.Play(true);
	}
	
	private void PrepareForSnap()
	{
		// Leaving Momentum at once stops Update from moving the layer while the snap tween runs.
		// Only x snaps: -300 / 85 ≈ -3.53 rounds to -4, giving -340.
		_state = State.None;
		_snapAnim.fromValue = _layer.position;
		
		float newX = Mathf.Round(_layer.position.x / SNAP_GRID) * SNAP_GRID;
		_snapAnim.toValue = new Vector2(newX, _layer.position.y);
		_snapAnim.Play (true);
	}
}
}
