using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmenia.BookEngine.TeddyDay
{



    /// <summary>
    /// A layer in a tree of layers that mirrors the transform hierarchy. It runs in edit mode too,
    /// so anchor, depth and opacity changes show up in the editor. Touches go to the nearest layers
    /// first, and a layer can stop them from reaching the layers behind it.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu ("Calmenia/AU Layer")]
    public class AULayer : AUListenableMonoBehaviour<AUTouchListener>, IComparable
    {
        /// <summary>
        /// UpdateZ splits half of the camera's near-to-far depth range by this count, so 500 layers
        /// use only the far half of the range.
        /// </summary>
        private const int MAX_LAYER_COUNT = 500;
        private const float MOUSE_MOVE_THRESHOLD = 0.5f; // in world coordinates



        #region Static Fields & Properties

        /// <summary>
        /// Shared by every layer. It holds each layer with no parent layer. After LateUpdate it is
        /// in descending Z order, so walking it from the end reaches the layer nearest the camera
        /// first.
        /// </summary>
        private static List<AULayer> _rootLayers = new List<AULayer>();
        
        #endregion // Static Fields & Properties



        public enum Anchor
        {
            Center,
            BottomLeft,
            TopLeft
        }



        #region Serialized Fields

        [SerializeField] private bool _gizmosEnabled = true;
        [SerializeField] private bool _swallowsTouches = false;
        [SerializeField] private bool _disableTouchWhenInvisible = true;
        [SerializeField] private bool _childrenTouchDisabled = false;
        [SerializeField] private int _maxTouches = 1;
        [SerializeField] private float _opacity = 1;                    // [0, 1]
        [SerializeField] private Anchor _anchor = Anchor.BottomLeft;
        [SerializeField] private bool _manualZ = false;
        [SerializeField] private Vector2 _customSize = Vector2.zero;

        [SerializeField] private List<AULayer> _children = new List<AULayer>();

        #endregion // Serialized Fields



        #region Private Fields & Properties

        /// <summary>
        /// Maps finger id to that finger's last world position. Only a Began inside this layer adds
        /// an entry, and no more than _maxTouches entries are added.
        /// </summary>
        private Dictionary<int, Vector2> _fingersWorldPos = new Dictionary<int, Vector2>();
        private Anchor _previousAnchor = Anchor.BottomLeft;
        private Transform _transform;
        private MeshFilter _meshFilter;
        Vector2 _previousMouseWorldPos;

        #endregion // Private Fields & Properties



        #region Public Properties

        /// <summary>
        /// The cached transform component of this layer
        /// </summary>
        /// <value>The transform component of this layer</value>
        public new Transform transform
        {
            get
            {
                if (_transform) return _transform;
                return _transform = base.transform;
            }
        }

        /// <value>
        /// The size of the interactable region in local coordinates, in units
        /// By default the size of the mesh
        /// </value>
        public Vector2 size
        {
            get
            {
                // In play mode this is null when the mesh has no vertices, so an empty sprite
                // falls back to _customSize.
                if (mesh)
                {
                    Vector3 meshSize = mesh.bounds.size;
                    return new Vector2(meshSize.x, meshSize.y);
                }
                else
                    return _customSize;
            }
            set
            {
                // If either component is negative, the whole value is ignored and the old size
                // stays.
                if (value.x >= 0 && value.y >= 0)
                    _customSize = value;
            }
        }

        /// <value>
        /// Local position of the layer, in units
        /// </value>
        public Vector2 position
        {
            get
            {
                Vector3 pos = transform.localPosition;
                return new Vector2(pos.x, pos.y);
            }
            set
            {
                transform.localPosition = new Vector3(
                    value.x,
                    value.y,
                    transform.localPosition.z
                );
            }
        }

        /// <value>
        /// World position of the layer, in units
        /// </value>
        public Vector2 worldPosition
        {
            get
            {
                Vector3 pos = transform.position;
                return new Vector2(pos.x, pos.y);
            }
            set
            {
                transform.position = new Vector3(
                    value.x,
                    value.y,
                    transform.position.z
                );
            }
        }

        /// <value>
        /// Screen position of the layer
        /// Logs an error on access when there is no main camera
        /// </value>
        public Vector2 screenPosition
        {
            get
            {
                if (Camera.main)
                {
                    Vector3 pos = Camera.main.WorldToScreenPoint(transform.position);
                    return new Vector2(pos.x, pos.y);
                }
                else
                {
                    Debug.LogError("Access screenPosition when there is no main camera");
                    return Vector2.zero;
                }
            }
            set
            {
                if (Camera.main)
                {
                    Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0));
                    transform.position = new Vector3(pos.x, pos.y, transform.position.z);
                }
                else
                {
                    Debug.LogError("Access screenPosition when there is no main camera");
                }
            }
        }

        /// <value>
        /// Local position of the center of the layer, in units
        /// Assuming 0 rotation
        /// </value>
        public Vector2 center
        {
            get
            {
                // Example: BottomLeft with position (10, 5), size (4, 2), scale 1 and rotation 0
                // gives (12, 6). TopLeft gives (12, 4).
                switch (anchor)
                {
                    case Anchor.Center:
                        return position;
                    case Anchor.BottomLeft:
                        return LocalToParent(size / 2f);
                    case Anchor.TopLeft:
                        Vector2 layerSize = this.size;
                        return LocalToParent(new Vector2(layerSize.x / 2, -layerSize.y / 2));
                    default:
                        return position;
                }
            }
            set
            {
                // Moves the anchor by the same delta the center needs, so the size and anchor stay
                // the same.
                position = position + (value - center);
            }
        }

        /// <value>
        /// World position of the center of the layer, in units
        /// Assuming 0 rotation
        /// </value>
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
                        Vector2 layerSize = this.size;
                        return LocalToWorld(new Vector2(layerSize.x / 2, -layerSize.y / 2));
                    default:
                        return LocalToWorld(Vector2.zero);
                }
            }
            set
            {
                worldPosition = worldPosition + (value - worldCenter);
            }
        }

        /// <value>
        /// Screen position of the center of the layer
        /// Logs an error on access when there is no main camera
        /// </value>
        public Vector2 screenCenter
        {
            get
            {
                if (Camera.main)
                {
                    // Reads worldCenter twice, which runs the anchor switch and the transform
                    // conversion twice.
                    Vector3 center = Camera.main.WorldToScreenPoint(new Vector3(worldCenter.x, worldCenter.y, 0));
                    return new Vector2(center.x, center.y);
                }
                else
                {
                    Debug.LogError("Access screenCenter when there is no main camera");
                    return Vector2.zero;
                }
            }
            set
            {
                if (Camera.main)
                {
                    Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0));
                    worldCenter = new Vector2(pos.x, pos.y);
                }
                else
                {
                    Debug.LogError("Access screenCenter when there is no main camera");
                }
            }
        }

        public float rotation
        {
            get { return transform.localEulerAngles.z; }
            set
            {
                transform.localEulerAngles = new Vector3(
                    0,
                    0,
                    value
                );
            }
        }

        public float worldRotation
        {
            get { return transform.eulerAngles.z; }
            set
            {
                transform.eulerAngles = new Vector3(
                    0,
                    0,
                    value
                );
            }
        }

        /// <summary>
        /// Rotation relative to the main camera; logs an error when there is no main camera
        /// </summary>
        public float screenRotation
        {
            get
            {
                if (Camera.main)
                    return worldRotation - Camera.main.transform.eulerAngles.z;
                else
                {
                    Debug.LogError("Access screenRotation when there is no main camera");
                    return 0;
                }
            }
            set
            {
                if (Camera.main)
                    worldRotation = value + Camera.main.transform.eulerAngles.z;
                else
                    Debug.LogError("Access screenRotation when there is no main camera");
            }
        }

        /// <value>
        /// Local scale of the layer
        /// </value>
        public Vector2 scale
        {
            get
            {
                return transform.localScale;
            }

            set
            {
                Vector3 localScale = transform.localScale;
                transform.localScale = new Vector3(
                    value.x,
                    value.y,
                    localScale.z
                );
            }
        }

        /// <value>
        /// Count of immediate children
        /// </value>
        public int childCount
        {
            get { return _children.Count; }
        }

        /// <value>
        /// Root of this layer
        /// If this object is not a child layer of another layer, then return itself
        /// </value>
        public AULayer root
        {
            get
            {
                AULayer current = this;
                AULayer next;
                // Climbs parent by parent until a transform parent has no AULayer. That layer is
                // the root.
                while ((next = current.parent))
                    current = next;
                return current;
            }
        }

        /// <value>
        /// Parent of this layer, null if there is no parent
        /// </value>
        public AULayer parent
        {
            get
            {
                Transform parentTransform = transform.parent;
                return parentTransform ? parentTransform.GetComponent<AULayer>() : null;
            }
            set
            {
                // AddChildAt sets the parent to null first, so this branch also runs and detaches
                // the layer from its old parent before it is re-added.
                if (value)
                    value.AddChildAt(this, value.childCount);
                else
                {
                    // Order matters here. Take the layer out of the old parent's list first, then
                    // clear the transform parent, then register it as a root, so it is never in
                    // both lists.
                    AULayer oldParent = parent;
                    if (oldParent)
                        oldParent._children.Remove(this);
                    transform.parent = null;
                    AddToRootLayers();
                }
                // Runs after reparenting, so the mesh alpha shows the new chain of parent
                // opacities.
                UpdateMeshOpacity(worldOpacity);
            }
        }

        /// <value>
        /// Opacity of this layer, ranges in [0, 1]
        /// </value>
        public float opacity
        {
            get
            {
                return _opacity;
            }

            set
            {
                // Children drop their fingers only on the step from visible to invisible. Repeated
                // sets to 0 do not cancel again. The check uses the raw value, before clamping.
                if (_disableTouchWhenInvisible && _opacity > 0 && value <= 0)
                {
                    CancelChildrenTouches();
                }

                _opacity = Mathf.Clamp01(value);
                UpdateMeshOpacity(worldOpacity);
            }
        }

        /// <value>
        /// World opacity of this layer, ranges in [0, 1]
        /// </value>
        public float worldOpacity
        {
            get
            {
                // Product of every opacity up to the root. Example: parent 0.5 times own 0.4 gives
                // 0.2.
                AULayer parent = this.parent;
                if (parent)
                    return parent.worldOpacity * _opacity;
                else
                    return _opacity;
            }
        }

        /// <value>
        /// Current touch counts
        /// </value>
        public int touchesCount
        {
            get { return _fingersWorldPos.Count; }
        }

        /// <summary>
        /// If this is true, any touch event occurs under this layer will not be propagated to layers under this layer
        /// </summary>
        public bool swallowsTouches
        {
            get { return _swallowsTouches; }
            set
            {
                _swallowsTouches = value;
            }
        }

        /// <summary>
        /// If this is true, this layer will ignore all touch events from children layers
        /// </summary>
        public bool childrenTouchDisabled
        {
            get { return _childrenTouchDisabled; }
            set
            {
                // Cancels only when the flag turns from false to true, so fingers held under this
                // layer get a Canceled callback instead of hanging.
                if (!_childrenTouchDisabled && value)
                {
                    // change from enabled to disabled
                    CancelChildrenTouches();
                }

                _childrenTouchDisabled = value;

            }
        }

        /// <summary>
        /// If this is true and opacity == 0, all the children layers would ignore all touch events
        /// </summary>
        public bool disableTouchWhenInvisible
        {
            get { return _disableTouchWhenInvisible; }
            set
            {
                // Setting this to true while the layer is already invisible cancels current
                // touches, just as a drop to 0 would.
                if (opacity == 0 && !_disableTouchWhenInvisible && value)
                {
                    // change from enabled to disabled
                    CancelChildrenTouches();
                }
                _disableTouchWhenInvisible = value;
            }
        }

        /// <summary>
        /// Limits the maximum fingers on a layer
        /// </summary>
        public int maxTouches
        {
            get { return _maxTouches; }
            set
            {
                // Negative values are ignored. A value of 0 keeps the layer from ever tracking a
                // finger.
                if (value >= 0) _maxTouches = value;
            }
        }

        /// <summary>
        /// The anchor point which is equivalent to the center of the layer
        /// If anchor is changed, the center of the layer and the position of its children will not be changed
        /// </summary>
        /// <seealso cref="Anchor"/>
        public Anchor anchor
        {
            get { return _anchor; }
            set
            {
                // Example: BottomLeft to Center with size (4, 2), position (0, 0), scale 1 and
                // rotation 0. The position becomes (2, 1). The old origin is (-2, -1) in the new
                // local space, so a child at (1, 1) moves to (-1, 0) and stays where it is in the
                // world.
                if (_anchor == value)
                    return;

                // update position to match the old center
                Vector2 oldCenter = center;
                Vector2 oldPosition = position;
                _anchor = value;
                center = oldCenter;

                // update position of children
                Vector2 oldCenterLocal = ParentToLocal(oldPosition);
                // Children are shifted by the old origin's place in the new local frame. This
                // cancels the parent's move, so their world positions do not change.
                Vector2 offsetLocal = Vector2.zero - oldCenterLocal;
                foreach (AULayer child in _children)
                {
                    child.position -= offsetLocal;
                }
            }
        }

        /// <summary>
        /// If this is false (by default), AULayer will update the Z coordinates automatically
        /// </summary>
        public bool manualZ
        {
            get { return _manualZ; }
            set
            {
                _manualZ = value;
            }
        }

        public bool gizmosEnabled
        {
            get { return _gizmosEnabled; }
            set
            {
                _gizmosEnabled = value;
            }
        }


        /// <value>
        /// Returns the mesh component, null if there is none
        /// </value>
        public Mesh mesh
        {
            get
            {
                // In play mode meshFilter.mesh gives a per-object instance, so vertex-color
                // changes affect only this layer. In edit mode the shared mesh is read so no
                // instances are created.
                return meshFilter ?
                    (
                        (Application.isPlaying) ?
                        meshFilter.mesh.vertices.Length > 0 ? meshFilter.mesh : null
                        : meshFilter.sharedMesh
                    )
                    : null;
            }
        }

        /// <summary>
        /// Return an array of root layers' names in the current scene
        /// </summary>
        /// <returns>The names of root layers</returns>
        public static String[] rootLayerNames
        {
            get
            {
                String[] names = new String[_rootLayers.Count];
                for (int i = 0; i < _rootLayers.Count; i++)
                {
                    names[i] = _rootLayers[i].name;
                }
                return names;
            }
        }

        #endregion // Public Properties



        #region Private Properties

        // Only takes into account scale, position & rotation
        private Matrix4x4 matrix
        {
            get
            {
                // Built only from local position, rotation and scale, with z ignored. Parent
                // transforms play no part, so this maps between this layer and its direct parent
                // only.
                Vector2 scaleVec = scale;
                Vector2 posVec = position;

                Vector3 scaleV3 = new Vector3(scaleVec.x, scaleVec.y, 1);
                Vector3 posV3 = new Vector3(posVec.x, posVec.y, 0);
                Quaternion rotQ = Quaternion.Euler(new Vector3(0, 0, rotation));

                // Example: position (10, 5), scale (2, 2) and rotation 0 map the local point (1,
                // 1) to (12, 7) in the parent.
                return Matrix4x4.TRS(posV3, rotQ, scaleV3);
            }
        }

        private MeshFilter meshFilter
        {
            get
            {
                if (_meshFilter)
                    return _meshFilter;
                else
                    return _meshFilter = GetComponent<MeshFilter>();
            }
        }

        #endregion // Private Properties



        #region Public Methods

        /// <summary>
        /// Convert a point into world coordinates
        /// </summary>
        /// <param name="point">A point in local coordinates, in units</param>
        /// <returns>A point in world coordinates, in units</returns>
        public Vector2 LocalToWorld(Vector2 point)
        {
            Vector3 pointV3 = new Vector3(point.x, point.y, 0);
            Vector3 worldPoint = transform.TransformPoint(pointV3);
            return new Vector2(worldPoint.x, worldPoint.y);
        }

        /// <summary>
        /// Convert a point into local coordinates
        /// </summary>
        /// <param name="point">A point in world coordinates, in units</param>
        /// <returns>A point in local coordinates, in units</returns>
        public Vector2 WorldToLocal(Vector2 point)
        {
            Vector3 pointV3 = new Vector3(point.x, point.y, 0);
            Vector3 localPoint = transform.InverseTransformPoint(pointV3);
            return new Vector2(localPoint.x, localPoint.y);
        }

        /// <summary>
        /// Convert a point from local coordinates to the parent layer's local coordinates
        /// </summary>
        /// <param name="point">A point in local coordinates, in units</param>
        /// <returns>A point in local coordinates of the parent layer, in units</returns>
        public Vector2 LocalToParent(Vector2 point)
        {
            Vector3 pointV3 = new Vector3(point.x, point.y, 0);
            Vector3 parentPointV3 = matrix.MultiplyPoint(pointV3);
            return new Vector2(parentPointV3.x, parentPointV3.y);
        }

        /// <summary>
        /// Convert a point from the parent layer's local coordinates to this layer's local coordinates
        /// </summary>
        /// <param name="point">A point in local coordinates of the parent layer, in units</param>
        /// <returns>A point in local coordinates of this layer, in units</returns>
        public Vector2 ParentToLocal(Vector2 point)
        {
            Vector3 pointV3 = new Vector3(point.x, point.y, 0);
            Vector3 localPointV3 = matrix.inverse.MultiplyPoint(pointV3);
            return new Vector2(localPointV3.x, localPointV3.y);
        }

        /// <summary>
        /// Convert a point into screen coordinates
        /// </summary>
        /// <param name="point">A point in local coordinates, in units</param>
        /// <returns>A point in screen coordinates</returns>
        public Vector2 LocalToScreen(Vector2 point)
        {
            if (Camera.main)
            {
                Vector2 worldPoint = LocalToWorld(point);
                Vector3 worldPointV3 = new Vector3(worldPoint.x, worldPoint.y, 0);
                Vector3 screenPointV3 = Camera.main.WorldToScreenPoint(worldPointV3);
                return new Vector2(screenPointV3.x, screenPointV3.y);
            }
            else
            {
                Debug.LogError("Calling LocalToScreen when there is no main camera");
                return Vector2.zero;
            }
        }

        /// <summary>
        /// Convert a point into local coordinates
        /// </summary>
        /// <param name="point">A point in screen coordinates</param>
        /// <returns>A point in local coordinates, in units</returns>
        public Vector2 ScreenToLocal(Vector2 point)
        {
            if (Camera.main)
            {
                Vector3 worldPointV3 = Camera.main.ScreenToWorldPoint(new Vector3(point.x, point.y, 0));
                Vector2 worldPoint = new Vector2(worldPointV3.x, worldPointV3.y);
                return WorldToLocal(worldPoint);
            }
            else
            {
                Debug.LogError("Calling ScreenToLocal when there is no main camera");
                return Vector2.zero;
            }
        }

        /// <summary>
        /// Check if the point lies in the interactable region of this layer
        /// </summary>
        /// <param name="point">A point in the parent's local coordinates</param>
        /// <returns>true if the point is in the interactable region, false otherwise</returns>
        public bool ContainsPoint(Vector2 point)
        {
            // The point is in the parent's space. It goes through the inverse of the local matrix,
            // so a zero scale on either axis gives no usable result.
            Vector2 localPoint = ParentToLocal(point);
            return ContainsLocalPoint(localPoint);
        }

        /// <summary>
        /// Check if the point lies in the interactable region of this layer
        /// </summary>
        /// <param name="point">A point in world coordinates, in units</param>
        /// <returns>true if the point is in the interactable region, false otherwise</returns>
        public bool ContainsWorldPoint(Vector2 point)
        {
            Vector2 localPoint = WorldToLocal(point);
            return ContainsLocalPoint(localPoint);
        }

        /// <summary>
        /// Check if the point lies in the interactable region of this layer
        /// Logs an error and returns false when there is no main camera
        /// </summary>
        /// <param name="point">A point in screen coordinates</param>
        /// <returns>true if the point is in the interactable region, false otherwise</returns>
        public bool ContainsScreenPoint(Vector2 point)
        {
            if (!Camera.main)
            {
                Debug.LogError("Calling ContainsScreenPoint when there is no main camera");
                return false;
            }

            Vector2 localPoint = ScreenToLocal(point);
            return ContainsLocalPoint(localPoint);
        }

        /// <summary>
        /// Check if the point lies in the interactable region of this layer
        /// </summary>
        /// <param name="point">A point in local coordinates, in units</param>
        /// <returns>true if the point is in the interactable region, false otherwise</returns>
        public bool ContainsLocalPoint(Vector2 point)
        {
            // Edges count as inside. With a zero size, only the anchor point itself is a hit.
            Vector2 size = this.size;
            switch (anchor)
            {
                case Anchor.Center:
                    // Example: Center with size (4, 2) takes x from -2 to 2 and y from -1 to 1.
                    if (-size.x / 2 <= point.x && point.x <= size.x / 2
                        && -size.y / 2 <= point.y && point.y <= size.y / 2)
                    {
                        return true;
                    }
                    break;
                case Anchor.BottomLeft:
                    if (0 <= point.x && point.x <= size.x
                        && 0 <= point.y && point.y <= size.y)
                    {
                        return true;
                    }
                    break;
                case Anchor.TopLeft:
                    if (0 <= point.x && point.x <= size.x
                        && -size.y <= point.y && point.y <= 0)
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
        /// Add a child layer into this child
        /// </summary>
        /// <param name="layer">The child layer to be added</param>
        /// <param name="index">The index of the child after it's added</param>
        public void AddChildAt(AULayer layer, int index)
        {
            // check boundaries
            if (!layer)
            {
                Debug.LogWarning("Try to add a child layer which doesn't exist");
                return;
            }
            else if (layer == this)
            {
                Debug.LogWarning("A layer can not add itself as a child");
                return;
            }
            else if (index < 0 || index > _children.Count)
            {
                Debug.LogError("Try to add a child with an out-of-range index");
                return;
            }

            // Adding an existing child does nothing. Its index stays the same even if a different
            // index was asked for.
            if (_children.Contains(layer))
                return;

            // assign parent
            layer.parent = null;
            // The index goes from 0 to childCount. Children later in the list are drawn nearer the
            // camera and get touches first.
            _children.Insert(index, layer);
            layer.transform.parent = transform;
            // The detach above added the layer as a root, so it has to be taken out of the root
            // list again.
            layer.RemoveFromRootLayers();
            // Depth comes from the whole tree's order, so it is recomputed from the root, not from
            // this layer.
            root.UpdateZ();
            // Same as worldOpacity of the child after reparenting. This layer's world opacity is
            // multiplied by the child's own opacity.
            layer.UpdateMeshOpacity(worldOpacity * layer.opacity);
        }

        /// <summary>
        /// Remove all children layers
        /// </summary>
        public void RemoveAllChildren()
        {
            // Walks backward because setting parent to null removes the entry from _children
            // during the loop. Destroyed entries, and entries whose transform now has another
            // parent, are just dropped.
            for (int i = _children.Count - 1; i >= 0; i--)
            {
                // check null
                if (!_children[i])
                    _children.RemoveAt(i);
                else if (_children[i].parent == this)   // check if children's parent is this
                    _children[i].parent = null;
                else
                    _children.RemoveAt(i);
            }
        }

        /// <summary>
        /// Returns the child layer at given index. If index is invalid, null will be returned.
        /// </summary>
        /// <param name="index">index of the wanted child layer</param>
        /// <returns>
        /// The child layer at given index. If index is invalid, null will be returned.
        /// </returns>
        public AULayer GetChild(int index)
        {
            if (0 <= index && index < _children.Count)
            {
                return _children[index];
            }
            else
            {
                Debug.LogError("Try to get a child with an out-of-range index");
                return null;
            }
        }

        #endregion // Public Methods



        #region Public Static Methods

        /// <summary>
        /// Cancle all touches to all layers
        /// </summary>
        public static void CancelAllTouches()
        {
            // Iterates a copy because cancel callbacks may reparent or destroy layers and change
            // the root list.
            List<AULayer> rootLayersCopy = new List<AULayer>(_rootLayers);
            for (int i = rootLayersCopy.Count - 1; i >= 0; i--)
            {
                rootLayersCopy[i].CancelChildrenTouches();
            }
        }
        #endregion // Public Static Methods



        #region Messages

        void Awake()
        {
            // cache children
            _children.Clear();
            // Rebuilds the list from the transform children in sibling order. Whatever was
            // serialized is replaced, so the hierarchy decides the order.
            foreach(Transform childTransform in transform)
            {
                AULayer layer = childTransform.GetComponent<AULayer>();
                if (layer)
                {
                    _children.Add(layer);
                }
            }

            // if there is no parent layer, we should add this to the root layer list
            if (!transform.parent || !transform.parent.GetComponent<AULayer>())
            {
                // Layers under a plain transform with no AULayer also count as roots.
                AddToRootLayers();
            }
        }

        void Start()
        {
            // Only roots set depth and opacity, since both walk the whole subtree.
            if (this == root)
            {
                UpdateZ();
                UpdateMeshOpacity(opacity);
            }
        }

        void Update()
        {
            // only handle touch for the first active root layer
            if (Application.isPlaying && this == FirstActiveRootLayer() && !AUScene.isPlayingTransition)
            {
                // Only the first active root dispatches, so each touch is read once per frame for all
                // layers. No touches are handled while a scene transition plays.
                DetectTouch();
            }
        }

        // This function is called after Update calls
        void LateUpdate()
        {
            // Check if the anchor point is changed
            if (_anchor != _previousAnchor)
            {
                // Also catches anchor changes made in the inspector, which skip the property
                // setter. The sprite can then rebuild its mesh.
                AUSprite auSprite = GetComponent<AUSprite>();
                if (auSprite)
                {
                    auSprite.OnAnchorChanged();
                }
                _previousAnchor = _anchor;
            }

            // One layer sorts the shared list each frame, by descending Z. Roots of equal Z keep
            // their order.
            if (this == FirstActiveRootLayer())
            {
                _rootLayers = _rootLayers.OrderByDescending(layer => layer.transform.position.z).ToList();
            }
        }

        void OnDisable()
        {
            enabled = true;
        }

        void OnDestroy()
        {
            // put all children into root layers
            parent = null;
            // Setting parent to null adds this layer as a root, so it is removed from the root
            // list right after.
            RemoveFromRootLayers();
        }

        #endregion // Messages



        #region Z Orders
        /// <summary>
        /// Update Z order of this layer and children layers
        /// </summary>
        private void UpdateZ()
        {
            // Depth order runs from the far plane toward the camera. The first layer visited lands
            // farthest away.
            float cameraZ = Camera.main.transform.position.z;
            float minCameraZ = cameraZ + Camera.main.near;
            float maxCameraZ = cameraZ + Camera.main.far;
            // Example: camera z -10, near 0.3 and far 1000 give the range -9.7 to 990. The step is
            // -999.7 / 2 / 500, about -1 unit per layer.
            float increment = -(maxCameraZ - minCameraZ) / 2.0f / MAX_LAYER_COUNT;
            float currentZ = maxCameraZ;
            // Pre-order walk: a parent comes before its children, and each later sibling subtree
            // comes nearer the camera.
            RecursivelyUpdateZ(ref currentZ, increment);
        }

        private void RecursivelyUpdateZ(ref float currentZ, float increment)
        {
            // if manualZ is false, then currentZ represents a lower Z value when used within this function
            // if manualZ is true, then currentZ represents a higher Z value when used within this function
            if (_manualZ)
            {
                // A manual layer keeps its own z. Its children start one step nearer than it, on a
                // local counter, so the shared counter does not move for this subtree.
                float childZ = transform.position.z + increment;

                foreach (AULayer child in _children)
                {
                    child.RecursivelyUpdateZ(ref childZ, increment);
                }
            }
            else
            {
                // Only z is overwritten. The world x and y stay the same.
                transform.position = new Vector3(transform.position.x, transform.position.y, currentZ);
                currentZ += increment;

                foreach (AULayer child in _children)
                {
                    child.RecursivelyUpdateZ(ref currentZ, increment);
                }
            }
        }

        private void AddToRootLayers()
        {
            // Keeps the list free of duplicates, because Awake and parent changes can both add the
            // same layer.
            if (_rootLayers.Contains(this))
                return;
            else
                _rootLayers.Add(this);
        }

        private void RemoveFromRootLayers()
        {
            _rootLayers.Remove(this);
        }

        private static AULayer FirstActiveRootLayer()
        {
            foreach (AULayer layer in _rootLayers)
            {
                if (layer && layer.isActiveAndEnabled)
                    return layer;
            }
            return null;
        }

        #endregion // Z Orders



        #region Touch Event Management
        private void StartTouchEvent(AUTouchEvent evt)
        {
            // Walks from the end, so the root nearest the camera gets the event first. A copy is
            // used because listeners may change the root list.
            List<AULayer> rootLayersCopy = new List<AULayer>(_rootLayers);
            for (int i = rootLayersCopy.Count - 1; i >= 0; i--)
            {
                rootLayersCopy[i].PropagateTouchEvent(evt);
            }
        }

        private void PropagateTouchEvent(AUTouchEvent evt)
        {
            // Returns before this layer's own ProcessTouchEvent as well, so neither this layer nor
            // any of its descendants sees the event.
            if (_childrenTouchDisabled)
            {
                return;
            }

            if (_disableTouchWhenInvisible && opacity == 0)
            {
                return;
            }

            // pass to children layer first
            List<AULayer> childrenCopy = new List<AULayer>(_children);
            // Last child first, since later children are nearer the camera. A copy is used because
            // listeners may reparent children.
            for (int i = childrenCopy.Count - 1 ; i >= 0; i--)
            {
                AULayer child = childrenCopy[i];
                child.PropagateTouchEvent(evt);
            }
            // The layer handles the event after all its descendants, so a child that swallows it
            // turns it into Canceled before the parent sees it.
            ProcessTouchEvent(evt);
        }

        private void ProcessTouchEvent(AUTouchEvent evt)
        {
            if (evt.phase == TouchPhase.Began)
            {
                // The hit test uses the world position. The layer's rotation and scale are taken
                // into account through its transform.
                if (ContainsWorldPoint(evt.pos))
                {
                    // Check if this layer needs to swallow touch events.
                    if (_swallowsTouches)
                    {
                        evt.MakeSwallowed();
                    }
                    // A Began that comes after the cap is reached still lets the layer swallow,
                    // but it is not tracked.
                    if (_fingersWorldPos.Count < _maxTouches)
                    {
                        // A repeated finger id just overwrites the stored position.
                        _fingersWorldPos[evt.fingerId] = evt.pos;

                        // Each listener gets a new event in local coordinates with phase Began. A
                        // listener that swallows does not stop the listeners after it on this
                        // layer.
                        foreach (var listener in listeners)
                        {
                            Vector2 localPos = WorldToLocal(evt.pos);
                            AUTouchEvent newEvt = new AUTouchEvent(evt.fingerId, localPos, TouchPhase.Began);
                            if (listener.OnLayerTouchBegan(this, newEvt))
                            {
                                evt.MakeSwallowed();
                            }
                        }
                    }
                }
                else
                {
                    // A new touch outside this layer clears any stale entry for the same finger
                    // id.
                    _fingersWorldPos.Remove(evt.fingerId);
                }
            }
            else if (evt.phase == TouchPhase.Moved || evt.phase == TouchPhase.Stationary)
            {
                // Swallowing here does not depend on tracking. A covering layer stops moves from
                // reaching the layers under it.
                if (ContainsWorldPoint(evt.pos) && _swallowsTouches)
                {
                    evt.MakeSwallowed();
                }

                // Only fingers that began on this layer are followed, even after they leave its
                // region. Stationary is sent to listeners as Moved.
                if (_fingersWorldPos.ContainsKey(evt.fingerId))
                {
                    _fingersWorldPos[evt.fingerId] = evt.pos;

                    foreach (var listener in listeners)
                    {
                        Vector2 localPos = WorldToLocal(evt.pos);
                        AUTouchEvent newEvt = new AUTouchEvent(evt.fingerId, localPos, TouchPhase.Moved);
                        if (listener.OnLayerTouchMoved(this, newEvt))
                        {
                            evt.MakeSwallowed();
                        }
                    }
                }
            }
            else if (evt.phase == TouchPhase.Ended)
            {
                if (ContainsWorldPoint(evt.pos) && _swallowsTouches)
                {
                    evt.MakeSwallowed();
                }

                // The entry is removed before the listeners run, so touchesCount inside the
                // callback already leaves out this finger.
                if (_fingersWorldPos.ContainsKey(evt.fingerId))
                {
                    _fingersWorldPos.Remove(evt.fingerId);

                    foreach (MonoBehaviour listener in listeners)
                    {
                        if (listener is AUTouchListener)
                        {
                            Vector2 localPos = WorldToLocal(evt.pos);
                            AUTouchEvent newEvt = new AUTouchEvent(evt.fingerId, localPos, TouchPhase.Ended);
                            if ((listener as AUTouchListener).OnLayerTouchEnded(this, newEvt))
                            {
                                evt.MakeSwallowed();
                            }
                        }
                    }
                }
            }
            else if (evt.phase == TouchPhase.Canceled)
            {
                // Swallowed events arrive here. A layer tracking the finger drops it and gets a
                // cancel. Listener return values are ignored.
                if (_fingersWorldPos.ContainsKey(evt.fingerId))
                {
                    _fingersWorldPos.Remove(evt.fingerId);

                    foreach (MonoBehaviour listener in listeners)
                    {
                        if (listener is AUTouchListener)
                        {
                            Vector2 localPos = WorldToLocal(evt.pos);
                            AUTouchEvent newEvt = new AUTouchEvent(evt.fingerId, localPos, TouchPhase.Canceled);
                            
                            (listener as AUTouchListener).OnLayerTouchCanceled(this, newEvt);
                        }
                    }
                }
            }
        }

        // Cancel the touches on this layer and all descendent layers.
        private void CancelChildrenTouches()
        {
            // Descendants are canceled first, so the layers nearest the camera get their callbacks
            // before this layer does.
            List<AULayer> childrenCopy = new List<AULayer>(_children);
            for (int i = childrenCopy.Count - 1; i >= 0; i--)
            {
                AULayer child = childrenCopy[i];
                child.CancelChildrenTouches();
            }

            // The keys are copied first because a Dictionary cannot be changed while it is being
            // enumerated.
            List<int> touchIds = new List<int>();
            foreach (KeyValuePair<int, Vector2> touch in _fingersWorldPos)
            {
                touchIds.Add(touch.Key);
            }
            foreach (int touchId in touchIds)
            {
                // Listeners get the last known position of the finger, not where it is now.
                Vector2 worldPos = _fingersWorldPos[touchId];
                _fingersWorldPos.Remove(touchId);

                foreach (MonoBehaviour listener in listeners)
                {
                    if (listener is AUTouchListener)
                    {
                        Vector2 localPos = WorldToLocal(worldPos);
                        AUTouchEvent evt = new AUTouchEvent(touchId, localPos, TouchPhase.Canceled);
                        
                        (listener as AUTouchListener).OnLayerTouchCanceled(this, evt);
                    }
                }
            }
        }

        private void DetectTouch()
        {
            DetectTouchMobile();
        }

        private void DetectTouchMouse()
        {
            if (!Camera.main) return;

            Vector2 mousePos = Input.mousePosition;
            Vector2 mouseWorldPoint = Camera.main.ScreenToWorldPoint(mousePos);

            int fingerId = 0;
            if (Input.GetMouseButtonDown(0))
            {
                _previousMouseWorldPos = mouseWorldPoint;

                AUTouchEvent evt = new AUTouchEvent(fingerId, mouseWorldPoint, TouchPhase.Began);

                StartTouchEvent(evt);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                _previousMouseWorldPos = mouseWorldPoint;

                AUTouchEvent evt = new AUTouchEvent(fingerId, mouseWorldPoint, TouchPhase.Ended);

                StartTouchEvent(evt);
            }
            else if (Input.GetMouseButton(0)
                && Vector2.Distance(mouseWorldPoint, _previousMouseWorldPos) > MOUSE_MOVE_THRESHOLD)
            {
                _previousMouseWorldPos = mouseWorldPoint;

                AUTouchEvent evt = new AUTouchEvent(fingerId, mouseWorldPoint, TouchPhase.Moved);

                StartTouchEvent(evt);
            }
        }

        private void DetectTouchMobile()
        {
            if (!Camera.main)
            {
                Debug.LogWarning("Touch was not handled because there is no main camera.");
                return;
            }

            foreach (var touch in Input.touches)
            {
                // The screen position has z 0 when it becomes a Vector3, and the z of the world
                // point is dropped.
                Vector2 touchWorldPoint = Camera.main.ScreenToWorldPoint(touch.position);

                AUTouchEvent evt = new AUTouchEvent(touch.fingerId, touchWorldPoint, touch.phase);

                StartTouchEvent(evt);
            }
        }

        #endregion // Touch Event Management



        #region Opacity Management
        private void UpdateMeshOpacity(float alpha)
        {
            if (mesh)
            {
                // The alpha of every vertex color is set to the same value, and the RGB stays as
                // it is. A mesh with no colors array is left unchanged.
                Color[] color = mesh.colors;
                for(int i = 0; i < color.Length; i++)
                {
                    color [i].a = alpha;
                }
                mesh.colors = color;
            }

            foreach (AULayer child in _children)
            {
                if (child)
                {
                    // Each level multiplies in its own opacity, so every mesh ends up with its
                    // worldOpacity.
                    child.UpdateMeshOpacity(alpha * child.opacity);
                }
            }
        }

        #endregion // Opacity Management



        #region Polymorphism

        public int CompareTo(object o)
        {
            // Compares world Z only. A lower Z sorts first, and equal Z counts as equal.
            AULayer other = (AULayer) o;
            if (transform.position.z > other.transform.position.z)
            {
                return 1;
            }
            else if (transform.position.z < other.transform.position.z)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        #endregion // Polymorphism
        
    
        
        #region Mesh Update Callbacks
        
        // This will be called after mesh is updated
        public void OnVerticesUpdate()
        {
            // Marks the current anchor as handled, so LateUpdate does not ask the sprite to
            // rebuild again for this change.
            _previousAnchor = _anchor;
        }
        
        #endregion // Mesh Update Callbacks
    }
}
