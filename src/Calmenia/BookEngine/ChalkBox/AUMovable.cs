/*
 * Lets one or more fingers drag an AULayer. It listens to the layer's touch events and keeps each
 * tracked finger's screen position. It then moves the layer so that the layer-local point that was
 * under the fingers' average position stays under their current average. Whenever a finger is
 * added or removed, PrepareForMove re-derives that local anchor point; on each move, ProcessMove
 * shifts the layer and then undoes motion on any disabled axis. The touch handlers always return
 * false, so other listeners on the layer still receive the events, and Start must run before
 * touches arrive so that _layer is cached and registered.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Calmenia.BookEngine.ChalkBox {
    [RequireComponent(typeof (AULayer))]
    public class AUMovable : MonoBehaviour, AUTouchListener {
        protected AULayer _layer;
        /// <summary>
        /// Positions are kept in screen space because a finger's layer-local position changes as
        /// the layer itself moves.
        /// </summary>
        private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();  //<-- FingerId , ScreenPos
        [SerializeField]
        private bool _moveEnabled = true;
        [SerializeField]
        private bool _horizontalEnabled = true;
        [SerializeField]
        private bool _verticalEnabled = true;
        /// <summary>
        /// The fingers' average position in layer-local coordinates, taken when the set of fingers
        /// last changed; ProcessMove keeps this local point under the fingers.
        /// </summary>
        private Vector2 _initialFingersLocalCenter = Vector2.zero;

        //************ Properties ************

        protected bool moveEnabled {
            get { return _moveEnabled; }
            set {
                if (_moveEnabled == value)
                    return;
                _moveEnabled = value;
                // Re-anchoring on enable stops the first move from jumping toward an anchor
                // computed before movement was switched off.
                if (_moveEnabled == true)
                    PrepareForMove();
            }
        }

        protected bool horizontalEnabled {
            get { return _horizontalEnabled; }
            set {
                if (_horizontalEnabled == value)
                    return;
                _horizontalEnabled = value;

                // Enabling either axis also turns movement on and re-anchors; turning both axes
                // off disables movement altogether.
                if (_horizontalEnabled == true || _verticalEnabled == true) {
                    moveEnabled = true;
                    PrepareForMove();
                } else
                    moveEnabled = false;
            }
        }

        protected bool verticalEnabled {
            get { return _verticalEnabled; }
            set {
                if (_verticalEnabled == value)
                    return;
                _verticalEnabled = value;

                if (_horizontalEnabled == true || _verticalEnabled == true) {
                    moveEnabled = true;
                    PrepareForMove();
                } else
                    moveEnabled = false;
            }
        }

        public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
            if (enabled == false)
                return false;

            // Dictionary.Add throws if this finger id is already tracked.
            _fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
            // Re-anchoring when a finger joins keeps the layer from jumping as the average shifts
            // to include the new finger.
            PrepareForMove();

            //false means we do not want to consume this event and allow others to take it.
            return false;
        }

        public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
            if (enabled == false)
                return false;

            // A finger that began while this component was disabled was never tracked, so its
            // moves are ignored.
            if (!_fingersScreenPos.ContainsKey(evt.fingerId))
                return false;
            _fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);

            ProcessMove();
            return false;
        }

        public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
            if (enabled == false)
                return false;

            if (!_fingersScreenPos.ContainsKey(evt.fingerId))
                return false;
            _fingersScreenPos.Remove(evt.fingerId);

            // Re-anchoring on the remaining fingers keeps the layer from snapping when one of two
            // fingers lifts.
            PrepareForMove();
            return false;
        }

        public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
            OnLayerTouchEnded(layer, evt);
        }

        protected virtual void Start() {
            _layer = GetComponent<AULayer>();
            _layer.AddListener(this);
        }

        protected virtual void OnDisable() {
            // Touch ends that arrive while disabled are rejected by the enabled check above, so
            // entries are dropped here instead of lingering.
            _fingersScreenPos.Clear();
        }

        private void PrepareForMove() {
            if (_moveEnabled == false)
                return;

            // Each stored screen point is converted to local space through the layer's current
            // placement and then averaged; for example, fingers at local (0,0) and (10,4) give an
            // anchor of (5,2).
            Vector2 center = Vector2.zero;
            foreach (KeyValuePair<int, Vector2> keyValue in _fingersScreenPos)
                center += _layer.ScreenToLocal(keyValue.Value);

            _initialFingersLocalCenter = center / _fingersScreenPos.Count;
        }

        private void ProcessMove() {
            if (_moveEnabled == false)
                return;

            Vector2 center = Vector2.zero;
            foreach (KeyValuePair<int, Vector2> keyValue in _fingersScreenPos)
                center += keyValue.Value;
            Vector2 fingersScreenCenter = center / _fingersScreenPos.Count;

            // The centre is saved before the full 2D move so that a disabled axis can be restored
            // afterwards.
            Vector2 oldCenter = _layer.center;
            MatchLayerLocalScreen(_initialFingersLocalCenter, fingersScreenCenter);

            if (horizontalEnabled == false)
                _layer.center = new Vector2(oldCenter.x, _layer.center.y);
            if (verticalEnabled == false)
                _layer.center = new Vector2(_layer.center.x, oldCenter.y);
        }

        private void MatchLayerLocalScreen (Vector2 local, Vector2 screen) {
            // Moves the layer by the gap between where the local point now appears and the target;
            // if it appears at (100,50) and the fingers are at (120,50), screenPosition grows by
            // (20,0).
            _layer.screenPosition += screen - _layer.LocalToScreen(local);
        }
    }
}
