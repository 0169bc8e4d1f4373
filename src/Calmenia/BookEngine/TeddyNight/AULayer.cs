/// <summary>
/// AULayer
/// 
/// When a layer is touched, it will check its child layers. If a child layer can't receive the
/// touch, the layer itself will try to receive the touch. If the layer doesn't response to the
/// touch, parent layer of the layer will then try to receive the touch. The process will continue until
/// there is a root layer, i.e., there is no parent layer of the layer.
/// 
/// User specify a layer by assigning Layer component to a gameObject.
/// 
/// A layer has to be one-level nested, i.e., all gameObjects together with Layer component are
/// separated into children.
/// </summary>

using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Calmenia.BookEngine.TeddyNight
{
    /// <summary>
    /// Each layer keeps an ordered list of child layers that mirrors the direct children of its
    /// transform that carry an AULayer. Every layer whose transform parent has no AULayer is also
    /// kept in a static list of root layers shared by all layers. The child order decides both the
    /// z numbering from UpdateZ and the order in which layers receive touches.
    /// </summary>
    [AddComponentMenu("Calmenia/AU Layer")]
    [ExecuteInEditMode]
    public class AULayer : AUListenableMonoBehaviour<AUTouchListener>, System.IComparable
    {
        /// <summary>
        /// Sets where the local origin lies on the layer's rectangle of size w by h. BottomLeft
        /// covers x from 0 to w and y from 0 to h. TopLeft covers x from 0 to w and y from -h to 0.
        /// Center covers -w/2 to w/2 and -h/2 to h/2. ContainsLocalPoint, center and worldCenter
        /// all follow this layout.
        /// </summary>
        public enum Anchor
        {
            Center,
            BottomLeft,
            TopLeft,
        };

        [SerializeField]
        private bool _gizmosEnabled = true;

        /// <summary>
        /// When true and opacity is exactly 0, PropagateTouchEvent skips this layer and its whole
        /// subtree. The opacity setter then cancels touches that were already tracked, because
        /// their Ended events would no longer arrive.
        /// </summary>
        [SerializeField]
        private bool _disableTouchWhenInvisible = true;

        /// <summary>
        /// Caps how many fingers this layer tracks at once in its finger map. A Began beyond the
        /// cap is not tracked and no listener hears it, though it can still be swallowed. A value
        /// of 0 means the layer never tracks a finger.
        /// </summary>
        [SerializeField]
        private int _maxTouches = 1;

        /// <summary>
        /// When a touch lies inside this layer's rectangle, the shared event is swallowed, which
        /// turns its phase to Canceled. Every layer visited after this one (its parents, then lower
        /// roots) then sees only a cancellation.
        /// </summary>
        [SerializeField]
        private bool _swallowsTouches;

        // Disable touch for this layer and all its children layers.
        // A layer may not catch touch began event, but can still catch touch moved and end event.
        [SerializeField]
        private bool _childrenTouchDisabled;

        /// <summary>
        /// Holds this layer's own alpha, kept in 0..1 by the setter. The alpha drawn is
        /// worldOpacity, the product with all ancestor opacities, and UpdateMeshOpacity writes it
        /// into the vertex colors.
        /// </summary>
        [SerializeField]
        private float _opacity = 1f;

        [SerializeField]
        private Anchor _anchor = Anchor.BottomLeft;

        /// <summary>
        /// Used as the size only when there is no mesh. In play mode a mesh with no vertices also
        /// counts as no mesh.
        /// </summary>
        [SerializeField]
        private Vector2 _customSize = Vector2.zero;

        // Layers are managed by scene graph in the editor. When AULayer component is destroyed,
        // gameObject of AULayer is also destroyed, thus all children layers are also destroyed.
        // Therefore, we don't need to explicitly destroy a layer when AULayer component is destroyed.

        [SerializeField]
        private List<AULayer> _children = new List<AULayer>();

        /// <summary>
        /// When true, RecursivelyUpdateZ leaves this layer's z as it is and numbers its subtree
        /// from one step in front of it. It does this with a local counter, so siblings after it
        /// continue from the shared counter as if this subtree took no slots.
        /// </summary>
        [SerializeField]
        private bool _manualZ;

        private Transform _transform;
        /// <summary>
        /// Hides Component.transform. It stores base.transform on first use and returns the stored
        /// value after that. Unity's boolean check fetches it again if the stored transform has
        /// been destroyed.
        /// </summary>
        public Transform transform
        {
            get
            {
                if(_transform)
                {
                    return _transform;
                }
                return _transform = base.transform;
            }
        }

        private MeshFilter _meshFilter;

        /// <summary>
        /// Returns the mesh bounds' x and y extents in mesh space, so layer scale is not included,
        /// and otherwise falls back to _customSize. Only the size of the bounds is used, not where
        /// they sit. Hit tests place the rectangle from the local origin according to the anchor.
        /// </summary>
        public Vector2 size
        {
            get
            {
                if(mesh)
                {
                    Vector3 size = mesh.bounds.size;
                    return new Vector2(size.x, size.y);
                }
                return _customSize;
            }
            set
            {
                // A value with any negative component is dropped without a message. While a mesh
                // exists, the stored value has no effect because the getter prefers the mesh.
                if(value.x >= 0f && value.y >= 0f)
                {
                    _customSize = value;
                }
            }
        }

        // Relative to parent
        public Vector2 position
        {
            get
            {
                Vector3 position = transform.localPosition;
                return new Vector2(position.x, position.y);
            }
            set
            {
                // Keeps the current z so that depth ordering from UpdateZ survives moves in x and
                // y. The same holds for the worldPosition and screenPosition setters.
                transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
            }
        }

        // Relative to world
        public Vector2 worldPosition
        {
            get
            {
                Vector3 position = transform.position;
                return new Vector2(position.x, position.y);
            }
            set
            {
                transform.position = new Vector3(value.x, value.y, transform.position.z);
            }
        }

        // Relative to screen
        public Vector2 screenPosition
        {
            get
            {
                if(Camera.main)
                {
                    // Uses whichever camera Camera.main returns. The screen depth in z is dropped.
                    Vector3 position = Camera.main.WorldToScreenPoint(transform.position);
                    return new Vector2(position.x, position.y);
                }
                Debug.LogError("Access screenPosition when there is no main camera");
                return Vector2.zero;
            }
            set
            {
                if(Camera.main)
                {
                    // Converts the screen point at depth 0 from the camera. Only x and y of the
                    // result are kept, and the layer's own world z stays as it was.
                    Vector3 position = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0f));
                    transform.position = new Vector3(position.x, position.y, transform.position.z);
                }
                else
                {
                    Debug.LogError("Access screenPosition when there is no main camera");
                }
            }
        }

        // Relative to parent
        public Vector2 center
        {
            get
            {
                // Returns the rectangle's middle in parent space. Example: BottomLeft, size
                // (100,40), scale 1, no rotation, position (10,20) gives LocalToParent((50,20)) =
                // (60,40). With TopLeft it maps (50,-20) instead and gives (60,0).
                switch(anchor)
                {
                    case Anchor.Center:
                        return position;
                    case Anchor.BottomLeft:
                        return LocalToParent(this.size / 2f);
                    case Anchor.TopLeft:
                        Vector2 size = this.size;
                        return LocalToParent(new Vector2(size.x / 2f, -size.y / 2f));
                    default:
                        return position;
                }
            }
            set
            {
                // Shifts position by the gap between the wanted and the current center, so
                // rotation and scale stay the same. Example: center (60,40) set to (0,0) moves the
                // position by (-60,-40).
                position += value - center;
            }
        }

        // Relative to world
        public Vector2 worldCenter
        {
            get
            {
                // Same as center, but through the full Transform, so every ancestor's position,
                // rotation and scale is included.
                switch(anchor)
                {
                    case Anchor.Center:
                        return LocalToWorld(Vector2.zero);
                    case Anchor.BottomLeft:
                        return LocalToWorld(this.size / 2f);
                    case Anchor.TopLeft:
                        Vector2 size = this.size;
                        return LocalToWorld(new Vector2(size.x / 2f, -size.y / 2f));
                    default:
                        return LocalToWorld(Vector2.zero);
                }
            }
            set
            {
                worldPosition += value - worldCenter;
            }
        }

        // Relative to screen
        public Vector2 screenCenter
        {
            get
            {
                if(Camera.main)
                {
                    Vector3 position = Camera.main.WorldToScreenPoint(new Vector3(worldCenter.x,
                        worldCenter.y, 0f));
                    return new Vector2(position.x, position.y);
                }
                Debug.LogError("Access screenCenter when there is no main camera");
                return Vector2.zero;
            }
            set
            {
                if(Camera.main)
                {
                    Vector3 position = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0f));
                    worldCenter = new Vector2(position.x, position.y);
                }
                else
                {
                    Debug.LogError("Access screenCenter when there is no main camera");
                }
            }
        }

        // Relative to parent
        public float rotation
        {
            get
            {
                // Only rotation about z is exposed. The setter also clears any x or y rotation on
                // the transform.
                return transform.localEulerAngles.z;
            }
            set
            {
                transform.localEulerAngles = new Vector3(0f, 0f, value);
            }
        }

        // Relative to world
        public float worldRotation
        {
            get
            {
                return transform.eulerAngles.z;
            }
            set
            {
                transform.eulerAngles = new Vector3(0f, 0f, value);
            }
        }

        // Relative to screen
        public float screenRotation
        {
            get
            {
                if(Camera.main)
                {
                    // Removes the camera's roll. Example: world rotation 30 with a camera rolled
                    // 10 gives 20. The setter adds the roll back.
                    return worldRotation - Camera.main.transform.eulerAngles.z;
                }
                Debug.LogError("Access screenRotation when there is no main camera");
                return 0f;
            }
            set
            {
                if(Camera.main)
                {
                    worldRotation = value + Camera.main.transform.eulerAngles.z;
                }
                else
                {
                    Debug.LogError("Access screenRotation when there is no main camera");
                }
            }
        }

        public Vector2 scale
        {
            get
            {
                // The Vector3 scale converts implicitly to Vector2, dropping z. The setter keeps
                // the existing z scale.
                return transform.localScale;
            }
            set
            {
                Vector3 scaleZ = transform.localScale;
                transform.localScale = new Vector3(value.x, value.y, scaleZ.z);
            }
        }

        public int childCount
        {
            // Counts the layer list, not the transform's children, so child objects without an
            // AULayer are not included.
            get { return _children.Count; }
        }

        // Relative to parent
        private Matrix4x4 matrix
        {
            // A 2D parent-from-local transform built from the local x and y position, the z
            // rotation and the x and y scale. Local z and any x or y tilt are left out.
            // LocalToParent and ParentToLocal rely on it, while LocalToWorld uses the full
            // Transform.
            get
            {
                Vector2 scale = this.scale;
                Vector2 pos = this.position;
                Vector3 newScale = new Vector3(scale.x, scale.y, 1f);
                Vector3 newPos = new Vector3(pos.x, pos.y, 0f);
                Quaternion rot = Quaternion.Euler(new Vector3(0f, 0f, rotation));
                return Matrix4x4.TRS(newPos, rot, newScale);
            }
        }

        // If there is no parent, this property returns itself
        public AULayer root
        {
            // Follows the parent property upward, so the walk stops at the first ancestor whose
            // direct transform parent has no AULayer.
            get
            {
                AULayer current = this;
                AULayer parent;
                while((parent = current.parent))
                {
                    current = parent;
                }
                return current;
            }
        }

        public AULayer parent
        {
            get
            {
                // Looks only at the immediate transform parent. A non-layer object in between
                // makes this null, and the layer is then treated as a root.
                Transform parent_ = transform.parent;
                if(parent_)
                {
                    return parent_.GetComponent<AULayer>();
                }
                return null;
            }
            set
            {
                // A non-null value appends this layer as the last child, which is the front-most
                // in z numbering. If it is already that layer's child, AddChildAt returns and the
                // position in the list stays the same.
                if(value)
                {
                    value.AddChildAt(this, value.childCount);
                }
                else
                {
                    // Removes the layer from its old parent's list, moves its transform to the
                    // scene root, and registers it as a root layer. Assigning Transform.parent
                    // keeps the world position.
                    AULayer parent = this.parent;
                    if(parent)
                    {
                        parent._children.Remove(this);
                    }
                    transform.parent = null;
                    AddToRootLayers();
                }
                // Recomputes the alpha of this subtree from its new ancestry.
                UpdateMeshOpacity(worldOpacity);
            }
        }

        public float opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                // Cancels subtree touches only when the layer goes from visible to non-positive
                // with hiding enabled. The raw value is tested before clamping, so -0.5 counts as
                // hidden and is stored as 0.
                if(_disableTouchWhenInvisible && _opacity > 0f && value <= 0f)
                {
                    CancelChildrenTouches();
                }
                _opacity = Mathf.Clamp01(value);
                UpdateMeshOpacity(worldOpacity);
            }
        }

        public float worldOpacity
        {
            get
            {
                AULayer parent = this.parent;
                if(parent)
                {
                    // Multiplies up the parent chain. Example: grandparent 1, parent 0.5 and own
                    // 0.8 give 0.4.
                    return parent.worldOpacity * _opacity;
                }
                return _opacity;
            }
        }

        public int touchesCount
        {
            // Counts the fingers whose Began landed inside this layer and were taken, minus those
            // since ended or canceled.
            get { return _fingersWorldPos.Count; }
        }

        public bool swallowsTouches
        {
            get { return _swallowsTouches; }
            set { _swallowsTouches = value; }
        }

        public bool childrenTouchDisabled
        {
            get { return _childrenTouchDisabled; }
            set
            {
                // Cancels only on a false-to-true change. Turning the flag off again does not
                // bring old touches back, so a new Began is needed.
                if(!_childrenTouchDisabled && value)
                {
                    CancelChildrenTouches();
                }
                _childrenTouchDisabled = value;
            }
        }

        public bool disableTouchWhenInvisible
        {
            get { return _disableTouchWhenInvisible; }
            set
            {
                // If the layer is already fully transparent, turning the flag on makes it
                // unreachable at once. Its tracked touches are therefore canceled, and listeners
                // still get a closing event.
                if(opacity == 0f && !_disableTouchWhenInvisible && value)
                {
                    CancelChildrenTouches();
                }
                _disableTouchWhenInvisible = value;
            }
        }

        public int maxTouches
        {
            get { return _maxTouches; }
            set
            {
                // Negative values are ignored without a message. Lowering the cap does not drop
                // fingers already tracked; it only blocks new Began events until the count falls
                // below the cap.
                if(value >= 0)
                {
                    _maxTouches = value;
                }
            }
        }

        /// <summary>
        /// Changes the anchor while the rectangle keeps its place in the parent: the old center is
        /// saved, the anchor is switched, and the center is assigned again, which moves position.
        /// Children are then shifted back so they stay where they were.
        /// </summary>
        public Anchor anchor
        {
            get { return _anchor; }
            set
            {
                if(_anchor == value)
                {
                    return;
                }
                Vector2 center_ = center;

                // Position relative to parent before the anchor changes
                Vector2 originalPos = position;
                _anchor = value;
                this.center = center_;

                // Move all children so that they remain at the same position although anchor is changed.
                Vector2 centerDelta = ParentToLocal(originalPos);

                // Example: BottomLeft to Center, size (100,40), scale 1, no rotation, position
                // (0,0). The center (50,20) moves position to (50,20). ParentToLocal((0,0)) is
                // then (-50,-20), so positionDelta is (50,20) and a child at (10,10) moves to
                // (-40,-10), the same point in the parent.
                Vector2 positionDelta = new Vector2(0f, 0f) - centerDelta;
                foreach(AULayer child in _children)
                {
                    child.position -= positionDelta;
                }
            }
        }

        /// <summary>
        /// Changing this does not renumber z by itself. It applies the next time UpdateZ runs, from
        /// a root's Start or from AddChildAt.
        /// </summary>
        public bool manualZ
        {
            get { return _manualZ; }
            set { _manualZ = value; }
        }

        public bool gizmosEnabled
        {
            get { return _gizmosEnabled; }
            set { _gizmosEnabled = value; }
        }

        public Mesh mesh
        {
            get
            {
                if(meshFilter)
                {
                    // In play mode MeshFilter.mesh gives this object its own mesh instance, so
                    // vertex color changes do not spread to other users. A mesh with no vertices
                    // is reported as null, and size then falls back to _customSize. In edit mode
                    // the shared mesh is returned.
                    if(Application.isPlaying)
                    {
                        Vector3[] vertices = meshFilter.mesh.vertices;
                        if(vertices.Length > 0)
                        {
                            return meshFilter.mesh;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return meshFilter.sharedMesh;
                }
                return null;
            }
        }

        private MeshFilter meshFilter
        {
            get
            {
                if(_meshFilter)
                {
                    return _meshFilter;
                }
                // Calls GetComponent again on every access while no MeshFilter exists, since the
                // stored value stays null.
                return _meshFilter = GetComponent<MeshFilter>();
            }
        }

        // For root layers of all AULayers
        private static List<AULayer> _rootLayers = new List<AULayer>();
        /// <summary>
        /// Returns the names in the current list order, which is by descending z once a LateUpdate
        /// has sorted it. The list is static and shared: Awake and parent = null add to it, and
        /// AddChildAt and OnDestroy remove from it.
        /// </summary>
        public static string[] rootLayerNames
        {
            get
            {
                string[] names = new string[_rootLayers.Count];
                for(int i = 0; i < _rootLayers.Count; ++i)
                {
                    names[i] = _rootLayers[i].name;
                }
                return names;
            }
        }

        // Key: finger id, Value: finger position relative to world
        private Dictionary<int, Vector2> _fingersWorldPos = new Dictionary<int, Vector2>();

        // Last handled mouse position relative to world
        private Vector2 _previousMouseWorldPos;

        // For detecting whether anchor value is changed
        private Anchor _previousAnchor = Anchor.BottomLeft;

        /// <summary>
        /// Sets the z step to half the near-to-far range divided by 500. So 500 layers fill the far
        /// half, and numbering reaches the near plane after 1000 layers.
        /// </summary>
        private const int MAX_LAYER_COUNT = 500;
        /// <summary>
        /// The distance in world units a held mouse button must move from the last sent position
        /// before DetectTouchMouse sends a Moved event.
        /// </summary>
        private const float MOUSE_MOVE_THRESHOLD = 0.5f;

        // Convert a 2D point from local to world space
        public Vector2 LocalToWorld(Vector2 point)
        {
            Vector3 point3 = new Vector3(point.x, point.y, 0f);
            Vector3 newPoint = transform.TransformPoint(point3);
            return new Vector2(newPoint.x, newPoint.y);
        }

        // Convert a 2D point from world to local space
        public Vector2 WorldToLocal(Vector2 point)
        {
            Vector3 point3 = new Vector3(point.x, point.y, 0f);
            Vector3 newPoint = transform.InverseTransformPoint(point3);
            return new Vector2(newPoint.x, newPoint.y);
        }

        // Convert a 2D point from local to parent space
        public Vector2 LocalToParent(Vector2 point)
        {
            // Example: scale (2,2), rotation 90, position (10,0). The local point (1,0) scales to
            // (2,0), rotates to (0,2) and lands at (10,2) in the parent.
            Vector3 result = matrix.MultiplyPoint(new Vector3(point.x, point.y, 0f));
            return new Vector2(result.x, result.y);
        }

        // Convert a 2D point from parent to local space
        public Vector2 ParentToLocal(Vector2 point)
        {
            Vector3 result = matrix.inverse.MultiplyPoint(new Vector3(point.x, point.y, 0f));
            return new Vector2(result.x, result.y);
        }

        // Convert a 2D point from local to screen space
        public Vector2 LocalToScreen(Vector2 point)
        {
            // Goes local to world through the full Transform, then world to screen, so every
            // ancestor transform is included.
            if(Camera.main)
            {
                Vector2 worldPoint = LocalToWorld(point);
                Vector3 point3 = new Vector3(worldPoint.x, worldPoint.y, 0f);
                Vector3 newPoint = Camera.main.WorldToScreenPoint(point3);
                return new Vector2(newPoint.x, newPoint.y);
            }
            Debug.LogError("Calling LocalToScreen when there is no main camera");
            return Vector2.zero;
        }

        // Convert a 2D point from screen to local space
        public Vector2 ScreenToLocal(Vector2 point)
        {
            if(Camera.main)
            {
                Vector3 point3 = Camera.main.ScreenToWorldPoint(new Vector3(point.x, point.y, 0f));
                Vector2 point2 = new Vector2(point3.x, point3.y);
                return WorldToLocal(point2);
            }
            Debug.LogError("Calling ScreenToLocal when there is no main camera");
            return Vector2.zero;
        }

        /// <summary>
        /// Expects the point in parent space. It converts the point into local space, so rotation
        /// and scale are handled before the rectangle test.
        /// </summary>
        public bool ContainsPoint(Vector2 point)
        {
            Vector2 localPoint = ParentToLocal(point);
            return ContainsLocalPoint(localPoint);
        }

        public bool ContainsWorldPoint(Vector2 point)
        {
            Vector2 localPoint = WorldToLocal(point);
            return ContainsLocalPoint(localPoint);
        }

        public bool ContainsScreenPoint(Vector2 point)
        {
            if(!Camera.main)
            {
                Debug.LogError("Calling ContainsScreenPoint when there is no main camera");
                return false;
            }

            Vector2 localPoint = ScreenToLocal(point);
            return ContainsLocalPoint(localPoint);
        }

        /// <summary>
        /// Edges count as inside. Example: TopLeft with size (100,40) contains (10,-5) and
        /// (100,-40), but not (10,5). A size of zero leaves only the anchor point itself inside.
        /// </summary>
        public bool ContainsLocalPoint(Vector2 point)
        {
            Vector2 size = this.size;
            switch(anchor)
            {
                case Anchor.Center:
                    if(point.x >= -size.x / 2f && point.x <= size.x / 2f &&
                        point.y >= -size.y / 2f && point.y <= size.y / 2f)
                    {
                        return true;
                    }
                    break;
                case Anchor.BottomLeft:
                    if(point.x >= 0f && point.x <= size.x && point.y >= 0f && point.y <= size.y)
                    {
                        return true;
                    }
                    break;
                case Anchor.TopLeft:
                    if(point.x >= 0f && point.x <= size.x && point.y <= 0f && point.y >= -size.y)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        // If calls AddChildAt(child, 0), child layer will be rendered at the lowest position
        public void AddChildAt(AULayer layer, int index)
        {
            // Attaching runs in this order: detach from any old parent, which briefly makes the
            // layer a root, insert it into the list, reparent the transform with its world
            // position kept, then take it out of the root list.
            if(!layer)
            {
                Debug.LogWarning("Try to add a child layer which doesn't exist");
                return;
            }

            if(layer == this)
            {
                Debug.LogWarning("A layer can not add itself as a child");
                return;
            }

            // Equal to the count is allowed and appends.
            if(index < 0 || index > _children.Count)
            {
                Debug.LogError("Try to add a child with an out-of-range index");
                return;
            }

            // An existing child is not moved, so this call can't reorder siblings.
            if(_children.Contains(layer))
            {
                return;
            }

            layer.parent = null;
            _children.Insert(index, layer);
            layer.transform.parent = transform;
            layer.RemoveFromRootLayers();

            // Renumbers z for the whole tree, so a lower index gets an earlier and farther z.
            // UpdateZ reads Camera.main directly, so a main camera is needed whenever children are
            // added.
            root.UpdateZ();
            // worldOpacity * layer.opacity is the child's new world opacity now that this layer is
            // its parent.
            layer.UpdateMeshOpacity(worldOpacity * layer.opacity);
        }

        public void RemoveAllChildren()
        {
            // Walks backward because setting parent to null removes the entry from this list.
            // Entries that are destroyed, or whose transform now sits elsewhere, are just dropped.
            // Each child that is still attached becomes a root at the scene root.
            for(int i = _children.Count - 1; i >= 0; --i)
            {
                if(_children[i] && _children[i].parent == this)
                {
                    _children[i].parent = null;
                }
                else
                {
                    _children.RemoveAt(i);
                }
            }
        }

        // index is from 0 to count - 1, returns null if index is out of range
        public AULayer GetChild(int index)
        {
            if(index >= 0 && index < _children.Count)
            {
                return _children[index];
            }
            Debug.LogError("Try to get a child with an out-of-range index");
            return null;
        }

        public void OnVerticesUpdate()
        {
            // Marks the current anchor as already seen, so the next LateUpdate does not call
            // OnAnchorChanged for it.
            _previousAnchor = _anchor;
        }

        // Cancel all touches
        public static void CancelAllTouches()
        {
            // Loops over a copy, so roots added or removed by cancel listeners do not affect this
            // loop.
            List<AULayer> rootLayers = new List<AULayer>(_rootLayers);
            for(int i = rootLayers.Count - 1; i >= 0; --i)
            {
                rootLayers[i].CancelChildrenTouches();
            }
        }

    #region MonoBehaviour

        /// <summary>
        /// Rebuilds the child list from the transform hierarchy, so sibling order replaces any
        /// order kept in the serialized list. Only direct children with an AULayer are picked up.
        /// With ExecuteInEditMode this also runs in the editor.
        /// </summary>
        void Awake()
        {
            // At the beginning, all layer components are in children that are layer components themselves
            _children.Clear();
            foreach(Transform child in transform)
            {
                AULayer layer = child.GetComponent<AULayer>();
                if(layer)
                {
                    _children.Add(layer);
                }
            }

            if(!transform.parent || !transform.parent.GetComponent<AULayer>())
            {
                AddToRootLayers();
            }
        }

        void Start()
        {
            // Only the top of each tree renumbers z and pushes alpha, so each tree is set up once
            // rather than once per layer. For a root, opacity equals worldOpacity.
            if(this == root)
            {
                UpdateZ();
                UpdateMeshOpacity(opacity);
            }
        }

        void Update()
        {
            // Only the first active root layer calls DetectTouch()
            // This MonoBehaviour is executed in editor mode beside play mode
            if(Application.isPlaying && _rootLayers.Count > 0 && this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy))
            {
                // While AUScene reports a transition, input is not polled at all, so touches in
                // that time never reach any layer.
                if(!AUScene.isPlayingTransition)
                {
                    DetectTouch();
                }
            }
        }

        void LateUpdate()
        {
            // Catches every anchor change, including inspector edits and the anchor setter, which
            // does not update _previousAnchor. AUSprite is told once on the next LateUpdate unless
            // OnVerticesUpdate ran first. A serialized anchor other than BottomLeft triggers this
            // on the first frame.
            if(_anchor != _previousAnchor)
            {
                AUSprite sprite = GetComponent<AUSprite>();
                if(sprite)
                {
                    sprite.OnAnchorChanged();
                }
                _previousAnchor = _anchor;
            }

            // We use LateUpdate because it is executed after Update() which modifies transform.
            if(_rootLayers.Count > 0 && this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy))
            {
                // The list is in descending z, roots of equal z keeping their order. The first
                // active root drives input. StartTouchEvent walks from the end, which is the
                // smallest z.
                _rootLayers = _rootLayers.OrderByDescending(layer => layer.transform.position.z).ToList();
            }
        }

        /// <summary>
        /// Turns the component back on as soon as it is disabled, so unchecking it alone does not
        /// stop the layer's updates. Deactivating the GameObject still takes it out of input,
        /// through the activeInHierarchy check.
        /// </summary>
        void OnDisable()
        {
            enabled = true;
        }

        void OnDestroy()
        {
            // Setting parent to null leaves the parent's list but also adds this layer to the
            // roots, so the removal must come after it.
            parent = null;
            RemoveFromRootLayers();
        }

    #endregion

    #region Touch

        /// <summary>
        /// Assigns depth so that list order becomes draw order. The root goes to the far plane,
        /// each layer after it moves one step toward the near plane, and children end up in front
        /// of their parent.
        /// </summary>
        void UpdateZ()
        {
            // Camera position may not be (0, 0, 0)
            float cameraZ = Camera.main.transform.position.z;
            // For example, with camera z -10, near 0.3 and far 1000, numbering starts at the far
            // plane, 990, and steps by about -1.
            float nearPlaneZValue = cameraZ + Camera.main.near;
            float farPlaneZValue = cameraZ + Camera.main.far;

            // Minus means that layer is added behind
            float increment = -(farPlaneZValue - nearPlaneZValue) / 2f / MAX_LAYER_COUNT;

            // Call recursively because root layer has no fixed z position
            float currentZ = farPlaneZValue;
            RecursivelyUpdateZ(ref currentZ, increment);
        }

        /// <summary>
        /// Numbers parents before children, with the counter shared by ref so numbers continue
        /// across subtrees. Example: root R with children A (child A1) and B gives R=far,
        /// A=far+inc, A1=far+2inc, B=far+3inc, so B is front-most.
        /// </summary>
        void RecursivelyUpdateZ(ref float currentZ, float increment)
        {
            if(_manualZ)
            {
                float newChildZ = transform.position.z + increment;
                foreach(AULayer child in _children)
                {
                    child.RecursivelyUpdateZ(ref newChildZ, increment);
                }
            }
            else
            {
                Vector3 pos = transform.position;
                transform.position = new Vector3(pos.x, pos.y, currentZ);
                currentZ += increment;

                foreach(AULayer child in _children)
                {
                    child.RecursivelyUpdateZ(ref currentZ, increment);
                }
            }
        }

        void AddToRootLayers()
        {
            // Duplicates are ignored, so each layer appears at most once.
            if(_rootLayers.Contains(this))
            {
                return;
            }
            _rootLayers.Add(this);
        }

        void RemoveFromRootLayers()
        {
            _rootLayers.Remove(this);
        }

        /// <summary>
        /// The same event object goes to every root, so a swallow inside one root's tree turns the
        /// event into a cancellation for the roots after it. The loop runs over a copy, so changes
        /// to the root list during dispatch do not affect it.
        /// </summary>
        void StartTouchEvent(AUTouchEvent evt)
        {
            List<AULayer> rootLayers = new List<AULayer>(_rootLayers);
            for (int i = rootLayers.Count - 1; i >= 0; --i)
            {
                rootLayers[i].PropagateTouchEvent(evt);
            }
        }

        /// <summary>
        /// Visits children from last to first, which is front-most z first, each one depth first,
        /// and then this layer. Front-most, deepest layers therefore see a touch before their
        /// parents. A disabled or hidden layer blocks its whole subtree, including itself.
        /// </summary>
        void PropagateTouchEvent(AUTouchEvent evt)
        {
            if(_childrenTouchDisabled)
            {
                return;
            }

            if(_disableTouchWhenInvisible && opacity == 0f)
            {
                return;
            }

            List<AULayer> children = new List<AULayer>(_children);
            for (int i = children.Count - 1; i >= 0; --i)
            {
                AULayer child = children[i];
                child.PropagateTouchEvent(evt);
            }

            ProcessTouchEvent(evt);
        }

        /// <summary>
        /// Because MakeSwallowed overwrites the shared event's phase, the branch is chosen from the
        /// phase as it arrives. Once a layer swallows, every later layer runs only the Canceled
        /// branch: layers tracking that finger drop it and notify, and the rest ignore it.
        /// </summary>
        void ProcessTouchEvent(AUTouchEvent evt)
        {
            if(evt.phase == TouchPhase.Began)
            {
                if(ContainsWorldPoint(evt.pos))
                {
                    // Swallowing depends only on the hit and the flag, so a layer with a full
                    // maxTouches still blocks the touch from later layers.
                    if(_swallowsTouches)
                    {
                        evt.MakeSwallowed();
                    }

                    if(_fingersWorldPos.Count < _maxTouches)
                    {
                        _fingersWorldPos[evt.fingerId] = evt.pos;
                        foreach(AUTouchListener listener in listeners)
                        {
                            // Each listener gets a new event with a local position. A listener's
                            // own handling therefore never changes the shared event, and only a
                            // true return swallows it.
                            Vector2 fingerPos = WorldToLocal(evt.pos);
                            AUTouchEvent newEvent = new AUTouchEvent(evt.fingerId, fingerPos, TouchPhase.Began);
                            if(listener.OnLayerTouchBegan(this, newEvent))
                            {
                                evt.MakeSwallowed();
                            }
                        }
                    }
                }
                else
                {
                    // A Began outside the rectangle clears any stale record for that finger id. No
                    // listener is told.
                    _fingersWorldPos.Remove(evt.fingerId);
                }
            }
            else if(evt.phase == TouchPhase.Moved || evt.phase == TouchPhase.Stationary)
            {
                // Stationary is reported to listeners as Moved. A tracked finger keeps getting
                // events after it leaves the rectangle, while swallowing still needs it to be
                // inside.
                if(ContainsWorldPoint(evt.pos))
                {
                    if(_swallowsTouches)
                    {
                        evt.MakeSwallowed();
                    }
                }

                if(_fingersWorldPos.ContainsKey(evt.fingerId))
                {
                    _fingersWorldPos[evt.fingerId] = evt.pos;
                    foreach(AUTouchListener listener in listeners)
                    {
                        Vector2 fingerPos = WorldToLocal(evt.pos);
                        AUTouchEvent newEvent = new AUTouchEvent(evt.fingerId, fingerPos, TouchPhase.Moved);
                        if(listener.OnLayerTouchMoved(this, newEvent))
                        {
                            evt.MakeSwallowed();
                        }
                    }
                }
            }
            else if(evt.phase == TouchPhase.Ended)
            {
                if(ContainsWorldPoint(evt.pos))
                {
                    if(_swallowsTouches)
                    {
                        evt.MakeSwallowed();
                    }
                }

                // Tracking is removed before listeners are told, so touchesCount already excludes
                // this finger inside OnLayerTouchEnded.
                if(_fingersWorldPos.ContainsKey(evt.fingerId))
                {
                    _fingersWorldPos.Remove(evt.fingerId);
                    foreach(MonoBehaviour listener in listeners)
                    {
                        if(listener is AUTouchListener)
                        {
                            Vector2 fingerPos = WorldToLocal(evt.pos);
                            AUTouchEvent newEvent = new AUTouchEvent(evt.fingerId, fingerPos, TouchPhase.Ended);
                            if((listener as AUTouchListener).OnLayerTouchEnded(this, newEvent))
                            {
                                evt.MakeSwallowed();
                            }
                        }
                    }
                }
            }
            else if(evt.phase == TouchPhase.Canceled && _fingersWorldPos.ContainsKey(evt.fingerId))
            {
                _fingersWorldPos.Remove(evt.fingerId);

                // Cancellation can not be swallowed
                foreach(MonoBehaviour listener in listeners)
                {
                    if(listener is AUTouchListener)
                    {
                        Vector2 fingerPos = WorldToLocal(evt.pos);
                        AUTouchEvent newEvent = new AUTouchEvent(evt.fingerId, fingerPos, TouchPhase.Canceled);
                        (listener as AUTouchListener).OnLayerTouchCanceled(this, newEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels deepest layers first, last child first, and then this layer. The finger ids are
        /// copied before removal because the dictionary can't change while it is being enumerated.
        /// Each event carries the last stored world position converted to local space.
        /// </summary>
        void CancelChildrenTouches()
        {
            List<AULayer> children = new List<AULayer>(_children);
            for (int i = children.Count - 1; i >= 0; --i)
            {
                AULayer child = children[i];
                child.CancelChildrenTouches();
            }

            // Cancel current layer touches
            List<int> fingerIds = new List<int>();
            foreach(var pair in _fingersWorldPos)
            {
                fingerIds.Add(pair.Key);
            }

            foreach(int fingerId in fingerIds)
            {
                Vector2 fingerPos = _fingersWorldPos[fingerId];
                _fingersWorldPos.Remove(fingerId);
                foreach(MonoBehaviour listener in listeners)
                {
                    if(listener is AUTouchListener)
                    {
                        Vector2 localPos = WorldToLocal(fingerPos);
                        AUTouchEvent newEvent = new AUTouchEvent(fingerId, localPos, TouchPhase.Canceled);
                        (listener as AUTouchListener).OnLayerTouchCanceled(this, newEvent);
                    }
                }
            }
        }

        void DetectTouch()
        {
            // Routes input to touch polling. DetectTouchMouse is the mouse variant, with button 0
            // acting as finger id 0.
            DetectTouchMobile();
        }

        /// <summary>
        /// Maps the left button to finger 0: down sends Began, up sends Ended, and a held button
        /// sends Moved only after more than 0.5 world units of travel. Each event sent resets the
        /// reference point, and no Stationary is ever produced.
        /// </summary>
        void DetectTouchMouse()
        {
            if(!Camera.main)
            {
                return;
            }

            Vector2 mousePos = Input.mousePosition;
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);

            // Only support mouse with MouseId = 0
            int MouseId = 0;
            Vector2 mouseWorldPos2 = mouseWorldPos;
            if(Input.GetMouseButtonDown(0))
            {
                AUTouchEvent evt = new AUTouchEvent(MouseId, mouseWorldPos2, TouchPhase.Began);
                StartTouchEvent(evt);
                _previousMouseWorldPos = mouseWorldPos2;
            }
            else if(Input.GetMouseButtonUp(0))
            {
                AUTouchEvent evt = new AUTouchEvent(MouseId, mouseWorldPos2, TouchPhase.Ended);
                StartTouchEvent(evt);
                _previousMouseWorldPos = mouseWorldPos2;
            }
            else if(Input.GetMouseButton(0) && Vector2.Distance(mouseWorldPos2, _previousMouseWorldPos) > MOUSE_MOVE_THRESHOLD)
            {
                AUTouchEvent evt = new AUTouchEvent(MouseId, mouseWorldPos2, TouchPhase.Moved);
                StartTouchEvent(evt);
                _previousMouseWorldPos = mouseWorldPos2;
            }
        }

        /// <summary>
        /// Sends one StartTouchEvent per active touch per frame, in the order Input.touches lists
        /// them. Each screen position is converted to world space at depth 0.
        /// </summary>
        void DetectTouchMobile()
        {
            if(!Camera.main)
            {
                Debug.LogWarning("Touch was not handled because there is no main camera.");
                return;
            }

            foreach(Touch t in Input.touches)
            {
                Vector2 fingerWorldPos = Camera.main.ScreenToWorldPoint(t.position);
                AUTouchEvent evt = new AUTouchEvent(t.fingerId, fingerWorldPos, t.phase);
                StartTouchEvent(evt);
            }
        }

    #endregion

    #region Opacity

        /// <summary>
        /// Overwrites only the alpha of every vertex color and keeps the RGB. A mesh without vertex
        /// colors has an empty array and stays unchanged. The value passed in is this layer's world
        /// opacity, so each child gets the product. Example: 1, then 0.5, then 0.5 gives the
        /// grandchild 0.25. Destroyed children are skipped.
        /// </summary>
        void UpdateMeshOpacity(float alpha)
        {
            if(mesh)
            {
                Color[] colors = mesh.colors;
                for(int i = 0; i < colors.Length; ++i)
                {
                    Color color = colors[i];
                    color.a = alpha;
                    colors[i] = color;
                }
                mesh.colors = colors;
            }

            foreach(AULayer child in _children)
            {
                if(child)
                {
                    child.UpdateMeshOpacity(alpha * child.opacity);
                }
            }
        }

    #endregion

        // Used by Sort() and CompareTo()
        public int CompareTo(System.Object o)
        {
            // The cast means any argument that isn't an AULayer throws. Sorting with this puts
            // smaller z first, the reverse of the order LateUpdate keeps the root list in.
            AULayer other = (AULayer)o;

            // Only depth in z is considered.
            if(transform.position.z > other.transform.position.z)
            {
                return 1;
            }
            else if(transform.position.z < other.transform.position.z)
            {
                return -1;
            }
            return 0;
        }
    }

    /// <summary>
    /// Carries one touch through propagation. Events built by the detection methods hold world
    /// positions, and those handed to listeners hold layer-local ones. Phase is the only field that
    /// changes after construction, and it doubles as the swallow flag shared by all layers in one
    /// dispatch.
    /// </summary>
    public class AUTouchEvent
    {
        // Retrieves the unique index assigned to the touch.
        private int _fingerId;
        public int fingerId
        {
            get { return _fingerId; }
        }

        // The position of the touch relative to the layer, +x is right, +y is up
        private Vector2 _pos;
        public Vector2 pos
        {
            get { return _pos; }
        }

        // Describes the phase of the touch, e.g., whether it was just began or moving.
        private TouchPhase _phase;
        public TouchPhase phase
        {
            get { return _phase; }
        }

        public AUTouchEvent(int fingerId, Vector2 pos, TouchPhase phase)
        {
            _fingerId = fingerId;
            _pos = pos;
            _phase = phase;
        }

        // This will set TouchEvent's phase to Canceled
        public void MakeSwallowed()
        {
            // Can't be undone. A swallowed event stays Canceled for every layer visited after it.
            _phase = TouchPhase.Canceled;
        }
    }
}
