/*
 * Turns Unity GameObjects into a tree of 2D layers that have anchored rectangles, opacity,
 * automatic depth and touch routing. Each layer mirrors its AULayer transform children in
 * _children. Layers with no AULayer parent are kept in the static _rootLayers list, which
 * LateUpdate re-sorts by world z. Once per frame one root reads Input.touches, builds one
 * AUInternalTouchEvent per touch and hands it to every root from the end of the list. Each layer
 * passes the event to its children last-to-first before handling it itself, and a handler swallows
 * it by switching its phase to Canceled, so layers reached later see a cancel. Reparenting through
 * AddChildAt or the parent setter keeps _children, the transform parent, the root list, z order
 * and vertex alpha in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Calmenia.BookEngine.Born
{
    [ExecuteInEditMode]
    [AddComponentMenu("Calmenia/AU Layer")]
    public class AULayer : AUListenableMonoBehaviour<AUTouchListener>, IComparable
    {
        /// <summary>
        /// Carries one touch through the layer tree: the camera ray, the position in the receiving
        /// layer's local space, and the phase. Only the phase can change after construction, and
        /// only to Canceled, which is how swallowing is reported back to whoever created or shares
        /// the instance.
        /// </summary>
        private class AUInternalTouchEvent
        {
            private int _fingerId;
            private Ray _ray;
            private Vector2 _pos;
            private TouchPhase _phase;

            public AUInternalTouchEvent(int fingerId, Ray ray, Vector2 pos, TouchPhase phase)
            {
                _fingerId = fingerId;
                _ray = ray;
                _pos = pos;
                _phase = phase;
            }

            /// <summary>
            /// Copies all four values, including a phase that may already be Canceled.
            /// </summary>
            public AUInternalTouchEvent(AUInternalTouchEvent evt)
            {
                _fingerId = evt.fingerId;
                _ray = evt.ray;
                _pos = evt.pos;
                _phase = evt.phase;
            }

            public int fingerId
            {
                get
                {
                    return _fingerId;
                }
            }

            public Ray ray
            {
                get
                {
                    return _ray;
                }
            }

            public Vector2 pos
            {
                get
                {
                    return _pos;
                }
            }

            public TouchPhase phase
            {
                get
                {
                    return _phase;
                }
            }

            /// <summary>
            /// Swallows the touch by turning it into a cancel; every layer that shares this
            /// instance afterwards handles it as Canceled, and PropagateTouchEvent compares phases
            /// to notice the change.
            /// </summary>
            public void MakeSwallowed()
            {
                _phase = TouchPhase.Canceled;
            }
        }

        #region Members

        /// <summary>
        /// UpdateZ splits half of the camera's near-to-far depth into this many steps, one per
        /// layer.
        /// </summary>
        private const int MAX_LAYER_COUNT = 500;
        /// <summary>
        /// Minimum mouse travel, in screen pixels, between moved events while the button is held.
        /// </summary>
        private const float MOUSE_MOVE_THRESHOLD = 0.5f;

        public enum Anchor
        {
            Center, BottomLeft, TopLeft,
            BottomCenter, TopCenter
        }

        [SerializeField]
        private bool _gizmosEnabled = true;
        [SerializeField]
        private bool _disableTouchWhenInvisible = true;
        /// <summary>
        /// When set, any touch inside the rectangle is swallowed, whether or not a listener handles
        /// it.
        /// </summary>
        [SerializeField]
        private bool _swallowsTouches = false;
        [SerializeField]
        private bool _childrenTouchDisabled = false;
        /// <summary>
        /// When false, a child's swallow does not stop this layer from handling the touch as it
        /// arrived.
        /// </summary>
        [SerializeField]
        private bool _touchSwallowedByChildren = true;
        /// <summary>
        /// Cap on fingers tracked at once; when the cap is reached a Began is still hit-tested and
        /// may swallow, but no listener hears of it.
        /// </summary>
        [SerializeField]
        private int _maxTouches = 1;

        /// <summary>
        /// Own opacity in [0,1]; the alpha written to meshes is the product of opacities along the
        /// parent chain (worldOpacity).
        /// </summary>
        [SerializeField]
        private float _opacity = 1f;

        [SerializeField]
        private Anchor _anchor = Anchor.BottomLeft;

        /// <summary>
        /// Rectangle used for hit testing and for centers when mesh returns no mesh.
        /// </summary>
        [SerializeField]
        private Vector2 _customSize = Vector2.zero;
        /// <summary>
        /// When set, RecursivelyUpdateZ leaves this layer's z alone, though its children are still
        /// numbered.
        /// </summary>
        [SerializeField]
        private bool _manualZ = false;

        /// <summary>
        /// When set, even a child layer hit-tests with its own ray-plane intersection instead of
        /// converting its parent's local position.
        /// </summary>
        [SerializeField]
        private bool _rayCastTouch = false;

        /// <summary>
        /// Serialized, but Awake rebuilds it from the transform's children, so its order is the
        /// sibling order at load unless AddChildAt inserts elsewhere.
        /// </summary>
        [SerializeField]
        private List<AULayer> _children = new List<AULayer>();
        /// <summary>
        /// Fingers this layer is tracking, keyed by finger id, with the last local position seen;
        /// an entry is made on an inside Began and removed on Ended, Canceled, an outside Began or
        /// CancelChildrenTouches.
        /// </summary>
        private Dictionary<int, Vector2> _fingersLocalPos = new Dictionary<int, Vector2>();

        /// <summary>
        /// Anchor that AUSprite was last told about; LateUpdate compares the current anchor against
        /// it.
        /// </summary>
        private Anchor _previousAnchor = Anchor.BottomLeft;

        /// <summary>
        /// Screen position at the last mouse event, the reference point for MOUSE_MOVE_THRESHOLD.
        /// </summary>
        private Vector2 _previousMouseScreenPos;

        /// <summary>
        /// Shared by every layer: each layer registered without an AULayer parent, in the order
        /// that sets touch priority.
        /// </summary>
        private static List<AULayer> _rootLayers = new List<AULayer>();

        private Transform _transform;
        private MeshFilter _meshFilter;

        #endregion

        #region Properties

        /// <summary>
        /// Caches base.transform on first use and fetches it again if the cached reference tests
        /// false.
        /// </summary>
        public new Transform transform
        {
            get
            {
                if (_transform)
                {
                    return _transform;
                }

                return _transform = base.transform;
            }
        }

        /// <summary>
        /// Mesh bounds win over _customSize whenever mesh returns a mesh, so the setter only
        /// matters for layers without one. A value with any negative component is ignored.
        /// </summary>
        public Vector2 size
        {
            get
            {
                if (mesh)
                {
                    var size3d = mesh.bounds.size;
                    return new Vector2(size3d.x, size3d.y);
                }

                return _customSize;
            }
            set
            {
                if (value.x >= 0 && value.y >= 0)
                {
                    _customSize = value;
                }
            }
        }

        #region position

        /// <summary>
        /// Local x and y; the setter keeps local z, which UpdateZ assigns.
        /// </summary>
        public Vector2 position
        {
            get
            {
                var position3d = transform.localPosition;
                return new Vector2(position3d.x, position3d.y);
            }
            set
            {
                transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
            }
        }

        public Vector2 worldPosition
        {
            get
            {
                var pos = transform.position;
                return new Vector2(pos.x, pos.y);
            }
            set
            {
                transform.position = new Vector3(value.x, value.y, transform.position.z);
            }
        }

        /// <summary>
        /// Converts through Camera.main, passing depth zero to ScreenToWorldPoint, and keeps the
        /// world z. Without a main camera it logs an error and returns zero or does nothing.
        /// </summary>
        public Vector2 screenPosition
        {
            get
            {
                if (Camera.main)
                {
                    var screenPos = Camera.main.WorldToScreenPoint(transform.position);
                    return new Vector2(screenPos.x, screenPos.y);
                }

                Debug.LogError("Access screenPosition when there is no main camera");
                return Vector2.zero;
            }
            set
            {
                if (Camera.main)
                {
                    var pos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0f));
                    transform.position = new Vector3(pos.x, pos.y, transform.position.z);
                }
                else
                {
                    Debug.LogError("Access screenPosition when there is no main camera");
                }
            }
        }
        #endregion

        #region center
        /// <summary>
        /// Center of the rectangle in parent space. The anchor decides where the local origin sits
        /// on the rectangle, and the offset from that origin to the middle is pushed through
        /// matrix. For BottomLeft with size (4,2), no rotation, unit scale and position (1,1), the
        /// local middle (2,1) maps to (3,2).
        /// </summary>
        public Vector2 center
        {
            get
            {
                switch (anchor)
                {
                    case Anchor.Center:
                        return position;
                    case Anchor.BottomLeft:
                        return LocalToParent(size / 2f);
                    case Anchor.TopLeft:
                        var topLeftSize = size;
                        return LocalToParent(new Vector2(topLeftSize.x / 2f, -topLeftSize.y / 2f));
                    case Anchor.BottomCenter:
                        var bottomCenterSize = size;
                        return LocalToParent(new Vector2(0, bottomCenterSize.y / 2f));
                    case Anchor.TopCenter:
                        var topCenterSize = size;
                        return LocalToParent(new Vector2(0, -topCenterSize.y / 2f));
                    default:
                        return position;
                }
            }
            // Moves position by the gap between the wanted and the current center, so size and
            // anchor stay as they are.
            set
            {
                position += value - center;
            }
        }

        /// <summary>
        /// Same offsets as center, but taken through the full transform so that parent transforms
        /// apply.
        /// </summary>
        public Vector2 worldCenter
        {
            get
            {
                switch (anchor)
                {
                    case Anchor.Center:
                        return LocalToWorld(Vector2.zero);
                    case Anchor.BottomLeft:
                        return LocalToWorld(size / 2f);
                    case Anchor.TopLeft:
                        var topLeftSize = size;
                        return LocalToWorld(new Vector2(topLeftSize.x / 2f, -topLeftSize.y / 2f));
                    case Anchor.BottomCenter:
                        var bottomCenterSize = size;
                        return LocalToWorld(new Vector2(0, bottomCenterSize.y / 2f));
                    case Anchor.TopCenter:
                        var topCenterSize = size;
                        return LocalToWorld(new Vector2(0, -topCenterSize.y / 2f));
                    default:
                        return LocalToWorld(Vector2.zero);
                }
            }
            set
            {
                worldPosition += value - worldCenter;
            }
        }

        /// <summary>
        /// Projects worldCenter through the main camera; the setter converts back at depth zero and
        /// assigns worldCenter.
        /// </summary>
        public Vector2 screenCenter
        {
            get
            {
                if (Camera.main)
                {
                    var pos = Camera.main.WorldToScreenPoint(new Vector3(worldCenter.x, worldCenter.y, 0));
                    return new Vector2(pos.x, pos.y);
                }

                Debug.LogError("Access screenCenter when there is no main camera");
                return Vector2.zero;
            }
            set
            {
                if (Camera.main)
                {
                    var pos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0));
                    worldCenter = new Vector2(pos.x, pos.y);
                }
                else
                {
                    Debug.LogError("Access screenCenter when there is no main camera");
                }
            }
        }
        #endregion

        #region rotation
        /// <summary>
        /// The setter writes only z, so any x or y tilt on the transform is cleared.
        /// </summary>
        public float rotation
        {
            get
            {
                return transform.localEulerAngles.z;
            }
            set
            {
                transform.localEulerAngles = new Vector3(0, 0, value);
            }
        }

        public float worldRotation
        {
            get
            {
                return transform.eulerAngles.z;
            }
            set
            {
                transform.eulerAngles = new Vector3(0, 0, value);
            }
        }

        /// <summary>
        /// Rotation relative to the main camera's z angle; the setter writes worldRotation so that
        /// the screen angle comes out as given.
        /// </summary>
        public float screenRotation
        {
            get
            {
                if (Camera.main)
                {
                    return worldRotation - Camera.main.transform.eulerAngles.z;
                }

                Debug.LogError("Access screenRotation when there is no main camera");
                return 0f;
            }
            set
            {
                if (Camera.main)
                {
                    worldRotation = value + Camera.main.transform.eulerAngles.z;
                }
                else
                {
                    Debug.LogError("Access screenRotation when there is no main camera");
                }
            }
        }

        #endregion

        #region scale
        /// <summary>
        /// The getter drops z and the setter keeps the existing z.
        /// </summary>
        public Vector2 scale
        {

            get
            {
                return transform.localScale;
            }
            set
            {
                var local = transform.localScale;
                transform.localScale = new Vector3(value.x, value.y, local.z);
            }
        }
        #endregion

        public int childCount
        {
            get
            {
                return _children.Count;
            }
        }

        /// <summary>
        /// Climbs while the transform parent carries an AULayer, so a layer under a plain
        /// GameObject is its own root.
        /// </summary>
        public AULayer root
        {
            get
            {
                AULayer current = this;
                AULayer parent;
                while ((parent = current.parent))
                {
                    current = parent;
                }

                return current;
            }
        }

        /// <summary>
        /// Only the immediate transform parent counts; a parent GameObject without an AULayer gives
        /// null.
        /// </summary>
        public AULayer parent
        {
            get
            {
                var parent = transform.parent;
                if (parent)
                {
                    return parent.GetComponent<AULayer>();
                }

                return null;
            }
            // A non-null value appends through AddChildAt, which itself runs this setter with null
            // first to detach. Null removes this layer from the old parent's list, unparents the
            // transform and registers it as a root. Either way the subtree's vertex alpha is
            // recomputed from the new chain.
            set
            {
                if (value)
                {
                    value.AddChildAt(this, value.childCount);
                }
                else
                {
                    var parentLayer = parent;
                    if (parentLayer)
                    {
                        parentLayer._children.Remove(this);
                    }
                    transform.parent = null;
                    AddToRootLayers();
                }
                UpdateMeshOpacity(worldOpacity);
            }
        }

        public float opacity
        {
            get
            {
                return _opacity;
            }
            // The cancel test uses the raw value before clamping, so -0.2 counts as hiding a
            // visible layer; the stored value is then clamped, with 1.5 becoming 1. Only a change
            // from visible to zero cancels, and only while disableTouchWhenInvisible is on.
            set
            {
                if (_disableTouchWhenInvisible && _opacity > 0 && value <= 0)
                {
                    CancelChildrenTouches();
                }
                _opacity = Mathf.Clamp01(value);
                UpdateMeshOpacity(worldOpacity);
            }
        }

        /// <summary>
        /// Multiplies up the chain: 0.5 on a parent and 0.4 here give 0.2.
        /// </summary>
        public float worldOpacity
        {
            get
            {
                var parent = this.parent;
                if (parent)
                {
                    return parent.worldOpacity * _opacity;
                }
                else
                {
                    return _opacity;
                }
            }
        }

        public int touchesCount
        {
            get
            {
                return _fingersLocalPos.Count;
            }
        }

        public bool swallowsTouches
        {
            get
            {
                return _swallowsTouches;
            }
            set
            {
                _swallowsTouches = value;
            }
        }

        public bool childrenTouchDisabled
        {
            get
            {
                return _childrenTouchDisabled;
            }
            // Turning it on cancels every finger held in this subtree, because PropagateTouchEvent
            // then skips this layer and everything below it and no Ended would arrive.
            set
            {
                if (!_childrenTouchDisabled && value)
                {
                    CancelChildrenTouches();
                }
                _childrenTouchDisabled = value;
            }
        }

        public bool disableTouchWhenInvisible
        {
            get
            {
                return _disableTouchWhenInvisible;
            }
            // Turning it on while opacity is already zero cancels held fingers at once, matching
            // what the opacity setter does when a layer becomes invisible.
            set
            {
                if (opacity == 0 && !_disableTouchWhenInvisible && value)
                {
                    CancelChildrenTouches();
                }
                _disableTouchWhenInvisible = value;
            }
        }

        public bool touchSwallowedByChildren
        {
            get
            {
                return _touchSwallowedByChildren;
            }
            set
            {
                _touchSwallowedByChildren = value;
            }
        }

        public int maxTouches
        {
            get
            {
                return _maxTouches;
            }
            // Negative values are ignored; zero lets the layer swallow but never track a finger.
            set
            {
                if (value >= 0)
                {
                    _maxTouches = value;
                }
            }
        }

        public Anchor anchor
        {
            get
            {
                return _anchor;
            }
            // Keeps the rectangle where it is: the parent-space center is saved, the anchor
            // changed, and center reassigned, which moves position. ParentToLocal of the old
            // position, taken with the new matrix, gives the old origin in new local coordinates,
            // and each child is shifted by it to stay put in the parent. From BottomLeft to Center
            // with size (4,2) at (0,0), position becomes (2,1), the offset is (-2,-1), and a child
            // at (1,1) moves to (-1,0), still at (1,1) in the parent.
            set
            {
                if (_anchor == value)
                {
                    return;
                }
                //Update center
                var oldCenter = center;
                var oldPosition = position;
                _anchor = value;
                center = oldCenter;
                //Update children position
                var deltaPosition = ParentToLocal(oldPosition);
                var deltaMove = Vector2.zero - deltaPosition;
                foreach (var child in _children)
                {
                    child.position -= deltaMove;
                }
            }
        }

        public bool manualZ {
            get {
                return _manualZ;
            }

            set {
                _manualZ = value;
            }
        }

        public bool rayCastTouch {
            get {
                return _rayCastTouch;
            }

            set {
                _rayCastTouch = value;
            }
        }

        public bool gizmosEnabled
        {
            get
            {
                return _gizmosEnabled;
            }
            set
            {
                _gizmosEnabled = value;
            }
        }

        /// <summary>
        /// In edit mode this returns sharedMesh, avoiding the per-instance copy that
        /// MeshFilter.mesh creates. In play mode it returns the instance mesh only when that mesh
        /// has vertices, and null otherwise, so size falls back to _customSize.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (meshFilter)
                {
                    if (!Application.isPlaying)
                    {
                        return meshFilter.sharedMesh;
                    }
                    else if (meshFilter.mesh.vertices.Length > 0)
                    {
                        return meshFilter.mesh;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// A 2D form of the local transform: position with z zeroed, rotation about z only, and
        /// scale with z set to 1. LocalToParent and ParentToLocal use it, so they ignore local z
        /// and any x or y rotation.
        /// </summary>
        private Matrix4x4 matrix
        {
            get
            {
                var scale = this.scale;
                var pos = position;
                var M1 = new Vector3(scale.x, scale.y, 1);
                var M2 = new Vector3(pos.x, pos.y, 0);
                var M3 = Quaternion.Euler(new Vector3(0, 0, rotation));
                return Matrix4x4.TRS(M2, M3, M1);
            }
        }

        /// <summary>
        /// Names are returned in the current list order, which LateUpdate re-sorts.
        /// </summary>
        public static string[] rootLayerNames
        {
            get
            {
                var rtn = new string[_rootLayers.Count];
                for (var i = 0; i < _rootLayers.Count; i++)
                {
                    rtn[i] = _rootLayers[i].name;
                }
                return rtn;
            }
        }

        private MeshFilter meshFilter
        {
            get
            {
                if (_meshFilter)
                {
                    return _meshFilter;
                }

                return _meshFilter = GetComponent<MeshFilter>();
            }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Uses the full transform chain with local z zero and drops the resulting world z.
        /// </summary>
        public Vector2 LocalToWorld(Vector2 point)
        {
            var point3d = new Vector3(point.x, point.y);
            var outPut3d = transform.TransformPoint(point3d);
            return new Vector2(outPut3d.x, outPut3d.y);
        }

        public Vector2 WorldToLocal(Vector2 point)
        {
            var point3d = new Vector3(point.x, point.y);
            var output3d = transform.InverseTransformPoint(point3d);
            return new Vector2(output3d.x, output3d.y);
        }

        public Vector2 LocalToParent(Vector2 point)
        {
            var output = matrix.MultiplyPoint(new Vector3(point.x, point.y, 0));
            return new Vector2(output.x, output.y);
        }

        /// <summary>
        /// Inverts matrix; with a zero scale the inverse is singular, which is why the Contains
        /// methods check scale first.
        /// </summary>
        public Vector2 ParentToLocal(Vector2 point)
        {
            var output = matrix.inverse.MultiplyPoint(new Vector3(point.x, point.y, 0));
            return new Vector2(output.x, output.y);
        }

        public Vector2 LocalToScreen(Vector2 point)
        {
            if (Camera.main)
            {
                var worldPoint = LocalToWorld(point);
                var globalPoint = new Vector3(worldPoint.x, worldPoint.y, 0);
                var screenPos = Camera.main.WorldToScreenPoint(globalPoint);
                return new Vector2(screenPos.x, screenPos.y);
            }
            else
            {
                Debug.LogError("Calling LocalToScreen when there is no main camera");
                return Vector2.zero;
            }
        }

        /// <summary>
        /// Converts at depth zero through ScreenToWorldPoint, then through the full transform
        /// chain.
        /// </summary>
        public Vector2 ScreenToLocal(Vector2 point)
        {
            if (Camera.main)
            {
                var worldPos = Camera.main.ScreenToWorldPoint(new Vector3(point.x, point.y, 0));
                var worldPoint = new Vector2(worldPos.x, worldPos.y);

                return WorldToLocal(worldPoint);
            }
            else
            {
                Debug.LogError("Calling ScreenToLocal when there is no main camera");
                return Vector2.zero;
            }
        }

        /// <summary>
        /// point is in the parent's space.
        /// </summary>
        public bool ContainsPoint(Vector2 point)
        {
            if (scale.x == 0 || scale.y == 0)
            {
                return false;
            }

            var localPoint = ParentToLocal(point);

            return ContainsLocalPoint(localPoint);
        }

        public bool ContainsWorldPoint(Vector2 point)
        {
            if (scale.x == 0 || scale.y == 0)
            {
                return false;
            }

            var localPoint = WorldToLocal(point);

            return ContainsLocalPoint(localPoint);
        }

        /// <summary>
        /// Checks scale before the camera because a zero scale cannot contain anything whatever the
        /// camera.
        /// </summary>
        public bool ContainsScreenPoint(Vector2 point)
        {
            if (scale.x == 0 || scale.y == 0)
            {
                return false;
            }

            if (!Camera.main)
            {
                Debug.LogError("Calling ContainsScreenPoint when there is no main camera");
                return false;
            }

            var localPoint = ScreenToLocal(point);

            return ContainsLocalPoint(localPoint);
        }

        /// <summary>
        /// Edges are inclusive, and the anchor places the rectangle. BottomLeft spans [0,w]x[0,h],
        /// TopLeft spans [0,w]x[-h,0], Center spans [-w/2,w/2]x[-h/2,h/2], and the two Center
        /// variants halve only x. With size (4,2) and TopLeft, (4,-2) is inside and (1,0.5) is not.
        /// </summary>
        public bool ContainsLocalPoint(Vector2 point)
        {
            var layerSize = size;

            switch (anchor)
            {
                case Anchor.Center:
                    if (point.x >= -layerSize.x / 2f &&
                        point.x <= layerSize.x / 2f &&
                        point.y >= -layerSize.y / 2f && point.y <= layerSize.y / 2f)
                    {
                        return true;
                    }
                    break;
                case Anchor.BottomLeft:
                    if (point.x >= 0 &&
                        point.x <= layerSize.x &&
                        point.y >= 0 && point.y <= layerSize.y)
                    {
                        return true;
                    }
                    break;
                case Anchor.TopLeft:
                    if (point.x >= 0 &&
                        point.x <= layerSize.x &&
                        point.y <= 0 && point.y >= -layerSize.y)
                    {
                        return true;
                    }
                    break;
                case Anchor.BottomCenter:
                    if (point.x >= -layerSize.x / 2f &&
                        point.x <= layerSize.x / 2f &&
                        point.y >= 0 && point.y <= layerSize.y)
                    {
                        return true;
                    }
                    break;
                case Anchor.TopCenter:
                    if (point.x >= -layerSize.x / 2f &&
                        point.x <= layerSize.x / 2f &&
                        point.y <= 0 && point.y >= -layerSize.y)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Rejects a missing layer, the layer itself, or an index outside 0..childCount, where
        /// childCount itself appends. A layer already in the list is left where it is. Otherwise
        /// the layer is detached (which registers it as a root), inserted, reparented and removed
        /// from the roots again. The whole tree is then renumbered in z and its alpha set from this
        /// layer's world opacity. UpdateZ reads Camera.main directly, so a main camera must exist.
        /// </summary>
        public void AddChildAt(AULayer layer, int index)
        {
            if (!layer)
            {
                Debug.LogWarning("Try to add a child layer which doesn't exist");
                return;
            }

            if (layer == this)
            {
                Debug.LogWarning("A layer can not add itself as a child");
                return;
            }

            if (index < 0 || index > _children.Count)
            {
                Debug.LogError("Try to add a child with an out-of-range index");
                return;
            }

            if (_children.Contains(layer))
            {
                return;
            }

            layer.parent = null;
            _children.Insert(index, layer);
            layer.transform.parent = transform;
            layer.RemoveFromRootLayers();
            root.UpdateZ();
            layer.UpdateMeshOpacity(worldOpacity * layer.opacity);
        }

        /// <summary>
        /// Walks backwards because both branches delete index i. Detaching through the parent
        /// setter removes the entry from _children, and entries that are destroyed or now sit under
        /// another transform are simply dropped from the list.
        /// </summary>
        public void RemoveAllChildren()
        {
            for (var i = _children.Count - 1; i >= 0; i--)
            {
                if (_children[i] && _children[i].parent == this)
                {
                    _children[i].parent = null;
                }
                else
                {
                    _children.RemoveAt(i);
                }
            }
        }

        public AULayer GetChild(int index)
        {
            if (index >= 0 && index < _children.Count)
            {
                return _children[index];
            }

            Debug.LogError("Try to get a child with an out-of-range index");
            return null;
        }

        /// <summary>
        /// Marks the current anchor as already handled, so the next LateUpdate does not call
        /// AUSprite.OnAnchorChanged for it.
        /// </summary>
        public void OnVerticesUpdate()
        {
            _previousAnchor = _anchor;
        }

        /// <summary>
        /// Works on a copy of the roots so that listeners which reparent layers during the cancel
        /// callbacks cannot disturb the loop.
        /// </summary>
        public static void CancelAllTouches()
        {
            var layers = new List<AULayer>(_rootLayers);
            for (int i = layers.Count - 1; i >= 0; i--)
            {
                layers[i].CancelChildrenTouches();
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Rebuilds _children from the direct child transforms that carry an AULayer, in sibling
        /// order, replacing the serialized list. A layer whose transform parent has no AULayer
        /// becomes a root.
        /// </summary>
        private void Awake()
        {
            _children.Clear();

            foreach (Transform child in transform)
            {
                var script = child.GetComponent<AULayer>();
                if (script)
                {
                    _children.Add(script);
                }
            }

            if (!transform.parent || !transform.parent.GetComponent<AULayer>())
            {
                AddToRootLayers();
            }
        }

        /// <summary>
        /// Only roots renumber z and push alpha, covering their whole tree at once; for a root,
        /// opacity equals worldOpacity.
        /// </summary>
        private void Start()
        {
            if (this == root)
            {
                UpdateZ();
                UpdateMeshOpacity(opacity);
            }
        }

        /// <summary>
        /// Every layer runs this, but only the last root whose GameObject is activeSelf dispatches
        /// input, so each touch is sent once per frame. Nothing is dispatched in edit mode, when
        /// there are no roots, or while AUScene reports a transition.
        /// </summary>
        private void Update()
        {
            AULayer activeLayer = null;
            for (int i = 0; i < _rootLayers.Count; i++)
            {
                if (_rootLayers[i].gameObject.activeSelf)
                {
                    activeLayer = _rootLayers[i];
                }
            }

            if (Application.isPlaying && _rootLayers.Count > 0 && this == activeLayer && !AUScene.isPlayingTransition)
            {
                DetectTouch();
            }
        }

        /// <summary>
        /// Tells an AUSprite on the same object when the anchor has changed since the last frame or
        /// since OnVerticesUpdate.
        /// </summary>
        private void LateUpdate()
        {
            if (_anchor != _previousAnchor)
            {
                var sprite = GetComponent<AUSprite>();
                if (sprite)
                {
                    sprite.OnAnchorChanged();
                }
                _previousAnchor = _anchor;
            }

            // Only the first active layer in the list sorts. Ordering by descending world z leaves
            // the largest z first and keeps roots of equal z in place. StartTouchEvent walks
            // backward, so it reaches the smallest-z root first.
            AULayer sortingLayer = null;
            for (int i = 0; i < _rootLayers.Count; i++)
            {
                if (_rootLayers[i].gameObject.activeInHierarchy)
                {
                    sortingLayer = _rootLayers[i];
                    break;
                }
            }

            if (_rootLayers.Count > 0 && this == sortingLayer)
            {
                _rootLayers = _rootLayers.OrderByDescending(layer => layer.transform.position.z).ToList();
            }
        }

        /// <summary>
        /// Sets enabled back to true whenever the component is disabled.
        /// </summary>
        private void OnDisable()
        {
            enabled = true;
        }

        /// <summary>
        /// Order matters: clearing parent unregisters the layer from its old parent but calls
        /// AddToRootLayers, so the root entry has to be removed afterwards.
        /// </summary>
        private void OnDestroy()
        {
            parent = null;
            RemoveFromRootLayers();
        }

        /// <summary>
        /// Overwrites every vertex color, alpha included, and gives each child the same color
        /// rather than one scaled by its opacity; a later UpdateMeshOpacity replaces the alpha
        /// again.
        /// </summary>
        public void UpdateMeshColor(Color new_color)
        {
            if (mesh)
            {
                var colors = mesh.colors;
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = new_color;
                }
                mesh.colors = colors;
            }

            foreach (var child in _children)
            {
                if (child)
                {
                    child.UpdateMeshColor(new_color);
                }
            }
        }

        #endregion
        #region Private machinery

        /// <summary>
        /// Orders by world z, smaller first; o must be an AULayer or the cast throws.
        /// </summary>
        public int CompareTo(object o)
        {
            AULayer otherLayer = (AULayer)o;
            if (transform.position.z > otherLayer.transform.position.z)
            {
                return 1;
            }
            if (transform.position.z < otherLayer.transform.position.z)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Starts at the far plane and steps toward cameraZ + near, covering half of the depth
        /// range over MAX_LAYER_COUNT steps. With the camera at z -10, near 0.3 and far 1000, the
        /// range runs from -9.7 to 990, the step is about -1, and this root's local z becomes 990.
        /// </summary>
        private void UpdateZ()
        {
            var cameraZ = Camera.main.transform.position.z;
            var near = cameraZ + Camera.main.near;
            var far = cameraZ + Camera.main.far;
            var increment = -(far - near) / 2f / MAX_LAYER_COUNT;

            var startingZ = far;
            RecursivelyUpdateZ(startingZ, increment);
        }

        /// <summary>
        /// currentZ is this layer's local z relative to its parent, and the return value is the
        /// local z for the following sibling. The first child gets one step, and each child's
        /// return advances the counter past its whole subtree, so layers get one step each in
        /// depth-first order. With a step of -1: root 990, first child at local -1 (world 989 when
        /// the parent neither scales nor rotates), its child at local -1 (988), second child at
        /// local -3 (987); the root returns 986.
        /// </summary>
        private float RecursivelyUpdateZ(float currentZ, float increment)
        {
            // A manual layer keeps its z, numbers its children from one step as usual, and returns
            // currentZ unchanged, so the next sibling takes the slot this layer would have used
            // and the subtree's steps are not counted.
            if (_manualZ)
            {
                var incrementTobeUsed = increment;
                foreach (var child in _children)
                {
                    incrementTobeUsed = child.RecursivelyUpdateZ(incrementTobeUsed, increment);
                }
                return currentZ;
            }

            var pos = transform.localPosition;
            transform.localPosition = new Vector3(pos.x, pos.y, currentZ);

            var children_increment = increment;
            foreach (var child in _children)
            {
                children_increment = child.RecursivelyUpdateZ(children_increment, increment);
            }

            return currentZ + children_increment;
        }

        /// <summary>
        /// Ignores duplicates, so a layer can be registered more than once safely.
        /// </summary>
        private void AddToRootLayers()
        {
            if (_rootLayers.Contains(this))
            {
                return;
            }
            _rootLayers.Add(this);
        }

        private void RemoveFromRootLayers()
        {
            _rootLayers.Remove(this);
        }

        /// <summary>
        /// Every root sees the same event object, so a swallow in one root reaches the roots
        /// handled after it as Canceled. The copy keeps the loop steady if listeners change the
        /// root list.
        /// </summary>
        private void StartTouchEvent(AUInternalTouchEvent evt)
        {
            var layers = new List<AULayer>(_rootLayers);
            for (int i = layers.Count - 1; i >= 0; i--)
            {
                layers[i].PropagateTouchEvent(evt);
            }
        }

        /// <summary>
        /// Skips this layer and its whole subtree when children touch is disabled, or when the
        /// layer's own opacity is zero and invisible layers ignore touch.
        /// </summary>
        private void PropagateTouchEvent(AUInternalTouchEvent evt)
        {
            if (!_childrenTouchDisabled)
            {
                if (!_disableTouchWhenInvisible || opacity != 0)
                {
                    // Roots, and layers with rayCastTouch set, intersect the camera ray with their
                    // own plane; other children convert their parent's local position through
                    // matrix.
                    Vector2 posInUnity = FindIntersectionPos(evt.ray);
                    if (!_rayCastTouch && parent != null) {
                        posInUnity = ParentToLocal(evt.pos);
                    }

                    // Children share one copy and run from last to first, so a child that swallows
                    // makes the event Canceled for siblings visited after it.
                    AUInternalTouchEvent updatedEvt = new AUInternalTouchEvent(evt.fingerId, evt.ray, posInUnity, evt.phase);
                    var childrenList = new List<AULayer>(_children);
                    for (int i = childrenList.Count - 1; i >= 0; i--)
                    {
                        var child = childrenList[i];
                        child.PropagateTouchEvent(updatedEvt);
                    }

                    // When children's swallows do not stop this layer, it gets a fresh event with
                    // the original phase; the child's swallow then does not reach the caller
                    // unless this layer swallows too.
                    if (!_touchSwallowedByChildren && updatedEvt.phase != evt.phase && updatedEvt.phase == TouchPhase.Canceled)
                    {
                        updatedEvt = new AUInternalTouchEvent(evt.fingerId, evt.ray, posInUnity, evt.phase);
                    }

                    ProcessTouchEvent(updatedEvt);

                    // Reports a swallow upward by cancelling the caller's event, whether it came
                    // from a child or from this layer's own handling.
                    if (updatedEvt.phase != evt.phase && updatedEvt.phase == TouchPhase.Canceled)
                    {
                        evt.MakeSwallowed();
                    }
                }
            }
        }

        private void ProcessTouchEvent(AUInternalTouchEvent evt)
        {
            // Only a Began inside the rectangle starts tracking, and only below maxTouches;
            // swallowing through swallowsTouches happens even when the cap is full. Each listener
            // that returns true swallows the touch, but the remaining listeners are still called.
            if (evt.phase == TouchPhase.Began)
            {
                if (ContainsLocalPoint(evt.pos))
                {
                    if (_swallowsTouches)
                    {
                        evt.MakeSwallowed();
                    }
                    if (_fingersLocalPos.Count < _maxTouches)
                    {
                        _fingersLocalPos[evt.fingerId] = evt.pos;
                        foreach (AUTouchListener listener in listeners)
                        {
                            var touchEvt = new AUTouchEvent(evt.fingerId, evt.pos);
                            if (listener.OnLayerTouchBegan(this, touchEvt))
                            {
                                evt.MakeSwallowed();
                            }
                        }
                    }
                }
                else
                {
                    // A Began outside drops any stale entry under the same finger id.
                    _fingersLocalPos.Remove(evt.fingerId);
                }
            }
            else if (evt.phase == TouchPhase.Moved || evt.phase == TouchPhase.Stationary)
            {
                // Swallowing depends on where the touch is now, while listeners hear about every
                // tracked finger, even one that has left the rectangle.
                if (ContainsLocalPoint(evt.pos) && _swallowsTouches)
                {
                    evt.MakeSwallowed();
                }
                if (_fingersLocalPos.ContainsKey(evt.fingerId))
                {
                    _fingersLocalPos[evt.fingerId] = evt.pos;
                    foreach (AUTouchListener listener in listeners)
                    {
                        var touchEvt = new AUTouchEvent(evt.fingerId, evt.pos);
                        if (listener.OnLayerTouchMoved(this, touchEvt))
                        {
                            evt.MakeSwallowed();
                        }
                    }
                }
            }
            else if (evt.phase == TouchPhase.Ended)
            {
                if (ContainsLocalPoint(evt.pos) && _swallowsTouches)
                {
                    evt.MakeSwallowed();
                }
                if (_fingersLocalPos.ContainsKey(evt.fingerId))
                {
                    // The finger is forgotten before listeners run, so touchesCount already
                    // excludes it inside OnLayerTouchEnded.
                    _fingersLocalPos.Remove(evt.fingerId);

                    foreach (var obj in listeners)
                    {
                        if (obj is AUTouchListener)
                        {
                            var listener = (AUTouchListener)obj;
                            var touchEvt = new AUTouchEvent(evt.fingerId, evt.pos);
                            if (listener.OnLayerTouchEnded(this, touchEvt))
                            {
                                evt.MakeSwallowed();
                            }
                        }
                    }
                }
            }
            else if (evt.phase == TouchPhase.Canceled)
            {
                // Cancels cannot be swallowed; they only end a finger this layer is tracking.
                if (_fingersLocalPos.ContainsKey(evt.fingerId))
                {
                    _fingersLocalPos.Remove(evt.fingerId);

                    foreach (var obj in listeners)
                    {
                        if (obj is AUTouchListener)
                        {
                            var listener = (AUTouchListener)obj;
                            var touchEvt = new AUTouchEvent(evt.fingerId, evt.pos);
                            listener.OnLayerTouchCanceled(this, touchEvt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the subtree bottom-up, children last to first, before this layer. The keys are
        /// copied first because removing from a Dictionary while enumerating it throws. Listeners
        /// receive the last stored local position.
        /// </summary>
        private void CancelChildrenTouches()
        {
            var childrenList = new List<AULayer>(_children);
            for (int i = childrenList.Count - 1; i >= 0; i--)
            {
                var child = childrenList[i];
                child.CancelChildrenTouches();
            }

            var fingerIdList = new List<int>();
            foreach (var item in _fingersLocalPos)
            {
                fingerIdList.Add(item.Key);
            }

            foreach (var fingerId in fingerIdList)
            {
                var pos = _fingersLocalPos[fingerId];
                _fingersLocalPos.Remove(fingerId);
                foreach (var obj in listeners)
                {
                    if (obj is AUTouchListener)
                    {
                        var listener = (AUTouchListener)obj;
                        var touchEvt = new AUTouchEvent(fingerId, pos);
                        listener.OnLayerTouchCanceled(this, touchEvt);
                    }
                }
            }
        }

        /// <summary>
        /// Intersects the ray with the plane through the layer's world position facing its forward
        /// axis, projects the hit onto the right and up axes, and divides by lossyScale. The result
        /// is in local units around the origin, as ContainsLocalPoint expects; with lossyScale
        /// (2,2), a hit 4 units along right gives x = 2.
        /// </summary>
        private Vector2 FindIntersectionPos(Ray ray) {
            var pos = transform.position;
            var normal = transform.forward;
            Plane plane = new Plane(normal, pos);

            float distance;
            if (plane.Raycast(ray, out distance)) {
                Vector3 interPoint = ray.GetPoint(distance);
                var localVector = interPoint - pos;

                var localInPaperCoordinate = new Vector2(Vector3.Dot(localVector, transform.right),
                                                         Vector3.Dot(localVector, transform.up));
                var localInUnity = new Vector2(localInPaperCoordinate.x / transform.lossyScale.x,
                                               localInPaperCoordinate.y / transform.lossyScale.y);
                return localInUnity;
            } else {
                // When Plane.Raycast reports no hit, a point far outside any normally sized layer
                // is returned, so the hit test fails.
                return new Vector2(1000000, 1000000);
            }
        }

        /// <summary>
        /// Input comes from Input.touches only.
        /// </summary>
        private void DetectTouch()
        {
            DetectTouchMobile();
        }

        /// <summary>
        /// Maps the left mouse button to finger 0: a press gives Began, a release gives Ended, and
        /// holding gives Moved only after the cursor travels more than MOUSE_MOVE_THRESHOLD since
        /// the last event.
        /// </summary>
        private void DetectTouchMouse()
        {
            if (!Camera.main) return;

            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            var fingerId = 0;

            if (Input.GetMouseButtonDown(0))
            {
                var evt = new AUInternalTouchEvent(fingerId, ray, Vector2.zero, TouchPhase.Began);
                StartTouchEvent(evt);
                _previousMouseScreenPos = Input.mousePosition;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                var evt = new AUInternalTouchEvent(fingerId, ray, Vector2.zero, TouchPhase.Ended);
                StartTouchEvent(evt);
                _previousMouseScreenPos = Input.mousePosition;
            }
            else if (Input.GetMouseButton(0) && Vector2.Distance(Input.mousePosition, _previousMouseScreenPos) > MOUSE_MOVE_THRESHOLD)
            {
                var evt = new AUInternalTouchEvent(fingerId, ray, Vector2.zero, TouchPhase.Moved);
                StartTouchEvent(evt);
                _previousMouseScreenPos = Input.mousePosition;
            }
        }

        private void DetectTouchMobile()
        {
            if (!Camera.main)
            {
                Debug.LogWarning("Touch was not handled because there is no main camera.");
                return;
            }

            var touches = Input.touches;
            for (int i = 0; i < touches.Length; i++)
            {
                var touch = touches[i];
                var ray = Camera.main.ScreenPointToRay(touch.position);
                // The event position starts at zero, and roots compute their own position from the
                // ray.
                var evt = new AUInternalTouchEvent(touch.fingerId, ray, Vector2.zero, touch.phase);
                StartTouchEvent(evt);
            }
        }

        /// <summary>
        /// Solves origin.z + t * direction.z = layer z for t and returns the world x and y at that
        /// point. Origin z -10, direction z 0.5 and layer z 5 give t = 30.
        /// </summary>
        Vector2 GetWorldPosOnRay(Ray ray) {
            float zPosOfLayer = transform.position.z;
            float t_OfLayerZPos = (zPosOfLayer - ray.origin.z) / ray.direction.z;
            return new Vector2(ray.origin.x + ray.direction.x * t_OfLayerZPos, ray.origin.y + ray.direction.y * t_OfLayerZPos);
        }

        /// <summary>
        /// Replaces only the alpha of each vertex color, keeping rgb, then gives each child alpha
        /// times its own opacity. Called with worldOpacity, this leaves every mesh in the subtree
        /// at its own world opacity.
        /// </summary>
        private void UpdateMeshOpacity(float alpha)
        {
            if (mesh)
            {
                var colors = mesh.colors;
                for (var i = 0; i < colors.Length; i++)
                {
                    var color = colors[i];
                    color.a = alpha;
                    colors[i] = color;
                }
                mesh.colors = colors;
            }

            foreach (var child in _children)
            {
                if (child)
                {
                    child.UpdateMeshOpacity(alpha * child.opacity);
                }
            }
        }

        #endregion
    }
}
