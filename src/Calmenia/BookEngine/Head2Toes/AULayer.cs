using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmenia.BookEngine.Head2Toes {
    /// <summary>
    /// A 2D element which group a Mesh, children layers with affine transformation such as translation, rotation and
    /// scale. A typical scene contains at least one layer with a child Mesh, generally in the form of a AUSprite or a
    /// AUTextField.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("Calmenia/AU Layer")]
    public class AULayer : AUListenableMonoBehaviour<AUTouchListener>, IComparable
    {
        /// <summary>
        /// Number of depth steps that fit into half of the camera's clip range; see UpdateZ.
        /// </summary>
        private const int MAX_LAYER_COUNT = 500;
        private const float MOUSE_MOVE_THRESHOLD = 0.5f;

        // Serialized fields
        [SerializeField]
        private bool _gizmosEnabled = true;

        [SerializeField]
        private bool _disableTouchWhenInvisible = true;

        /// <summary>
        /// When a touch lands inside this layer, lower siblings and ancestors get it as Canceled.
        /// </summary>
        [SerializeField]
        private bool _swallowsTouches;

        /// <summary>
        /// When false, a child's swallow does not stop this layer from handling the touch.
        /// </summary>
        [SerializeField]
        private bool _touchSwallowedByChildren = true;

        /// <summary>
        /// Also blocks touches on this layer itself; see PropagateTouchEvent.
        /// </summary>
        [SerializeField]
        private bool _childrenTouchDisabled;

        /// <summary>
        /// 0 means this layer never tracks a finger.
        /// </summary>
        [SerializeField]
        private int _maxTouches = 1;

        [SerializeField]
        private float _opacity = 1;

        [SerializeField]
        private Anchor _anchor = Anchor.BottomLeft;

        /// With Mesh, size is the size of the bounding box of the geometry
        /// With Shape, size is initally zero and should be set by user.
        [SerializeField]
        private Vector2 _customSize = Vector2.zero;

        [SerializeField]
        private bool _manualZ;

        /// <summary>
        /// When set, a non-root layer finds its local point from the ray instead of from its
        /// parent's point.
        /// </summary>
        [SerializeField]
        private bool _rayCastTouch;


        /// <summary>
        /// Rebuilt from the transform's children in Awake. Order runs back to front.
        /// </summary>
        [SerializeField]
        private List<AULayer> _children = new List<AULayer>();

        /****** Private fields ******/
        static List<AULayer> _rootLayers = new List<AULayer>();

        // Transform is cached because it might be called a lot of times.
        private Transform _transform;
        private MeshFilter _meshFilter;
        /// <summary>
        /// Maps finger id to last local position. The keys are the fingers this layer tracks, at
        /// most _maxTouches of them.
        /// </summary>
        private Dictionary<int, Vector2> _fingersLocalPos = new Dictionary<int, Vector2>();
        private Vector2 _previousMouseScreenPos;

        /// <summary>
        /// Last anchor forwarded to AUSprite; compared in LateUpdate.
        /// </summary>
        private Anchor _previousAnchor = Anchor.BottomLeft;


        /// <summary>
        /// Because some events can be swallowed during the broadcast phase (when a touch begins, moves or ends), they
        /// cannot be directly delivered.
        /// </summary>
        private class AUInternalTouchEvent
        {
            public AUInternalTouchEvent(int fingerId, Ray ray, Vector2 pos, TouchPhase phase)
            {
                _fingerId = fingerId;
                _ray = ray;
                _pos = pos;
                _phase = phase;
            }

            public AUInternalTouchEvent(AUInternalTouchEvent evt)
            {
                _fingerId = evt.fingerId;
                _ray = evt.ray;
                _pos = evt.pos;
                _phase = evt.phase;
            }


            int _fingerId;
            public int fingerId
            {
                get { return _fingerId; }
            }

            Ray _ray;
            public Ray ray
            {
                get { return _ray; }
            }

            Vector2 _pos;
            public Vector2 pos
            {
                get { return _pos; }
            }

            TouchPhase _phase;
            public TouchPhase phase
            {
                get { return _phase; }
            }

            /// <summary>
            /// Swallowing is expressed as Canceled, so layers reached later cannot tell a swallowed
            /// touch from a cancelled one.
            /// </summary>
            public void MakeSwallowed()
            {
                _phase = TouchPhase.Canceled;
            }
        }

        #region Enum

        /// <summary>
        /// Specify the position of layer on which other method operates.
        /// </summary>
        public enum Anchor
        {
            /// <summary>
            /// Center of the layer. 
            /// </summary>
            Center,

            /// <summary>
            /// Bottom left of the layer
            /// </summary>
            BottomLeft,

            /// <summary>
            /// Top left of the layer
            /// </summary>
            TopLeft,

            /// <summary>
            /// Middle of the bottom of the layer
            /// </summary>
            BottomCenter,

            /// <summary>
            /// Middle of the top of the layer
            /// </summary>
            TopCenter,
        }

        #endregion

        //
        // Properties
        //

        #region Transform

        public new Transform transform
        {
            get
            {
                if (_transform)
                {
                    return _transform;
                }
                else
                {
                    return _transform = base.transform;
                }
            }
        }

        /// <summary>
        /// A Mesh layer always has a size where it has been created. This is the size used during vertices computation. It
        /// does not take into account the scale and rotation since they don't need to be recomputed at vertices
        /// computation.
        /// </summary>
        /// <pre>
        /// size.x>= 0 and size.y>= 0.
        /// </pre>
        public Vector2 size
        {
            get
            {
                // In play mode mesh is null when the instanced mesh has no vertices, so size falls
                // back to _customSize.
                if (mesh)
                {
                    var box = mesh.bounds.size;
                    return new Vector2(box.x, box.y);
                }
                return _customSize;
            }
            set
            {
                // A value with a negative component is ignored without a message. While a mesh
                // exists, the stored value is kept but never read.
                if (value.x >= 0 && value.y >= 0)
                {
                    _customSize = value;
                }
            }
        }

        /// <summary>
        /// Local position in the parent layer. Using the anchor, the position is based by default with respect to
        /// the center.
        /// </summary>
        public Vector2 position
        {
            get
            {
                var pos = transform.localPosition;
                return new Vector2(pos.x, pos.y);
            }
            set
            {
                transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
            }
        }
        /// <summary>
        /// The world position of the layer. It could be equivalent to {@code position} if this layer has no parent.
        /// </summary>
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
        /// Gets or sets the screen position of the layer with respect to the center. Since a mobile device screen is
        /// purely 2D and there is invisible depth between camera and screen, it will use the Z-axis of the each layer to
        /// compute the offset and this might cause a bad result when the Z-axis of the layer is decimal. The most
        /// frequent example would be a background image offset at Z = 100 as its dimensions are large.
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
                    var worldPos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y));
                    transform.position = new Vector3(worldPos.x, worldPos.y, transform.position.z);
                }
                else
                {
                    Debug.LogError("Access screenPosition when there is no main camera");
                }
            }
        }

        /// <summary>
        /// The center of layer with respect to parent layer. It takes rotation into account.
        /// </summary>
        /// <pre>
        /// When parent doesn't exist, center equals position.
        /// </pre>
        public Vector2 center
        {
            get
            {
                // Offset from the anchor to the middle of the box in local units, mapped through
                // position, rotation and scale. Example: BottomLeft, size (100, 50), scale 2, no
                // rotation, position (10, 0) gives (10 + 100, 0 + 50) = (110, 50).
                switch (anchor)
                {
                    case Anchor.Center:
                        return position;
                    case Anchor.BottomLeft:
                        return LocalToParent(size / 2);

                    case Anchor.TopLeft:
                        return LocalToParent(new Vector2(size.x / 2, -size.y / 2));
                    case Anchor.BottomCenter:
                        return LocalToParent(new Vector2(0, size.y / 2));
                    case Anchor.TopCenter:
                        return LocalToParent(new Vector2(0, -size.y / 2));
                }
                return position;
            }
            set
            {
                // The center moves one to one with position, so shifting position by the
                // difference puts the center on value.
                position += (value - center);
            }
        }

        /// <summary>
        /// The world center of the layer. It takes rotation into account. It could be equivalent to {@code worldPosition} if
        /// the layer has no parent.
        /// </summary>
        public Vector2 worldCenter
        {
            get
            {
                // Same offsets as center, mapped through the full world transform.
                switch (anchor)
                {
                    case Anchor.Center:
                        return LocalToWorld(Vector2.zero);
                    case Anchor.BottomLeft:
                        return LocalToWorld(size / 2);

                    case Anchor.TopLeft:
                        return LocalToWorld(new Vector2(size.x / 2, -size.y / 2));
                    case Anchor.BottomCenter:
                        return LocalToWorld(new Vector2(0, size.y / 2));
                    case Anchor.TopCenter:
                        return LocalToWorld(new Vector2(0, -size.y / 2));
                }
                return LocalToWorld(Vector3.zero);
            }
            set
            {
                worldPosition += (value - worldCenter);
            }
        }
        /// <summary>
        /// Gets or sets the screen position of the layer with respect to the center. Since a mobile device screen is
        /// purely 2D and there is invisible depth between camera and screen, it will use the Z-axis of the each layer to
        /// compute the offset and this might cause a bad result when the Z-axis of the layer is decimal. The most
        /// frequent example would be a background image offset at Z = 100 as its dimensions are large.
        /// </summary>
        public Vector2 screenCenter
        {
            get
            {
                if (Camera.main)
                {
                    var screenPos = Camera.main.WorldToScreenPoint(new Vector3(worldCenter.x, worldCenter.y));
                    return new Vector2(screenPos.x, screenPos.y);
                }
                Debug.LogError("Access screenCenter when there is no main camera");
                return Vector2.zero;
            }
            set
            {
                if (Camera.main)
                {
                    var worldPos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y));
                    worldCenter = new Vector2(worldPos.x, worldPos.y);
                }
                else
                {
                    Debug.LogError("Access screenCenter when there is no main camera");
                }
            }
        }
        /// <summary>
        /// Local rotation in degrees CCW with respect to parent. Positive values rotate the layer counter-clockwise.
        /// </summary>
        public float rotation
        {
            get
            {
                return transform.localEulerAngles.z;
            }
            set
            {
                // Setting rotation clears any x and y rotation.
                transform.localEulerAngles = new Vector3(0, 0, value);
            }
        }

        /// <summary>
        /// World rotation in degrees CCW. Positive values rotate the layer counter-clockwise.
        /// </summary>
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
        /// Gets or Sets the rotation of the layer in degrees CCW. Positive values rotate the layer counter-clockwise.
        /// </summary>
        public float screenRotation
        {
            get
            {
                if (Camera.main)
                {
                    // Example: a world rotation of 30 degrees under a camera rolled 10 degrees
                    // gives 20.
                    return worldRotation - Camera.main.transform.eulerAngles.z;
                }
                Debug.LogError("Access screenRotation when there is no main camera");
                return 0;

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
        /// Local scale. Value of 1 means 100% size, 2 means 200% size and 0.5 means 50% size. Negative values can be
        /// used too.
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

        public AULayer root
        {
            get
            {
                var layer = this;
                // Stops at the first ancestor without an AULayer, so a layer under a plain
                // GameObject is its own root.
                while (layer.parent)
                {
                    layer = layer.parent;
                }
                return layer;
            }
        }

        /// <summary>
        /// Get or set the parent. Set the parent to null will let the layer become the top layer of the hierarchy.
        /// This is equivalent to {@code AddChild} and {@code RemoveChild}. 
        /// </summary>
        public AULayer parent
        {
            get
            {
                var p = transform.parent;
                // A transform parent without an AULayer counts as no parent.
                if (p)
                {
                    return p.GetComponent<AULayer>();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // A non-null value goes through AddChildAt and is appended last. Null detaches the
                // layer and registers it as a root; the mesh alpha is then refreshed in both
                // cases.
                if (value)
                {
                    value.AddChildAt(this, value.childCount);
                }
                else
                {
                    var previousP = parent;
                    if (previousP)
                    {
                        previousP._children.Remove(this);
                    }

                    // The transform keeps its world position when unparented, so the layer stays
                    // where it was.
                    transform.parent = null;
                    AddToRootLayers();
                }
                UpdateMeshOpacity(worldOpacity);
            }
        }

        /// <summary>
        /// Specifies the local opacity of this layer, and it it thus inherited by its children. To compute the actual
        /// opacity, one should multiply this opacity by the opacity of the parent, recursively.
        /// </summary>
        public float opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                // Touches are cancelled only when crossing from visible to zero, checked before
                // clamping. For example, 0.5 to -0.2 cancels and stores 0, while 0 to 0 does
                // nothing. This layer's own fingers are cancelled too.
                if (_disableTouchWhenInvisible)
                {
                    if (this._opacity > 0 && value <= 0)
                    {
                        CancelChildrenTouches();
                    }
                }
                this._opacity = Mathf.Clamp01(value);

                UpdateMeshOpacity(worldOpacity);
            }
        }

        /// <summary>
        /// Get the product of the opacities of layers in the hierarchy above this layer.
        /// </summary>
        public float worldOpacity
        {
            get
            {
                // Example: a parent at 0.5 and a child at 0.4 give 0.2.
                var p = parent;
                if (p)
                {
                    return p.worldOpacity * this._opacity;
                }
                else
                {
                    return this._opacity;
                }
            }
        }
        #endregion

        #region Touch
        /// <summary>
        /// The number of fingers on the layer.
        /// </summary>
        public int touchesCount
        {
            get { return _fingersLocalPos.Count; }
        }

        public bool swallowsTouches
        {
            get { return _swallowsTouches; }
            set { _swallowsTouches = value; }
        }

        /// <summary>
        /// Disable next propagation for a given event. For instance, a background will prevent the user from touching a
        /// button under it.
        /// </summary>
        public bool childrenTouchDisabled
        {
            get { return _childrenTouchDisabled; }
            set
            {
                // Cancels only on the change from false to true.
                if (!_childrenTouchDisabled && value)
                {
                    CancelChildrenTouches();
                }
                _childrenTouchDisabled = value;
            }
        }

        /// <summary>
        /// Disable touch when the layer is not visible ({@code worldOpacity = 0}).
        /// </summary>
        public bool disableTouchWhenInvisible
        {
            get { return _disableTouchWhenInvisible; }
            set
            {
                // Cancels when the rule is switched on while this layer is already fully
                // transparent.
                if (opacity == 0 && !_disableTouchWhenInvisible && value)
                {
                    CancelChildrenTouches();
                }
                _disableTouchWhenInvisible = value;
            }
        }

        /// <summary>
        /// If one children swallows the touch event, the event will still be propagated to this layer.
        /// </summary>
        public bool touchSwallowedByChildren
        {
            get { return _touchSwallowedByChildren; }
            set { _touchSwallowedByChildren = value; }
        }

        /// <summary>
        /// Maximum of touches allowed on this layer.
        /// By default, the max touches is 1.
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
        #endregion

        #region Anchor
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
                // Keeps the box in place. The center is measured with the old anchor, then
                // restored under the new anchor, which moves position.
                var c = center;
                var p = position;
                _anchor = value;
                this.center = c;

                // The old origin expressed in the layer's new local space. Children are shifted by
                // it so they keep their place in the parent. Example: size (100, 50), no rotation
                // or scale, position (0, 0), going from BottomLeft to Center: position becomes
                // (50, 25), the old origin maps to (-50, -25), and a child at (10, 10) moves to
                // (-40, -15).
                var affectedPos = this.ParentToLocal(p);
                var difference = Vector2.zero - affectedPos;

                foreach (var layer in _children)
                {
                    layer.position -= difference;
                }
            }
        }
        #endregion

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

        public bool rayCastTouch
        {
            get
            {
                return _rayCastTouch;
            }
            set
            {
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

        //
        // Lifecycle
        //

        /// <summary>
        /// There is no condition when this method is called. The layer should be ready to move, scale and rotate.
        /// </summary>
        void Awake()
        {
            // Rebuilds the list from the transform's direct children, so scene hierarchy order
            // decides sibling order and depth, not the serialized list. Children without an
            // AULayer are ignored.
            _children.Clear();
            foreach (Transform t in transform)
            {
                var child = t.GetComponent<AULayer>();
                if (child)
                {
                    _children.Add(child);
                }
            }

            // Add to roots layers if this layer does not have an another layer as parent.
            if (!transform.parent || !transform.parent.GetComponent<AULayer>())
            {
                AddToRootLayers();
            }
        }

        /// <summary>
        /// Called the first once on the first available occasion and only once.
        /// It is used to select the root layer among the root layers and not in the Awake because we need all root
        /// layers to be registered in Awake.
        /// </summary>
        void Start()
        {
            // Only the root lays out depth and pushes alpha. A root's opacity equals its world
            // opacity, so the whole tree gets the right alpha.
            if (this == root)
            {
                UpdateZ();
                UpdateMeshOpacity(opacity);
            }
        }

        /// <summary>
        /// Calculate touches if the game is playing and this layer is the root layer.
        /// </summary>
		void Update()
		{
            // Picks the last active root layer in the list. Only that one runs detection, so
            // touches are dispatched once per frame rather than once per root. Nothing is detected
            // outside play mode or while a scene transition plays.
            AULayer rootLayer = null;
            for (int i = 0; i < _rootLayers.Count; i++)
            {
                if (_rootLayers[i].gameObject.activeSelf)
                {
                    rootLayer = _rootLayers[i];
                }
            }
            
			if (Application.isPlaying && _rootLayers.Count > 0 &&
                this == rootLayer && !AUScene.isPlayingTransition)
			{
				DetectTouch();
			}
		}

		void LateUpdate()
        {
            // An anchor change is forwarded to the sprite once. OnVerticesUpdate resets the
            // marker, so a change already handled there is not sent again.
            if (_anchor != _previousAnchor)
            {            
                var sprite = GetComponent<AUSprite>();
                if (sprite)
                {
                    sprite.OnAnchorChanged();
                }
                _previousAnchor = _anchor;
            }

            // Only the first active root layer sorts, so the static list is sorted once per frame
            // however many roots exist.
            if (_rootLayers.Count > 0 && this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy))
            {
                // Ordered by descending world z, roots of equal z kept in place, so the list runs
                // from the largest to the smallest z. The dispatch loop walks it from the end and so
                // reaches the smallest z first, which UpdateZ gives to layers laid out last.
                _rootLayers = _rootLayers.OrderByDescending(layer => layer.transform.position.z).ToList();
            }
        }

        void OnDisable()
        {
            // Turning the component off is undone at once. Only deactivating the GameObject stops
            // its updates.
            this.enabled = true;
        }

        /// <summary>
        /// Called when the AULayer is about to be destroyed.
        /// We detach it from its parent and from the root layers.
        /// </summary>
        void OnDestroy()
        {
            // The parent setter registers the layer as a root, so removal from the roots must come
            // after it.
            this.parent = null;
            RemoveFromRootLayers();
        }
        

        #region Z-sorting
        /// <summary>
        /// Needs Camera.main. It is called on the root so the whole tree is laid out in one pass.
        /// </summary>
        void UpdateZ()
        {
            var z = Camera.main.transform.position.z;

            var nearPlanePos = z + Camera.main.nearClipPlane;
            var farPlanePos = z + Camera.main.farClipPlane;

            // Half of the clip range is split into MAX_LAYER_COUNT steps. The step is negative, so
            // each one moves toward the near plane. Example: a camera at z = -10 with near 0 and
            // far 1000 puts the near plane at -10 and the far plane at 990, giving an increment of
            // -1000 / 2 / 500 = -1.
            var increment = -(farPlanePos - nearPlanePos) / 2 / MAX_LAYER_COUNT;
            // The root starts at the far plane, so every layer reached later in the walk sits
            // nearer the camera and draws over the earlier ones.
            var initialDepth = farPlanePos;
            RecursivelyUpdateZ(initialDepth, increment);
        }

        /// <summary>
        /// Update Z-component in the affine matrix.
        /// </summary>
        /// <returns>The new Z displacement in the parent</returns>
        float RecursivelyUpdateZ(float currentZ, float increment)
        {
            // Lays out depth in pre-order. The layer takes currentZ as its local z and its first
            // child takes one increment. Each next sibling starts after all the depth used by the
            // previous sibling's subtree. The return value is where the next sibling of this layer
            // starts, in the parent's space.
            if (_manualZ)
            {
                // A manual-Z layer keeps its own z but still lays out its children starting from
                // one increment. It returns currentZ unchanged, so its subtree uses no slot in the
                // parent's sequence and the next sibling gets the same value.
                var childZ = increment;
                foreach (var child in _children)
                {
                    childZ = child.RecursivelyUpdateZ(childZ, increment);
                }
                return currentZ;
            }

            var localPos = transform.localPosition;
            transform.localPosition = new Vector3(localPos.x, localPos.y, currentZ);
            // z collects the depth used below this layer. Example with increment -1: a child with
            // one leaf child sits at -1, the leaf sits at -1 inside it, and that child returns -1
            // + -2 = -3, so the next sibling sits at -3.
            var z = increment;
            foreach (var child in _children)
            {
                z = child.RecursivelyUpdateZ(z, increment);
            }
            return currentZ + z;
        }
        #endregion


        /// <summary>
        /// Register a root layer. The first layer is always on the screen and independant of other layers. For
        /// example, during a scene transition, a layer of the first scene and a layer of the second scene can be
        /// independant. Root layers are used in the dispatching algorithm.
        /// </summary>
        void AddToRootLayers()
        {
            if (_rootLayers.Contains(this))
            {
                return;
            }
            _rootLayers.Add(this);
        }

        /// <summary>
        /// Unregister a root layer.
        /// </summary>
        void RemoveFromRootLayers()
        {
            _rootLayers.Remove(this);
        }

        //
        // Touch
        //

        #region Touch Internal
        /// <summary>
        /// Broadcast the touch event to the root layers.
        /// </summary>
        void StartTouchEvent(AUInternalTouchEvent evt)
        {
            // Works on a copy because handlers may reparent or destroy layers during dispatch. The
            // same evt object reaches every root, so a swallow by one root arrives as Canceled at
            // the roots visited after it.
            var rootLayers = new List<AULayer>(_rootLayers);
            for (int i = rootLayers.Count - 1; i >= 0; i--)
            {
                var layer = rootLayers[i];
                layer.PropagateTouchEvent(evt);
            }
        }


        /// <summary>
        /// The incoming evt is shared with this layer's parent and its lower siblings. If this
        /// layer swallows, or a child does and that is allowed to count, evt is switched to
        /// Canceled and they see the touch as cancelled.
        /// </summary>
        void PropagateTouchEvent(AUInternalTouchEvent evt)
        {
            // Returns before this layer's own processing, so the layer and its whole subtree
            // receive nothing and nothing is swallowed here.
            if (_childrenTouchDisabled)
            {
                return;
            }
            // Only the local opacity is tested. A layer hidden by an ancestor is skipped only
            // through that ancestor's own check, which stops the whole subtree.
            if (_disableTouchWhenInvisible && opacity == 0)
            {
                return;
            }

            Vector2 localPos;
            // Root layers have no parent space to convert from, and the pos they receive is zero,
            // so they take their point from the ray. Other layers map the parent-space point
            // through the 2D matrix, which ignores z.
            if (_rayCastTouch || parent == null)
            {
                localPos = FindIntersectionPos(evt.ray);
            }
            else
            {
                localPos = ParentToLocal(evt.pos);
            }

            // Children get their own copy in this layer's space. Their swallows mark this copy,
            // not evt.
            var touchEvt = new AUInternalTouchEvent(evt.fingerId, evt.ray, localPos, evt.phase);

            // Walks a copy from the last child down. Later children were laid out nearer the
            // camera, so they get the first chance to swallow.
            var children = new List<AULayer>(_children);
            for (int i = children.Count - 1; i >= 0; i--)
            {
                var child = children[i];
                child.PropagateTouchEvent(touchEvt);
            }

            // When children are not allowed to swallow for this layer, a child's swallow is undone
            // for this layer alone by rebuilding the event with the original phase. The swallow
            // then goes no further up unless this layer swallows too.
            if (!_touchSwallowedByChildren && touchEvt.phase != evt.phase)
            {
                if (touchEvt.phase == TouchPhase.Canceled)
                {
                    touchEvt = new AUInternalTouchEvent(evt.fingerId, evt.ray, localPos, evt.phase);
                }
            }

            ProcessTouchEvent(touchEvt);

            // Swallowing is detected as a change to Canceled, so a touch that arrives already
            // Canceled can never be seen as swallowed.
            if (touchEvt.phase != evt.phase)
            {
                if (touchEvt.phase == TouchPhase.Canceled)
                {
                    evt.MakeSwallowed();
                }
            }

        }


        /// <summary>
        /// Transform the global event into local event and process the local event. 
        /// </summary>
        void ProcessTouchEvent(AUInternalTouchEvent evt)
        {
            // Per-layer handling keyed by finger id, with evt.pos in this layer's local space.
            // Swallowing here only changes evt's phase; this layer's listeners are still called in
            // the same pass.
            if (evt.phase == TouchPhase.Began)
            {
                if (ContainsLocalPoint(evt.pos))
                {
                    // A swallowing layer takes the touch even when it already tracks maxTouches
                    // fingers, and even when maxTouches is 0.
                    if (_swallowsTouches)
                    {
                        evt.MakeSwallowed();
                    }

                    // Fingers past maxTouches are neither tracked nor reported to listeners.
                    if (_fingersLocalPos.Count < _maxTouches)
                    {
                        _fingersLocalPos[evt.fingerId] = evt.pos;

                        // Every listener is called even after one returns true. A true result only
                        // swallows the touch.
                        foreach (var l in listeners)
                        {
                            var touchEvt = new AUTouchEvent(evt.fingerId, evt.pos);
                            if (l.OnLayerTouchBegan(this, touchEvt))
                            {
                                evt.MakeSwallowed();
                            }

                        }
                    }
                }
                else
                {
                    // A Began outside the bounds drops any entry left under this finger id, so a
                    // reused id does not carry an old position.
                    _fingersLocalPos.Remove(evt.fingerId);
                }
            }
            else if (evt.phase == TouchPhase.Moved || evt.phase == TouchPhase.Stationary)
            {
                // Swallowing depends only on where the finger is now. Listener calls depend only
                // on whether the finger began inside, so a tracked finger keeps reporting moves
                // after leaving the bounds.
                if (ContainsLocalPoint(evt.pos) && _swallowsTouches)
                {
                    evt.MakeSwallowed();
                }

                if (_fingersLocalPos.ContainsKey(evt.fingerId))
                {
                    _fingersLocalPos[evt.fingerId] = evt.pos;
                    foreach (var l in listeners)
                    {
                        var touchEvt = new AUTouchEvent(evt.fingerId, evt.pos);
                        if (l.OnLayerTouchMoved(this, touchEvt))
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
                    // The finger is removed before listeners run, so touchesCount inside
                    // OnLayerTouchEnded already excludes it.
                    _fingersLocalPos.Remove(evt.fingerId);
                    foreach (var l in listeners)
                    {
                        if (l is AUTouchListener)
                        {

                            var touchEvt = new AUTouchEvent(evt.fingerId, evt.pos);
                            if (((AUTouchListener)l).OnLayerTouchEnded(this, touchEvt))
                            {
                                evt.MakeSwallowed();
                            }

                        }
                    }
                }
            }
            else if (evt.phase == TouchPhase.Canceled)
            {
                // Also reached by touches swallowed above this layer, since swallowing turns them
                // into Canceled. Cancels are never swallowed.
                if (_fingersLocalPos.ContainsKey(evt.fingerId))
                {
                    _fingersLocalPos.Remove(evt.fingerId);
                    foreach (var l in listeners)
                    {
                        if (l is AUTouchListener)
                        {
                            var touchEvt = new AUTouchEvent(evt.fingerId, evt.pos);
                            ((AUTouchListener)l).OnLayerTouchCanceled(this, touchEvt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the deepest layers first, then this layer's own fingers. Listeners receive the
        /// last known local position.
        /// </summary>
        void CancelChildrenTouches()
        {
            var children = new List<AULayer>(_children);
            for (int i = children.Count - 1; i >= 0; i--)
            {
                var child = children[i];
                child.CancelChildrenTouches();
            }

            // Keys are copied first because the dictionary cannot be changed while it is being
            // enumerated.
            var fingerPosList = new List<int>();
            foreach (var kvp in _fingersLocalPos)
            {
                fingerPosList.Add(kvp.Key);
            }

            foreach (var fingerPos in fingerPosList)
            {
                var finger = fingerPos;
                var pos = _fingersLocalPos[finger];
                _fingersLocalPos.Remove(finger);
                foreach (var l in listeners)
                {
                    if (l is AUTouchListener)
                    {
                        var touchEvt = new AUTouchEvent(finger, pos);
                        ((AUTouchListener)l).OnLayerTouchCanceled(this, touchEvt);
                    }
                }
            }

        }

        /// <summary>
        /// Find the local position where the ray hits the plane of the layer.
        /// <param name="ray">The projected ray starting from the the z camera position to infinity.</param>
        /// </summary>
        Vector2 FindIntersectionPos(Ray ray)
        {
            // Hits the layer's world plane, projects the hit onto its right and up axes, then
            // divides by the world scale to get local units. Example: a hit 30 units along right
            // with lossyScale.x 2 gives local x 15.
            var p = transform.position;
            var plane = new Plane(transform.forward, p);
            float distToPlane;
            if (plane.Raycast(ray, out distToPlane))
            {
                var worldPos = ray.GetPoint(distToPlane);
                var diff = (worldPos - p);
                var localPos = new Vector2(Vector3.Dot(diff, transform.right),
                    Vector3.Dot(diff, transform.up));
                return new Vector2(localPos.x / transform.lossyScale.x,
                    localPos.y / transform.lossyScale.y);
            }

            // The ray misses when it is parallel to the plane or the plane lies behind the ray
            // origin. This far-off point fails the hit test of any layer smaller than 1E6 units.
            return new Vector2(1E6f, 1E6f);
        }

        void DetectTouch()
        {
            DetectTouchMobile();
        }

        /// <summary>
        /// For testing purpose on PC
        /// </summary>
        void DetectTouchMouse()
        {
            if (!Camera.main)
            {
                return;
            }
            var screenRay = Camera.main.ScreenPointToRay(Input.mousePosition);

            var fingerId = 0;
            if (Input.GetMouseButtonDown(0))
            {
                var evt = new AUInternalTouchEvent(fingerId, screenRay, Vector2.zero, TouchPhase.Began);
                StartTouchEvent(evt);

                _previousMouseScreenPos = Input.mousePosition;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                var evt = new AUInternalTouchEvent(fingerId, screenRay, Vector2.zero, TouchPhase.Ended);
                StartTouchEvent(evt);
                _previousMouseScreenPos = Input.mousePosition;
            }
            else if (Input.GetMouseButton(0))
            {
                if (Vector2.Distance(Input.mousePosition, _previousMouseScreenPos) > MOUSE_MOVE_THRESHOLD)
                {
                    var evt = new AUInternalTouchEvent(fingerId, screenRay, Vector2.zero, TouchPhase.Moved);
                    StartTouchEvent(evt);
                    _previousMouseScreenPos = Input.mousePosition;
                }
            }
        }

        /// <summary>
        /// One dispatch per touch, in Input.touches order, so later fingers see the state left by
        /// earlier ones in the same frame. pos is zero because root layers read the ray instead.
        /// </summary>
        void DetectTouchMobile()
        {
            if (!Camera.main)
            {
                Debug.LogWarning("Touch was not handled because there is no main camera.");
                return;
            }
            foreach (var touch in Input.touches)
            {
                var screenRay = Camera.main.ScreenPointToRay(touch.position);
                var evt = new AUInternalTouchEvent(touch.fingerId, screenRay, Vector2.zero, touch.phase);
                StartTouchEvent(evt);
            }
        }

        /// <summary>
        /// Intersect the ray with the plane of constant z at the position of this layer.
        /// </summary>
        Vector2 GetWorldPosOnRay(Ray ray)
        {
            var z = transform.position.z;
            var t = (z - ray.origin.z) / ray.direction.z;
            return new Vector2(ray.origin.x + ray.direction.x * t, ray.origin.y + ray.direction.y * t);
        }
        #endregion


        #region Mesh
        /// <summary>
        /// Get the layer Mesh if this layer has a MeshFilter. 
        /// </summary>
        /// <pre>
        /// If we are in the editor, the returned mesh is only changed after running once so that the original mesh does
        /// not get changed. If we are in the game, the mesh is independent.
        /// </pre>
        public Mesh mesh
        {
            get
            {
                // In play mode MeshFilter.mesh gives this object its own copy, so color edits do
                // not reach the shared asset. In the editor the shared mesh is returned. A mesh
                // with no vertices counts as none.
                if (meshFilter)
                {
                    if (!Application.isPlaying)
                    {
                        return meshFilter.sharedMesh;
                    }
                    else
                    {
                        if (meshFilter.mesh.vertices.Length > 0)
                        {
                            return meshFilter.mesh;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Used to describe the affine matrix in vector form.
        /// </summary>
        Matrix4x4 matrix
        {
            get
            {
                // Built from local x, y, z-rotation and scale with z dropped, so parent and local
                // conversions stay 2D and ignore the depth written by RecursivelyUpdateZ.
                var rScale = scale;
                var rPosition = position;
                var scaleVector = new Vector3(rScale.x, rScale.y, 1);
                var posVector = new Vector3(rPosition.x, rPosition.y, 0);
                var rotQuaternion = Quaternion.Euler(new Vector3(0, 0, rotation));
                return Matrix4x4.TRS(posVector, rotQuaternion, scaleVector);
            }
        }

        /// <summary>
        /// Microoptimization of the code using getters (allocation is only needed when it is not assigned).
        /// </summary>
        MeshFilter meshFilter
        {
            get
            {
                if (_meshFilter)
                {
                    return _meshFilter;
                }
                else
                {
                    return _meshFilter = GetComponent<MeshFilter>();
                }
            }
        }
        #endregion

        //
        // Methods
        //

        #region Conversion
        /// <summary>
        /// Transform a point in the local layer space to the world space.
        /// </summary>
        public Vector2 LocalToWorld(Vector2 point)
        {
            var transformedPoint = transform.TransformPoint(new Vector3(point.x, point.y, 0));
            return new Vector2(transformedPoint.x, transformedPoint.y);
        }

        /// <summary>
        /// Transform a point in the world space to the local layer space.
        /// </summary>
        public Vector2 WorldToLocal(Vector2 point)
        {
            var transformedPoint = transform.InverseTransformPoint(new Vector3(point.x, point.y, 0));
            return new Vector2(transformedPoint.x, transformedPoint.y);
        }

        /// <summary>
        /// Transform a point in the local layer space to the parent space.
        /// </summary>
        public Vector2 LocalToParent(Vector2 point)
        {
            var transformedPoint = matrix.MultiplyPoint(new Vector3(point.x, point.y, 0));
            return new Vector2(transformedPoint.x, transformedPoint.y);
        }

        /// <summary>
        /// Transform a point in the parent space to the local layer space.
        /// </summary>
        public Vector2 ParentToLocal(Vector2 point)
        {
            // The inverse does not exist for a zero scale, which is why the Contains methods check
            // scale first.
            var transformedPoint = matrix.inverse.MultiplyPoint(new Vector3(point.x, point.y, 0));
            return new Vector2(transformedPoint.x, transformedPoint.y);
        }

        /// <summary>
        /// Transform a point in the local space to the screen space. It reverses Camera.
        /// </summary>
        public Vector2 LocalToScreen(Vector2 point)
        {
            if (Camera.main)
            {
                var worldPosV2 = LocalToWorld(point);
                var worldPosV3 = new Vector3(worldPosV2.x, worldPosV2.y, 0);
                var screenPos = Camera.main.WorldToScreenPoint(worldPosV3);
                return new Vector2(screenPos.x, screenPos.y);
            }
            Debug.LogError("Calling LocalToScreen when there is no main camera");
            return Vector2.zero;
        }

        /// <summary>
        /// Transform a point in the screen space to the local space. It reverses Camera.
        /// </summary>
        public Vector2 ScreenToLocal(Vector2 point)
        {
            if (Camera.main)
            {
                var worldPos = Camera.main.ScreenToWorldPoint(new Vector3(point.x, point.y, 0));
                var worldPosV2 = new Vector2(worldPos.x, worldPos.y);
                return WorldToLocal(worldPosV2);
            }
            Debug.LogError("Calling ScreenToLocal when there is no main camera");
            return Vector2.zero;
        }

        #endregion

        #region Response
        /// <summary>
        /// Returns whether this layer is hit when a position with respect to the parent layer is touched depending on its anchor.
        /// <param name="point">The position to check relative to the parent layer.</param>
        /// <returns>Whether the specific global point is hit</returns>
        /// </summary>
        public bool ContainsPoint(Vector2 point)
        {
            // A zero scale makes the matrix singular, so the layer is treated as unhittable before
            // any inversion.
            if (scale.x == 0 || scale.y == 0)
            {
                return false;
            }
            var p = ParentToLocal(point);
            return ContainsLocalPoint(p);
        }

        /// <summary>
        /// Returns whether this layer is hit when the world touch point with respect to the world space touched using its anchor knowledge.
        /// <param name="point">The position to check relative to the world space.</param>
        /// <returns>Whether the specific global point is hit</returns>
        /// </summary>
        public bool ContainsWorldPoint(Vector2 point)
        {
            if (scale.x == 0 || scale.y == 0)
            {
                return false;
            }
            var p = WorldToLocal(point);
            return ContainsLocalPoint(p);
        }

        /// <summary>
        /// Returns whether this layer is hit when the screen position touched with respect to the center of the camera and the layer anchor.
        /// <param name="point">The position to check relative to the screen.</param>
        /// <returns>Whether the specific global point is hit</returns>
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
            var p = ScreenToLocal(point);
            return ContainsLocalPoint(p);
        }

        /// <summary>
        /// Returns whether this layer is hit when all a point with respect to the local layer is touched using its anchor knowledge. The point should be given in the local space - the space with itself as origin.
        /// <param name="point">The position to check relative to the local space.</param>
        /// <returns>Whether the specific global point is hit</returns>
        /// </summary>
        public bool ContainsLocalPoint(Vector2 point)
        {
            var rSize = size;
            switch (anchor)
            {
                case Anchor.Center:
                    if (point.x >= -rSize.x / 2 && point.x <= rSize.x / 2 && point.y >= -rSize.y / 2 &&
                        point.y <= rSize.y / 2)
                    {
                        return true;
                    }
                    break;
                case Anchor.BottomLeft:
                    if (point.x >= 0 && point.x <= rSize.x && point.y >= 0 && point.y <= rSize.y)
                    {
                        return true;
                    }
                    break;

                case Anchor.TopLeft:
                    if (point.x >= 0 && point.x <= rSize.x && point.y <= 0 && point.y >= -rSize.y)
                    {
                        return true;
                    }
                    break;
                case Anchor.BottomCenter:
                    if (point.x >= -rSize.x / 2 && point.x <= rSize.x / 2 && point.y >= 0 && point.y <= rSize.y)
                    {
                        return true;
                    }
                    break;
                case Anchor.TopCenter:
                    if (point.x >= -rSize.x / 2 && point.x <= rSize.x / 2 && point.y <= 0 && point.y >= -rSize.y)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }
        #endregion

        #region Children
        /// <summary>
        /// Add a new children to this layer and set the zOrder of the layer.
        /// </summary>
        /// <pre>
        /// index between 0 and {@code childCount} where 0 means in first position and {@code childCount} last.
        /// </pre>
        public void AddChildAt(AULayer layer, int index)
        {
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

            if (_children.Contains(layer))
            {
                return;
            }

            // Detaching first removes the layer from its old parent's list. It also registers the
            // layer as a root, which is undone below once the transform is reparented.
            layer.parent = null;
            _children.Insert(index, layer);
            // The transform keeps its world position. UpdateZ then overwrites the local z.
            layer.transform.parent = transform;
            layer.RemoveFromRootLayers();
            // Depth is laid out again from the top so the new child and every later sibling get
            // fresh z slots.
            this.root.UpdateZ();
            // The alpha is this layer's world opacity times the child's own opacity.
            layer.UpdateMeshOpacity(worldOpacity * layer.opacity);
        }

        /// <summary>
        /// Detach all the children.
        /// </summary>
        public void RemoveAllChildren()
        {
            // Walks backward because clearing parent removes the entry from _children. Destroyed
            // entries, and ones whose transform now sits under another layer, are only dropped
            // from the list.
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

        /// <summary>
        /// Get the a child with the given index. The first layer has the index 0 and the last the index {@code
        /// childCount} - 1.
        /// </summary>
        /// <param name="index">The index of the children.</param>
        /// <returns>The children at the specified index or null if the index is out of range.</returns>
        public AULayer GetChild(int index)
        {
            if (index >= 0 && index < _children.Count)
            {
                return _children[index];
            }
            Debug.LogError("Try to get a child with an out-of-range index");
            return null;
        }
        #endregion

        public void OnVerticesUpdate()
        {
            // Marks the current anchor as handled so LateUpdate does not forward it to the sprite.
            _previousAnchor = _anchor;
        }

        public static string[] rootLayerNames
        {
            get
            {
                // Order follows the last LateUpdate sort, largest z first.
                var names = new string[_rootLayers.Count];
                for (var i = 0; i < _rootLayers.Count; i++)
                {
                    names[i] = _rootLayers[i].name;
                }
                return names;
            }
        }

        /// <summary>
        /// Cancels all Touches
        /// </summary>
        public static void CancelAllTouches()
        {
            // Works on a copy since listeners may change the roots.
            var rootLayers = new List<AULayer>(_rootLayers);
            for (int i = rootLayers.Count - 1; i >= 0; i--)
            {
                var rootLayer = rootLayers[i];
                rootLayer.CancelChildrenTouches();
            }
        }

        #region Color

        /// <summary>
        /// Set the alpha of the mesh colors, and recursively of the children's meshes multiplied by their opacity.
        /// </summary>
        void UpdateMeshOpacity(float alpha)
        {
            // alpha is already the world opacity, and each child gets alpha times its own opacity.
            // Only alpha is written; RGB is kept.
            if (mesh)
            {
                var colors = mesh.colors;
                for (int i = 0; i < colors.Length; i++)
                {
                    var color = colors[i];
                    color.a = alpha;
                    colors[i] = color;
                }
                mesh.colors = colors;
            }
            foreach (var layer in _children)
            {
                if (layer)
                {
                    layer.UpdateMeshOpacity(alpha * layer.opacity);
                }
            }
        }

        /// <summary>
        /// Updates the color of the child mesh's to change the color of the mesh.
        /// </summary>
        public void UpdateMeshColor(Color new_color)
        {
            // Overwrites the whole color, alpha included, so the opacity-derived alpha is replaced
            // by new_color.a until opacity is next set.
            if(mesh){
                var colors = mesh.colors;
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = new_color;
                }
                mesh.colors = colors;
            }
            foreach (var layer in _children)
            {
                if (layer)
                {
                    layer.UpdateMeshColor(new_color);
                }
            }
        }

        #endregion

        #region IComparable

        public int CompareTo(object o)
        {
            // Orders by world z, ascending. o must be a non-null AULayer; anything else throws.
            var layer = (AULayer)o;
            if (transform.position.z > layer.transform.position.z)
            {
                return 1;
            }
            else if (transform.position.z < layer.transform.position.z)
            {
                return -1;
            }
            return 0;
        }
        #endregion

    }
}
