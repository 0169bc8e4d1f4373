/*
 * Adds two-finger rotation and pinch scaling on top of the movable behaviour, which the base class
 * still handles. Each finger's screen position is stored by id, and a list keeps the order fingers
 * went down; only the first two in that order drive the gesture. Whenever the finger set or an
 * enabling flag changes, the Prepare methods snapshot the starting angle, spans, scale and limits.
 * Each move then computes rotation and scale relative to that snapshot, with the anchor set to
 * Center so the layer turns and grows about its middle.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
	[AddComponentMenu("Calmenia/AU Gesture")]
	public class AUGesture : AUMovable 
	{			
		/// <summary>
		/// When one of the first two fingers lifts, the next finger in _fingersOrder takes its
		/// place, and the Prepare methods re-snapshot.
		/// </summary>
		private Dictionary< int, Vector2 > _fingersScreenPos = new Dictionary<int, Vector2>();
		private List< int > _fingersOrder = new List<int>();
		
		[SerializeField]private bool _rotationEnabled = true;
		[SerializeField]private bool _scaleXEnabled = true;
		[SerializeField]private bool _scaleYEnabled = true;
		[SerializeField]private bool _keepRatio = true;
		
		/// <summary>
		/// Configured pinch limits. PrepareForScale widens them to include the scale at gesture
		/// start, so a layer already outside the range does not snap on the first move.
		/// </summary>
		[SerializeField]private float _maxScaleX = 1.0f;
		[SerializeField]private float _maxScaleY = 1.0f;
		[SerializeField]private float _minScaleX = 0.5f;
		[SerializeField]private float _minScaleY = 0.5f;
		
		private float _initialScaleX = 1.0f;
		private float _initialScaleY = 1.0f;
		private float _initialTwoFingersScreenAngle;
		private float _initialLayerScreenRotation;
		private float _initialTwoFingersScreenSpanX;
		private float _initialTwoFingersScreenSpanY;
			
		private bool _shouldScaleX;
		private bool _shouldScaleY;
		
		private float _maxX;
		private float _maxY;
		private float _minX;
		private float _minY;
		
		public bool rotationEnabled
		{
			get { return _rotationEnabled; }
			set
			{
				if(_rotationEnabled == value) { return; }
				_rotationEnabled = value;
				
				PrepareForRotation();
			}
		}
		
		public bool scaleXEnabled 
		{ 
			get { return _scaleXEnabled; }
			set 
			{ 
				if(_scaleXEnabled == value) { return; }
				_scaleXEnabled = value;
				
				PrepareForScale();
			}
		}
		
		public bool scaleYEnabled 
		{ 
			get { return _scaleYEnabled; }
			set 
			{ 
				if(_scaleYEnabled == value) { return; }
				_scaleYEnabled = value;
				
				PrepareForScale();
			}
		}
		
		public bool keepRatio
		{
			get { return _keepRatio; }
			set
			{
				if(_keepRatio == value) { return; }
				_keepRatio = value;
				
				PrepareForScale();
			}
		}
		
		public new bool moveEnabled
		{ 
			
			get { return base.moveEnabled; }
			set { base.moveEnabled = value; }
		}
		
		public float maxScaleX
		{
			get { return _maxScaleX; }
			// Negative limits are stored as zero.
			set { _maxScaleX = value > 0.0f ? value : 0.0f; }
		}
		
		public float maxScaleY
		{
			get { return _maxScaleY; }
			set { _maxScaleY = value > 0.0f ? value : 0.0f; }
		}
		
		public float minScaleX
		{
			get { return _minScaleX; }
			set { _minScaleX = value > 0.0f ? value : 0.0f; }
		}
		
		public float minScaleY
		{
			get { return _minScaleY; }
			set { _minScaleY = value > 0.0f ? value : 0.0f; }
		}
		
		public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) { return false; }
			
			_fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
			_fingersOrder.Add(evt.fingerId);
			
			// Re-snapshotting on every new finger makes the gesture continue from the current pose
			// instead of jumping.
			PrepareForRotation();
			PrepareForScale();

			base.OnLayerTouchBegan(layer, evt);
			
			return false;
		}
		
		public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{			
			if(!enabled) { return false; }
			
			if(!_fingersScreenPos.ContainsKey(evt.fingerId)) { return false; }
			
			_fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);
			
			// Rotation and scaling pivot about the centre. The original anchor is restored before
			// the base class moves the layer.
			var anchorBeforeProcess = _layer.anchor;
			_layer.anchor = AULayer.Anchor.Center;
			
			ProcessRotation();
			ProcessScale();
			
			_layer.anchor = anchorBeforeProcess;
			
			base.OnLayerTouchMoved(layer, evt);
			
			return false;
		}
		
		public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{			
			if(!enabled) { return false; }
			
			if(!_fingersScreenPos.ContainsKey(evt.fingerId)) { return false; }
			
			_fingersScreenPos.Remove(evt.fingerId);
			_fingersOrder.Remove(evt.fingerId);
			
			PrepareForRotation();
			PrepareForScale();
			
			base.OnLayerTouchEnded(layer, evt);
			
			return false;
		}
		
		/// <summary>
		/// A cancel is handled exactly like a lift: the finger is dropped and the snapshot retaken.
		/// </summary>
		public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			OnLayerTouchEnded(layer, evt);
		}

		protected override void Start()
		{
			base.Start();
		}
	
		protected override void OnDisable()
		{
			base.OnDisable();
			
			// Forgets all fingers, so re-enabling starts with none tracked.
			_fingersScreenPos.Clear();
			_fingersOrder.Clear();
		}

		private void PrepareForRotation()
		{
			if(!rotationEnabled) { return; }
			
			if(_fingersScreenPos.Count < 2) { return; }
			
			var firstPos = _fingersScreenPos[_fingersOrder[0]];
			var secondPos = _fingersScreenPos[_fingersOrder[1]];
			
			// Example: fingers at (0,0) and (100,100) give a starting angle of 45°.
			_initialTwoFingersScreenAngle = GetAngleTwoPoints(firstPos, secondPos);
			_initialLayerScreenRotation = _layer.screenRotation;
		}
		
		private void PrepareForScale()
		{
			if(!scaleXEnabled && !scaleYEnabled) { _shouldScaleX = false; _shouldScaleY = false; return; }
			
			if(_fingersScreenPos.Count < 2) { return; }

			var firstPos = _fingersScreenPos[_fingersOrder[0]];
			var secondPos = _fingersScreenPos[_fingersOrder[1]];
			
			var xaxis = GetXAxis();
			var yaxis = GetYAxis();
			
			// Spans are measured along the layer's own on-screen axes, so a rotated layer still
			// pinches along its width and height.
			_initialTwoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(firstPos - secondPos, xaxis));
			_initialTwoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(firstPos - secondPos, yaxis));

			// The dominant span picks the axis. Spans of 80 along x and 20 along y give ratio 4,
			// so only X scales. Equal spans select both. A zero span on one axis selects the
			// other.
			_shouldScaleX = _initialTwoFingersScreenSpanY == 0.0f || _initialTwoFingersScreenSpanX/_initialTwoFingersScreenSpanY >= 1.0f;
			_shouldScaleY = _initialTwoFingersScreenSpanX == 0.0f || _initialTwoFingersScreenSpanY/_initialTwoFingersScreenSpanX >= 1.0f;
			
			_shouldScaleX = _scaleXEnabled && _shouldScaleX;
			_shouldScaleY = _scaleYEnabled && _shouldScaleY;
			
			_initialScaleX = _layer.scale.x;
			_initialScaleY = _layer.scale.y;
			
			// Effective bounds: e.g. max 1.0 with a starting scale of 1.3 lets the gesture range
			// up to 1.3.
			_maxX = _initialScaleX > _maxScaleX ? _initialScaleX : _maxScaleX;
			_maxY = _initialScaleY > _maxScaleY ? _initialScaleY : _maxScaleY;
			
			_minX = _initialScaleX < _minScaleX ? _initialScaleX : _minScaleX;
			_minY = _initialScaleY < _minScaleY ? _initialScaleY : _minScaleY;

		}
	
		private void ProcessRotation()
		{
			if(!rotationEnabled) { return; }
			
			if(_fingersScreenPos.Count < 2) { return; }
		
			var firstPos = _fingersScreenPos[_fingersOrder[0]];
			var secondPos = _fingersScreenPos[_fingersOrder[1]];
			
			var twoFingersScreenAngle = GetAngleTwoPoints(firstPos, secondPos);
			
			// Example: starting finger angle 45°, layer at 10°, fingers now at 75°, so the layer
			// goes to 40°.
			_layer.screenRotation = _initialLayerScreenRotation + (twoFingersScreenAngle - _initialTwoFingersScreenAngle);
		}
		
		private void ProcessScale()
		{
			if(!_shouldScaleX && !_shouldScaleY) { return; }
			
			if(_fingersScreenPos.Count < 2) { return; }
			
			var firstPos = _fingersScreenPos[_fingersOrder[0]];
			var secondPos = _fingersScreenPos[_fingersOrder[1]];
			var xaxis = GetXAxis();
			var yaxis = GetYAxis();
						
			var twoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(firstPos - secondPos, xaxis));
			var twoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(firstPos - secondPos, yaxis));
			
			if(_shouldScaleX && _initialTwoFingersScreenSpanX != 0.0f)
			{
				// Example: initial span 100, now 150, start scale 1, bound 1.2 gives ratio 1.5, so
				// scale 1.5 clamps to 1.2. Ratios below 0.1 are raised to 0.1.
				float tempRatioX = twoFingersScreenSpanX / _initialTwoFingersScreenSpanX;
				tempRatioX = tempRatioX < 0.1f ? 0.1f : tempRatioX;
				float finalScreenScaleX = _initialScaleX * tempRatioX;
				if(finalScreenScaleX > _maxX) { finalScreenScaleX = _maxX; }
				if(finalScreenScaleX < _minX) { finalScreenScaleX = _minX; }
				
				// Y follows the same ratio and is clamped to its own bounds; X is then recomputed
				// from the clamped Y, so proportions hold. Start (1, 0.5) with X at 1.2 gives Y
				// 0.6, so the result is (1.2, 0.6).
				if(_keepRatio)
				{
					tempRatioX = finalScreenScaleX/_initialScaleX;
					var temp = _initialScaleY * tempRatioX;
					if(temp > _maxY) { temp = _maxY; }
					if(temp < _minY) { temp = _minY; }
					tempRatioX = temp/_initialScaleY;
					finalScreenScaleX = _initialScaleX * tempRatioX;
					
					_layer.scale = new Vector2(finalScreenScaleX, temp);
				}
				else
				{
					_layer.scale = new Vector2(finalScreenScaleX, _layer.scale.y);
				}
			}
			
			// When both axes qualify, this pass runs after the X pass, and its result is what
			// remains on the layer.
			if(_shouldScaleY && _initialTwoFingersScreenSpanY != 0.0f)
			{
				float tempRatioY = twoFingersScreenSpanY / _initialTwoFingersScreenSpanY;
				tempRatioY = tempRatioY < 0.1f ? 0.1f : tempRatioY;
				float finalScreenScaleY = _initialScaleY * tempRatioY;
				if(finalScreenScaleY > _maxY) { finalScreenScaleY = _maxY; }
				if(finalScreenScaleY < _minY) { finalScreenScaleY = _minY; }
				
				if(keepRatio)
				{
					tempRatioY = finalScreenScaleY/_initialScaleY;
					var temp = _initialScaleX * tempRatioY;
					if(temp > _maxX) { temp = _maxX; }
					if(temp < _minX) { temp = _minX; }
					tempRatioY = temp/_initialScaleX;
					finalScreenScaleY = _initialScaleY * tempRatioY;
					
					_layer.scale = new Vector2(temp, finalScreenScaleY);
				}
				else
				{
					_layer.scale = new Vector2(_layer.scale.x, finalScreenScaleY);
				}
			}
		}
		
		
		private static float GetAngleTwoPoints(Vector2 point1, Vector2 point2)
		{
			var vec = point2 - point1;
			// Angle in degrees of the line from point1 to point2, in the range -180 to 180.
			return Mathf.Atan2(vec.y, vec.x)*Mathf.Rad2Deg;
		}
		
		/// <summary>
		/// Unit on-screen direction of the layer's local x axis.
		/// </summary>
		private Vector2 GetXAxis()
		{
			var axis = VectorLocalToScreen(Vector2.right);
			axis.Normalize();
			return axis;
		}
		
		private Vector2 GetYAxis()
		{
			var axis = VectorLocalToScreen(Vector2.up);
			axis.Normalize();
			return axis;
		}
		
		private Vector2 VectorLocalToScreen(Vector2 vec)
		{
			// Subtracting the transformed origin removes translation, leaving only the direction
			// and length of the vector.
			return _layer.LocalToScreen(vec) - _layer.LocalToScreen(Vector2.zero);
		}
		

	}	 
}
