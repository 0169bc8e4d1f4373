/*
 * Builds a 2D layer tree on top of Unity transforms: each layer keeps a serialized list of child
 * layers, and layers without an AULayer parent are collected in a static root list. Each frame the
 * first active root reads the touches, converts them to world positions and sends each event
 * through every root from last to first, visiting children (last first) before their parent. A
 * layer or listener that swallows an event turns it into Canceled for every layer reached after
 * it. Roots are re-sorted by descending z in LateUpdate, and UpdateZ gives each layer in the tree
 * a z value. Opacity multiplies down the tree and is written into the alpha of the mesh vertex
 * colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
	[AddComponentMenu("Calmenia/AU Layer")]
	[ExecuteInEditMode]
	public class AULayer : AUListenableMonoBehaviour<AUTouchListener>, IComparable {
		#region Serialzed Variables

		[SerializeField]
		private bool _gizmosEnabled = true;

		/// <summary>
		/// When true and this layer's own opacity is 0, the layer and its whole subtree are skipped
		/// during touch propagation, and dropping the opacity to 0 cancels their tracked touches.
		/// </summary>
		[SerializeField]
		private bool _disableTouchWhenInvisible = true;

		/// <summary>
		/// Number of fingers this layer tracks at once. A Began beyond the limit is not recorded or
		/// reported, though it can still be swallowed. With 0, listeners never receive touches.
		/// </summary>
		[SerializeField]
		private int _maxTouches = 1;

		/// <summary>
		/// The layer's own opacity, kept in 0..1 by the setter; the effective alpha is the product
		/// along the parent chain.
		/// </summary>
		[SerializeField]
		private float _opacity = 1;

		/// <summary>
		/// Where the layer's local origin sits on its rectangle; center, hit testing and the child
		/// shift in the anchor setter all depend on it.
		/// </summary>
		[SerializeField]
		private Anchor _anchor = Anchor.BottomLeft;

		/// <summary>
		/// Used as the size only when there is no mesh with vertices.
		/// </summary>
		[SerializeField]
		private Vector2 _customSize = Vector2.zero;

		/*
		A layer with _swallowsTouches set to true swallows touches,
		a.k.a. it has swallowing behavior (mainly used for popups & hud).
		*/
		[SerializeField]
		private bool _swallowsTouches;

		/// <summary>
		/// When true, propagation stops here: the layer still handles the event, but its children
		/// never see it.
		/// </summary>
		[SerializeField]
		private bool _childrenTouchDisabled;

		/// <summary>
		/// When true, RecursivelyUpdateZ leaves this layer's z alone and numbers its children
		/// starting from it.
		/// </summary>
		[SerializeField]
		private bool _manualZ;

		/*
		Serialized field is the most simple way to manage this.
		The only con is that user can see this field in the inspector window.
		*/
		[SerializeField]
		private List<AULayer> _children = new List<AULayer>();

		#endregion


		#region Private Fields

		/// <summary>
		/// Fingers that began inside this layer and were accepted, each with its last world
		/// position. Later phases reach listeners only for ids in here, and cancels report the
		/// stored position.
		/// </summary>
		private Dictionary<int, Vector2> _fingersWorldPos = new Dictionary<int,Vector2>();
		/// <summary>
		/// Compared with _anchor in LateUpdate to tell an AUSprite about anchor changes.
		/// </summary>
		private Anchor _previousAnchor = Anchor.BottomLeft;
		/// <summary>
		/// World position of the last mouse event sent, used for the move threshold.
		/// </summary>
		private Vector2 _previousMouseWorldPos;

		#endregion


		#region Instance Fields

		/// <summary>
		/// Shared by all layers. It holds every layer that has no AULayer parent, ordered by
		/// descending z after LateUpdate.
		/// </summary>
		static List<AULayer> _rootLayers = new List<AULayer>();

		Transform _transform = null;
		MeshFilter _meshFilter = null;

		public Transform transform {
			get {
				if (_transform) {
					return _transform;
				}
				return _transform = base.transform;
			}
		}

		/// <summary>
		/// Uses the mesh bounds when the mesh getter returns a mesh, and otherwise the custom size.
		/// </summary>
		public Vector2 size {
			get {
				if (mesh) {
					Vector3 size = mesh.bounds.size;
					return new Vector2(size.x, size.y);
				}
				return _customSize;
			}
			set {
				// If the layer already has a mesh, updating the custom size does nothing.
				if (value.x >= 0f && value.y >= 0f) {
					_customSize = value;
				}
			}
		}

		public Vector2 position {
			get {
				Vector3 pos = transform.localPosition;
				return new Vector2(pos.x, pos.y);
			}
			set {
				transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
			}
		}

		public Vector2 worldPosition {
			get {
				Vector3 pos = transform.position;
				return new Vector2(pos.x, pos.y);
			}
			set {
				transform.position = new Vector3(value.x, value.y, transform.position.z);
			}
		}

		public Vector2 screenPosition {
			get {
				if (Camera.main) {
					Vector3 pos = Camera.main.WorldToScreenPoint(transform.position);
					return new Vector2(pos.x, pos.y);
				} else {
					Debug.LogError("Access screenPosition when there is no main camera");
					return Vector2.zero;
				}
			}
			set {
				if (Camera.main) {
					Vector3 worldPos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0f));
					transform.position = new Vector3(worldPos.x, worldPos.y, transform.position.z);
				} else {
					Debug.LogError("Access screenPosition when there is no main camera");
				}
			}
		}

		/// <summary>
		/// Centre of the rectangle in parent space. For example, BottomLeft with size (4, 2), unit
		/// scale, no rotation and position (10, 10) maps (2, 1) to (12, 11).
		/// </summary>
		public Vector2 center {
			get {
				switch (anchor) {
					case Anchor.Center:
						return position;
					case Anchor.BottomLeft:
						return LocalToParent(size / 2f);
					case Anchor.TopLeft:
						Vector2 currentSize = this.size;
						return LocalToParent(new Vector2(currentSize.x / 2f, -currentSize.y / 2f));
				}
				return position;
			}
			set {
				// The centre moves rigidly with the position, so shifting the position by the
				// difference lands the centre exactly on the value.
				position += value - center;
			}
		}

		/// <summary>
		/// Same as center but in world space, so parent transforms are included.
		/// </summary>
		public Vector2 worldCenter {
			get {
				switch (anchor) {
					case Anchor.Center:
						return LocalToWorld(Vector2.zero);
					case Anchor.BottomLeft:
						return LocalToWorld(size / 2f);
					case Anchor.TopLeft:
						Vector2 currentSize = this.size;
						return LocalToWorld(new Vector2(currentSize.x / 2f, -currentSize.y / 2f));
				}
				return LocalToWorld(Vector2.zero);
			}
			set {
				worldPosition += value - worldCenter;
			}
		}

		public Vector2 screenCenter {
			get {
				if (Camera.main) {
					Vector3 pos = Camera.main.WorldToScreenPoint(new Vector3(worldCenter.x, worldCenter.y, 0));
					return new Vector2(pos.x, pos.y);
				} else {
					Debug.LogError("Access screenCenter when there is no main camera");
					return Vector2.zero;
				}
			}
			set {
				if (Camera.main) {
					Vector3 worldPos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0f));
					worldCenter = new Vector2(worldPos.x, worldPos.y);
				} else {
					Debug.LogError("Access screenCenter when there is no main camera");
				}
			}
		}

		public float rotation {
			get {
				return transform.localEulerAngles.z;
			}
			set {
				transform.localEulerAngles = new Vector3(0, 0, value);
			}
		}

		public float worldRotation {
			get {
				return transform.eulerAngles.z;
			}
			set {
				transform.eulerAngles = new Vector3(0, 0, value);
			}
		}

		public float screenRotation {
			get {
				if (Camera.main) {
					// Because the camera can only rotate on (0, 0, z) axis, we can assume this camera
					// doesn't have a multi-level structure, so we can simply use eulerAngles.
					return worldRotation - Camera.main.transform.eulerAngles.z;
				} else {
					Debug.LogError("Access screenRotation when there is no main camera");
					return 0f;
				}
			}
			set {
				if (Camera.main) {
					worldRotation = value + Camera.main.transform.eulerAngles.z;
				} else {
					Debug.LogError("Access screenRotation when there is no main camera");
				}
			}
		}

		public Vector2 scale {
			get {
				return transform.localScale;
			}
			set {
				Vector3 cached = transform.localScale; // Z-axis scaling should always be 1.
				transform.localScale = new Vector3(value.x, value.y, cached.z);
			}
		}

		public int childCount {
			get {
				return _children.Count;
			}
		}

		/// <summary>
		/// Walks up while the transform parent carries an AULayer, so a layer under a plain
		/// GameObject counts as a root.
		/// </summary>
		public AULayer root {
			get {
				AULayer root = this;
				while (true) {
					AULayer parent = root.parent;
					if (!parent) break;
					root = parent;
				}
				return root;
			}
		}

		/// <summary>
		/// Derived from the transform hierarchy, not from the parent's _children list.
		/// </summary>
		public AULayer parent {
			get {
				Transform parent = transform.parent;
				return parent ? parent.GetComponent<AULayer>() : null; 
			}
			set {
				// A non-null parent appends this layer through AddChildAt. Null detaches it from
				// the old parent's list and from the transform, and registers it as a root.
				if (value) {
					value.AddChildAt(this, value.childCount);
				} else {
					AULayer parent = this.parent;
					if (parent) parent._children.Remove(this);
					transform.parent = null;
					AddToRootLayers();
				}
				// Runs after re-parenting, so worldOpacity already reflects the new parent chain.
				UpdateMeshOpacity(worldOpacity);
			}
		}

		public float opacity {
			get {
				return _opacity;
			}
			set {
				// Checked before clamping, so setting -1 also counts as becoming invisible. The
				// cancel covers this layer and all its descendants.
				if (_disableTouchWhenInvisible && _opacity > 0f && value <= 0f) {
					CancelChildrenTouches();
				}
				_opacity = Mathf.Clamp01(value);
				UpdateMeshOpacity(worldOpacity);
			}
		}

		/// <summary>
		/// Product of own opacities up to the root, for example a parent at 0.5 and a child at 0.4
		/// give 0.2.
		/// </summary>
		public float worldOpacity {
			get {
				AULayer parent = this.parent;
				if (parent) return parent.worldOpacity * _opacity;
				return _opacity;
			}
		}

		public int touchesCount { // Touches within this layer.
			get {
				return _fingersWorldPos.Count;
			}
		}

		public bool swallowsTouches {
			get {
				return _swallowsTouches;
			}
			set {
				_swallowsTouches = value;
			}
		}

		public bool childrenTouchDisabled {
			get {
				return _childrenTouchDisabled;
			}
			set {
				// Cancels only on the switch from false to true; the cancel also covers this
				// layer's own touches.
				if (!_childrenTouchDisabled && value) {
					CancelChildrenTouches();
				}
				_childrenTouchDisabled = value;
			}
		}

		public bool disableTouchWhenInvisible {
			get {
				return _disableTouchWhenInvisible;
			}
			set {
				// Turning the flag on while the layer is already fully transparent cancels touches
				// at once, matching what the opacity setter would have done.
				if (opacity == 0f && !_disableTouchWhenInvisible && value) {
					CancelChildrenTouches();
				}
				_disableTouchWhenInvisible = value;
			}
		}

		public int maxTouches {
			get {
				return _maxTouches;
			}
			set {
				// Negative values are ignored.
				if (value >= 0) {
					_maxTouches = value;
				}
			}
		}

		/*
		As for configurations about how deep can touches propagate:
		For a AULayer, if you want it to prevent touches from propagating to its parents,
		you can use either swallowsTouches (suggested) or childrenTouchDisabled.

		If you only want it to swallow the touches without receiving any touch notification
		(basically this is for gray curtains and buttons without any listeners attached),
		you should use both swallowsTouches and childrenTouchDisabled. Also, you can use
		childrenTouchDisabled for optimization purposes: if you know your children won't need touch
		events, use this configuration to skip long propagation.
		*/

		public Anchor anchor {
			get {
				return _anchor;
			}
			set {
				// Keeps the rectangle in place: the centre is cached under the old anchor and
				// restored under the new one by moving the position.
				if (_anchor == value) return;
				Vector2 cachedCenter = center;
				Vector2 cachedPosition = position;
				_anchor = value;
				center = cachedCenter;

				// The old origin expressed in the new local frame. Children are shifted by it so
				// they keep their parent-space placement. From BottomLeft to Center with size (4,
				// 2) at (10, 10), the position becomes (12, 11), anchorDelta is (-2, -1), and a
				// child at (2, 1) moves to (0, 0).
				Vector2 anchorDelta = ParentToLocal(cachedPosition);
				Vector2 zeroPoint = Vector2.zero - anchorDelta;
				foreach (AULayer child in _children) {
					child.position -= zeroPoint;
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

		public bool gizmosEnabled {
			get {
				return _gizmosEnabled;
			}
			set {
				_gizmosEnabled = value;
			}
		}

		public Mesh mesh {
			get {
				if (meshFilter) {
					// Calling mesh while the application is not playing will generate a duplicate mesh
					// We use sharedMesh to avoid this in the editor
					if(!Application.isPlaying) return meshFilter.sharedMesh;					
					// In play mode, a mesh without vertices is treated as absent, so size falls
					// back to the custom size.
					if (meshFilter.mesh.vertices.Length > 0) return meshFilter.mesh;

					return null;
				}
				return null;
			}
		}

		/// <summary>
		/// Names in the current order of the root list, which is sorted by descending z after each
		/// LateUpdate.
		/// </summary>
		public static string[] rootLayerNames {
			get {
				string[] names = new string[_rootLayers.Count];
				for (int i = 0; i < _rootLayers.Count; ++i) {
					names[i] = _rootLayers[i].name;
				}
				return names;
			}
		}

		/// <summary>
		/// Local TRS built from the 2D position, z rotation and xy scale. Local z is left out, so z
		/// ordering does not affect LocalToParent or ParentToLocal.
		/// </summary>
		Matrix4x4 matrix {
			get {
				Vector2 scale = this.scale;
				Vector2 position = this.position;
				Vector3 localScale = new Vector3(scale.x, scale.y, 1f);
				Vector3 localPosition = new Vector3(position.x, position.y, 0f);
				Quaternion localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));
				return Matrix4x4.TRS(localPosition, localRotation, localScale);
			}
		}

		MeshFilter meshFilter {
			get {
				if (_meshFilter) {
					return _meshFilter;
				}
				return _meshFilter = GetComponent<MeshFilter>();
			}
		}

		#endregion


		#region Utility Methods

		/// <summary>
		/// Goes through the full transform chain, including z, and then drops z from the result.
		/// </summary>
		public Vector2 LocalToWorld(Vector2 point) {
			Vector3 localPoint = new Vector3(point.x, point.y, 0f);
			Vector3 worldPoint = transform.TransformPoint(localPoint);
			return new Vector2(worldPoint.x, worldPoint.y);
		}

		public Vector2 WorldToLocal(Vector2 point) {
			Vector3 worldPoint = new Vector3(point.x, point.y, 0f);
			Vector3 localPoint = transform.InverseTransformPoint(worldPoint);
			return new Vector2(localPoint.x, localPoint.y);
		}

		public Vector2 LocalToParent(Vector2 point) {
			Vector3 destination = matrix.MultiplyPoint(new Vector3(point.x, point.y, 0f));
			return new Vector2(destination.x, destination.y);
		}

		public Vector2 ParentToLocal(Vector2 point) {
			Vector3 destination = matrix.inverse.MultiplyPoint(new Vector3(point.x, point.y, 0f));
			return new Vector2(destination.x, destination.y);
		}

		public Vector2 LocalToScreen(Vector2 point) {
			if (Camera.main) {
				Vector2 worldPoint = LocalToWorld(point);
				Vector3 screenPoint = Camera.main.WorldToScreenPoint(new Vector3(worldPoint.x, worldPoint.y, 0f));
				return new Vector2(screenPoint.x, screenPoint.y);
			} else {
				Debug.LogError("Calling LocalToScreen when there is no main camera");
				return Vector2.zero;
			}
		}

		public Vector2 ScreenToLocal(Vector2 point) {
			if (Camera.main) {
				Vector3 worldPoint = Camera.main.ScreenToWorldPoint(new Vector3(point.x, point.y, 0f));
				Vector2 worldPoint2 = new Vector2(worldPoint.x, worldPoint.y);
				return WorldToLocal(worldPoint2);
			} else {
				Debug.LogError("Calling ScreenToLocal when there is no main camera");
				return Vector2.zero;
			}
		}

		/// <summary>
		/// Takes a point in parent space.
		/// </summary>
		public bool ContainsPoint(Vector2 point) {
			Vector2 local = ParentToLocal(point);
			return ContainsLocalPoint(local);
		}

		public bool ContainsWorldPoint(Vector2 point) {
			Vector2 local = WorldToLocal(point);
			return ContainsLocalPoint(local);
		}

		public bool ContainsScreenPoint(Vector2 point) {
			if (!Camera.main) {
				Debug.LogError("Calling ContainsScreenPoint when there is no main camera");
				return false;
			}
			Vector2 local = ScreenToLocal(point);
			return ContainsLocalPoint(local);
		}

		/// <summary>
		/// Edges are inclusive. For TopLeft with size (4, 2), y must lie in -2..0 and x in 0..4. A
		/// zero size matches only points on the origin's edges.
		/// </summary>
		public bool ContainsLocalPoint(Vector2 point) {
			Vector2 size = this.size;
			switch (anchor) {
				case Anchor.Center:
					if (point.x >= -size.x / 2f && point.x <= size.x / 2f &&
					    point.y >= -size.y / 2f && point.y <= size.y / 2f) {
						return true;
					}
					break;
				case Anchor.BottomLeft:
					if (point.x >= 0f && point.x <= size.x &&
					    point.y >= 0f && point.y <= size.y) {
						return true;
					}
					break;
				case Anchor.TopLeft:
					if (point.x >= 0f && point.x <= size.x &&
					    point.y <= 0f && point.y >= -size.y) {
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Valid indices are 0 through childCount inclusive, where childCount appends. Adding a
		/// layer that is already a child does nothing and keeps its current index.
		/// </summary>
		public void AddChildAt(AULayer layer, int index) {
			if (!layer) {
				Debug.LogWarning("Try to add a child layer which doesn't exist");
				return;
			}
			if (layer == this) {
				Debug.LogWarning("A layer can not add itself as a child");
				return;
			}
			if (index < 0 || index > _children.Count) {
				Debug.LogError("Try to add a child with an out-of-range index");
				return;
			}
			if (_children.Contains(layer)) {
				return;
			}

			// Detaching first removes the layer from any previous parent's list. It is briefly
			// registered as a root and then taken out of the root list again below.
			layer.parent = null; // Avoid multiple same layers.
			_children.Insert(index, layer);
			layer.transform.parent = transform;
			layer.RemoveFromRootLayers();
			// The whole tree is renumbered, because inserting a child shifts the z of every layer
			// after it in tree order.
			root.UpdateZ();
			layer.UpdateMeshOpacity(worldOpacity * layer.opacity);
		}

		/// <summary>
		/// Walks backwards because setting parent to null removes the entry from _children.
		/// </summary>
		public void RemoveAllChildren() {
			for (int i = _children.Count - 1; i >= 0; --i) {
				if (_children[i] && _children[i].parent == this) {
					_children[i].parent = null;
				} else {
					_children.RemoveAt(i); // layer was destroyed or is no longer a child
				}
			}
		}

		public AULayer GetChild(int index) {
			if (index >= 0 && index < _children.Count) {
				return _children[index];
			}
			Debug.LogError("Try to get a child with an out-of-range index");
			return null;
		}

		public void OnVerticesUpdate() {
			// Marks the current anchor as handled so that LateUpdate
			// doesn't trigger an anchor update event for it.
			_previousAnchor = _anchor;
		}
		
		/// <summary>
		/// Iterates over a copy because listeners may re-parent or destroy layers while handling
		/// the cancel.
		/// </summary>
		public static void CancelAllTouches() {
			var copy = new List<AULayer>(_rootLayers);
			for (int i = copy.Count - 1; i >= 0; --i) {
				copy[i].CancelChildrenTouches();
			}
		}

		#endregion
		

		#region Unity Callbacks

		/// <summary>
		/// Rebuilds the child list from the transform hierarchy in child order, replacing the
		/// serialized list.
		/// </summary>
		void Awake() {
			// Update children list.
			_children.Clear();
			foreach (Transform child in transform) {
				AULayer layer = child.GetComponent<AULayer>();
				if (layer) {
					_children.Add(layer);
				}
			}

			// Update root layers list.
			if (!transform.parent || !transform.parent.GetComponent<AULayer>()) {
				AddToRootLayers();
			}
		}

		void Start() {
			// Only a root sets z and opacity, and it does so for its whole tree.
			if (this == root) {
				UpdateZ();
				UpdateMeshOpacity(opacity);
			}
		}

		void Update() {
			// Exactly one root, the first active one in the list, reads input each frame. Otherwise
			// every root would dispatch the same touches. Input is skipped during scene transitions.
			if (Application.isPlaying && _rootLayers.Count > 0 && this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy) && !AUScene.isPlayingTransition) {
				DetectTouch();
			}
		}

		void LateUpdate() {
			// Runs once per change, unless OnVerticesUpdate already marked the anchor as handled.
			if (_anchor != _previousAnchor) {
				AUSprite sprite = GetComponent<AUSprite>();
				if (sprite) {
					sprite.OnAnchorChanged();
				}
				_previousAnchor = _anchor;
			}

			// The first active root does the sort, so it happens only once per frame. Roots of equal
			// z keep their order.
			if (_rootLayers.Count > 0 && this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy)) {
				_rootLayers = _rootLayers.OrderByDescending(layer => layer.transform.position.z).ToList();
			}
		}

		void OnDisable() {
			// Re-enables the component as soon as it is disabled, so switching the component off
			// does not stop its callbacks.
			enabled = true;
		}

		void OnDestroy() {
			// Setting parent to null adds this layer to the root list, so it is removed again
			// right after.
			parent = null;
			RemoveFromRootLayers();
		}

		#endregion


		#region Utility Methods

		/// <summary>
		/// Number of z steps that fill half of the camera's near-to-far range.
		/// </summary>
		const int MAX_LAYER_COUNT = 500;
		const float MOUSE_MOVE_THRESHOLD = 0.5f;

		/// <summary>
		/// Needs a main camera. For example, a camera at z -10 with near 0.3 and far 1000 gives an
		/// increment of -999.7 / 2 / 500 ≈ -0.9997, starting from z 990.
		/// </summary>
		void UpdateZ() {
			float near = Camera.main.transform.position.z + Camera.main.near;
			float far = Camera.main.transform.position.z + Camera.main.far;
			float increment = -(far - near) / 2 / MAX_LAYER_COUNT;
			float currentZ = far;
			RecursivelyUpdateZ(ref currentZ, increment);
		}

		/// <summary>
		/// Pre-order numbering: a parent gets a larger z than its children, and later siblings get
		/// smaller values.
		/// </summary>
		void RecursivelyUpdateZ(ref float currentZ, float increment) {
			// Manual Z
			if (_manualZ) {
				float childZ = transform.position.z + increment;
				foreach (AULayer child in _children) {
					child.RecursivelyUpdateZ(ref childZ, increment);
				}
				return;
			}

			// Automatic Z
			Vector3 vec3 = transform.position;
			transform.position = new Vector3(vec3.x, vec3.y, currentZ);
			currentZ += increment;
			foreach (AULayer child in _children) {
				child.RecursivelyUpdateZ(ref currentZ, increment);
			}
		}

		void AddToRootLayers() {
			if (_rootLayers.Contains(this)) {
				return;
			}
			_rootLayers.Add(this);
		}

		void RemoveFromRootLayers() {
			_rootLayers.Remove(this);
		}

		/// <summary>
		/// Every root receives the same event object, so a swallow in one root is seen by the roots
		/// visited after it.
		/// </summary>
		void StartTouchEvent(AUTouchEvent evt) {
			var copy = new List<AULayer>(_rootLayers);
			for (int i = copy.Count - 1; i >= 0; --i ) {
				copy[i].PropagateTouchEvent(evt);
			}
		}

		/// <summary>
		/// Checks only this layer's own opacity. An invisible parent already stops the walk before
		/// its children are reached.
		/// </summary>
		void PropagateTouchEvent(AUTouchEvent evt) {
			// Check disabled or invisible.
			if (_disableTouchWhenInvisible && opacity == 0f) return;
			if (_childrenTouchDisabled) { ProcessTouchEvent(evt); return; }

			// Iterates over a copy because listeners may change the child list during dispatch.
			var copy = new List<AULayer>(_children);
			for (int i = copy.Count - 1; i >= 0; --i) {
				AULayer child = copy[i];
				child.PropagateTouchEvent(evt);
			}
			ProcessTouchEvent(evt);
		}

		void ProcessTouchEvent(AUTouchEvent evt) {
			// A Began outside the layer clears any stale entry for that finger id.
			if (evt.phase == TouchPhase.Began) {
				if (ContainsWorldPoint(evt.pos)) {
					if (_swallowsTouches) {
						evt.MakeSwallowed();
					}
					// Each listener gets a separate event in local coordinates. A listener
					// returning true swallows the shared event but does not stop later listeners
					// on this layer.
					if (_fingersWorldPos.Count < _maxTouches) {
						_fingersWorldPos[evt.fingerId] = evt.pos;
						foreach (var listener in listeners) {
							Vector2 localPos = WorldToLocal(evt.pos);
							AUTouchEvent localEvt = new AUTouchEvent(evt.fingerId, localPos, TouchPhase.Began);
							bool shouldSwallow = listener.OnLayerTouchBegan(this, localEvt);
							if (shouldSwallow) {
								evt.MakeSwallowed();
							}
						}
					}
				} else {
					_fingersWorldPos.Remove(evt.fingerId);
				}
			}
			else if (evt.phase == TouchPhase.Moved || evt.phase == TouchPhase.Stationary) {
				if (ContainsWorldPoint(evt.pos) && _swallowsTouches) {
					evt.MakeSwallowed();
				}
				if (_fingersWorldPos.ContainsKey(evt.fingerId)) {
					_fingersWorldPos[evt.fingerId] = evt.pos;
					foreach (var listener in listeners) {
						Vector2 localPos = WorldToLocal(evt.pos);
						AUTouchEvent localEvt = new AUTouchEvent(evt.fingerId, localPos, TouchPhase.Moved);
						bool shouldSwallow = listener.OnLayerTouchMoved(this, localEvt);
						if (shouldSwallow) {
							evt.MakeSwallowed();
						}
					}
				}
			}
			else if (evt.phase == TouchPhase.Ended) {
				if (ContainsWorldPoint(evt.pos) && _swallowsTouches) {
					evt.MakeSwallowed();
				}
				if (_fingersWorldPos.ContainsKey(evt.fingerId)) {
					_fingersWorldPos.Remove(evt.fingerId);
					foreach (var listener in listeners) if (listener is AUTouchListener) {
						Vector2 localPos = WorldToLocal(evt.pos);
						AUTouchEvent localEvt = new AUTouchEvent(evt.fingerId, localPos, TouchPhase.Ended);
						bool shouldSwallow = listener.OnLayerTouchEnded(this, localEvt);
						if (shouldSwallow) {
							evt.MakeSwallowed();
						}
					}
				}
			}
			else if (evt.phase == TouchPhase.Canceled) {
				if (_fingersWorldPos.ContainsKey(evt.fingerId)) {
					_fingersWorldPos.Remove(evt.fingerId);
					foreach (var listener in listeners) if (listener is AUTouchListener) {
						Vector2 localPos = WorldToLocal(evt.pos);
						AUTouchEvent localEvt = new AUTouchEvent(evt.fingerId, localPos, TouchPhase.Canceled);
						listener.OnLayerTouchCanceled(this, localEvt);
					}
				}
			}
		}

		/// <summary>
		/// Cancels the deepest layers first, then this layer. Keys are copied because entries are
		/// removed while iterating.
		/// </summary>
		void CancelChildrenTouches() {
			var children = new List<AULayer>(_children);
			for (int i = children.Count - 1; i >= 0; --i) {
				AULayer child = children[i];
				child.CancelChildrenTouches();
			}

			List<int> keys = new List<int>();
			foreach (var pair in _fingersWorldPos) {
				keys.Add(pair.Key);
			}
			foreach (int key in keys) {
				Vector2 cachedWorldPos = _fingersWorldPos[key];
				_fingersWorldPos.Remove(key);
				foreach (var listener in listeners) if (listener is AUTouchListener) {
					// Reports the last recorded position, since a cancel has no fresh position.
					Vector2 localPos = WorldToLocal(cachedWorldPos);
					AUTouchEvent localEvt = new AUTouchEvent(key, localPos, TouchPhase.Canceled);
					listener.OnLayerTouchCanceled(this, localEvt);
				}
			}
		}

		void DetectTouch() {
			// Only touch input is read here.
			DetectTouchMobile();
		}

		/// <summary>
		/// Treats the left mouse button as finger 0. A move is sent only after the pointer travels
		/// more than 0.5 world units from the last sent position.
		/// </summary>
		void DetectTouchMouse() {
			if (!Camera.main) {
				return;
			}
			Vector2 mousePosInOpenGL = Input.mousePosition;
			Vector2 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePosInOpenGL);
			int mouseId = 0;
			if (Input.GetMouseButtonDown(0)) {
				StartTouchEvent(new AUTouchEvent(mouseId, mouseWorldPos, TouchPhase.Began));
				_previousMouseWorldPos = mouseWorldPos;
			}
			else if (Input.GetMouseButtonUp(0)) {
				StartTouchEvent(new AUTouchEvent(mouseId, mouseWorldPos, TouchPhase.Ended));
				_previousMouseWorldPos = mouseWorldPos;
			}
			else if (Input.GetMouseButton(0)) {
				float distance = Vector2.Distance(mouseWorldPos, _previousMouseWorldPos);
				if (distance > MOUSE_MOVE_THRESHOLD) {
					StartTouchEvent(new AUTouchEvent(mouseId, mouseWorldPos, TouchPhase.Moved));
					_previousMouseWorldPos = mouseWorldPos;
				}
			}
		}

		void DetectTouchMobile() {
			if (!Camera.main) {
				Debug.LogWarning("Touch was not handled because there is no main camera.");
				return;
			}
			foreach (Touch touch in Input.touches) {
				// The screen position becomes a Vector3 with z 0 before conversion, and the touch
				// phase is passed through unchanged.
				Vector2 worldPos = Camera.main.ScreenToWorldPoint(touch.position);
				StartTouchEvent(new AUTouchEvent(touch.fingerId, worldPos, touch.phase));
			}
		}

		/// <summary>
		/// Writes an absolute alpha into each vertex color. Each child receives the given alpha
		/// times its own opacity, so the values compound down the tree.
		/// </summary>
		void UpdateMeshOpacity(float alpha) {
			// For each vertex, change its color alpha value
			if (mesh) {
				// A mesh without vertex colors yields an empty array, so only the children are
				// updated.
				Color[] colors = mesh.colors;
				for (int i = 0; i < colors.Length; ++i) {
					Color cpy = colors[i];
					cpy.a = alpha;
					colors[i] = cpy;
				}
				mesh.colors = colors;
			}

			// Process children
			foreach (AULayer child in _children) {
				if (child) {
					child.UpdateMeshOpacity(alpha * child.opacity);
				}
			}
		}

		#endregion
	

		#region IComparable
		
		/// <summary>
		/// Orders layers by ascending world z; the argument must be an AULayer.
		/// </summary>
		public int CompareTo(object o) {
			AULayer target = (AULayer)o;
			if (transform.position.z > target.transform.position.z)
				return 1;
			if (transform.position.z < target.transform.position.z)
				return -1;
			return 0;
		}
		
		#endregion


		#region Anchor

		public enum Anchor {
			Center = 0,
			BottomLeft = 1,
			TopLeft = 2,
		}

		#endregion
	}
}
