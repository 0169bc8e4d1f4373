/*
 * Lets the attached layer be dragged by one or more fingers. The layer's touch callbacks keep a
 * map of each tracked finger's world position, and the layer is shifted so the fingers' average
 * stays over the same layer-local point. Whenever the set of fingers changes, that local anchor is
 * recomputed from the current positions, and each move realigns it to the new average. Start must
 * run first, since it fetches the layer and registers this listener, and disabling the component
 * drops all tracked fingers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
    [RequireComponent(typeof(AULayer))]
	public class AUMovable : MonoBehaviour, AUTouchListener
	{
        protected AULayer _layer;

        /// <summary>
        /// World position per finger id. An entry exists only between a finger's began event and
        /// its ended or canceled event, and moves for ids not in the map are ignored.
        /// </summary>
        private Dictionary<int, Vector2> _fingersWorldPos = new Dictionary<int, Vector2>();

        [SerializeField]
		private bool _moveEnabled = true;
        [SerializeField]
		private bool _horizontalEnabled = true;
        [SerializeField]
        private bool _verticalEnabled = true;

        /// <summary>
        /// Average of the tracked fingers in layer-local coordinates, taken when the finger set
        /// last changed; ProcessMove keeps this point under the fingers.
        /// </summary>
        private Vector2 _initialFingersLocalCenter = Vector2.zero;


		protected bool moveEnabled
		{
			get { return _moveEnabled; }
			set
			{
                if(_moveEnabled == value)
                {
                    return;
                }
				_moveEnabled = value;
                if(_moveEnabled)
                {
                    PrepareForMove();
                }
			}
		}

		protected bool horizontalEnabled
		{
			get { return _horizontalEnabled; }
			set
			{
                if(_horizontalEnabled == value)
                {
                    return;
                }
				_horizontalEnabled = value;
				// Turning either axis back on re-enables moving and re-anchors; turning both off
				// disables moving entirely.
				if(_horizontalEnabled || _verticalEnabled)
				{
					moveEnabled = true;
                    PrepareForMove();
				}
				else
				{
					moveEnabled = false;
				}
			}
		}

		protected bool verticalEnabled
		{
			get { return _verticalEnabled; }
			set
			{
                if(_verticalEnabled == value)
                {
                    return;
                }
				_verticalEnabled = value;
				if(_horizontalEnabled || _verticalEnabled)
				{
					moveEnabled = true;
                    PrepareForMove();
				}
				else
				{
					moveEnabled = false;
				}
			}
		}

		public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
            if(enabled == false)
            {
                return false;
            }

            // Dictionary.Add throws if this finger id is already tracked, so a began event must
            // not repeat for a finger still down.
            _fingersWorldPos.Add(evt.fingerId, _layer.LocalToWorld(evt.pos));

            // Re-anchor so that adding a finger does not make the layer jump to the new average.
            PrepareForMove();

			return false;
        }

		public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
            if(enabled == false)
            {
                return false;
            }

            //Not a start
            if(_fingersWorldPos.ContainsKey(evt.fingerId) == false)
            {
                return false;
            }

            //Update fingerPos
            _fingersWorldPos[evt.fingerId] = _layer.LocalToWorld(evt.pos);

            ProcessMove();

			return false;
        }

		public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
            if(enabled == false)
            {
                return false;
            }

            //Not a start
            if(_fingersWorldPos.ContainsKey(evt.fingerId) == false)
            {
                return false;
            }

            _fingersWorldPos.Remove(evt.fingerId);

            PrepareForMove();

			return false;
        }

		public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
            OnLayerTouchEnded(layer, evt);
		}

        protected virtual void Start()
		{
			_layer = GetComponent<AULayer>();
			
			_layer.AddListener(this);
		}

        protected virtual void OnDisable()
        {
            _fingersWorldPos.Clear();
        }

        private void PrepareForMove()
        {
            if(_moveEnabled == false)
            {
                return;
            }

            Vector2 localCenter = Vector2.zero;
            foreach(KeyValuePair<int, Vector2> kv in _fingersWorldPos)
            {
                localCenter += _layer.WorldToLocal(kv.Value);
            }
            _initialFingersLocalCenter = localCenter / (float)_fingersWorldPos.Count;
        }

        private void ProcessMove()
        {
            if(_moveEnabled == false)
            {
                return;
            }

            Vector2 center = Vector2.zero;
            foreach(KeyValuePair<int, Vector2> kv in _fingersWorldPos)
            {
                center += kv.Value;
            }

            Vector2 newCenter = center / (float)_fingersWorldPos.Count;

            Vector2 oldCenter = _layer.center;
            
            // Example: the anchor at local (10, 0) sits at world (110, 50) and the fingers now
            // average (130, 60), so worldPosition grows by (20, 10).
            MatchLayerLocalWorld(_initialFingersLocalCenter, newCenter);

            // A disabled axis is undone afterwards by putting back that coordinate of the layer
            // centre read before the shift.
            if(horizontalEnabled == false)
            {
                _layer.center = new Vector2(oldCenter.x, _layer.center.y);
            }

            if(verticalEnabled == false)
            {
                _layer.center = new Vector2(_layer.center.x, oldCenter.y);
            }
        }

        private void MatchLayerLocalWorld(Vector2 local, Vector2 world)
        {
            _layer.worldPosition += (world - _layer.LocalToWorld(local));
        }
    }
}
