/*
 * Keeps a tree of 2D layers that mirrors the Transform hierarchy. Each layer without a layer
 * parent sits in a static root list shared by all instances. Adding a child reparents its
 * Transform, takes it off the root list and renumbers z over the whole tree, so later children get
 * smaller z unless manualZ is set. Opacity multiplies down the tree into mesh vertex alpha. Each
 * frame one root reads the first touch, converts it to world space and hands a single shared event
 * to every root, smallest z first, where each layer visits its children last to first before
 * itself. A layer that swallows the event turns it into a cancel for every layer visited after it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


namespace Calmenia.BookEngine.ChalkBox
{
    [ExecuteInEditMode]
    [AddComponentMenu("Calmenia/AU Layer")]
    public class AULayer : AUListenableMonoBehaviour<AUTouchListener>, System.IComparable
    {
        /// <summary>
        /// UpdateZ splits half of the camera's clip range into this many steps, so 500 layers
        /// placed in sequence stay within the far half of the range.
        /// </summary>
        private const int MAX_LAYER_COUNT = 500;
        /// <summary>
        /// Minimum world-space distance the mouse must travel while held before DetectTouchMouse
        /// sends another Moved event.
        /// </summary>
        private const float MOUSE_MOVE_THRESHOLD = 0.5f;
        #region Shared Private Instance Variables
        /// <summary>
        /// Every layer whose Transform parent carries no AULayer. LateUpdate re-sorts it by
        /// descending z, and dispatch walks it from its end.
        /// </summary>
        private static List<AULayer> _rootLayers = new List<AULayer>();
        #endregion

        #region Private Instance Variables

        [SerializeField]
        private bool _gizmosEnabled = true;

        /// <summary>
        /// When set, a touch landing inside this layer is swallowed even if no listener claims it.
        /// </summary>
        [SerializeField]
        private bool _swallowsTouches;

        [SerializeField]
        private bool _childrenTouchDisabled;

        [SerializeField]
        private bool _disableTouchWhenInvisible = true;

        [SerializeField]
        private int _maxTouches = 1;

        [SerializeField]
        private float _opacity = 1;

        [SerializeField]
        private Anchor _anchor = Anchor.BottomLeft;

        [SerializeField]
        private bool _manualZ = false;

        /// <summary>
        /// Size reported when there is no mesh.
        /// </summary>
        [SerializeField]
        private Vector2 _customSize = Vector2.zero;

        /// <summary>
        /// Direct child layers. Later entries get smaller z in UpdateZ and see touches first. Awake
        /// rebuilds this list from the child Transforms, so serialized contents are replaced at
        /// startup.
        /// </summary>
        [SerializeField]
        private List<AULayer> _children = new List<AULayer>();

        /// <summary>
        /// Last world position at which DetectTouchMouse sent an event, measured against the move
        /// threshold.
        /// </summary>
        private Vector2 _previousMouseWorldPos;

        /// <summary>
        /// Finger id the reading root is following, or -1 when none. While it is set, frames led by
        /// another finger are ignored.
        /// </summary>
        private int mTouchFingerId = -1;

        /// <summary>
        /// World positions of the fingers this layer tracks, keyed by finger id. An entry is added
        /// on a Began inside the bounds and removed on Ended, Canceled or a Began outside. Its
        /// count is capped by _maxTouches.
        /// </summary>
        private Dictionary<int, Vector2> _fingersWorldPos = new Dictionary<int, Vector2>();

        private Transform _transform;

        private MeshFilter _meshFilter;

        /// <summary>
        /// Anchor already applied to the sprite; LateUpdate compares against it to detect anchor
        /// changes.
        /// </summary>
        private Anchor _previousAnchor = Anchor.BottomLeft;
        #endregion


        #region Public Instance Properties

        /// <summary>
        /// Hides Component.transform with a cached lookup; every member here goes through it.
        /// </summary>
        public new Transform transform
        {
            get
            {
                if (_transform)
                    return _transform;
                else
                    return _transform = base.transform;
            }
        }

        /// <summary>
        /// Taken from the mesh bounds when a mesh with vertices exists, otherwise the custom size.
        /// The setter only stores the custom size and ignores values with a negative component, so
        /// it has no visible effect while a mesh is present.
        /// </summary>
        public Vector2 size
        {
            get
            {
                if (mesh)
                {
                    var meshSize = mesh.bounds.size;
                    return new Vector2(meshSize.x, meshSize.y);
                }
                else
                {
                    return _customSize;
                }
            }
            set
            {
                if (value.x >= 0 && value.y >= 0)
                {
                    _customSize = value;
                }
            }
        }

        /// <summary>
        /// Local x and y. The setter keeps the existing z, so depth assigned by UpdateZ survives
        /// moves.
        /// </summary>
        public Vector2 position
        {
            get
            {
                var localPosition = transform.localPosition;
                return new Vector2(localPosition.x, localPosition.y);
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
                var position = transform.position;
                return new Vector2(position.x, position.y);
            }
            set
            {
                transform.position = new Vector3(value.x, value.y, transform.position.z);
            }
        }

        public Vector2 screenPosition
        {
            get
            {
                if (Camera.main)
                {
                    var screenPosition_3d = Camera.main.WorldToScreenPoint(transform.position);
                    return new Vector2(screenPosition_3d.x, screenPosition_3d.y);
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
                    // Keeps the layer's current z; only x and y come from the converted point.
                    var worldPos_3d = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0));
                    transform.position = new Vector3(worldPos_3d.x, worldPos_3d.y, transform.position.z);
                }
                else
                {
                    Debug.LogError("Access screenPosition when there is no main camera");
                }
            }
        }

        /// <summary>
        /// Point in parent space at the middle of the rectangle, derived from the anchor. With
        /// BottomLeft and size (4,2), the local center (2,1) is mapped through the local matrix.
        /// The setter moves position by the difference. Anchor values outside the four named cases
        /// are treated like Center.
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
                        return LocalToParent(size / 2);                
                    case Anchor.TopLeft:
                        var size_ = size;
                        return LocalToParent(new Vector2(size_.x / 2, -size_.y / 2));
                    case Anchor.TopRight:
                        return LocalToParent(-size / 2);                        
                }  
                return position;
            }
            set
            {
                position += value - center;
            }
        }

        /// <summary>
        /// Same as center, but mapped to world space through the Transform.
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
                        return LocalToWorld(size / 2);                       
                    case Anchor.TopLeft:
                        var size_ = size;
                        return LocalToWorld(new Vector2(size_.x / 2, -size_.y / 2));                       
                    case Anchor.TopRight:
                        return LocalToWorld(-size / 2);                        
                }
                return LocalToWorld(Vector2.zero);
            }
            set
            {
                worldPosition += value - worldCenter;
            }
        }

        public Vector2 screenCenter
        {
            get
            {
                if (Camera.main)
                {
                    var worldCenter_ = worldCenter;
                    // Projects the world center at z 0 rather than at the layer's own z.
                    var screenCenter_3d = Camera.main.WorldToScreenPoint(new Vector3(worldCenter_.x,worldCenter_.y,0));
                    return new Vector2(screenCenter_3d.x, screenCenter_3d.y);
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
                    var worldPos_3d = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0));
                    worldCenter = new Vector2(worldPos_3d.x, worldPos_3d.y);
                }
                else
                {
                    Debug.LogError("Access screenCenter when there is no main camera");
                }
            }
        }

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
        /// Rotation relative to the main camera's z rotation: a world rotation of 30 with the
        /// camera at 10 reads as 20.
        /// </summary>
        public float screenRotation
        {
            get
            {
                if (Camera.main)
                {
                    return worldRotation - Camera.main.transform.eulerAngles.z;
                }
                else
                {
                    Debug.LogError("Access screenRotation when there is no main camera");
                    return 0;
                }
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

        /// <summary>
        /// Only x and y of localScale; the setter preserves z.
        /// </summary>
        public Vector2 scale
        {
            get
            {
                return transform.localScale;
            }
            set
            {
                var localScale = transform.localScale;              
                transform.localScale = new Vector3(value.x, value.y, localScale.z);
            }
        }

        public int childCount
        {
            get
            {
                return _children.Count;
            }
        }

        /// <summary>
        /// Walks up Transform parents while each carries an AULayer. The first layer without a
        /// layer parent is the root, which may be this layer.
        /// </summary>
        public AULayer root
        {
            get
            {
                var layer = this;
                AULayer parent;
                while ((parent = layer.parent))
                {
                    layer = parent;
                }
                return layer;
            }
        }

        /// <summary>
        /// The AULayer on the Transform parent, or null when there is none. Setting a layer appends
        /// this one as its last child through AddChildAt. Setting null removes it from the old
        /// parent's list, detaches the Transform and registers it as a root. Either way the
        /// subtree's mesh alpha is recomputed from the new world opacity.
        /// </summary>
        public AULayer parent
        {
            get
            {
                var trans = transform.parent;
                if (trans)
                {
                    return trans.GetComponent<AULayer>();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value)
                {
                    value.AddChildAt(this, value.childCount);
                }
                else
                {
                    var layer = parent;
                    if (layer)
                        layer._children.Remove(this);
                    transform.parent = null;
                    AddToRootLayers();
                }
                UpdateMeshOpacity(worldOpacity);
            }
        }

        /// <summary>
        /// Own opacity, clamped to 0..1. If disableTouchWhenInvisible is on and the value drops
        /// from above zero to zero or below, touches on this layer and all descendants are
        /// cancelled. The new alpha is then pushed down the tree.
        /// </summary>
        public float opacity
        {
            get
            {
                return _opacity;
            }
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
        /// Product of own opacity and every ancestor's: 0.4 under a parent at 0.5 under a root at 1
        /// gives 0.2.
        /// </summary>
        public float worldOpacity
        {
            get
            {
                var p = parent;
                if (p)
                {
                    return p.worldOpacity * _opacity;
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
                return _fingersWorldPos.Count;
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

        /// <summary>
        /// When true, PropagateTouchEvent skips this layer and its whole subtree. Switching it on
        /// cancels the touches they hold.
        /// </summary>
        public bool childrenTouchDisabled
        {
            get
            {
                return _childrenTouchDisabled;
            }
            set
            {
                if (!_childrenTouchDisabled && value)
                {
                    CancelChildrenTouches();
                }
                _childrenTouchDisabled = value;
            }
        }

        /// <summary>
        /// Turning it on while opacity is exactly 0 cancels held touches at once, since the opacity
        /// setter would not.
        /// </summary>
        public bool disableTouchWhenInvisible
        {
            get
            {
                return _disableTouchWhenInvisible;
            }
            set
            {
                if (opacity == 0 && !_disableTouchWhenInvisible && value)
                {
                    CancelChildrenTouches();
                }
                _disableTouchWhenInvisible = value;
            }
        }

        /// <summary>
        /// Most fingers this layer tracks at once; negatives are ignored. With 0 the layer never
        /// reports a Began to listeners but can still swallow it.
        /// </summary>
        public int maxTouches
        {
            get
            {
                return _maxTouches;
            }
            set
            {
                if (value >= 0)
                {
                    _maxTouches = value;
                }
            }
        }

        /// <summary>
        /// Changing the anchor keeps the rectangle and the children where they were in parent
        /// space. Trace with size (4,2), position (0,0), unit scale, no rotation, BottomLeft to
        /// Center: center (2,1) becomes the new position. The old origin in the new local frame is
        /// (-2,-1), so a child at (1,1) moves to (-1,0), still at (1,1) in parent space. Mesh
        /// vertices are not touched here; LateUpdate notifies the sprite.
        /// </summary>
        public Anchor anchor
        {
            get
            {
                return _anchor;
            }
            set
            {
                if (_anchor == value)
                {
                    return;
                }
                var c = center;
                var p = position;
                _anchor = value;
                center = c;
                // The matrix now uses the new position, so this gives the old origin in the new
                // local frame.
                var p_ = ParentToLocal(p);
                var offset = Vector2.zero - p_;
                foreach (var childLayer in _children)
                {
                    childLayer.position -= offset;
                }

            }
        }

        /// <summary>
        /// When set, UpdateZ leaves this layer's z as it is and numbers its children from it.
        /// </summary>
        public bool manualZ
        {
            get
            {
                return _manualZ;
            }
            set
            {
                _manualZ = value;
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
        /// Null without a MeshFilter. In play mode MeshFilter.mesh gives this object its own mesh
        /// instance, and an instance with no vertices counts as no mesh. In edit mode the shared
        /// mesh is returned as is.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (meshFilter)
                {
                    if (Application.isPlaying)
                    {
                        if (meshFilter.mesh.vertices.Length > 0)
                        {
                            return meshFilter.mesh;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return meshFilter.sharedMesh;
                    }
                }
                else
                {
                    return null;
                }
            }
        }



        #endregion

        #region Static Properties
        /// <summary>
        /// Names of the root layers in current list order, which follows the LateUpdate sort.
        /// </summary>
        public static string[] rootLayerNames
        {
            get
            {
                var path = new string[_rootLayers.Count];
                for (int i = 0; i < _rootLayers.Count; i++)
                {
                    path[i] = _rootLayers[i].name;
                }
                return path;
            }
        }


        #endregion
        #region Private Properties

        /// <summary>
        /// Rebuilds the local transform from position, z rotation and x/y scale, with z ignored.
        /// This gives a 2D map from this layer's space to its parent's, used by LocalToParent and
        /// ParentToLocal instead of the Transform.
        /// </summary>
        private Matrix4x4 matrix
        {
            get
            {
                var scale_ = scale;
                var position_ = position;
                var scaleMatrix = new Vector3(scale_.x, scale_.y, 1);
                var translateMatrix = new Vector3(position_.x, position_.y, 0);
                var rotateMatrix = Quaternion.Euler(new Vector3(0, 0, rotation));

                return Matrix4x4.TRS(translateMatrix, rotateMatrix, scaleMatrix);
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

        #endregion

        #region Instance Public Methods
        public Vector2 LocalToWorld(Vector2 point)
        {
            Vector3 pointIn3d = new Vector3(point.x, point.y, 0);
            var result = transform.TransformPoint(pointIn3d);
            return new Vector2(result.x, result.y);
        }
        
        public Vector2 WorldToLocal(Vector2 point)
        {
            Vector3 pointIn3d = new Vector3(point.x, point.y, 0);
            var result = transform.InverseTransformPoint(pointIn3d);
            return new Vector2(result.x, result.y);
        }

        public Vector2 LocalToParent(Vector2 point)
        {
            var result = matrix.MultiplyPoint(new Vector3(point.x, point.y, 0));
            return new Vector2(result.x, result.y);
        }

        public Vector2 ParentToLocal(Vector2 point)
        {
            var result = matrix.inverse.MultiplyPoint(new Vector3(point.x, point.y, 0));
            return new Vector2(result.x, result.y);
        }

        public Vector2 LocalToScreen(Vector2 point)
        {
            if (Camera.main)
            {
                var worldPoint = LocalToWorld(point);
                var worldPoint_3d = new Vector3(worldPoint.x, worldPoint.y, 0);
                var screenPoint_3d =  Camera.main.WorldToScreenPoint(worldPoint_3d);
                return new Vector2(screenPoint_3d.x, screenPoint_3d.y);
            }
            else
            {
                Debug.LogError("Calling LocalToScreen when there is no main camera");
                return Vector2.zero;
            }
        }

        public Vector2 ScreenToLocal(Vector2 point)
        {
            if (Camera.main)
            {
                var worldPoint_3d = Camera.main.ScreenToWorldPoint(new Vector3(point.x, point.y, 0));
                var worldPoint = new Vector2(worldPoint_3d.x, worldPoint_3d.y);
                return WorldToLocal(worldPoint);
            }
            else
            {
                Debug.LogError("Calling ScreenToLocal when there is no main camera");
                return Vector2.zero;
            }
        }

        /// <summary>
        /// Takes a point in the parent's space.
        /// </summary>
        public bool ContainsPoint(Vector2 point)
        {
            var local = ParentToLocal(point);
            return ContainsLocalPoint(local);
        }

        public bool ContainsWorldPoint(Vector2 point)
        {
            var local = WorldToLocal(point);
            return ContainsLocalPoint(local);
        }

        /// <summary>
        /// Screen points are converted through the main camera at z 0.
        /// </summary>
        public bool ContainsScreenPoint(Vector2 point)
        {
            if (!Camera.main)
            {
                Debug.LogError("Calling ContainsScreenPoint when there is no main camera");
                return false;
            }
            var local = ScreenToLocal(point);
            return ContainsLocalPoint(local);
        }

        /// <summary>
        /// Inclusive rectangle test whose origin follows the anchor. With BottomLeft and size
        /// (4,2), (4,0) is inside and (4.1,0) is not. With TopRight the rectangle spans -4..0 by
        /// -2..0.
        /// </summary>
        public bool ContainsLocalPoint(Vector2 point)
        {
                var size = this.size;                             
                switch (anchor)
                {         
                    case Anchor.Center:
                        if (point.x >= -size.x / 2 && point.x <= size.x / 2 && point.y >= -size.y / 2 && point.y <= size.y / 2)
                        {
                            return true;
                        }
                        break;         
                    case Anchor.BottomLeft:
                        if (point.x >= 0 && point.x <= size.x && point.y >= 0 && point.y <= size.y)
                        {
                            return true;
                        }
                        break;                  
                    case Anchor.TopLeft:
                        if (point.x >= 0 && point.x <= size.x && point.y <= 0 && point.y >= -size.y)
                        {
                            return true;
                        }
                        break;                  
                    case Anchor.TopRight:
                        if (point.x <= 0 && point.x >= -size.x && point.y <= 0 && point.y >= -size.y)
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
        /// Inserts a layer among the children at an index from 0 to childCount inclusive. A null,
        /// self or out-of-range request is logged and ignored, as is a layer already in the list,
        /// even at another index.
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
            if (!_children.Contains(layer))
            {
                // Detaches from any previous parent first, which also adds it to the root list;
                // the removal after reparenting undoes that.
                layer.parent = null;
                _children.Insert(index, layer);
                // Setting Transform.parent keeps the child's world position.
                layer.transform.parent = transform;
                layer.RemoveFromRootLayers();
                // Renumbers z from the top of the tree, since the insert shifts every later
                // sibling.
                root.UpdateZ();
                // Equals the child's new world opacity.
                layer.UpdateMeshOpacity(worldOpacity * layer.opacity);
            }
        }

        /// <summary>
        /// Walks backwards because each step removes entry i. Children still parented here are
        /// detached and become roots. Destroyed or elsewhere-parented entries are only dropped from
        /// the list.
        /// </summary>
        public void RemoveAllChildren()
        {
            for (int i = _children.Count - 1; i >= 0; i--)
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
            else
            {
                Debug.LogError("Try to get a child with an out-of-range index");
                return null;
            }
        }

        /// <summary>
        /// Marks the current anchor as applied, so LateUpdate does not call OnAnchorChanged for a
        /// change the vertices already reflect.
        /// </summary>
        public void OnVerticesUpdate()
        {
            _previousAnchor = _anchor;
        }

        #endregion

        #region Static Public Methods

        /// <summary>
        /// Cancels every tracked touch in every tree. Iterating a copy keeps the loop intact if
        /// listeners change the root list.
        /// </summary>
        public static void CancelAllTouches()
        {
            var rootLayersCopy = new List<AULayer>(_rootLayers);
            for (int i = rootLayersCopy.Count - 1; i >= 0; i--)
            {
                rootLayersCopy[i].CancelChildrenTouches();
            }
        }

        #endregion

        #region Private Methods
        #region MonoBehaviour Methods
        /// <summary>
        /// Replaces the serialized child list with the direct child Transforms that carry an
        /// AULayer, in Transform order. Registers as a root when there is no layer parent.
        /// </summary>
        void Awake()
        {
            _children.Clear();
            foreach (Transform child in transform)
            {
                var childLayer = child.GetComponent<AULayer>();
                if (childLayer)
                {
                    _children.Add(childLayer);
                }
            }    
            if (!transform.parent || !transform.parent.GetComponent<AULayer>())
            {
                AddToRootLayers();
            }
        }


        /// <summary>
        /// Only roots act, numbering z and pushing opacity through their whole subtree; children
        /// are covered by their root.
        /// </summary>
        void Start()
        {
            if (this == root)
            {
                UpdateZ();
                UpdateMeshOpacity(opacity);            
            }
        }

        void Update()
        {
            // Only the first active root layer reads input, so each touch is dispatched once per
            // frame to all trees. No input is read during scene transitions.
            if (Application.isPlaying && _rootLayers.Count > 0 && this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy) && !AUScene.isPlayingTransition)
            {
                DetectTouch();
            } 
        }


	
        /// <summary>
        /// Forwards an anchor change to an AUSprite on the same object, if there is one, then
        /// records the anchor as applied.
        /// </summary>
        void LateUpdate()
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
            // Only the first active root layer re-sorts, so the shared list is sorted once per
            // frame. It is ordered by descending z, keeping roots of equal z in place.
            if (_rootLayers.Count > 0 && this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy))
            {
                _rootLayers = _rootLayers.OrderByDescending(layer => layer.transform.position.z).ToList();
            }
            
        }

        /// <summary>
        /// Re-enables the component as soon as it is disabled.
        /// </summary>
        void OnDisable()
        {
            enabled = true;
        }

        /// <summary>
        /// parent = null registers the layer as a root while detaching it, so removal from the root
        /// list has to come after.
        /// </summary>
        void OnDestroy()
        {
            parent = null;
            RemoveFromRootLayers();
        }
        #endregion

        /// <summary>
        /// Numbers z from the camera's far plane toward the near plane over half the clip range; a
        /// main camera is needed. With the camera at z -10, near 0.3 and far 1000: nearZ -9.7, farZ
        /// 990, increment about -0.9997. The root gets 990, its first child about 989, and so on
        /// depth first.
        /// </summary>
        private void UpdateZ()
        {
            var fromZ = Camera.main.transform.position.z;
            var nearZ = fromZ + Camera.main.near;
            var farZ = fromZ + Camera.main.far;
            var increment = -(farZ - nearZ) / 2 / MAX_LAYER_COUNT;
            var currentZ = farZ;
            RecursivelyUpdateZ(ref currentZ,increment);
        }

        /// <summary>
        /// Depth first: a non-manual layer takes currentZ and advances it for everything after. A
        /// manualZ layer keeps its z and numbers its subtree from its own z plus one step, using a
        /// separate counter. It leaves currentZ alone, so the next sibling gets the value the
        /// manual layer skipped.
        /// </summary>
        private void RecursivelyUpdateZ(ref float currentZ, float increment)
        {
            if (_manualZ)
            {
                var childZ = transform.position.z + increment;
                foreach (var childLayer in _children)
                {
                    childLayer.RecursivelyUpdateZ(ref childZ,increment);
                }
            }
            else
            {
                var pos = transform.position;
                transform.position = new Vector3(pos.x, pos.y, currentZ);
                currentZ += increment;
                foreach (var childLayer in _children)
                {
                    childLayer.RecursivelyUpdateZ(ref currentZ,increment);
                }
            }
        }

        /// <summary>
        /// Ignores duplicates.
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
        /// Walks roots from the end of the descending-z list, so smaller z comes first. The copy
        /// keeps the loop stable if roots change during dispatch.
        /// </summary>
        private void StartTouchEvent(AUTouchEvent evt)
        {
            var rootLayersCopy = new List<AULayer>(_rootLayers);
            for (int i = rootLayersCopy.Count - 1; i >= 0; i--)
            {
                rootLayersCopy[i].PropagateTouchEvent(evt);
            }
        }

        /// <summary>
        /// Skipped entirely, self included, when childrenTouchDisabled is set or the layer is
        /// invisible with disableTouchWhenInvisible on. Otherwise children go last to first, which
        /// UpdateZ gives smaller z, and this layer handles the event after all of them.
        /// </summary>
        private void PropagateTouchEvent(AUTouchEvent evt)
        {
            if (!_childrenTouchDisabled && !(_disableTouchWhenInvisible && opacity == 0))
            {
                var childrenCopy = new List<AULayer>(_children);
                for (int i = childrenCopy.Count - 1; i >= 0; i--)
                {
                    var child = childrenCopy[i];
                    child.PropagateTouchEvent(evt);
                }
                ProcessTouchEvent(evt);
            }
        }

        /// <summary>
        /// Handles one phase of the shared event. Swallowing rewrites its phase to Canceled, so
        /// every layer visited later treats it as a cancel and drops the finger if it held it.
        /// Listeners get a fresh event with the position in local space; any listener returning
        /// true swallows the shared one.
        /// </summary>
        private void ProcessTouchEvent(AUTouchEvent evt)
        {        
            if (evt.phase == TouchPhase.Began)
            {
                if (ContainsWorldPoint(evt.pos))
                {
                    if (_swallowsTouches)
                    {
                        evt.MakeSwallowed();
                    }
                    // Beyond _maxTouches the touch is neither recorded nor reported, though it may
                    // already be swallowed above.
                    if (_fingersWorldPos.Count < _maxTouches)
                    {
                        _fingersWorldPos[evt.fingerId] = evt.pos;
                        foreach (var listener in listeners)
                        {
                            var pos = WorldToLocal(evt.pos);
                            var localEvt = new AUTouchEvent(evt.fingerId, pos, TouchPhase.Began);
                            if (listener.OnLayerTouchBegan(this, localEvt))
                            {
                                evt.MakeSwallowed();
                            }
                        }
                    }
                }
                else
                {
                    // A Began outside drops any stale entry for that finger without notifying
                    // listeners.
                    _fingersWorldPos.Remove(evt.fingerId);
                }
            }
            else if (evt.phase == TouchPhase.Moved || evt.phase == TouchPhase.Stationary)
            {

                // Moved and Stationary are both reported as Moved, and only for fingers that began
                // on this layer, even after they leave its bounds.
                if (ContainsWorldPoint(evt.pos) && _swallowsTouches)
                {
                    evt.MakeSwallowed();
                }
                if (_fingersWorldPos.ContainsKey(evt.fingerId))
                {
                    _fingersWorldPos[evt.fingerId] = evt.pos;
                    foreach (var listener in listeners)
                    {
                        var pos = WorldToLocal(evt.pos);
                        var localEvt = new AUTouchEvent(evt.fingerId, pos, TouchPhase.Moved);
                        if (listener.OnLayerTouchMoved(this, localEvt))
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
                // Ended is reported only for fingers this layer tracked, wherever the finger is
                // lifted.
                if (_fingersWorldPos.ContainsKey(evt.fingerId))
                {
                    _fingersWorldPos.Remove(evt.fingerId);
                    foreach (var listener in listeners)
                    {
                        if (listener is AUTouchListener)
                        {
                            var pos = WorldToLocal(evt.pos);
                            var localEvt = new AUTouchEvent(evt.fingerId, pos, TouchPhase.Ended);
                            if (((AUTouchListener)listener).OnLayerTouchEnded(this, localEvt))
                            {
                                evt.MakeSwallowed();
                            }
                        }
                    }
                }
            }
            else if (evt.phase == TouchPhase.Canceled)
            {
                // Reaches listeners only for fingers this layer tracked, including events turned
                // into cancels by an earlier swallow.
                if (_fingersWorldPos.ContainsKey(evt.fingerId))
                {                    
                    _fingersWorldPos.Remove(evt.fingerId);
                    foreach (var listener in listeners) {
                        if (listener is AUTouchListener) {
                            var pos = WorldToLocal(evt.pos);
                            var localEvt = new AUTouchEvent(evt.fingerId, pos, TouchPhase.Canceled);
                            ((AUTouchListener)listener).OnLayerTouchCanceled(this, localEvt);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Depth first: children last to first, then this layer, matching dispatch order.
        /// </summary>
        private void CancelChildrenTouches()
        {
            var childrenCopy = new List<AULayer>(_children);
            for (int i = childrenCopy.Count - 1; i >= 0; i--)
            {
                var child = childrenCopy[i];
                child.CancelChildrenTouches();
            }
            CancelOwnTouches();
        }

        /// <summary>
        /// Keys are copied first because removing from a Dictionary while enumerating it throws.
        /// Each listener gets a Canceled event at the finger's last recorded position in local
        /// space.
        /// </summary>
        private void CancelOwnTouches()
        {
            var keysToRemove = new List<int>();
            foreach (var kvp in _fingersWorldPos)
            {
                keysToRemove.Add(kvp.Key);
            }
            foreach (var key in keysToRemove)
            {
                var pos = _fingersWorldPos[key];
                _fingersWorldPos.Remove(key);
                foreach (var listener in listeners) {
                    if (listener is AUTouchListener) {
                        var localPos = WorldToLocal(pos);
                        var localEvt = new AUTouchEvent(key, localPos, TouchPhase.Canceled);
                        ((AUTouchListener)listener).OnLayerTouchCanceled(this, localEvt);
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
            var fakeFingerId = 0;
            if (!Camera.main)
                return;
            var pos = (Vector2)Input.mousePosition;
            var worldPos = (Vector2)Camera.main.ScreenToWorldPoint((Vector3)pos);
            if (Input.GetMouseButtonDown(0))
            {
                var evt = new AUTouchEvent(fakeFingerId, worldPos, TouchPhase.Began);
                StartTouchEvent(evt);
                _previousMouseWorldPos = worldPos;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                var evt = new AUTouchEvent(fakeFingerId, worldPos, TouchPhase.Ended);
                StartTouchEvent(evt);
                _previousMouseWorldPos = worldPos;
            }
            else if (Input.GetMouseButton(0) && Vector2.Distance(worldPos, _previousMouseWorldPos) > MOUSE_MOVE_THRESHOLD)
            {
                var evt = new AUTouchEvent(fakeFingerId, worldPos, TouchPhase.Moved);
                StartTouchEvent(evt);
                _previousMouseWorldPos = worldPos;
            }
        }

        /// <summary>
        /// Reads only the first touch. Once a finger begins it is followed until it ends or
        /// cancels; meanwhile, frames where a different finger comes first are ignored. The screen
        /// position is converted to world space at z 0 and dispatched through all roots.
        /// </summary>
        private void DetectTouchMobile()
        {
            if (!Camera.main)
            {
                Debug.LogWarning("Touch was not handled because there is no main camera.");
                return;
            }
                
            if (Input.touches.Length > 0)
            {
                if (mTouchFingerId != -1 && Input.touches[0].fingerId != mTouchFingerId)
                {
                    return;
                }

                var touch = Input.touches[0];
                if (touch.phase == TouchPhase.Began)
                {
                    mTouchFingerId = touch.fingerId;
                }
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    mTouchFingerId = -1;
                }

                var worldPos = (Vector2) Camera.main.ScreenToWorldPoint((Vector3) touch.position);
                var evt = new AUTouchEvent(touch.fingerId, worldPos, touch.phase);
                StartTouchEvent(evt);
            }
        }

        /// <summary>
        /// Losing focus cancels every tracked touch in every tree; the followed finger is reset on
        /// any focus change.
        /// </summary>
        private void OnApplicationFocus(bool focusStatus)
        {
            if (!focusStatus)
            {
                CancelAllTouches();
            }
            mTouchFingerId = -1;
        }



        /// <summary>
        /// alpha must be this layer's world opacity. It overwrites the alpha of every vertex color,
        /// then recurses with alpha times each child's own opacity, so a child at 0.5 under alpha
        /// 0.8 gets 0.4. A mesh without vertex colors is left unchanged.
        /// </summary>
        private void UpdateMeshOpacity(float alpha)
        {
            if (mesh) {
                var colors = mesh.colors;
                for (int i = 0; i < colors.Length; i++) {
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
        #region System.IComparable
        /// <summary>
        /// Orders by world z ascending; o must be an AULayer.
        /// </summary>
        public int CompareTo(object o)
        {
            var other = (AULayer)o;
            if (transform.position.z > other.transform.position.z)
            {
                return 1;
            } 
            else if (transform.position.z < other.transform.position.z)
            {
                return -1;
            }
            return 0;
        }
        #endregion

        #endregion
        /// <summary>
        /// Which corner, or the middle, of the rectangle sits at the layer's local origin.
        /// </summary>
        public enum Anchor
        {
            Center      ,
            BottomLeft  ,
            TopLeft     ,
            TopRight    
        }
    }

}
