/*
 * Tracks touches against named rectangles on an AU layer and tells listeners when a finger begins
 * inside an area and when it lifts. Areas are authored with the origin at the top-left and flipped
 * to the layer's bottom-up Y using the layer height. Each area and finger pair is recorded once in
 * _curTouchInfo between begin and end; a cancel or disabling the component drops pairs without
 * telling listeners. OnDrawGizmos outlines each area in the scene view using the same flip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Calmenia.BookEngine.ChalkBox {
///
/// Multitouch areas for AU Layer
/// Use this class to define multiple touch areas and detect multitouch.
[AddComponentMenu("Calmenia/AU Touch Areas")]
[RequireComponent(typeof(AULayer))]
public class AUTouchAreas : AUListenableMonoBehaviour<AUTouchAreasListener>, AUTouchListener {
    #region Nested types
    [Serializable]
    public class AUTouchArea {
        /// <summary>
        /// Instantiate a new area.
        /// </summary>
        /// <param name="name">Name of the area.</param>
        /// <param name="area">Rectangle of the area.</param>
        public AUTouchArea(string name, Rect area) {
            _name = name;
            _area = area;
        }

        /// <summary>
        /// Area name.
        /// </summary>
        public string name {get{return _name;}}
        
        /// <summary>
        /// Area rectangle.
        /// </summary>
        public Rect area { get { return _area; } }

        /// <summary>
        /// Area gizmo display.
        /// </summary>
        public bool gizmosEnabled {
            get { return _gizmosEnabled; }
            set { _gizmosEnabled = value; }
        }

        [SerializeField] private string _name;
        [SerializeField] private Rect _area;
        [SerializeField] private bool _gizmosEnabled = true;
    }

    // used internally to store selected area list.
    private struct AreaNameFingerIdPair {
        /// <summary>
        /// Links a finger to an area it began in, so OnLayerTouchEnded can report the right area
        /// names.
        /// </summary>
        public AreaNameFingerIdPair(string name, int fingerId) {
            _name = name;
            _fingerId = fingerId;
        }

        public string name { get { return _name; } }
        public int fingerId { get { return _fingerId; } }

        private string _name;
        private int _fingerId;
    }
    #endregion
    #region Serialized Fields
    /// <summary>
    /// Holds the list of touch areas.
    /// </summary>
    [SerializeField] List<AUTouchArea> _touchAreas
        = new List<AUTouchArea>();
    #endregion
    #region Private Fields
    /// <summary>
    /// Holds selected area names with finger ids.
    /// </summary>
    List<AreaNameFingerIdPair> _curTouchInfo = new List<AreaNameFingerIdPair>();
    #endregion

    #region AUTouchListener
    public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
        if (!enabled) {
            // make sure to complete Ignore anyway right
            return false;
        }
        var layerSize = GetComponent<AULayer>().size;
        // Each area is checked on its own, so a touch inside overlapping areas begins in all of
        // them.
        foreach (var each in _touchAreas) {
            // set Y for our coordinate system. Upper left = 0 @ unity.
            var r=each.area;
            // Flips Y: with a layer 768 high, an area at y 100 and 50 tall spans 618 to 668.
            Rect rect = new Rect(r.x, layerSize.y-r.y-r.height, r.width, r.height);
            // is it inside of our area?
            if (rect.Contains(evt.pos) && AddAreaNameFingerIdPair(each.name, evt.fingerId)) {
                foreach (var listener in listeners) {
                    listener.OnAreaTouchBegan(each.name, evt);
                }

            }

        }
        return false;
    }

    public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
        return false;
    }

    public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
        if (!enabled) {
            // make sure to complete Ignore anyway right
            return false;
        }
        // Reports and removes every area the lifting finger began in; the index steps back after
        // RemoveAt so the next entry is not skipped.
        for (int i = 0; i < _curTouchInfo.Count; ++i) {
            var areaFingerPair = _curTouchInfo[i];
            if (areaFingerPair.fingerId == evt.fingerId) {
                foreach (var listener in listeners) {
                    listener.OnAreaTouchEnded(areaFingerPair.name, evt);
                }
                _curTouchInfo.RemoveAt(i);
                --i;
            }
        }
        return false;
    }

    public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
        // Drops the finger's pairs without notifying listeners, and runs even when the component
        // is disabled.
        for (int i = 0; i < _curTouchInfo.Count; ++i) {
            if (_curTouchInfo[i].fingerId == evt.fingerId) {
                _curTouchInfo.RemoveAt(i);
                --i;
            }
        }
    }
    #endregion

    #region Monobehaviour
    private void Start() {
        var layer = GetComponent<AULayer>();
        // Registers with the layer so its touch events reach this component.
        layer.AddListener(this);
    }

    private void OnDisable() {
        // Forgetting active touches means their later end events report nothing.
        _curTouchInfo.Clear();
    }

    /// <summary>
    /// Returns false, which suppresses a second OnAreaTouchBegan, when the same finger is already
    /// recorded for that area.
    /// </summary>
    private bool AddAreaNameFingerIdPair(string areaName, int fingerId) {
        foreach (var each in _curTouchInfo) {
            if (each.name == areaName && each.fingerId == fingerId) {
                return false;
            }
        }
        var newPair = new AreaNameFingerIdPair(areaName, fingerId);
        _curTouchInfo.Add(newPair);
        return true;
    }
    #endregion

    #region Editor Related
    private void OnDrawGizmos() {
        // draw rect
        foreach (var each in _touchAreas) {
            var layerSize = GetComponent<AULayer>().size;
            if (each.gizmosEnabled) {
                // Same Y flip as OnLayerTouchBegan; the four corners are converted to world space
                // and joined into an outline.
                var leftTop = new Vector3(each.area.x, layerSize.y - each.area.y - each.area.height, 0);
                var rightTop = leftTop + new Vector3(each.area.width, 0, 0);
                var leftBottom = leftTop + new Vector3(0, each.area.height, 0);
                var rightBottom = leftTop + new Vector3(each.area.width, each.area.height, 0);
                var startP = transform.TransformPoint(leftTop);
                var endP = transform.TransformPoint(rightTop);
                var leftP = transform.TransformPoint(leftBottom);
                var rightP = transform.TransformPoint(rightBottom);
                Gizmos.DrawLine(startP, endP);
                Gizmos.DrawLine(startP, leftP);
                Gizmos.DrawLine(endP, rightP);
                Gizmos.DrawLine(leftP, rightP);
            }
        }
    }
    #endregion Editor Related
}
}
