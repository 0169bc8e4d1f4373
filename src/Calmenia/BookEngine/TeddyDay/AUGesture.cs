/*
 * Turns touches on a layer into movement, two-finger rotation and two-finger scaling. Each new
 * touch records the finger's screen position by id, and the arrival order decides which two
 * fingers drive the gesture. Whenever a finger lands or lifts, the Prepare methods capture a
 * baseline: the finger angle, the spans, the layer's rotation and scale, and the scale limits. On
 * each move, the Process methods apply changes relative to that baseline, then the base class
 * handles movement. Disabling the component drops all finger state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyDay {
	// Defines an area (rectangle) that detects multiple touches movements to produce transformations on the layer: move, rotate (with two fingers), scale (with two fingers)
	[AddComponentMenu("Calmenia/AU Gesture")]
	public class AUGesture : AUMovable {
		/// <summary>
		/// Screen positions keyed by finger id; only fingers that began here while enabled are
		/// tracked, so moves and ends from other fingers are ignored.
		/// </summary>
		private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
		/// <summary>
		/// Order in which fingers arrived; entries 0 and 1 form the active pair, so when one lifts,
		/// the next finger moves up and the baselines are captured again.
		/// </summary>
		private List<int> _fingersOrder = new List<int>();

		// Rotation
		private float _initialTwoFingersScreenAngle;
		/// <summary>
		/// Layer rotation at baseline time; during moves, the rotation is this value plus the
		/// change in finger angle.
		/// </summary>
		private float _initialLayerScreenRotation;
		[SerializeField] private bool _rotationEnabled = true;
		/// <summary>
		/// Setting this recaptures the baseline, so turning rotation back on mid-gesture starts
		/// from the current finger angle instead of jumping.
		/// </summary>
		public bool rotationEnabled { get { return _rotationEnabled; } set { if (_rotationEnabled == value) return; _rotationEnabled = value; PrepareForRotation(); } }

		// Scale
		private float _initialTwoFingersScreenSpanX;
		private float _initialTwoFingersScreenSpanY;
		/// <summary>
		/// Which axes the current pinch scales, chosen when the pair forms by whichever span is
		/// dominant.
		/// </summary>
		private bool _shouldScaleX;
		private bool _shouldScaleY;
		[SerializeField] private bool _scaleXEnabled = true;
		public bool scaleXEnabled { get { return _scaleXEnabled; } set { if (_scaleXEnabled == value) return; _scaleXEnabled = value; PrepareForScale(); } }
		[SerializeField] private bool _scaleYEnabled = true;
		public bool scaleYEnabled { get { return _scaleYEnabled; } set { if (_scaleYEnabled == value) return; _scaleYEnabled = value; PrepareForScale(); } }
		[SerializeField] private bool _keepRatio = true;
		public bool keepRatio { get { return _keepRatio; } set { if (_keepRatio == value) return; _keepRatio = value; PrepareForScale(); } }

		// Move
		public new bool moveEnabled { get { return base.moveEnabled; } set { base.moveEnabled = value; } }

		[SerializeField]
		private float _maxScaleX = 1;
		/// <summary>
		/// Effective limits widen the configured ones to include the scale at baseline time, so a
		/// layer already out of range is not snapped on the first move; initial X 1.5 with
		/// maxScaleX 1 gives _maxX 1.5.
		/// </summary>
		private float _maxX;
		private float _maxY;
		/// <summary>
		/// Negative values are stored as 0.
		/// </summary>
		public float maxScaleX { get { return _maxScaleX; } set { _maxScaleX = value > 0 ? value : 0; } }
		[SerializeField]
		private float _maxScaleY = 1;
		public float maxScaleY { get { return _maxScaleY; } set { _maxScaleY = value > 0 ? value : 0; } }
		[SerializeField]
		private float _minScaleX = 0.5f;
		private float _minX;
		private float _minY;
		public float minScaleX { get { return _minScaleX; } set { _minScaleX = value > 0 ? value : 0; } }
		[SerializeField]
		private float _minScaleY = 0.5f;
		public float minScaleY { get { return _minScaleY; } set { _minScaleY = value > 0 ? value : 0; } }
		private float _initialScaleX = 1;
		private float _initialScaleY = 1;

		#region Events Handlers
		public override bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt) {
			if (!enabled) return false;

			_fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
			_fingersOrder.Add(evt.fingerId);
			// Recapturing here makes a second finger start the gesture from the layer's current
			// state.
			PrepareForRotation();
			PrepareForScale();
			
			base.OnLayerTouchBegan(layer, evt);
			
			return false;
		}
	
		public override bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt) {
			if (!enabled) return false;
			if (!_fingersScreenPos.ContainsKey(evt.fingerId)) return false;
			_fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);

			AULayer.Anchor savedAnchor = _layer.anchor;
			// Rotating and scaling with a centre anchor makes the layer turn and grow about its
			// middle; the caller's anchor is restored right after.
			_layer.anchor = AULayer.Anchor.Center;
			ProcessRotation();
			ProcessScale();
			_layer.anchor = savedAnchor;
			
			base.OnLayerTouchMoved(layer, evt);

			return false;
		}
	
		public override bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt) {
			if (!enabled) return false;
			if (!_fingersScreenPos.ContainsKey(evt.fingerId)) return false;
			_fingersScreenPos.Remove(evt.fingerId);
            _fingersOrder.Remove(evt.fingerId);
			PrepareForRotation();
			PrepareForScale();
			
			base.OnLayerTouchEnded(layer, evt);
			
			return false;
		}

		public override void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt) {
			// A canceled touch is handled exactly like a lifted finger.
			OnLayerTouchEnded(layer, evt);
		}
		#endregion

		protected override void Start() {
			base.Start();
		}

		// Cancel any gesture in progress when disabled
		protected override void OnDisable() {
			base.OnDisable();
			
			// Clearing ensures that after re-enabling, no stale finger can drive rotation or
			// scale.
			_fingersScreenPos.Clear();
			_fingersOrder.Clear();
		}

		#region Gestures Process
		// Detects a two-finger edit and starts the process
		private void PrepareForRotation() {
			if (!rotationEnabled) return;
			if (_fingersScreenPos.Count < 2) return;
			Vector2 screenPos1 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 screenPos2 = _fingersScreenPos[_fingersOrder[1]];
	        // Angle in degrees of the line from the first finger to the second.
	        _initialTwoFingersScreenAngle = GetAngleTwoPoints(screenPos1, screenPos2);
			_initialLayerScreenRotation = _layer.screenRotation;
		}

		// Detects a two-finger edit and starts the process
		private void PrepareForScale() {
			// With both axes off, both flags are cleared so ProcessScale returns at once.
			if (!scaleXEnabled && !scaleYEnabled) { _shouldScaleX = false; _shouldScaleY = false; return; }
			if (_fingersScreenPos.Count < 2) return;
			Vector2 screenPos1 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 screenPos2 = _fingersScreenPos[_fingersOrder[1]];
			Vector2 xAxis = GetXAxis();
			Vector2 yAxis = GetYAxis();
	        // Spans are projections onto the layer's own axes as seen on screen, so a rotated
	        // layer still scales along its own width and height.
	        _initialTwoFingersScreenSpanX = Mathf.Abs( Vector2.Dot( (screenPos1 - screenPos2), xAxis ) );
	        _initialTwoFingersScreenSpanY = Mathf.Abs( Vector2.Dot( (screenPos1 - screenPos2), yAxis ) );
	        
            // The larger span wins. Spans of 100 on X and 40 on Y scale only X. Equal spans, or
            // both spans at zero, enable both axes.
            _shouldScaleX = (_initialTwoFingersScreenSpanY == 0) || (_initialTwoFingersScreenSpanX / _initialTwoFingersScreenSpanY >= 1);
            _shouldScaleY = (_initialTwoFingersScreenSpanX == 0) || (_initialTwoFingersScreenSpanY / _initialTwoFingersScreenSpanX >= 1);
	        
	        _shouldScaleX = _scaleXEnabled && _shouldScaleX;
	        _shouldScaleY = _scaleYEnabled && _shouldScaleY;
			
	        // Initial Scale and Limits
	        _initialScaleX = _layer.scale.x;
	        _initialScaleY = _layer.scale.y;
            
	        _maxX = _initialScaleX > _maxScaleX ? _initialScaleX : _maxScaleX;
	        _maxY = _initialScaleY > _maxScaleY ? _initialScaleY : _maxScaleY;
	        _minX = _initialScaleX < _minScaleX ? _initialScaleX : _minScaleX;
	        _minY = _initialScaleY < _minScaleY ? _initialScaleY : _minScaleY;
		}
		#endregion

		#region Processes
	    private void ProcessRotation() {
			if (!rotationEnabled) return;
			if (_fingersScreenPos.Count < 2) return;

			Vector2 screenPos1 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 screenPos2 = _fingersScreenPos[_fingersOrder[1]];

	        float currentAngle = GetAngleTwoPoints(screenPos1, screenPos2);
			_layer.screenRotation = _initialLayerScreenRotation + (currentAngle - _initialTwoFingersScreenAngle);
		}

		private void ProcessScale() {
			if (!_shouldScaleX && !_shouldScaleY) return;
			if (_fingersScreenPos.Count < 2) return;

			Vector2 screenPos1 = _fingersScreenPos[_fingersOrder[0]];
			Vector2 screenPos2 = _fingersScreenPos[_fingersOrder[1]];
			Vector2 xAxis = GetXAxis();
			Vector2 yAxis = GetYAxis();
	        float spanX = Mathf.Abs( Vector2.Dot( (screenPos1 - screenPos2), xAxis ) );
	        float spanY = Mathf.Abs( Vector2.Dot( (screenPos1 - screenPos2), yAxis ) );
		
			float ratio;
			
			// A zero initial span is skipped to avoid dividing by zero.
			if (_shouldScaleX && _initialTwoFingersScreenSpanX != 0) {
				ratio = spanX / _initialTwoFingersScreenSpanX;
				// The ratio is floored at 0.1, so a pinch can at most shrink the layer to a tenth
				// of its baseline before the limits are applied.
				ratio = ratio < 0.1f ? 0.1f : ratio;
				float newX = _initialScaleX * ratio;
				if (newX > _maxX) newX = _maxX;
				if (newX < _minX) newX = _minX;

				// Applies the same ratio to Y, clamps it, then recomputes X from the clamped Y so
				// the proportion holds. Baseline (1, 0.8) with max X 2, max Y 1 and ratio 1.5
				// gives newX 1.5 and newY 1.2, clamped to 1; the ratio becomes 1.25, so the result
				// is (1.25, 1).
				if (_keepRatio) {
					// Recalculate ratio for new scale
					ratio = newX / _initialScaleX;
					float newY = _initialScaleY * ratio;
					if (newY > _maxY) newY = _maxY;
					if (newY < _minY) newY = _minY;
					// Recalculate new ratio
					ratio = newY / _initialScaleY;
					newX = _initialScaleX * ratio;
					_layer.scale = new Vector2(newX, newY);
				} else {
					_layer.scale = new Vector2(newX, _layer.scale.y);
				}
			}
			
			// When both flags are set, this pass runs after the X pass, so its Y value (and its X
			// value when keeping the ratio) is the one that stays.
			if (_shouldScaleY && _initialTwoFingersScreenSpanY != 0) {
				ratio = spanY / _initialTwoFingersScreenSpanY;
				ratio = ratio < 0.1f ? 0.1f : ratio;
				float newY = _initialScaleY * ratio;
				if (newY > _maxY) newY = _maxY;
				if (newY < _minY) newY = _minY;
				
				if (keepRatio) {
					// Recalculate ratio for new scale
					ratio = newY / _initialScaleY;
					float newX = _initialScaleX * ratio;
					if (newX > _maxX) newX = _maxX;
					if (newX < _minX) newX = _minX;
					// Recalculate new ratio
					ratio = newX / _initialScaleX;
					newY = _initialScaleY * ratio;
					_layer.scale = new Vector2(newX, newY);
				} else {
					_layer.scale = new Vector2(_layer.scale.x, newY);
				}
			}
		}
		#endregion

		#region Utils
		/// <summary>
		/// Result is in degrees, from -180 to 180.
		/// </summary>
		private static float GetAngleTwoPoints(Vector2 point1, Vector2 point2) {
			Vector2 dif = point2 - point1;
			return Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg;
		}
		
		private Vector2 GetXAxis() {
			// Normalized screen direction of the layer's local X axis.
			Vector2 xAxis = VectorLocalToScreen(Vector2.right);
			xAxis.Normalize();
			return xAxis;
		}
		
		private Vector2 GetYAxis() {
			Vector2 yAxis = VectorLocalToScreen(Vector2.up);
			yAxis.Normalize();
			return yAxis;
		}
		
		private Vector2 VectorLocalToScreen(Vector2 vec) {
			// Subtracting the mapped origin removes the translation, leaving only the direction
			// and length of the mapped vector.
			return _layer.LocalToScreen(vec) - _layer.LocalToScreen(Vector2.zero);
		}
		#endregion
	}
}
