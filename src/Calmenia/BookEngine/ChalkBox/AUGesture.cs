/*
 * Rotates and scales a layer from a two-finger screen gesture, and leaves one-finger moving to the
 * AUMovable base. Each touch that begins while enabled is stored by finger id in screen space, and
 * its arrival order is kept. Only the first two fingers in that order drive the gesture. On every
 * touch begin or end, and on every toggle change, PrepareForRotation and PrepareForScale take a
 * new baseline of finger angle, finger spans and layer state. On each move, ProcessRotation and
 * ProcessScale apply the change since that baseline with the layer anchor briefly set to Center.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
    /// <summary>
    /// Entends AUMovable by offering scaling and/or rotation functions based of two fingers multi touch.
    /// This component must be added to an AULayer.
    /// Scaling, rotation and moving behaviours can be turned off individually.
    /// </summary>
    [AddComponentMenu("Calmenia/AU Gesture")]
    public class AUGesture : AUMovable
    {
        [SerializeField] private bool _rotationEnabled = true;
        [SerializeField] private bool _scaleXEnabled = true;
        [SerializeField] private bool _scaleYEnabled = true;
        [SerializeField] private bool _keepRatio = true;
        /// <summary>
        /// Configured upper limits; PrepareForScale raises the limit for one gesture to the layer's
        /// starting scale if that is larger, so an already larger layer is not snapped down but
        /// cannot grow.
        /// </summary>
        [SerializeField] private float _maxScaleX = 1;
        [SerializeField] private float _maxScaleY = 1;
        [SerializeField] private float _minScaleX = 0.5f;
        [SerializeField] private float _minScaleY = 0.5f;

        /// <summary>
        /// Baseline taken by PrepareForRotation; ProcessRotation adds the later angle change to the
        /// saved layer rotation.
        /// </summary>
        private float _initialTwoFingersScreenAngle;
        private float _initialLayerScreenRotation;
        /// <summary>
        /// Absolute length of the finger-to-finger vector projected on the layer's screen-space X
        /// and Y axes when the baseline was taken.
        /// </summary>
        private float _initialTwoFingersScreenSpanX;
        private float _initialTwoFingersScreenSpanY;
        private float _initialScaleX = 1.0f;
        private float _initialScaleY = 1.0f;
        /// <summary>
        /// Which axes the current gesture drives, chosen in PrepareForScale by the dominant span
        /// and the enabled flags.
        /// </summary>
        private bool _shouldScaleX;
        private bool _shouldScaleY;
        /// <summary>
        /// Limits used for the current gesture only, derived from the configured limits and the
        /// starting scale.
        /// </summary>
        private float _maxX;
        private float _maxY;
        private float _minX;
        private float _minY;

        /// <summary>
        /// Holds only fingers whose touch began while the component was enabled; moves and ends
        /// from other fingers are ignored.
        /// </summary>
        private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
        /// <summary>
        /// Arrival order of the fingers; entries 0 and 1 form the gesture pair, so a third finger
        /// has no effect until one of the first two lifts.
        /// </summary>
        private List<int> _fingersOrder = new List<int>();

        /// <summary>
        /// Is the rotation allowed or not.
        /// </summary>
        public bool rotationEnabled
        {
            get { return _rotationEnabled; }
            set
            {
                if (_rotationEnabled == value)
                {
                    return;
                }
                _rotationEnabled = value;
                // Takes a new baseline from the current finger positions, so the next move
                // measures from now instead of from an older angle.
                PrepareForRotation();
            }
        }

        /// <summary>
        /// Is the scale on the X axis allowed or not.
        /// </summary>
        public bool scaleXEnabled
        {
            get { return _scaleXEnabled; }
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

        /// <summary>
        /// Is the scale on the Y axis allowed or not.
        /// </summary>
        public bool scaleYEnabled
        {
            get { return _scaleYEnabled; }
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

        /// <summary>
        /// Is the scaling keeping ratio or not.
        /// </summary>
        public bool keepRatio
        {
            get { return _keepRatio; }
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

        /// <summary>
        /// Is the move behaviour allowed or not.
        /// </summary>
        public new bool moveEnabled
        {
            // Re-exposes the base flag unchanged; moving itself is handled by the base class.
            get { return base.moveEnabled; }
            set { base.moveEnabled = value; }
        }

        /// <summary>
        /// The max value allowed for your X scaling.
        /// You cannot scale more than this value on your X axis.
        /// </summary>
        public float maxScaleX
        {
            get { return _maxScaleX; }
            // Zero and negative values are stored as 0.
            set { _maxScaleX = value > 0 ? value : 0; }
        }

        /// <summary>
        /// The max value allowed for your Y scaling.
        /// You cannot scale more than this value on your Y axis.
        /// </summary>
        public float maxScaleY
        {
            get { return _maxScaleY; }
            set { _maxScaleY = value > 0 ? value : 0; }
        }

        /// <summary>
        /// The min value allowed for your X scaling.
        /// You cannot scale less than this value on your X axis.
        /// </summary>
        public float minScaleX
        {
            get { return _minScaleX; }
            set { _minScaleX = value > 0 ? value : 0; }
        }

        /// <summary>
        /// The min value allowed for your Y scaling.
        /// You cannot scale less than this value on your Y axis.
        /// </summary>
        public float minScaleY
        {
            get { return _minScaleY; }
            set { _minScaleY = value > 0 ? value : 0; }
        }

        /// <summary>
        /// Records the finger and takes a new baseline, then lets the base handle moving. It
        /// returns false in every case. A finger id must begin only once before it ends, because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled)
            {
                return false;
            }

            // Positions are stored in screen space so they can be compared with the screen-space
            // axes and rotation.
            _fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
            _fingersOrder.Add(evt.fingerId);
            // A second finger creates the first baseline. A third finger takes a new baseline from
            // the same two leading fingers, which have no change yet.
            PrepareForRotation();
            PrepareForScale();

            base.OnLayerTouchBegan(layer, evt);

            return false;
        }

        public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled)
            {
                return false;
            }

            if (!_fingersScreenPos.ContainsKey(evt.fingerId))
            {
                return false;
            }

            // Only the moving finger is updated; the other finger of the pair keeps its last
            // reported position.
            _fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);

            AULayer.Anchor defaultAnchor = _layer.anchor;
            // With the anchor at Center, rotation and scale act around the layer's middle. The
            // previous anchor is restored before the base applies its move.
            _layer.anchor = AULayer.Anchor.Center;

            ProcessRotation();
            ProcessScale();

            _layer.anchor = defaultAnchor;

            base.OnLayerTouchMoved(layer, evt);

            return false;
        }

        public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled)
            {
                return false;
            }

            if (!_fingersScreenPos.ContainsKey(evt.fingerId))
            {
                return false;
            }

            // If a leading finger lifts, the next finger in order joins the pair, and the new
            // baseline stops the layer from jumping to the new pair's geometry.
            _fingersScreenPos.Remove(evt.fingerId);
            _fingersOrder.Remove(evt.fingerId);
            PrepareForRotation();
            PrepareForScale();

            base.OnLayerTouchEnded(layer, evt);

            return false;
        }

        public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
            // A cancelled touch is handled exactly like a lifted one.
            OnLayerTouchEnded(layer, evt);
        }

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Used to clear the data stored for the touches.
        /// We don't want to keep buffering touch and precise fingers.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            // Ends that arrive while disabled are ignored, so stale fingers are dropped here so
            // they are not counted after the component is enabled again.
            _fingersScreenPos.Clear();
            _fingersOrder.Clear();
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

            // The pair is taken by arrival order, matching ProcessRotation, so the angle is
            // measured in the same direction each time.
            Vector2 finger0 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 finger1 = _fingersScreenPos[_fingersOrder[1]];
            _initialTwoFingersScreenAngle = GetAngleTwoPoints(finger0, finger1);
            _initialLayerScreenRotation = _layer.screenRotation;
        }

        private void PrepareForScale()
        {
            // Both flags are cleared so ProcessScale returns early; the spans and limits stay as
            // they were.
            if (!scaleXEnabled && !scaleYEnabled)
            {
                _shouldScaleX = false;
                _shouldScaleY = false;
                return;
            }
            if (_fingersScreenPos.Count < 2)
            {
                return;
            }

            Vector2 finger0 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 finger1 = _fingersScreenPos[_fingersOrder[1]];
            Vector2 axisX = GetXAxis();
            Vector2 axisY = GetYAxis();
            _initialTwoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(finger0 - finger1, axisX));
            _initialTwoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(finger0 - finger1, axisY));

            // Selects the dominant axis. Example: spans X=300, Y=100 give 3 and 0.33, so only X
            // scales; equal spans select both. A zero span on one axis selects the other, and both
            // zero selects both, but ProcessScale then skips every axis whose starting span is 0.
            _shouldScaleX = _initialTwoFingersScreenSpanY == 0 ||
                            (_initialTwoFingersScreenSpanX / _initialTwoFingersScreenSpanY) >= 1.0f;
            _shouldScaleY = _initialTwoFingersScreenSpanX == 0 ||
                            (_initialTwoFingersScreenSpanY / _initialTwoFingersScreenSpanX) >= 1.0f;

            _shouldScaleX = _scaleXEnabled && _shouldScaleX;
            _shouldScaleY = _scaleYEnabled && _shouldScaleY;
            _initialScaleX = _layer.scale.x;
            _initialScaleY = _layer.scale.y;
            // Example: starting scale 1.5 with max 1 gives _maxX=1.5; starting scale 0.3 with min
            // 0.5 gives _minX=0.3.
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

            Vector2 finger0 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 finger1 = _fingersScreenPos[_fingersOrder[1]];
            float currentAngle = GetAngleTwoPoints(finger0, finger1);
            // Example: layer at 10 degrees with fingers at 0 degrees, then the fingers turn to 30
            // degrees, sets the layer to 40 degrees.
            _layer.screenRotation = _initialLayerScreenRotation + (currentAngle - _initialTwoFingersScreenAngle);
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

            Vector2 finger0 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 finger1 = _fingersScreenPos[_fingersOrder[1]];
            Vector2 axisX = GetXAxis();
            Vector2 axisY = GetYAxis();
            float currentTwoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(finger0 - finger1, axisX));
            float currentTwoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(finger0 - finger1, axisY));

            if (_shouldScaleX && _initialTwoFingersScreenSpanX != 0)
            {
                // Example: starting span 200 shrinking to 100 gives 0.5; with starting scale 1 and
                // min 0.5 the result is 0.5. The 0.1 floor limits the factor before any clamping.
                float scaleX = currentTwoFingersScreenSpanX / _initialTwoFingersScreenSpanX;
                scaleX = scaleX < 0.1f ? 0.1f : scaleX;

                float val = _initialScaleX * scaleX;

                if (val > _maxX)
                {
                    val = _maxX;
                }

                if (val < _minX)
                {
                    val = _minX;
                }

                // Keeping ratio uses the clamped X factor on Y, clamps Y, then takes the factor
                // back from Y so both axes share one factor. Example: start X=0.6, Y=1, max 1,
                // factor 1.5: X=0.9, but Y=1.5 clamps to 1, the factor becomes 1, and X stays 0.6.
                if (_keepRatio)
                {
                    scaleX = val / _initialScaleX;

                    float scaleValY = _initialScaleY * scaleX;
                    if (scaleValY > _maxY)
                    {
                        scaleValY = _maxY;
                    }
                    if (scaleValY < _minY)
                    {
                        scaleValY = _minY;
                    }

                    scaleX = scaleValY / _initialScaleY;

                    val = _initialScaleX * scaleX;
                    _layer.scale = new Vector2(val, scaleValY);
                }
                else
                {
                    // Only X changes; the current Y is kept.
                    _layer.scale = new Vector2(val, _layer.scale.y);
                }
            }

            // When both axes are selected, this block runs after the X block; with keepRatio it
            // replaces X's result, and without it it reads the X that was just set.
            if (_shouldScaleY && _initialTwoFingersScreenSpanY != 0)
            {
                float scaleY = currentTwoFingersScreenSpanY / _initialTwoFingersScreenSpanY;
                scaleY = scaleY < 0.1f ? 0.1f : scaleY;

                float val = _initialScaleY * scaleY;

                if (val > _maxY)
                {
                    val = _maxY;
                }

                if (val < _minY)
                {
                    val = _minY;
                }

                if (keepRatio)
                {
                    scaleY = val / _initialScaleY;

                    float scaleValX = _initialScaleX * scaleY;
                    if (scaleValX > _maxX)
                    {
                        scaleValX = _maxX;
                    }
                    if (scaleValX < _minX)
                    {
                        scaleValX = _minX;
                    }

                    scaleY = scaleValX / _initialScaleX;

                    val = _initialScaleY * scaleY;
                    _layer.scale = new Vector2(scaleValX, val);
                }
                else
                {
                    _layer.scale = new Vector2(_layer.scale.x, val);
                }
            }
        }

        /// <summary>
        /// Returns the direction of the vector from point1 to point2 in degrees, in the range -180
        /// to 180.
        /// </summary>
        private static float GetAngleTwoPoints(Vector2 point1, Vector2 point2)
        {
            Vector2 dist = point2 - point1;
            return Mathf.Atan2(dist.y, dist.x) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// The layer's local X direction as a unit vector in screen space, so spans follow the
        /// rotated layer and not the screen edges.
        /// </summary>
        private Vector2 GetXAxis()
        {
            Vector2 xAxis = VectorLocalToScreen(Vector2.right);
            xAxis.Normalize();
            return xAxis;
        }

        private Vector2 GetYAxis()
        {
            Vector2 yAxis = VectorLocalToScreen(Vector2.up);
            yAxis.Normalize();
            return yAxis;
        }

        private Vector2 VectorLocalToScreen(Vector2 vec)
        {
            // Subtracting the mapped origin removes the translation, leaving only the direction
            // and size of the mapped vector.
            return _layer.LocalToScreen(vec) - _layer.LocalToScreen(Vector2.zero);
        }
    }
}
