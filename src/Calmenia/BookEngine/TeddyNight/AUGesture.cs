/*
 * Turns touches on the attached layer into two-finger rotation and scaling, and passes each
 * accepted touch event on to the base class. The touch handlers keep every finger's screen
 * position and arrival order, and the first two fingers form the gesture pair. Each begin or end
 * takes a new baseline of angle, axis spans and scale from that pair. Each move applies the change
 * from that baseline. Scaling is measured along the layer's own axes as they appear on screen, and
 * the axis with the larger span at baseline decides which axis scales.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight
{
	/**
	 * Use this component to provide gesture movement (rotation, scale) to the layer where it's attached to.
	 * Calmenia users will be able to arbitrarily rotate, resize and move the layer.
	 */
	[AddComponentMenu("Calmenia/AU Gesture")]
	public class AUGesture : AUMovable
	{
		[SerializeField] private bool _rotationEnabled = true;
		[SerializeField] private bool _scaleXEnabled = true;
		[SerializeField] private bool _scaleYEnabled = true;
		[SerializeField] private bool _keepRatio = true;
		[SerializeField] private float _maxScaleX = 1.0f;
		[SerializeField] private float _maxScaleY = 1.0f;
		[SerializeField] private float _minScaleX = 0.5f;
		[SerializeField] private float _minScaleY = 0.5f;

		/// <summary>
		/// Screen position per finger id, read by the Prepare and Process methods.
		/// </summary>
		private Dictionary<int, Vector2> _fingersScreenPos       = new Dictionary<int, Vector2>();
		/// <summary>
		/// Fingers in arrival order, so entries 0 and 1 stay the gesture pair while extra fingers
		/// are down.
		/// </summary>
		private List    <int>            _fingersOrder           = new List    <int>();

		private float    _initialTwoFingersScreenAngle;
		private float    _initialLayerScreenRotation;

		private float    _initialTwoFingersScreenSpanX;
		private float    _initialTwoFingersScreenSpanY;
		private float    _initialScaleX                = 1.0f;
		private float	 _initialScaleY                = 1.0f;

		private bool     _shouldScaleX;
		private bool     _shouldScaleY;

		private float _maxX;
		private float _maxY;
		private float _minX;
		private float _minY;

		public bool rotationEnabled
		{
			get
			{
				return _rotationEnabled;
			}

			set
			{
				if (_rotationEnabled == value)
				{
					return;
				}

				_rotationEnabled = value;

				// Takes a new baseline at once, so rotation switched on mid-gesture starts from
				// the current finger angle.
				PrepareForRotation();
			}
		}

		public bool scaleXEnabled
		{
			get
			{
				return _scaleXEnabled;
			}

			set
			{
				if (_scaleXEnabled == value)
				{
					return;
				}

				_scaleXEnabled = value;

				PrepareForScale();
			}
		}

		public bool scaleYEnabled
		{
			get
			{
				return _scaleYEnabled;
			}

			set
			{
				if (_scaleYEnabled == value)
				{
					return;
				}

				_scaleYEnabled = value;

				PrepareForScale();
			}
		}

		public bool keepRatio
		{
			get
			{
				return _keepRatio;
			}

			set
			{
				if (_keepRatio == value)
				{
					return;
				}

				_keepRatio = value;

				PrepareForScale();
			}
		}

		public bool moveEnabled
		{
			get
			{
				return base.moveEnabled;
			}

			set
			{
				base.moveEnabled = value;
			}
		}

		public float maxScaleX
		{
			get
			{
				return _maxScaleX;
			}

			set
			{
				// Negative limits are stored as zero; the same holds for the other three limits.
				_maxScaleX = value > 0 ? value : 0;
			}
		}

		public float maxScaleY
		{
			get
			{
				return _maxScaleY;
			}

			set
			{
				_maxScaleY = value > 0 ? value : 0;
			}
		}

		public float minScaleX
		{
			get
			{
				return _minScaleX;
			}

			set
			{
				_minScaleX = value > 0 ? value : 0;
			}
		}

		public float minScaleY
		{
			get
			{
				return _minScaleY;
			}

			set
			{
				_minScaleY = value > 0 ? value : 0;
			}
		}

		public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!this.enabled)
			{
				return false;
			}

			// Stored in screen space so angles and spans don't depend on the layer's own rotation
			// or scale.
			_fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
			_fingersOrder.Add(evt.fingerId);

			// Every change in finger count takes a new baseline, so the next move doesn't jump.
			PrepareForRotation();
			PrepareForScale();

			base.OnLayerTouchBegan(layer, evt);

			return false;
		}

		public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if (!this.enabled)
			{
				return false;
			}

			if (!_fingersScreenPos.ContainsKey(evt.fingerId))
			{
				return false;
			}

			_fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);

			AULayer.Anchor lastAnchor = _layer.anchor;
			// Rotation and scale are applied with the anchor at Center, and the previous anchor is
			// restored before the base handler runs.
			_layer.anchor = AULayer.Anchor.Center;
			ProcessRotation();
			ProcessScale();
			_layer.anchor = lastAnchor;

			base.OnLayerTouchMoved(layer, evt);

			return false;
		}

		public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if (!this.enabled)
			{
				return false;
			}

			// Skips fingers that never began here, such as ones that went down while the component
			// was disabled.
			if (!_fingersScreenPos.ContainsKey(evt.fingerId))
			{
				return false;
			}

			_fingersScreenPos.Remove(evt.fingerId);
			_fingersOrder.Remove(evt.fingerId);

			PrepareForRotation();
			PrepareForScale();

			base.OnLayerTouchEnded(layer, evt);

			return false;
		}

		public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			// A cancel is handled exactly like an end.
			OnLayerTouchEnded(layer, evt);
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// The handlers return early while disabled and miss end events, so stale fingers are
			// dropped here.
			_fingersScreenPos.Clear();
			_fingersOrder    .Clear();
		}

		private void PrepareForRotation()
		{
			if (!rotationEnabled)
			{
				return;
			}

			if (_fingersScreenPos.Count < 2)
			{
				return;
			}

			Vector2 f0 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 f1 = _fingersScreenPos[_fingersOrder[1]];

			_initialTwoFingersScreenAngle = GetAngleTwoPoints(
				f0,
				f1
			);

			_initialLayerScreenRotation = _layer.screenRotation;
		}

		private void PrepareForScale()
		{
			if (!scaleXEnabled && !scaleYEnabled)
			{
				// Flags are cleared only here; with fewer than two fingers the previous flags
				// stay.
				_shouldScaleX = false;
				_shouldScaleY = false;
				return;
			}

			if (_fingersScreenPos.Count < 2)
			{
				return;
			}

			Vector2 f0 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 f1 = _fingersScreenPos[_fingersOrder[1]];

			Vector2 xAxis = GetXAxis();
			Vector2 yAxis = GetYAxis();

			// The finger separation is projected onto each unit axis, giving its length in pixels
			// along the layer's width and height.
			_initialTwoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(f0 - f1, xAxis));
			_initialTwoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(f0 - f1, yAxis));

			// The larger span wins. Example: spans 120 on X and 40 on Y give 3 ≥ 1 for X and 0.33
			// for Y, so only X scales. Equal spans scale both axes, and so do two zero spans.
			_shouldScaleX = _initialTwoFingersScreenSpanY == 0 ? true : _initialTwoFingersScreenSpanX / _initialTwoFingersScreenSpanY >= 1f ? true : false;
			_shouldScaleY = _initialTwoFingersScreenSpanX == 0 ? true : _initialTwoFingersScreenSpanY / _initialTwoFingersScreenSpanX >= 1f ? true : false;

			_shouldScaleX = _scaleXEnabled && _shouldScaleX;
			_shouldScaleY = _scaleYEnabled && _shouldScaleY;

			_initialScaleX = _layer.scale.x;
			_initialScaleY = _layer.scale.y;

			// The effective bounds are the configured limits widened to include the baseline
			// scale, so a layer already outside them isn't snapped back. Example: _maxScaleX 1.0
			// and initial scale 1.4 give _maxX 1.4.
			_maxX = _initialScaleX > _maxScaleX ? _initialScaleX : _maxScaleX;
			_maxY = _initialScaleY > _maxScaleY ? _initialScaleY : _maxScaleY;
			_minX = _initialScaleX < _minScaleX ? _initialScaleX : _minScaleX;
			_minY = _initialScaleY < _minScaleY ? _initialScaleY : _minScaleY;
		}

		private void ProcessRotation()
		{
			if (!rotationEnabled)
			{
				return;
			}

			if (_fingersScreenPos.Count < 2)
			{
				return;
			}

			float angle = GetAngleTwoPoints(_fingersScreenPos[_fingersOrder[0]], _fingersScreenPos[_fingersOrder[1]]);

			// Example: baseline layer 10°, and the fingers move from 30° to 75°, giving 10 + 45 =
			// 55°.
			_layer.screenRotation = _initialLayerScreenRotation + (angle - _initialTwoFingersScreenAngle);
		}

		private void ProcessScale()
		{
			if (!_shouldScaleX && !_shouldScaleY)
			{
				return;
			}

			if (_fingersScreenPos.Count < 2)
			{
				return;
			}

			Vector2 f0 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 f1 = _fingersScreenPos[_fingersOrder[1]];

			Vector2 xAxis = GetXAxis();
			Vector2 yAxis = GetYAxis();

			float currentTwoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(f0 - f1, xAxis));
			float currentTwoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(f0 - f1, yAxis));

			if (_shouldScaleX && _initialTwoFingersScreenSpanX != 0)
			{
				// Example: span 100 grows to 150 for a factor of 1.5, so an initial 0.8 becomes
				// 1.2 before clamping.
				float delta = (currentTwoFingersScreenSpanX / _initialTwoFingersScreenSpanX);

				// The floor stops fingers pinched together from driving the factor toward zero.
				delta = delta < 0.1f? 0.1f : delta;

				float tempXScale = _initialScaleX * delta;

				if(tempXScale > _maxX)
				{
					tempXScale = _maxX;
				}

				if(tempXScale < _minX)
				{
					tempXScale = _minX;
				}

				// X's factor is applied to Y and Y is clamped, then X is recomputed from Y's final
				// factor. Example: initial (1, 0.5), factor 1.2, _maxY 0.55: Y goes 0.6 → 0.55,
				// the factor becomes 1.1, and X becomes 1.1.
				if(_keepRatio)
				{
					delta = tempXScale / _initialScaleX;

					float tempYScale = _initialScaleY * delta;

					if(tempYScale > _maxY)
					{
						tempYScale = _maxY;
					}

					if(tempYScale < _minY)
					{
						tempYScale = _minY;
					}

					delta = tempYScale / _initialScaleY;

					tempXScale = _initialScaleX * delta;

					_layer.scale = new Vector2(tempXScale, tempYScale);
				}
				else
				{
					// Without keepRatio only X changes, and Y keeps its current value.
					_layer.scale = new Vector2(tempXScale, _layer.scale.y);
				}
			}

			// This mirrors the X branch with the axes swapped. When both flags are set, both
			// branches run and this one writes the scale last.
			if (_shouldScaleY && _initialTwoFingersScreenSpanY != 0)
			{
				float delta = (currentTwoFingersScreenSpanY / _initialTwoFingersScreenSpanY);

				delta = delta < 0.1f? 0.1f : delta;

				float tempYScale = _initialScaleY * delta;

				if(tempYScale > _maxY)
				{
					tempYScale = _maxY;
				}

				if(tempYScale < _minY)
				{
					tempYScale = _minY;
				}

				if(keepRatio)
				{
					delta = tempYScale / _initialScaleY;

					float tempXScale = _initialScaleX * delta;

					if(tempXScale > _maxX)
					{
						tempXScale = _maxX;
					}
					
					if(tempXScale < _minX)
					{
						tempXScale = _minX;
					}

					delta = tempXScale / _initialScaleX;
					      
					tempYScale = _initialScaleY * delta;
					
					_layer.scale = new Vector2(tempXScale, tempYScale);
				}
				else
				{
					_layer.scale = new Vector2(_layer.scale.x, tempYScale);
				}
			}
		}

		private static float GetAngleTwoPoints(Vector2 point1, Vector2 point2)
		{
			Vector2 v1 = point2 - point1;

			// Degrees of the vector from point1 to point2, from -180 to 180.
			return Mathf.Atan2(v1.y, v1.x) * Mathf.Rad2Deg;
		}

		private Vector2 GetXAxis()
		{
			Vector2 result = VectorLocalToScreen(Vector2.right);

			// Unit length, so the dot products above give pixel distances whatever the layer's
			// scale.
			result.Normalize();

			return result;
		}

		private Vector2 GetYAxis()
		{
			Vector2 result = VectorLocalToScreen(Vector2.up);

			result.Normalize();

			return result;
		}

		private Vector2 VectorLocalToScreen(Vector2 vec)
		{
			// Mapping the vector and the origin and subtracting removes the layer's screen
			// position and leaves only the direction and length.
			return _layer.LocalToScreen(vec) - _layer.LocalToScreen(Vector2.zero);
		}
	}
}
