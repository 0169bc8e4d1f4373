/*
 * Tracks the fingers touching a layer in screen coordinates and uses the two that have been down
 * longest as a two-finger gesture that rotates and scales the layer, then passes each event on to
 * the base AUMovable handling. Each time a finger is added or removed, or a rotation or scale
 * option changes, the Prepare methods record a baseline: the angle and spans between the two
 * fingers, the layer's rotation and scale, and the clamp bounds. On each move, the Process methods
 * compare the current finger pair with that baseline and set the layer's absolute rotation and
 * scale from the difference. The scaling axis is chosen at baseline time by whether the fingers
 * are spread more along the layer's X or Y axis.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Head2Toes {
	
	[AddComponentMenu("Calmenia/AU Gesture")]
    public class AUGesture : AUMovable {

        /// <summary>
        /// Angle in degrees of the line from the first to the second finger when the baseline was
        /// taken; rotation is applied as the change from it.
        /// </summary>
        private float _initialTwoFingersScreenAngle;
        private float _initialLayerScreenRotation;
        /// <summary>
        /// Last known screen position for each tracked finger id, while the next list keeps arrival
        /// order so indices 0 and 1 are the two oldest fingers still down.
        /// </summary>
        private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
        private List<int> _fingersOrder = new List<int>();

        /// <summary>
        /// Finger distance projected onto the layer's X and Y axes in screen space when the
        /// baseline was taken.
        /// </summary>
        private float _initialTwoFingersScreenSpanX;
        private float _initialTwoFingersScreenSpanY;
        private bool _shouldScaleX;
        private bool _shouldScaleY;
        /// <summary>
        /// Effective clamp bounds, widened to include the scale at baseline time so a layer already
        /// outside the configured range is not snapped into it.
        /// </summary>
        private float _maxX;
        private float _maxY;
        private float _minX;
        private float _minY;

        [SerializeField]
        private bool _rotationEnabled = true;

        [SerializeField]
        private bool _scaleXEnabled = true;

        [SerializeField]
        private bool _scaleYEnabled = true;

        [SerializeField]
        private bool _keepRatio = true;

        [SerializeField]
        private float _maxScaleX = 1f;

        [SerializeField]
        private float _maxScaleY = 1f;

        [SerializeField]
        private float _minScaleX = 0.5f;

        [SerializeField]
        private float _minScaleY = 0.5f;

        private float _initialScaleX = 1f;
        private float _initialScaleY = 1f;

        public bool rotationEnabled {
            get {
                return _rotationEnabled; 
            } set {
                // Changing the flag takes a new baseline so the gesture continues from the current
                // state instead of jumping.
                if (_rotationEnabled == value) {
                    return;
                } 	
                _rotationEnabled = value;
                PrepareForRotation();	
            }
        }

        public bool scaleXEnabled {
            get {
                return _scaleXEnabled; 
            } set {
                if (_scaleXEnabled == value) {
                    return;
                } 	
                _scaleXEnabled = value;

                PrepareForScale();
            }
        }

        public bool scaleYEnabled {
            get { 
                return _scaleYEnabled; 
            } set {
                if (_scaleYEnabled == value) {
                    return;
                } 	
                _scaleYEnabled = value;

                PrepareForScale();
            }
        }

        public bool keepRatio {
            get { 
                return _keepRatio; 
            } set {
                if (_keepRatio == value) {
                    return;
                } 	
                _keepRatio = value;

                PrepareForScale();
            }
        }

        public bool moveEnabled {
            get { 
                return base.moveEnabled; 
            } set {
                base.moveEnabled = value;
            }
        }

        public float maxScaleX {
            get { 
                return _maxScaleX; 
            } set {
				// Negative values are stored as 0; values written directly to the serialized field
				// do not pass through this setter.
				_maxScaleX = value > 0 ? value : 0;
            }
        }

        public float maxScaleY {
            get { 
                return _maxScaleY; 
            } set {
				_maxScaleY = value > 0 ? value : 0;
            }
        }

        public float minScaleX {
            get { 
                return _minScaleX;
            } set {
				_minScaleX = value > 0 ? value : 0;
            }
        }

        public float minScaleY {
            get { 
                return _minScaleY;
            } set {
				_minScaleY = value > 0 ? value : 0;
            }
        }

        public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
            if (!enabled) {
                return false;
            }

            // Stores the position in screen space so angles and spans stay comparable as the layer
            // itself moves; Dictionary.Add throws if this finger id is already tracked.
            _fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
            _fingersOrder.Add(evt.fingerId);

            // A second finger arriving forms the pair, so the baseline is taken here and the
            // gesture starts from the current layer state.
            PrepareForRotation();
            PrepareForScale();

            base.OnLayerTouchBegan(layer, evt);

            return false;
        }

        public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
            if (!enabled) {
                return false;
            }

            // Fingers that were not recorded by the began handler are ignored.
            if (!_fingersScreenPos.ContainsKey(evt.fingerId)) {
                return false;
            }

            _fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);

            // Rotation and scale are applied with the anchor temporarily set to Center, and the
            // previous anchor is restored before the base handling runs.
            AULayer.Anchor prevAnchor = _layer.anchor;
            _layer.anchor = AULayer.Anchor.Center;
			
			// Rotation runs first, so the axes that scaling projects onto already reflect the new
			// rotation.
			ProcessRotation();
            ProcessScale();

            _layer.anchor = prevAnchor;

            base.OnLayerTouchMoved(layer, evt);

            return false;
        }

        public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
            if (!enabled) {
                return false;
            }

            if (!_fingersScreenPos.ContainsKey(evt.fingerId)) {
                return false;
            }

            // Removing a finger promotes the next one in arrival order into the pair, so a new
            // baseline is taken to avoid a jump.
            _fingersScreenPos.Remove(evt.fingerId);
            _fingersOrder.Remove(evt.fingerId);

            PrepareForRotation();
            PrepareForScale();

            base.OnLayerTouchEnded(layer, evt);

            return false;
        }

        public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
            // A cancelled touch is handled exactly like an ended one.
            OnLayerTouchEnded(layer, evt);
        }

        protected override void Start() {
            base.Start();
        }

        protected override void OnDisable() {
            base.OnDisable();

            // Clearing here means no finger stays tracked across a disable and re-enable.
            _fingersScreenPos.Clear();
            _fingersOrder.Clear();
        }

        private void PrepareForRotation() {
            if (!rotationEnabled) {
                return;
            }

            if (_fingersScreenPos.Count < 2) {
                return;
            }
					
            // The two oldest fingers still down define the gesture.
            Vector2 fingerTemp1 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 fingerTemp2 = _fingersScreenPos[_fingersOrder[1]];

            _initialTwoFingersScreenAngle = GetAngleTwoPoints(fingerTemp1, fingerTemp2);
            _initialLayerScreenRotation = _layer.screenRotation;
        }

        private void PrepareForScale() {
            // With both axes disabled, the flags are turned off so ProcessScale does nothing.
            if (!scaleXEnabled && !scaleYEnabled) {
                _shouldScaleX = false;
                _shouldScaleY = false;
                return;
            }

            // With fewer than two fingers, the previous flags and baseline stay as they were.
            if (_fingersScreenPos.Count < 2) {
                return;
            }
					
            Vector2 fingerTemp1 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 fingerTemp2 = _fingersScreenPos[_fingersOrder[1]];
				
            Vector2 xAxis = GetXAxis();
            Vector2 yAxis = GetYAxis();

            // The span is the absolute projection of the finger difference onto a unit axis:
            // fingers at (0,0) and (100,30) on an unrotated layer give spanX 100 and spanY 30.
            _initialTwoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(fingerTemp1 - fingerTemp2, xAxis));
            _initialTwoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(fingerTemp1 - fingerTemp2, yAxis));


            // The dominant spread picks the axis: 100 versus 30 scales X only, equal spans scale
            // both, and a zero span on one axis selects the other.
            _shouldScaleX = _initialTwoFingersScreenSpanY == 0 ||
                            _initialTwoFingersScreenSpanX / _initialTwoFingersScreenSpanY >= 1;

            _shouldScaleY = _initialTwoFingersScreenSpanX == 0 ||
                            _initialTwoFingersScreenSpanY / _initialTwoFingersScreenSpanX >= 1;

            _shouldScaleX = _scaleXEnabled && _shouldScaleX;
            _shouldScaleY = _scaleYEnabled && _shouldScaleY;

            _initialScaleX = _layer.scale.x;
            _initialScaleY = _layer.scale.y;

            // With an initial scale of 1.5 and a max of 1, maxX becomes 1.5, so the gesture can
            // keep that size but not grow beyond it.
            _maxX = _initialScaleX > _maxScaleX ? _initialScaleX : _maxScaleX;
            _maxY = _initialScaleY > _maxScaleY ? _initialScaleY : _maxScaleY;
            _minX = _initialScaleX < _minScaleX ? _initialScaleX : _minScaleX;
            _minY = _initialScaleY < _minScaleY ? _initialScaleY : _minScaleY;
        }

        private void ProcessRotation() {
            if (!rotationEnabled) {
                return;
            }

            if (_fingersScreenPos.Count < 2) {
                return;
            }
					
            Vector2 fingerTemp1 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 fingerTemp2 = _fingersScreenPos[_fingersOrder[1]];

            float currentAngle = GetAngleTwoPoints(fingerTemp1, fingerTemp2);
            // Sets an absolute rotation from the baseline plus the finger pair's turn, so per-move
            // errors do not accumulate.
            _layer.screenRotation = _initialLayerScreenRotation + (currentAngle - _initialTwoFingersScreenAngle);
        }

        private void ProcessScale() {
            if (!_shouldScaleX && !_shouldScaleY) {
                return;
            }

            if (_fingersScreenPos.Count < 2) {
                return;
            }
					
            Vector2 fingerTemp1 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 fingerTemp2 = _fingersScreenPos[_fingersOrder[1]];

            Vector2 xAxis = GetXAxis();
            Vector2 yAxis = GetYAxis();

            float currentTwoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(fingerTemp1 - fingerTemp2, xAxis));
            float currentTwoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(fingerTemp1 - fingerTemp2, yAxis));
				
            // A zero baseline span would divide by zero, so that axis is skipped.
            if (_shouldScaleX && _initialTwoFingersScreenSpanX != 0) {
                float factor = currentTwoFingersScreenSpanX / _initialTwoFingersScreenSpanX;
                // The finger ratio is floored at 0.1: a baseline span of 200 shrinking to 10 gives
                // 0.05, which becomes 0.1.
                factor = factor < 0.1f ? 0.1f : factor;
                float tempx = _initialScaleX * factor;

                if (tempx > _maxX) {
                    tempx = _maxX;
                }
					
                if (tempx < _minX) {
                    tempx = _minX;
                }

                // The clamped X is turned back into a factor and applied to Y; after Y is clamped,
                // X is recomputed from Y's factor so both share one factor. With initial (1, 0.9),
                // maxY 1 and factor 1.5, tempx 1.5 gives tempy 1.35, which is clamped to 1, so the
                // factor becomes about 1.11 and tempx becomes about 1.11.
                if (_keepRatio) {
                    factor = tempx / _initialScaleX;
						
                    float tempy = _initialScaleY * factor;
					
                    if (tempy > _maxY) {
                        tempy = _maxY;
                    }
						
                    if (tempy < _minY) {
                        tempy = _minY;
                    }
						
                    factor = tempy / _initialScaleY;
                    tempx = _initialScaleX * factor;
						
                    _layer.scale = new Vector2(tempx, tempy);
                } else {
                    // Without keepRatio only X changes, and the layer's current Y is kept.
                    _layer.scale = new Vector2(tempx, _layer.scale.y);
                }
					 
            }
				
            // This mirrors the X block; when both axes qualify, it runs second and its assignment
            // is the one that remains.
            if (_shouldScaleY && _initialTwoFingersScreenSpanY != 0) {
                float factor = currentTwoFingersScreenSpanY / _initialTwoFingersScreenSpanY;
                factor = factor < 0.1f ? 0.1f : factor;
                float tempy = _initialScaleY * factor;
					
                if (tempy > _maxY) {
                    tempy = _maxY;
                }
					
                if (tempy < _minY) {
                    tempy = _minY;
                }
					
                if (this.keepRatio) {
                    factor = tempy / _initialScaleY;
						
                    float tempx = _initialScaleX * factor;
					
                    if (tempx > _maxX) {
                        tempx = _maxX;
                    }
						
                    if (tempx < _minX) {
                        tempx = _minX;
                    }
						
                    factor = tempx / _initialScaleX;
                    tempy = _initialScaleY * factor;
						
                    _layer.scale = new Vector2(tempx, tempy);
                } else {
                    _layer.scale = new Vector2(_layer.scale.x, tempy);
                }
					
            }

        }

        /// <summary>
        /// Returns the direction from point1 to point2 in degrees, in the range Atan2 gives
        /// converted to degrees.
        /// </summary>
        private static float GetAngleTwoPoints(Vector2 point1, Vector2 point2) {
            Vector2 vecDiff = point2 - point1;
            return Mathf.Atan2(vecDiff.y, vecDiff.x) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Unit screen-space direction of the layer's local X axis, so spans follow the layer's
        /// rotation.
        /// </summary>
        private Vector2 GetXAxis() {
            Vector2 vec = VectorLocalToScreen(Vector2.right);
            vec.Normalize();
            return vec;
        }

        private Vector2 GetYAxis() {
            Vector2 vec = VectorLocalToScreen(Vector2.up);
            vec.Normalize();
            return vec;
        }

        /// <summary>
        /// Subtracting the mapped origin turns a point mapping into a direction mapping by removing
        /// the layer's translation.
        /// </summary>
        private Vector2 VectorLocalToScreen(Vector2 vec) {
            return _layer.LocalToScreen(vec) - _layer.LocalToScreen(Vector2.zero);
        }
        
    }
}
