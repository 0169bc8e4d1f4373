/*
 * Adds two-finger rotation and scaling to a layer, on top of AUMovable's touch handling. Each
 * touch start or end records or drops that finger's screen position, then takes a baseline
 * snapshot. The baseline holds the angle and per-axis spans between the first two fingers, plus
 * the layer's rotation and scale at that moment. Each move updates the finger's position and sets
 * rotation and scale from the change against that baseline, with the layer's anchor switched to
 * Center while they are applied. Only the two earliest fingers still down drive the gesture; any
 * later finger waits until one of them lifts.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid
{
	[AddComponentMenu("Calmenia/AU Gesture")]
	public class AUGesture : AUMovable
	{
		[SerializeField]
		private bool _rotationEnabled = true;
		
		[SerializeField]
		private bool _scaleXEnabled = true;
		
		[SerializeField]
		private bool _scaleYEnabled = true;
		
		[SerializeField]
		private bool _keepRatio = true;
		
		// Scaling
		[SerializeField]
		private float _maxScaleX = 1f;
		
		[SerializeField]
		private float _maxScaleY = 1f;
		
		[SerializeField]
		private float _minScaleX = 0.5f;
		
		[SerializeField]
		private float _minScaleY = 0.5f;

		/// <summary>
		/// Start of the baseline captured by PrepareForRotation and PrepareForScale. Each move is
		/// measured against this baseline, not against the previous move.
		/// </summary>
		private float _initialScaleX = 1f;
		
		private float _initialScaleY = 1f;
		
		private float _initialTwoFingersScreenAngle;
		
		private float _initialLayerScreenRotation;
		
		private float _initialTwoFingersScreenSpanX;
		
		private float _initialTwoFingersScreenSpanY;
		
		public bool rotationEnabled {
			get {
				return _rotationEnabled;
			}
			// Changing any of these flags takes a new baseline, so a gesture in progress continues
			// from the layer's current state.
			set {
				if (_rotationEnabled == value)
					return;
				
				_rotationEnabled = value;

				PrepareForRotation();
			}
		}
		
		public bool scaleXEnabled {
			get {
				return _scaleXEnabled;
			}
			set {
				if (_scaleXEnabled == value)
					return;
				
				_scaleXEnabled = value;

				PrepareForScale();
			}
		}
		
		public bool scaleYEnabled {
			get {
				return _scaleYEnabled;
			}
			set {
				if (_scaleYEnabled == value)
					return;
				
				_scaleYEnabled = value;
				
				PrepareForScale();
			}
		}
		
		public bool keepRatio {
			get {
				return _keepRatio;
			}
			set {
				if (_keepRatio == value)
					return;
				
				_keepRatio = value;

				PrepareForScale();
			}
		}
		
		public bool moveEnabled
		{
			get {
				return base.moveEnabled;
			}
			set {
				base.moveEnabled = value;
			}
		}

		/// <summary>
		/// Which axes the current gesture scales, decided from where the fingers were when the
		/// baseline was taken.
		/// </summary>
		private bool _shouldScaleX;
		
		private bool _shouldScaleY;
		
		/// <summary>
		/// Limits for the current gesture, widened so that they include the starting scale.
		/// </summary>
		private float _maxX;
		
		private float _maxY;
		
		private float _minX;
		
		private float _minY;
		
		/// <summary>
		/// Screen position for each finger id. An id must end before it begins again, because
		/// Dictionary.Add throws on a duplicate key.
		/// </summary>
		private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
		
		/// <summary>
		/// Fingers in touch order; the first two entries choose the fingers that drive the gesture.
		/// </summary>
		private List<int> _fingersOrder = new List<int>();
		
		public float maxScaleX {
			get { return _maxScaleX; }
			// A negative limit is stored as 0.
			set { _maxScaleX = (value > 0) ? value : 0; }
		}
		
		public float maxScaleY {
			get { return _maxScaleY; }
			set { _maxScaleY = (value > 0) ? value : 0; }
		}
		
		public float minScaleX {
			get { return _minScaleX; }
			set { _minScaleX = (value > 0) ? value : 0; }
		}
		
		public float minScaleY {
			get { return _minScaleY; }
			set { _minScaleY = (value > 0) ? value : 0; }
		}

		public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;
			
			_fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
			_fingersOrder.Add(evt.fingerId);

			// A new finger takes a new baseline, so adding a second finger starts the gesture from
			// the layer's current rotation and scale.
			PrepareForRotation();
			PrepareForScale();

			base.OnLayerTouchBegan(layer, evt);
			return false;
		}

		public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;

			// Moves from fingers that began while the component was disabled, or that OnDisable
			// cleared, are ignored.
			if (!_fingersScreenPos.ContainsKey(evt.fingerId))
				return false;
			
			_fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);
			
			AULayer.Anchor tempAnchor = _layer.anchor;
			// Rotation and scale are applied while the anchor is Center, and the previous anchor
			// is then restored.
			_layer.anchor = AULayer.Anchor.Center;

			ProcessRotation();
			ProcessScale();
		
			_layer.anchor = tempAnchor;
			
			base.OnLayerTouchMoved(layer, evt);
			return false;
		}

		public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;
			
			if (!_fingersScreenPos.ContainsKey(evt.fingerId))
				return false;
			
			_fingersScreenPos.Remove(evt.fingerId);
			_fingersOrder.Remove(evt.fingerId);

			// A new baseline is taken with the remaining fingers; if a third finger is down, it
			// now becomes the second.
			PrepareForRotation();
			PrepareForScale();

			base.OnLayerTouchEnded(layer, evt);
			return false;
		}

		public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			// A cancel is handled exactly like a lift.
			OnLayerTouchEnded(layer, evt);
		}

		protected override void Start()
		{
			base.Start ();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			
			// Fingers that were down when the component was disabled are forgotten, so their later
			// moves are ignored.
			_fingersScreenPos.Clear();
			_fingersOrder.Clear();
		}
		
		private void PrepareForRotation()
		{
			if (!rotationEnabled) return;
			
			// With fewer than two fingers the previous baseline stays in place.
			if (_fingersScreenPos.Count < 2)
				return;

			Vector2 point1 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 point2 = _fingersScreenPos[_fingersOrder[1]];

			_initialTwoFingersScreenAngle = GetAngleTwoPoints(point1, point2);
			
			_initialLayerScreenRotation = _layer.screenRotation;
		}

		private void PrepareForScale()
		{
			// Disabling both axes also clears the per-axis flags, so ProcessScale returns at once.
			if (!scaleXEnabled && !scaleYEnabled) { _shouldScaleX = false; _shouldScaleY = false; return; }
			
			if (_fingersScreenPos.Count < 2)
				return;
			
			// data is initialized here
			Vector2 point1 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 point2 = _fingersScreenPos[_fingersOrder[1]];
 
			Vector2 xAxis = GetXAxis();
			Vector2 yAxis = GetYAxis();
			
			// Spans are the finger separation projected onto the layer's screen-space axes, so a
			// rotated layer is measured along its own sides.
			_initialTwoFingersScreenSpanX = Mathf.Abs( Vector2.Dot( point1 - point2, xAxis ) );
			_initialTwoFingersScreenSpanY = Mathf.Abs( Vector2.Dot( point1 - point2, yAxis ) );
			
			// Check that at least one of the axes is going to be scaled (more than some treshold)
			const float MAX_PERPENDICULAR_PERCENTAGE = 1f;
			// With a threshold of 1, an axis qualifies only if its span is at least the other
			// axis's span. Example: spans of 300 on x and 100 on y make X true (3 >= 1) and Y
			// false (0.33). Equal spans allow both axes, and a zero span on the other axis always
			// allows this one.
			_shouldScaleX = 
				_initialTwoFingersScreenSpanY == 0f //Avoid 0.0f / 0.0f
					|| (_initialTwoFingersScreenSpanX / _initialTwoFingersScreenSpanY) >= MAX_PERPENDICULAR_PERCENTAGE;

			_shouldScaleY = 
				_initialTwoFingersScreenSpanX == 0f //Avoid 0.0f / 0.0f
					|| (_initialTwoFingersScreenSpanY / _initialTwoFingersScreenSpanX) >= MAX_PERPENDICULAR_PERCENTAGE;

			_shouldScaleX = _scaleXEnabled && _shouldScaleX;
			_shouldScaleY = _scaleYEnabled && _shouldScaleY;
			
			_initialScaleX = _layer.scale.x;
			_initialScaleY = _layer.scale.y;
			
			// Example: a layer already at scale 1.5 with a max of 1 gets a limit of 1.5, so it
			// stays at 1.5 instead of snapping down.
			_maxX = (_initialScaleX > _maxScaleX) ? _initialScaleX : _maxScaleX; 
			_maxY = (_initialScaleY > _maxScaleY) ? _initialScaleY : _maxScaleY; 
			
			_minX = (_initialScaleX < _minScaleX) ? _initialScaleX : _minScaleX;
			_minY = (_initialScaleY < _minScaleY) ? _initialScaleY : _minScaleY;
		}

		private void ProcessRotation()
		{
			if (!rotationEnabled) return;
			
			if (_fingersScreenPos.Count < 2)
				return;
			
			Vector2 point1 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 point2 = _fingersScreenPos[_fingersOrder[1]];

			float newAngle = GetAngleTwoPoints(point1, point2);

			// Example: fingers at 0 degrees at the baseline and 30 degrees now, with a starting
			// rotation of 10, give a rotation of 40.
			_layer.screenRotation = _initialLayerScreenRotation + (newAngle - _initialTwoFingersScreenAngle);
		}
		
		private void ProcessScale()
		{
			if (!_shouldScaleX && !_shouldScaleY) return;
			
			if (_fingersScreenPos.Count < 2)
				return;
			
			Vector2 point1 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 point2 = _fingersScreenPos[_fingersOrder[1]];

			Vector2 xAxis = GetXAxis();
			Vector2 yAxis = GetYAxis();
			
			// Get the perpendicular projections of the points to axis
			float axisXProjection = Mathf.Abs( Vector2.Dot( point1 - point2, xAxis ) );
			float axisYProjection = Mathf.Abs( Vector2.Dot( point1 - point2, yAxis ) );
			
			if (_shouldScaleX && _initialTwoFingersScreenSpanX != 0f)
			{
				// Apply the delta
				float deltaScale = axisXProjection / _initialTwoFingersScreenSpanX;
				
				// Get a sane value of the deltaScale
				deltaScale = deltaScale < 0.1f?0.1f:deltaScale;

				// Example: starting scale (1,1) and a span growing from 200 to 300 give a delta of
				// 1.5 and an X scale of 1.5. The delta has a floor of 0.1, so the scale never
				// falls below a tenth of its start before the limits apply.
				float newScaleX = _initialScaleX * deltaScale;
				
				// Cap values if necessary 
				if (newScaleX > _maxX) {newScaleX = _maxX; }
				if (newScaleX < _minX) {newScaleX = _minX; }
				
				if (_keepRatio)
				{
					// With keepRatio, the X result becomes a factor that is applied to Y and
					// clamped to Y's limits, and X is then recomputed from the clamped factor.
					// Example with maxX 2 and maxY 1.2: a delta of 1.5 gives Y 1.5, clamped to
					// 1.2, so X also becomes 1.2.
					deltaScale = newScaleX / _initialScaleX;	
					float proposedYScale = _initialScaleY * deltaScale;
				
					if (proposedYScale > _maxY){proposedYScale = _maxY;}
					if (proposedYScale < _minY) {proposedYScale = _minY;}
					
					deltaScale = proposedYScale / _initialScaleY;
					
					newScaleX = _initialScaleX * deltaScale;
					_layer.scale = new Vector2(newScaleX, proposedYScale);
				}
				else
				{
					_layer.scale = new Vector2(newScaleX, _layer.scale.y);
				}
			}
			
			// The Y pass runs after the X pass. When both axes qualify, the Y pass's scale
			// replaces the one the X pass set.
			if (_shouldScaleY && _initialTwoFingersScreenSpanY != 0f) 
			{
				// Apply the delta
				float deltaScale = axisYProjection / _initialTwoFingersScreenSpanY;

				// Get a sane value of the deltaScale
				deltaScale = deltaScale < 0.1f ? 0.1f : deltaScale;
				
				float newScaleY =  _initialScaleY * deltaScale;
				
				// Cap values if necessary
				if (newScaleY > _maxY) {newScaleY = _maxY; }
				if (newScaleY < _minY) {newScaleY = _minY; }
				
				if (keepRatio)
				{
					deltaScale = newScaleY / _initialScaleY;	
					float proposedXScale = _initialScaleX * deltaScale;
				
					if (proposedXScale > _maxX){proposedXScale = _maxX;}
					if (proposedXScale < _minX) {proposedXScale = _minX;}
					
					deltaScale = proposedXScale / _initialScaleX;
					
					newScaleY = _initialScaleY * deltaScale;
					_layer.scale = new Vector2(proposedXScale, newScaleY);
				}
				else
				{
					_layer.scale = new Vector2(_layer.scale.x, newScaleY);
				}
			}
		}
		
		private static float GetAngleTwoPoints(Vector2 point1, Vector2 point2)
		{
			Vector2 v = point2 - point1;
			// Angle of the line from the first finger to the second, in degrees between -180 and
			// 180.
			return (Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);
		}
		
		private Vector2 GetXAxis()
		{
			Vector2 axis = VectorLocalToScreen(Vector2.right);
			axis.Normalize();
			return axis;
		}
		
		private Vector2 GetYAxis()
		{
			Vector2 axis = VectorLocalToScreen(Vector2.up);
			axis.Normalize();
			return axis;
		}
		
		private Vector2 VectorLocalToScreen(Vector2 vec)
		{
			// Subtracting the mapped origin turns a direction into screen space without the
			// layer's position; the callers then normalise it to a unit axis.
			return _layer.LocalToScreen(vec) - _layer.LocalToScreen(Vector2.zero);
		}
	}
}
