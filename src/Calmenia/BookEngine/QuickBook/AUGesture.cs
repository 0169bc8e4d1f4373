/*
 * Turns touches on a layer into two-finger rotation and pinch scaling, alongside the movement the
 * base class handles. Each touch handler records finger screen positions and then passes the event
 * to the base. On began and ended, it takes a baseline from the first two fingers. On moved, it
 * applies rotation and scale relative to that baseline. Rotation follows the change in angle
 * between the two fingers. Scaling follows the change in their separation measured along the
 * layer's on-screen X and Y axes, clamped to the min and max limits.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.QuickBook
{
    /// <summary>
    /// AU gesture.
    /// </summary>
    [AddComponentMenu("Calmenia/AU Gesture")]
    public class AUGesture : AUMovable
    {
        /// <summary>
        /// Latest screen position of each tracked finger, keyed by finger id; Add in the began
        /// handler throws if an id is already present.
        /// </summary>
        private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
        /// <summary>
        /// Fingers in arrival order; only the first two entries drive rotation and scale, so a
        /// third finger is stored but has no effect until one of the first two lifts.
        /// </summary>
        private List<int> _fingersOrder = new List<int>();

        [SerializeField]
        private bool _rotationEnabled = true;
        [SerializeField]
        private bool _scaleXEnabled = true;
        [SerializeField]
        private bool _scaleYEnabled = true;
        [SerializeField]
        private bool _keepRatio = true;

        [SerializeField]
        private float _maxScaleX = 1.0f;
        [SerializeField]
        private float _maxScaleY = 1.0f;
        [SerializeField]
        private float _minScaleX = 0.5f;
        [SerializeField]
        private float _minScaleY = 0.5f;

        /// <summary>
        /// Baseline taken by PrepareForRotation: the angle in degrees of the line from the first
        /// finger to the second, and the layer's screen rotation at that moment.
        /// </summary>
        private float _initialTwoFingersScreenAngle;
        private float _initialLayerScreenRotation;

        /// <summary>
        /// Baseline finger spans along the layer's screen X and Y axes, used as denominators of the
        /// scale ratio.
        /// </summary>
        private float _initialTwoFingersScreenSpanX;
        private float _initialTwoFingersScreenSpanY;

        /// <summary>
        /// Layer scale when the baseline was taken; each new scale is this value times a ratio.
        /// </summary>
        private float _initialScaleX = 1.0f;
        private float _initialScaleY = 1.0f;

        /// <summary>
        /// Which axes the current pinch drives, decided once per baseline from the larger span.
        /// </summary>
        private bool _shouldScaleX;
        private bool _shouldScaleY;

        /// <summary>
        /// Effective limits for the current gesture: the configured min and max, widened to include
        /// the starting scale so a layer already outside the range is not snapped into it. For
        /// example, maxScaleX 1.0 with a starting scale of 1.3 gives _maxX 1.3.
        /// </summary>
        private float _maxX;
        private float _maxY;
        private float _minX;
        private float _minY;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Calmenia.BookEngine.QuickBook.AUGesture"/> rotation enabled
        /// </summary>
        /// <value><c>true</c> if rotation enabled; otherwise, <c>false</c>.</value>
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

                // Re-taking the baseline here means rotation enabled mid-gesture starts from the
                // current finger angle instead of jumping.
                _rotationEnabled = value;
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
                // Rebuilds the axis choice and baselines at once, so a toggle mid-gesture applies
                // from the current finger positions.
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
                // Negative values are stored as 0. Limits are only copied into the effective
                // limits by PrepareForScale, so a change during a gesture applies after the next
                // finger is added or lifted.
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

        /// <Summary>
        /// Raises the Layer's touch began event.
        /// </Summary>
        public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled)
            {
                return false;
            }

            // Positions are kept in screen space so angles and spans are measured consistently
            // while the layer itself turns and resizes.
            _fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
            _fingersOrder.Add(evt.fingerId);

            // A new finger resets the baseline so the gesture is measured from this moment; with
            // fewer than two fingers these calls only clear the axis flags when both scale axes
            // are disabled.
            PrepareForRotation();
            PrepareForScale();

            base.OnLayerTouchBegan(layer, evt);

            // Returns false on every path.
            return false;
        }
        /// <Summary>
        /// Raises the Layer's touch moved event.
        /// </Summary>
        public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled)
            {
                return false;
            }

            // Fingers that began while the component was disabled are not tracked and are ignored
            // here.
            if (!_fingersScreenPos.ContainsKey(evt.fingerId))
            {
                return false;
            }

            _fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);

            // The anchor is set to Center while rotating and scaling, so the layer turns and
            // resizes about its center; the original anchor is restored before the base class
            // handles movement.
            AULayer.Anchor anchor = _layer.anchor;
            _layer.anchor = AULayer.Anchor.Center;

            // ProcessScale measures spans along axes read from the layer, so it runs after
            // rotation has been applied.
            ProcessRotation();
            ProcessScale();

            _layer.anchor = anchor;

            base.OnLayerTouchMoved(layer, evt);

            return false;
        }
        /// <Summary>
        /// Raises the Layer's touch ended event.
        /// </Summary>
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
            // Removing a finger may promote a third finger into the first two; the prepare calls
            // then take a fresh baseline from the new pair.
            _fingersScreenPos.Remove(evt.fingerId);
            _fingersOrder.Remove(evt.fingerId);

            PrepareForRotation();
            PrepareForScale();

            base.OnLayerTouchEnded(layer, evt);

            return false;
        }
        /// <summary>
        /// Treated exactly like an ended touch.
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
            // Dropping tracked fingers lets the next gesture start clean, since ended events that
            // arrive while disabled are ignored.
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

            // The angle runs from the first finger to the second, and the order list keeps that
            // direction stable across moves.
            Vector2 pos1 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 pos2 = _fingersScreenPos[_fingersOrder[1]];
            _initialTwoFingersScreenAngle = GetAngleTwoPoints(pos1, pos2);
            _initialLayerScreenRotation = _layer.screenRotation;
        }

        private void PrepareForScale()
        {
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

            Vector2 pos1 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 pos2 = _fingersScreenPos[_fingersOrder[1]];

            // Unit vectors along the layer's local X and Y as seen on screen, so the dot products
            // give the finger separation along the layer's own sides even when it is rotated.
            Vector2 xAxis = GetXAxis();
            Vector2 yAxis = GetYAxis();

            _initialTwoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(pos1 - pos2, xAxis));
            _initialTwoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(pos1 - pos2, yAxis));

            // The larger span picks the axis: a mostly horizontal pinch scales X, and a mostly
            // vertical one scales Y. Equal spans, including both zero, select both. For example,
            // spans of X 120 and Y 40 give a ratio of 3, so only X scales.
            _shouldScaleX = _initialTwoFingersScreenSpanY == 0 || _initialTwoFingersScreenSpanX / _initialTwoFingersScreenSpanY >= 1;
            _shouldScaleY = _initialTwoFingersScreenSpanX == 0 || _initialTwoFingersScreenSpanY / _initialTwoFingersScreenSpanX >= 1;

            _shouldScaleX = _scaleXEnabled && _shouldScaleX;
            _shouldScaleY = _scaleYEnabled && _shouldScaleY;

            _initialScaleX = _layer.scale.x;
            _initialScaleY = _layer.scale.y;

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

            Vector2 pos1 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 pos2 = _fingersScreenPos[_fingersOrder[1]];
            // The new rotation is the starting layer rotation plus how far the finger line has
            // turned; fingers moving from 0° to 30° with the layer at 10° give 40°.
            float newAngle = GetAngleTwoPoints(pos1, pos2);
            _layer.screenRotation = _initialLayerScreenRotation + (newAngle - _initialTwoFingersScreenAngle);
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

            Vector2 pos1 = _fingersScreenPos[_fingersOrder[0]];
            Vector2 pos2 = _fingersScreenPos[_fingersOrder[1]];

            Vector2 xAxis = GetXAxis();
            Vector2 yAxis = GetYAxis();

            float twoFingersScreenSpanX = Mathf.Abs(Vector2.Dot(pos1 - pos2, xAxis));
            float twoFingersScreenSpanY = Mathf.Abs(Vector2.Dot(pos1 - pos2, yAxis));

            // An axis whose starting span is zero is skipped, since its ratio cannot be formed.
            if (_shouldScaleX && _initialTwoFingersScreenSpanX != 0)
            {
                float ratio = twoFingersScreenSpanX / _initialTwoFingersScreenSpanX;
                // The ratio is floored at 0.1 before clamping to the effective limits.
                ratio = ratio < 0.1f ? 0.1f : ratio;
                float newScaleX = _initialScaleX * ratio;

                if (newScaleX > _maxX)
                {
                    newScaleX = _maxX;
                }
                if (newScaleX < _minX)
                {
                    newScaleX = _minX;
                }

                // With keepRatio, Y follows X's ratio; if Y then hits its own limit, X is
                // recomputed from Y's clamped ratio so both keep one proportion. For example, with
                // starting scale (1, 2), ratio 1.5, _maxX 2 and _maxY 2.5: X becomes 1.5, Y is 3
                // and is clamped to 2.5, so the ratio becomes 1.25 and X ends at 1.25.
                if (_keepRatio)
                {
                    ratio = newScaleX / _initialScaleX;
                    float newScaleY = _initialScaleY * ratio;

                    if (newScaleY > _maxY)
                    {
                        newScaleY = _maxY;
                    }
                    if (newScaleY < _minY)
                    {
                        newScaleY = _minY;
                    }

                    ratio = newScaleY / _initialScaleY;

                    newScaleX = _initialScaleX * ratio;

                    _layer.scale = new Vector2(newScaleX, newScaleY);
                }
                else
                {
                    // Without keepRatio only X changes, and Y keeps the layer's current value.
                    _layer.scale = new Vector2(newScaleX, _layer.scale.y);
                }
            }

            // When both axes are active this block runs second, so its result replaces the scale
            // set above.
            if (_shouldScaleY && _initialTwoFingersScreenSpanY != 0)
            {
                float ratio = twoFingersScreenSpanY / _initialTwoFingersScreenSpanY;
                ratio = ratio < 0.1f ? 0.1f : ratio;
                float newScaleY = _initialScaleY * ratio;

                if (newScaleY > _maxY)
                {
                    newScaleY = _maxY;
                }
                if (newScaleY < _minY)
                {
                    newScaleY = _minY;
                }


                // Mirrors the X case: X follows Y's ratio, and Y is recomputed if X hits a limit.
                if (keepRatio)
                {
                    ratio = newScaleY / _initialScaleY;
                    float newScaleX = _initialScaleX * ratio;

                    if (newScaleX > _maxX)
                    {
                        newScaleX = _maxX;
                    }
                    if (newScaleX < _minX)
                    {
                        newScaleX = _minX;
                    }

                    ratio = newScaleX / _initialScaleX;
                    newScaleY = _initialScaleY * ratio;

                    _layer.scale = new Vector2(newScaleX, newScaleY);
                }
                else
                {
                    _layer.scale = new Vector2(_layer.scale.x, newScaleY);
                }
            }
        }

        /// <summary>
        /// Returns degrees in the range -180 to 180, from Atan2 of the vector from the first point
        /// to the second.
        /// </summary>
        private static float GetAngleTwoPoints(Vector2 point1, Vector2 point2)
        {
            Vector2 vec = point2 - point1;
            return Mathf.Atan2(vec.y, vec.x) * Mathf.Rad2Deg;
        }

        private Vector2 GetXAxis()
        {
            Vector2 vec = VectorLocalToScreen(Vector2.right);
            vec.Normalize();
            return vec;
        }

        private Vector2 GetYAxis()
        {
            Vector2 vec = VectorLocalToScreen(Vector2.up);
            vec.Normalize();
            return vec;
        }

        /// <summary>
        /// Transforming both the vector and the origin and then subtracting removes the layer's
        /// position, leaving only the vector's on-screen direction and length.
        /// </summary>
        private Vector2 VectorLocalToScreen(Vector2 vec)
        {
            return _layer.LocalToScreen(vec) - _layer.LocalToScreen(Vector2.zero);
        }
    }
}
