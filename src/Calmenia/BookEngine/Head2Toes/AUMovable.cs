/*
 * Lets one or more fingers drag the layer on this GameObject. Touch callbacks from the layer store
 * each finger's current screen position by finger id. Whenever the set of fingers changes,
 * PrepareForMove records their average position in layer-local coordinates. On every move,
 * ProcessMove shifts the layer so that this recorded local point sits under the fingers' current
 * screen average. Axis flags can pin the layer's x or y center.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Head2Toes
{
    [RequireComponent(typeof(AULayer))]
    public class AUMovable : MonoBehaviour, AUTouchListener
    {
        protected AULayer _layer;
        /// <summary>
        /// Screen positions, not local ones, so they stay valid while the layer itself moves under
        /// the fingers.
        /// </summary>
        private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();

        [SerializeField]
        private bool _moveEnabled = true;

        [SerializeField]
        private bool _horizontalEnabled = true;
        
        [SerializeField]
        private bool _verticalEnabled = true;

        /// <summary>
        /// Turning moving back on re-anchors at once, so the next move starts from the current
        /// fingers and not from a stale center.
        /// </summary>
        protected bool moveEnabled
        {
            get { return _moveEnabled; }
		    set
            {
                if (_moveEnabled == value) return;
                _moveEnabled = value;
                if (_moveEnabled) PrepareForMove();
            }
        }

        protected bool horizontalEnabled
        {
            get { return _horizontalEnabled; }
            set
            {
                if (_horizontalEnabled == value) return;
                _horizontalEnabled = value;

                // Changing either axis flag keeps moving on while at least one axis is free, and
                // turns it off when both are locked.
                if (_horizontalEnabled || _verticalEnabled)
                {
                    moveEnabled = true;
                    PrepareForMove();
                }
                else
                    moveEnabled = false;
            }
        }

        protected bool verticalEnabled
        {
            get { return _verticalEnabled; }
            set
            {
                if (_verticalEnabled == value) return;
                _verticalEnabled = value;

                if (_horizontalEnabled || _verticalEnabled)
                {
                    moveEnabled = true;
                    PrepareForMove();
                }
                else
                    moveEnabled = false;
            }
        }

        /// <summary>
        /// Layer-local point that stays under the fingers' average screen position while dragging.
        /// It is recomputed whenever a finger is added or removed, so the layer does not jump.
        /// </summary>
        private Vector2 _initialFingersLocalCenter = Vector2.zero;

        public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled) return false;
            // Dictionary.Add throws if this finger id is already tracked. The event position is
            // converted here from layer-local to screen space.
            _fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
            PrepareForMove();
            
            return false;
        }

        public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled) return false;
            // Fingers that began while the component was disabled, or before OnDisable cleared the
            // table, are ignored.
            if (!_fingersScreenPos.ContainsKey(evt.fingerId)) return false;
            _fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);
            ProcessMove();
            
            return false;
        }

        public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled) return false;
            if (!_fingersScreenPos.ContainsKey(evt.fingerId)) return false;
            _fingersScreenPos.Remove(evt.fingerId);
            PrepareForMove();
            
            return false;
        }
        
        public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
            OnLayerTouchEnded(layer, evt);
        }

        /// <summary>
        /// _layer is assigned only here, so the touch handlers depend on Start having run.
        /// </summary>
        protected virtual void Start()
        {
            _layer = GetComponent<AULayer>();
            _layer.AddListener(this);
        }
        
        protected virtual void OnDisable()
        {
            _fingersScreenPos.Clear();
        }

        private void PrepareForMove()
        {
            if (!_moveEnabled) return;

            Vector2 localCenter = Vector2.zero;
            foreach (KeyValuePair<int, Vector2> item in _fingersScreenPos)
                localCenter += _layer.ScreenToLocal(item.Value);

            // Example: fingers at local (0,0) and (10,4) give an anchor of (5,2).
            _initialFingersLocalCenter = localCenter / _fingersScreenPos.Count;
        }
        
        private void ProcessMove()
        {
            if (!_moveEnabled) return;

            Vector2 screenCenter = Vector2.zero;
            foreach (KeyValuePair<int, Vector2> item in _fingersScreenPos)
                screenCenter += item.Value;
            screenCenter = screenCenter / _fingersScreenPos.Count;

            Vector2 center = _layer.center;
            // Example: if the anchor (5,2) maps to screen (300,200) and the fingers average
            // (320,210), screenPosition shifts by (20,10).
            MatchLayerLocalScreen(_initialFingersLocalCenter, screenCenter);

            // The center saved before the move restores any locked axis, so only the free
            // coordinate changes.
            if (!horizontalEnabled)
                _layer.center = new Vector2(center.x, _layer.center.y);

            if (!verticalEnabled)
                _layer.center = new Vector2(_layer.center.x, center.y);
        }
        
        private void MatchLayerLocalScreen(Vector2 local, Vector2 screen)
        {
            _layer.screenPosition += screen - _layer.LocalToScreen(local);
        }
    }
}
