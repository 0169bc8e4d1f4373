/*
 * Builds a tree of rectangular 2D layers on Unity transforms, with anchor-aware geometry, opacity
 * that multiplies down the tree, automatic depth ordering and hierarchical touch dispatch to
 * listeners. A static list holds every layer that has no layer parent. Each frame, one active root
 * polls Unity touches and hands each touch to every root. Each layer passes the touch to its
 * children, last child first, before it handles the touch itself. A layer or listener can swallow
 * a touch by turning the shared event into Canceled. Later receivers then only cancel fingers they
 * already track, so the swallow also flows back up through the parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay{
	[ExecuteInEditMode]
	[AddComponentMenu ("Calmenia/AU Layer")]
	public class AULayer : AUListenableMonoBehaviour<AUTouchListener> , IComparable
	{
		/// <summary>
		/// Sets where local (0,0) sits in the layer's rectangle and so the local range
		/// ContainsLocalPoint accepts; for a size of 100x50, BottomLeft covers x 0..100 and y
		/// 0..50, while Center covers x -50..50 and y -25..25.
		/// </summary>
		public enum Anchor
		{
			Center = 0,
			BottomLeft = 1,
			TopLeft = 2,
			BottomCenter = 3,
			TopCenter = 4
		}

		private const int MAX_LAYER_COUNT = 500;
		private const float MOUSE_MOVE_THRESHOLD = 0.5F; // Minimum movement to start touch movement

		// When true, this layer will block touch events to layers that are lower in Z.
		[SerializeField]
		bool _swallowsTouches = false;

		// No touch on child layers
		[SerializeField]
		bool _childrenTouchDisabled = false;

		// Ignore the scene graph depth and manual set the z value
		[SerializeField]
		bool _manualZ = false;

		// Use ray-cast to detect touches. More accurate but slower.
		[SerializeField]
		bool _rayCastTouch = false;

		// touch happens only if touch pos is in parent rect
		[SerializeField]
		bool _touchInRectOnly = false;

		// Show this layer in the parent layers. Useful for editing.
		[SerializeField]
		bool _gizmosEnabled = true;

		// If true, this layer and its children receive no touches while its opacity is 0.
		[SerializeField]
		bool _disableTouchWhenInvisible = true;

		// If true, a touch swallowed by a child is not processed by this layer.
		[SerializeField]
		bool _touchSwallowedByChildren = true;

		// only these many touches are allowed before ended event is called.
		[SerializeField]
		int _maxTouches = 1;
		
		// Specifies the opacity of the node. Useful for creating scene transition effect.
		[SerializeField]
		float _opacity = 1.0F;
		
		// Specifies where the origin of the layer is anchored to.
		[SerializeField]
		Anchor _anchor = Anchor.BottomLeft;
		
		// Default size is same as the mesh bounding box. If you need to specify size, you can do so here.
		[SerializeField]
		Vector2 _customSize = Vector2.zero;
		
		// Sub-layers in this layer.
		[SerializeField]
		List<AULayer> _children = new List<AULayer>();
		
		/// <summary>
		/// Maps a finger id to its last local position; a key is present only while that finger's
		/// touch began on this layer, and the count is capped by _maxTouches.
		/// </summary>
		Dictionary<int, Vector2> _fingersLocalPos = new Dictionary<int, Vector2>();

		/// <summary>
		/// Shared by all layers: every layer without an AULayer parent, re-sorted by descending
		/// world z in LateUpdate so touch dispatch can walk it in order.
		/// </summary>
		static List<AULayer> _rootLayers = new List<AULayer>();

		/// <summary>
		/// LateUpdate compares this with _anchor to notice anchor changes and tell an AUSprite on
		/// the same object.
		/// </summary>
		Anchor _previousAnchor = Anchor.BottomLeft;
	   
		/*
		 * Transform and properties
		 */
		Transform _transform = null;

		/// <summary>
		/// Caches the Transform lookup; the property hides the inherited one so the rest of the
		/// class goes through the cache.
		/// </summary>
		public Transform transform {
			get {
				if (_transform)
					return _transform;
				else
					return _transform = base.transform;
			}
		}
		
		/// <summary>
		/// While a mesh is present, its bounds decide the size and _customSize is ignored; the
		/// setter drops any value with a negative component.
		/// </summary>
		public Vector2 size {
			set {
				if (value.x < 0 || value.y < 0)
					return;
				_customSize = value;
			}
			get {
				if (mesh) {
					var bounds_size = mesh.bounds.size;
					return new Vector2(bounds_size.x, bounds_size.y);
				} else {
					return _customSize;
				}
			}
		}
		
		public Vector2 position {
			set {
				transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
			}
			get {
				var v = transform.localPosition;
				return new Vector2(v.x, v.y);
			}
		}
		
		public Vector2 worldPosition {
			set {
				transform.position = new Vector3(value.x, value.y, transform.position.z);
			}
			get {
				var v = transform.position;
				return new Vector2(v.x, v.y);
			}
		}
		
		public Vector2 screenPosition {
			set {
				if (Camera.main) {
					var pos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0));
					transform.position = new Vector3(pos.x, pos.y, transform.position.z);
				} else {
					Debug.LogError("Access screenPosition when there is no main camera");
				}
			}
			get {
				if (Camera.main) {
					var v = Camera.main.WorldToScreenPoint(transform.position);
					return new Vector2(v.x, v.y);
				} else {
					Debug.LogError("Access screenPosition when there is no main camera");
					return Vector2.zero;
				}
			}
		}
		
		/// <summary>
		/// Returns the rectangle's middle in parent space by mapping the anchor-relative half-size
		/// offset through the local matrix; for BottomLeft with size 100x50, this maps (50,25).
		/// </summary>
		public Vector2 center {
			set {
				// Center moves one-for-one with position, so adding the gap between the wanted and
				// current center moves the layer exactly onto the target.
				position = position + (value - center);
			}
			get {
				switch(anchor) {
				case Anchor.Center:
					return position;
				case Anchor.BottomLeft:
					return LocalToParent(size / 2.0F);
				case Anchor.TopLeft:
					var tb_size = size;
					return LocalToParent(new Vector2(tb_size.x / 2.0F, -tb_size.y / 2.0F));
				case Anchor.BottomCenter:
					var bc_size = size;
					return LocalToParent(new Vector2(0.0F, bc_size.y / 2.0F));
				case Anchor.TopCenter:
					var tc_size = size;
					return LocalToParent(new Vector2(0.0F, -tc_size.y / 2.0F));
				default:
					return position;
				}
			}
		}
		
		/// <summary>
		/// Same anchor offsets as center, but mapped through the full transform chain into world
		/// space instead of through the local matrix.
		/// </summary>
		public Vector2 worldCenter {
			set {
				worldPosition = worldPosition + (value - worldCenter);
			}
			get {
				switch(anchor) {
				case Anchor.Center:
					return LocalToWorld(Vector2.zero);
				case Anchor.BottomLeft:
					return LocalToWorld(size / 2.0F);
				case Anchor.TopLeft:
					var tb_size = size;
					return LocalToWorld(new Vector2(tb_size.x / 2.0F, -tb_size.y / 2.0F));
				case Anchor.BottomCenter:
					var bc_size = size;
					return LocalToWorld(new Vector2(0.0F, bc_size.y / 2.0F));
				case Anchor.TopCenter:
					var tc_size = size;
					return LocalToWorld(new Vector2(0.0F, -tc_size.y / 2.0F));
				default:
					return LocalToWorld(Vector2.zero);
				}
			}
		}
		
		public Vector2 screenCenter {
			set {
				if (Camera.main) {
					var v = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0));
					worldCenter = new Vector2(v.x, v.y);
				} else {
					Debug.LogError("Access screenCenter when there is no main camera");
				}
			}
			get {
				if (Camera.main) {
					// Projects only the x and y of the world center, at z 0, rather than the
					// transform's own depth.
					var v = Camera.main.WorldToScreenPoint(new Vector3(worldCenter.x, worldCenter.y, 0));
					return new Vector2(v.x, v.y);
				} else {
					Debug.LogError("Access screenCenter when there is no main camera");
					return Vector2.zero;
				}
			}
		}
		
		public float rotation {
			set {
				transform.localEulerAngles = new Vector3(0, 0, value);
			}
			get {
				return transform.localEulerAngles.z;
			}
		}
		
		public float worldRotation {
			set {
				transform.eulerAngles = new Vector3(0, 0, value);
			}
			get {
				return transform.eulerAngles.z;
			}
		}
		
		/// <summary>
		/// Expressed relative to the main camera's z rotation, so a camera rolled by 10 degrees
		/// makes a world rotation of 30 read as 20.
		/// </summary>
		public float screenRotation {
			set {
				if (Camera.main) {
					worldRotation = value + Camera.main.transform.eulerAngles.z;
				} else {
					Debug.LogError("Access screenRotation when there is no main camera");
				}
			}
			get {
				if (Camera.main) {
					return worldRotation - Camera.main.transform.eulerAngles.z;
				} else {
					Debug.LogError("Access screenRotation when there is no main camera");
					return 0;
				}
			}
		}
		
		public Vector2 scale {
			set {
				var v = transform.localScale;
				transform.localScale = new Vector3(value.x, value.y, v.z);
			}
			get {
				return (Vector2)transform.localScale;
			}
		}
		
		public int childCount {
			get {
				return _children.Count;
			}
		}

		// Returns the root layer.
		public AULayer root {
			get {
				AULayer curr = this;
				// The climb stops at the first ancestor transform that has no AULayer component,
				// because parent returns null there.
				while (curr.parent) {
					curr = curr.parent;
				}
				return curr;
			}
		}

		/// <summary>
		/// Reads the AULayer on the transform parent, so a transform parent that is not a layer
		/// gives null.
		/// </summary>
		public AULayer parent {
			get {
				var t = transform.parent;
				if (t)
					return t.GetComponent<AULayer>();
				else
					return null;
			}
			// A non-null parent goes through AddChildAt, which appends at the end; null takes the
			// layer out of its parent's child list, detaches the transform and registers the layer
			// as a root.
			set {
				if (value) {
					value.AddChildAt(this, value.childCount);
				} else {
					var p = parent;
					if (p)
						p._children.Remove(this);
					transform.parent = null;
					AddToRootLayers();
				}
				UpdateMeshOpacity(worldOpacity);
			}
		}
		
		public float opacity {
			set {
				// Only a change from visible to zero, with the flag on, cancels the touches held
				// in this subtree, so fingers are not left tracked on a layer that then ignores
				// touches.
				if (_disableTouchWhenInvisible && _opacity > 0 && value <= 0) {
					CancelChildrenTouches();
				}
				_opacity = Mathf.Clamp01(value);
				UpdateMeshOpacity(worldOpacity);
			}
			get {
				return _opacity;
			}
		}
		
		/// <summary>
		/// Multiplies opacities up the chain; a layer at 0.5 under a parent at 0.4 under a root at
		/// 1 gives 0.2.
		/// </summary>
		public float worldOpacity {
			get {
				AULayer parent_layer = parent;
				if (parent_layer) {
					return parent_layer.worldOpacity * _opacity;
				} else {
					return _opacity;
				}
			}
		}

		public int touchesCount {
			get {
				return _fingersLocalPos.Count;
			}
		}

		public bool swallowsTouches {
			set {
				_swallowsTouches = value;
			}
			get {
				return _swallowsTouches;
			}
		}

		/// <summary>
		/// Switching the flag on cancels the touches held in the subtree, because
		/// PropagateTouchEvent will then skip this layer and the layers under it.
		/// </summary>
		public bool childrenTouchDisabled {
			set {
				if (!_childrenTouchDisabled && value)
					CancelChildrenTouches();
				_childrenTouchDisabled = value;
			}
			get {
				return _childrenTouchDisabled;
			}
		}

		/// <summary>
		/// Enabling the flag while opacity is already 0 cancels held touches now, because the
		/// opacity setter only cancels on the change to zero.
		/// </summary>
		public bool disableTouchWhenInvisible {
			set {
				if (opacity == 0 && !_disableTouchWhenInvisible && value)
					CancelChildrenTouches();
				_disableTouchWhenInvisible = value;
			}
			get {
				return _disableTouchWhenInvisible;
			}
		}

		public bool touchSwallowedByChildren {
			set {
				_touchSwallowedByChildren = value;
			}
			get {
				return _touchSwallowedByChildren;
			}
		}

		/// <summary>
		/// Negative values are ignored; 0 is accepted and means no Began touch is ever recorded.
		/// </summary>
		public int maxTouches {
			set {
				if (value >= 0)
					_maxTouches = value;
			}
			get {
				return _maxTouches;
			}
		}

		/// <summary>
		/// Changing the anchor keeps the rectangle and its children where they are on screen. The
		/// center is saved and restored under the new anchor, which shifts position. Children are
		/// then shifted by where the old origin falls in the new local frame.
		/// </summary>
		public Anchor anchor {
			set {
				if (_anchor == value)
					return;
				
				var center = this.center;
				var p = position;
				_anchor = value;
				
				this.center = center;
				
				// Example, scale 1 and no rotation: going from BottomLeft to Center with size
				// 100x50 at position (0,0) moves position to (50,25). The old origin maps to
				// (-50,-25), so a child at (10,10) moves to (-40,-15) and stays where it was in
				// the parent.
				var p2 = ParentToLocal(p);
				var diff = Vector2.zero - p2;
				
				foreach (var p_child in _children) {
					p_child.position -= diff;
				}
			}
			get {
				return _anchor;
			}
		}

		public bool manualZ {
			set {
				_manualZ = value;
			}
			get {
				return _manualZ;
			}
		}

		public bool rayCastTouch {
			set {
				_rayCastTouch = value;
			}
			get {
				return _rayCastTouch;
			}
		}

		public bool touchInRectOnly {
			set {
				_touchInRectOnly = value;
			}
			get {
				return _touchInRectOnly;
			}
		}

		/// <summary>
		/// A snapshot in the current list order, which is descending world z after the last
		/// LateUpdate sort.
		/// </summary>
		public static string[] rootLayerNames {
			get {
				var rtn = new string[_rootLayers.Count];
				for (int i = 0; i < _rootLayers.Count; i++) {
					rtn[i] = _rootLayers[i].name;
				}
				return rtn;
			}
		}

		public bool gizmosEnabled {
			set {
				_gizmosEnabled = value;
			}
			get {
				return _gizmosEnabled;
			}
		}

		/// <summary>
		/// In play mode this uses the filter's per-object mesh and treats a mesh with no vertices
		/// as no mesh; in the editor it reads the shared mesh.
		/// </summary>
		public Mesh mesh {
			get {
				if (meshFilter) {
					if (Application.isPlaying) {
						if (meshFilter.mesh.vertices.Length > 0)
							return meshFilter.mesh;
						else
							return null;
					} else {
						return meshFilter.sharedMesh;
					}
				} else {
					return null;
				}
			}
		}
		
		/// <summary>
		/// Maps layer-local points into the parent plane from local position, z rotation and scale,
		/// leaving out the transform's z so that depth ordering does not move hit tests.
		/// </summary>
		private Matrix4x4 matrix {
			get { 
				var s = scale;
				var p = position;
				Vector3 s3 = new Vector3(s.x, s.y, 1);
				Vector3 p3 = new Vector3(p.x, p.y, 0);
				Quaternion q = Quaternion.Euler(new Vector3(0, 0, rotation));
				return Matrix4x4.TRS(p3, q, s3);
			}
		}
		
		MeshFilter _meshFilter = null;
		MeshFilter meshFilter {
			get {
				if (_meshFilter)
					return _meshFilter;
				else
					return _meshFilter = GetComponent<MeshFilter>();
			}
		}

		public Vector2 LocalToWorld(Vector2 point) {
			Vector3 local = new Vector3(point.x, point.y, 0);
			var res = transform.TransformPoint(local);
			return new Vector2(res.x, res.y);
		}
		
		public Vector2 WorldToLocal(Vector2 point) {
			Vector3 world = new Vector3(point.x, point.y, 0);
			var res = transform.InverseTransformPoint(world);
			return new Vector2(res.x, res.y);
		}
		
		public Vector2 LocalToParent(Vector2 point) {
			var res = matrix.MultiplyPoint(new Vector3(point.x, point.y, 0));
			return new Vector2(res.x, res.y);
		}
		
		public Vector2 ParentToLocal(Vector2 point) {
			var res = matrix.inverse.MultiplyPoint(new Vector3(point.x, point.y, 0));
			return new Vector2(res.x, res.y);
		}

		public Vector2 LocalToScreen(Vector2 point) {
			if (Camera.main) {
				var world = LocalToWorld(point);
				var viewport = Camera.main.WorldToScreenPoint(new Vector3(world.x, world.y, 0));
				return new Vector2(viewport.x, viewport.y);
			} else {
				Debug.LogError("Calling LocalToScreen when there is no main camera");
				return Vector2.zero;
			}
		}
		
		public Vector2 ScreenToLocal(Vector2 point) {
			if (Camera.main) {
				var world = Camera.main.ScreenToWorldPoint(new Vector3(point.x, point.y, 0));
				return WorldToLocal(new Vector2(world.x, world.y));
			} else {
				Debug.LogError("Calling ScreenToLocal when there is no main camera");
				return Vector2.zero;
			}
		}
		
		/// <summary>
		/// A zero scale on either axis returns false before the matrix is inverted.
		/// </summary>
		public bool ContainsPoint(Vector2 point) {
			if (scale.x == 0 || scale.y == 0)
				return false;
			var local = ParentToLocal(point);
			return ContainsLocalPoint(local);
		}
		
		public bool ContainsWorldPoint(Vector2 point) {
			if (scale.x == 0 || scale.y == 0)
				return false;
			var local = WorldToLocal(point);
			return ContainsLocalPoint(local);
		}

		public bool ContainsScreenPoint(Vector2 point) {
			if (scale.x == 0 || scale.y == 0)
				return false;
			if (!Camera.main) {
				Debug.LogError("Calling ContainsScreenPoint when there is no main camera");
				return false;
			}
			var local = ScreenToLocal(point);
			return ContainsLocalPoint(local);
		}

		/// <summary>
		/// The edges count as inside; for BottomLeft with size 100x50, both (0,0) and (100,50)
		/// return true.
		/// </summary>
		public bool ContainsLocalPoint(Vector2 point) {
			var sz = size;

			if (anchor == Anchor.Center) {
				if (point.x >= -sz.x / 2.0F && point.x <= sz.x / 2.0F && point.y >= -sz.y / 2.0F && point.y <= sz.y / 2.0F) {
					return true;
				}
			} else if (anchor == Anchor.BottomLeft) {
				if (point.x >= 0 && point.x <= sz.x && point.y >= 0 && point.y <= sz.y) {
					return true;
				}
			} else if (anchor == Anchor.TopLeft) {
				if (point.x >= 0 && point.x <= sz.x && point.y <= 0 && point.y >= -sz.y) {
					return true;
				}
			} else if (anchor == Anchor.BottomCenter) {
				if (point.x >= -sz.x / 2.0F && point.x <= sz.x / 2.0F && point.y >= 0 && point.y <= sz.y) {
					return true;
				}
			} else if (anchor == Anchor.TopCenter) {
				if (point.x >= -sz.x / 2.0F && point.x <= sz.x / 2.0F && point.y <= 0 && point.y >= -sz.y) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps _children, the transform hierarchy and the root list in step. The layer first
		/// leaves its old parent, then is inserted at index, reparented and taken off the root
		/// list. Adding a layer that is already a child does nothing.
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
			if (_children.Contains(layer))
				return;

			// Detaching from the old parent also puts the layer on the root list for a moment, so
			// the removal from that list has to come after reparenting.
			layer.parent = null;
			_children.Insert(index, layer);
			layer.transform.parent = transform;
			layer.RemoveFromRootLayers();
			// Depths are reassigned from the top of the tree, because the insertion can change the
			// z of every layer after it.
			root.UpdateZ();
			layer.UpdateMeshOpacity(worldOpacity * layer.opacity);
		}

		/// <summary>
		/// Walks backwards so removals do not shift the entries still to visit; entries that are
		/// destroyed or reparented elsewhere are only dropped from the list.
		/// </summary>
		public void RemoveAllChildren() {
			for (int i = _children.Count - 1; i >= 0; i--) {
				// Setting parent to null also removes the child from _children and makes it a
				// root.
				if (_children[i] && _children[i].parent == this) {
					_children[i].parent = null;
				} else {
					_children.RemoveAt(i);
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

		/// <summary>
		/// Rebuilds _children from the transform's direct children in hierarchy order, replacing
		/// the serialized list, and registers the layer as a root when no layer is above it.
		/// </summary>
		void Awake() {
			_children.Clear();
			foreach (Transform t in transform) {
				var child_layer = t.GetComponent<AULayer>();
				if (child_layer) {
					_children.Add(child_layer);
				}
			}
			
			if (transform.parent == null || transform.parent.GetComponent<AULayer>() == null) {
				AddToRootLayers();
			}
		}

		/// <summary>
		/// Only roots assign depths and push opacity, because both walk down through the whole
		/// subtree.
		/// </summary>
		void Start() {
			if (this == root) {
				UpdateZ();
				UpdateMeshOpacity(opacity);
			}
		}
		
		/// <summary>
		/// The dispatcher is the last root in the list whose own GameObject is active. After
		/// sorting, that is the active root with the lowest world z.
		/// </summary>
		void Update() {
			AULayer editing_layer = null;
			for (int i = 0; i < _rootLayers.Count; i++) {
				if (_rootLayers[i].gameObject.activeSelf)
					editing_layer = _rootLayers[i];
			}
			
			// Touches are polled only in play mode and not during a scene transition, and only by
			// that one layer, so each touch is sent once per frame.
			if (Application.isPlaying && _rootLayers.Count > 0 && this == editing_layer && !AUScene.isPlayingTransition) {
				DetectTouch();
			}
		}
		
		void LateUpdate() {
			if (_anchor != _previousAnchor) {
				var sprite = GetComponent<AUSprite>();
				if (sprite) {
					sprite.OnAnchorChanged();
				}
				_previousAnchor = _anchor;
			}
			
			// Keep the root sorted, so that we don't have to sort layers when we receive touches.
			if (_rootLayers.Count > 0 && (this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy))) {
				// Descending z puts the lowest-z root last; StartTouchEvent walks from the end, so
				// that root gets touches first.
				_rootLayers = _rootLayers.OrderByDescending(layer => layer.transform.position.z).ToList();
			}
		}
		
		/// <summary>
		/// Setting enabled back to true undoes a disable of this component.
		/// </summary>
		void OnDisable() {
			enabled = true;
		}
		
		/// <summary>
		/// Clearing the parent puts the layer on the root list, so it must be taken off again right
		/// after.
		/// </summary>
		void OnDestroy() {
			parent = null;
			RemoveFromRootLayers();
		}

		// Update z value recursively so that the ordering of nodes is maintained
		void UpdateZ() {
			// Sets the root's local z to camera z plus the camera's far distance. Each step is
			// minus half the near-to-far span over MAX_LAYER_COUNT. For a camera at z -10, near
			// 0.3 and far 1000, the root gets 990 and the step is -0.9997.
			float camera_z = Camera.main.transform.position.z;
			
			float far_z_limit = camera_z + Camera.main.near;
			float near_z_limit = camera_z + Camera.main.far;
			
			float z_increment = -(near_z_limit - far_z_limit) / 2 / MAX_LAYER_COUNT;
			var total_z = near_z_limit;
			RecursivelyUpdateZ(total_z, z_increment);
		}
		
		// returns total Z
		// does not update if _manual_z is true
		float RecursivelyUpdateZ(float current_z, float increment) {
			// A manual-z layer keeps its own z, and its children are numbered from one increment
			// on; its caller gets back the current_z it passed in unchanged.
			if (_manualZ) {
				var next_z = increment;
				foreach (var child_layer in _children) {
					next_z = child_layer.RecursivelyUpdateZ(next_z, increment);
				}
				
				// ignore total_z when manual z
				return current_z;
			}
			
			// update for self.
			var trans_pos = transform.localPosition;
			transform.localPosition = new Vector3(trans_pos.x, trans_pos.y, current_z);
			
			// update for children
			var next = increment;
			// The children's local z values chain: each child starts where the previous child's
			// subtree ended. Three leaf children get 1, 2 and 3 increments, and the layer returns
			// its own z plus 4 increments.
			foreach (var child_layer in _children) {
				next = child_layer.RecursivelyUpdateZ(next, increment);
			}
			
			// return total_z.
			return current_z + next;
		}

		/// <summary>
		/// Guards against duplicates, since Awake, the parent setter and AddChildAt can all
		/// register the same layer.
		/// </summary>
		void AddToRootLayers() {
			if (_rootLayers.Contains(this))
				return;
			_rootLayers.Add(this);
		}
		
		void RemoveFromRootLayers() {
			_rootLayers.Remove(this);
		}

		/// <summary>
		/// A reference type, so one instance passed to several layers is shared. Making it
		/// swallowed by one receiver changes what every later receiver sees.
		/// </summary>
		class AUInternalTouchEvent {
			int _fingerId;
			Ray _ray;
			Vector2 _pos;
			TouchPhase _phase;

			public AUInternalTouchEvent(int fingerId, Ray ray, Vector2 pos, TouchPhase phase) {
				_fingerId = fingerId;
				_ray = ray;
				_pos = pos;
				_phase = phase;
			}
			
			public AUInternalTouchEvent(AUInternalTouchEvent evt) {
				_fingerId = evt.fingerId;
				_ray = evt.ray;
				_pos = evt.pos;
				_phase = evt.phase;
			}

			public int fingerId {
				get { 
					return _fingerId;
				}
			}
			
			public Ray ray {
				get {
					return _ray;
				}
			}
			
			public Vector2 pos {
				get {
					return _pos;
				}
			}
			
			public TouchPhase phase {
				get {
					return _phase;
				}
			}
			
			/// <summary>
			/// Swallowing is shown only by turning the phase into Canceled; later layers then run
			/// just their cancel branch for this finger.
			/// </summary>
			public void MakeSwallowed () {
				_phase = TouchPhase.Canceled;
			}
		};

		/// <summary>
		/// Every root gets the same event object, from the end of the list forward, so a swallow at
		/// one root reaches the roots visited after it.
		/// </summary>
		void StartTouchEvent(AUInternalTouchEvent evt) {
			// In case a touch listener creates new layers, this list should be made new
			var current_layers = new List<AULayer>(_rootLayers);
			for (int i = current_layers.Count - 1; i >= 0; i--) {
				current_layers[i].PropagateTouchEvent(evt);
			}
		}
		
		/// <summary>
		/// Moves the layer to the end of _children, which PropagateTouchEvent visits first.
		/// </summary>
		public void MoveChildLayerToTop(AULayer layer) {
			int index = 0;
			for (int i = _children.Count - 1; i >= 0; i--) {
				if (layer == _children[i]) {
					index = i;
					break;
				}
			}
			
			_children.RemoveAt(index);
			_children.Add(layer);
		}

		/// <summary>
		/// Turns the incoming position into this layer's local frame, lets children handle the
		/// event first, then handles it here. A child's swallow flows back up through evt.
		/// </summary>
		void PropagateTouchEvent(AUInternalTouchEvent evt) {
			// check if children touch is disabled
			if (_childrenTouchDisabled)
				return;

			// A layer that is invisible under this flag returns before it or any of its children
			// sees the event.
			if (_disableTouchWhenInvisible && opacity == 0)
				return;

			// Roots receive a zero position, so they and ray-cast layers find their local point by
			// intersecting the ray with their own plane; other layers map their parent's local
			// point through the inverse matrix.
			Vector2 pos;
			if (_rayCastTouch || parent == null) {
				pos = FindIntersectionPos(evt.ray);
			} else {
				pos = ParentToLocal(evt.pos);
			}
			
			bool touch_out = false;
			// Tests the [0, size] box whatever the anchor is. Only a Began outside it skips the
			// children, and this layer still processes the event.
			if (_touchInRectOnly) {
				if (pos.x < 0 || pos.x > size.x || pos.y < 0 || pos.y > size.y) {
					if (evt.phase == TouchPhase.Began) {
						touch_out = true;
					}
				}
			}
			
			// Children get a separate event in this layer's frame, so their swallow first lands on
			// my_evt and only reaches evt through the check below.
			var my_evt = new AUInternalTouchEvent(evt.fingerId, evt.ray, pos, evt.phase);
			if (!touch_out) {
				// Propagate to children
				// In case a touch listener creates new layers, this list should be made new
				var current_layers = new List<AULayer>(_children);
				for (int i = current_layers.Count - 1; i >= 0; i--) {
					var layer = current_layers[i];
					layer.PropagateTouchEvent(my_evt);
				}
				// When children may not swallow for this layer, a child's cancel is undone by
				// rebuilding the event with the original phase.
				if (!_touchSwallowedByChildren && my_evt.phase != evt.phase && my_evt.phase == TouchPhase.Canceled) {
					my_evt = new AUInternalTouchEvent(evt.fingerId, evt.ray, pos, evt.phase);
				}
			}
			
			ProcessTouchEvent(my_evt);
			// If the event became Canceled here or in a child, the incoming event is marked too,
			// so the layers after this one see the swallow.
			if (my_evt.phase != evt.phase && my_evt.phase == TouchPhase.Canceled) {
				evt.MakeSwallowed();
			}
		}
		
		/// <summary>
		/// Swallowing touches outside the rectangle happens in this method or in listeners. Fingers
		/// whose touch began inside are tracked until they end or are canceled.
		/// </summary>
		void ProcessTouchEvent(AUInternalTouchEvent evt) {
			if (evt.phase == TouchPhase.Began) {
				if (ContainsLocalPoint(evt.pos)) {
					if (_swallowsTouches && gameObject.activeInHierarchy) {
						evt.MakeSwallowed();
					}
					// Past _maxTouches the finger is not recorded and no listener hears of it, but
					// the swallow above still applies.
					if (_fingersLocalPos.Count < _maxTouches) {
						_fingersLocalPos[evt.fingerId] = evt.pos;
						
						// Detected touch within this node. Delegate events to the listeners
						foreach (var listener in listeners) {
							var move_evt = new AUTouchEvent(evt.fingerId, evt.pos);
							if (listener.OnLayerTouchBegan (this, move_evt)) {
								evt.MakeSwallowed();
							}                
						}
					}
				} else {
					// A Began outside the rectangle forgets any old record for this finger id.
					_fingersLocalPos.Remove(evt.fingerId);
				}
			} else if (evt.phase == TouchPhase.Moved || evt.phase == TouchPhase.Stationary) {
				// A swallowing layer blocks moves over its rectangle even when the finger began
				// elsewhere.
				if (ContainsLocalPoint(evt.pos) && _swallowsTouches && gameObject.activeInHierarchy) {
					evt.MakeSwallowed();
				}
				
				// If the layer has previously received Began event with this finger id...
				if (_fingersLocalPos.ContainsKey(evt.fingerId)) {
					_fingersLocalPos[evt.fingerId] = evt.pos;

					// Detected touch within this node. Delegate events to the listeners
					foreach (var listener in listeners) {
						var move_evt = new AUTouchEvent(evt.fingerId, evt.pos);
						if (listener.OnLayerTouchMoved (this, move_evt)) {
							evt.MakeSwallowed();
						}                
					}
				}
			} else if (evt.phase == TouchPhase.Ended) {
				// The record is removed before listeners run, so touchesCount already leaves out
				// this finger inside OnLayerTouchEnded.
				if (ContainsLocalPoint(evt.pos) && _swallowsTouches && gameObject.activeInHierarchy) {
					evt.MakeSwallowed();
				}
				if (_fingersLocalPos.ContainsKey(evt.fingerId)) {
					_fingersLocalPos.Remove(evt.fingerId);
					
					// Detected touch within this node. Delegate events to the listeners
					foreach (var listener in listeners) {
						if (listener is AUTouchListener) {
							var move_evt = new AUTouchEvent(evt.fingerId, evt.pos);
							if ((listener as AUTouchListener).OnLayerTouchEnded (this, move_evt)) {
								evt.MakeSwallowed();
							}                
						}
					}
				}
			} else if (evt.phase == TouchPhase.Canceled) {
				// Canceled events come from Unity or from a swallow higher up; they only release
				// fingers this layer tracks, and listener return values are not used here.
				if (_fingersLocalPos.ContainsKey(evt.fingerId)) {
					_fingersLocalPos.Remove(evt.fingerId);
					
					// Detected touch within this node. Delegate events to the listeners
					foreach (var listener in listeners) {
						if (listener is AUTouchListener) {
							var move_evt = new AUTouchEvent(evt.fingerId, evt.pos);
							(listener as AUTouchListener).OnLayerTouchCanceled (this, move_evt);
						}
					}
				}
			}
		}

		/// <summary>
		/// Depth-first, children before this layer, telling listeners of each tracked finger with
		/// its last local position.
		/// </summary>
		void CancelChildrenTouches() {
			// In case a touch listener creates new layers, this list should be made new
			var current_layers = new List<AULayer>(_children);
			for (int i = current_layers.Count - 1; i >= 0; i--) {
				var layer = current_layers[i];
				layer.CancelChildrenTouches();
			}
			
			// Keys are copied first because removing from a Dictionary while enumerating it
			// throws.
			var finger_ids = new List<int>();
			foreach (var kv_pair in _fingersLocalPos) {
				finger_ids.Add(kv_pair.Key);
			}
			
			foreach (var id in finger_ids) {
				var pos = _fingersLocalPos[id];
				_fingersLocalPos.Remove(id);
				
				foreach (var listener in listeners) {
					if (listener is AUTouchListener) {
						var move_evt = new AUTouchEvent(id, pos);
						(listener as AUTouchListener).OnLayerTouchCanceled (this, move_evt);
					}
				}
			}
		}
		
		/// <summary>
		/// Intersects the ray with the plane through the layer's world position that faces its
		/// forward axis. The hit is projected onto the right and up axes and divided by lossy scale
		/// to give a local position.
		/// </summary>
		Vector2 FindIntersectionPos(Ray ray) {
			var center = transform.position;
			Plane p = new Plane(transform.forward, center);
			float dist = 0;
			
			if (p.Raycast(ray, out dist)) {
				var pos = ray.GetPoint(dist);
				var diff = pos - center;
				var local_2d = new Vector2(Vector3.Dot(diff, transform.right), Vector3.Dot(diff, transform.up));
				return new Vector2(local_2d.x / transform.lossyScale.x, local_2d.y / transform.lossyScale.y);
			} else {
				// A ray that misses the plane gets a far-off point that ContainsLocalPoint rejects
				// unless the layer is huge.
				return new Vector2(1000000, 1000000);
			}
		}

		/// <summary>
		/// Only Unity touch input is polled; mouse input is not turned into events here.
		/// </summary>
		void DetectTouch() {
			DetectTouchMobile();
		}
		
		Vector2 _previousMouseScreenPos;
		/// <summary>
		/// Turns the left mouse button into finger 0. Moved is sent only when the pointer has moved
		/// more than MOUSE_MOVE_THRESHOLD pixels since the last event, so a still mouse sends
		/// nothing between down and up.
		/// </summary>
		void DetectTouchMouse() {
			if (!Camera.main)
				return;

			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			var finger_id = 0;
			if (Input.GetMouseButtonDown(0)) {
				var evt = new AUInternalTouchEvent(finger_id, ray, Vector2.zero, TouchPhase.Began);
				StartTouchEvent(evt);
				_previousMouseScreenPos = Input.mousePosition;
			} else if (Input.GetMouseButtonUp(0)) {
				var evt = new AUInternalTouchEvent(finger_id, ray, Vector2.zero, TouchPhase.Ended);
				StartTouchEvent(evt);
				_previousMouseScreenPos = Input.mousePosition;
			} else if (Input.GetMouseButton(0) && Vector2.Distance(Input.mousePosition, _previousMouseScreenPos) > MOUSE_MOVE_THRESHOLD) {
				var evt = new AUInternalTouchEvent(finger_id, ray, Vector2.zero, TouchPhase.Moved);
				StartTouchEvent(evt);
				_previousMouseScreenPos = Input.mousePosition;
			}
		}
		
		/// <summary>
		/// Each Unity touch becomes its own event carrying a camera ray; layers work out their
		/// positions from that ray or from their parent's result.
		/// </summary>
		void DetectTouchMobile() {
			if (!Camera.main) {
				Debug.LogWarning("Touch was not handled because there is no main camera.");
				return;
			}

			foreach (Touch touch in Input.touches) {
				var ray = Camera.main.ScreenPointToRay(touch.position);
				var evt = new AUInternalTouchEvent(touch.fingerId, ray, Vector2.zero, touch.phase);
				StartTouchEvent(evt);
			}
		}
		
		// Get the point in world space that falls in the ray and lies at the z position of the layer.
		Vector2 GetWorldPosOnRay(Ray ray) {
			// Solves origin.z + t*direction.z for the layer's world z, then takes x and y of the
			// ray at that t.
			var layer_world_z = transform.position.z;
			var z_diff = layer_world_z - ray.origin.z;
			var t = z_diff / ray.direction.z;
			return new Vector2(ray.origin.x + ray.direction.x * t, ray.origin.y + ray.direction.y * t);
		}

		// Update all children too.
		void UpdateMeshOpacity(float alpha) {
			// Sets the alpha of every vertex color, keeping RGB, then sends down alpha times each
			// child's own opacity so children end up at their world opacity.
			if (mesh) {
				var colors = mesh.colors;
				for (int i = 0; i < colors.Length; i++) {
					var c = colors[i];
					c.a = alpha;
					colors[i] = c;
				}
				mesh.colors = colors;
			}
			foreach (var child in _children) {
				if (child) {
					child.UpdateMeshOpacity(alpha * child.opacity);
				}
			}
		}
		
		/// <summary>
		/// Overwrites every vertex color, alpha included, with the same color down the whole
		/// subtree, without the opacity multiplication that UpdateMeshOpacity does.
		/// </summary>
		public void UpdateMeshColor(Color new_color) {
			if (mesh) {
				var colors = mesh.colors;
				for (int i = 0; i < colors.Length; i++) {
					colors[i] = new_color;
				}
				mesh.colors = colors;
			}
			foreach (var child in _children) {
				if (child) {
					child.UpdateMeshColor(new_color);
				}
			}
			return;
		}

		/// <summary>
		/// Syncing _previousAnchor keeps LateUpdate from calling OnAnchorChanged for the current
		/// anchor.
		/// </summary>
		public void OnVerticesUpdate() {
			_previousAnchor = _anchor;
		}

		/// <summary>
		/// Orders layers by world z ascending, with equal z comparing as 0.
		/// </summary>
		public int CompareTo(System.Object o) {
			var layer = (AULayer)o;
			if (transform.position.z > layer.transform.position.z)
				return 1;
			else if (transform.position.z < layer.transform.position.z)
				return -1;
			else
				return 0;
		}

		/// <summary>
		/// Walks a copy of the root list, because listener callbacks can add or remove layers.
		/// </summary>
		public static void CancelAllTouches() {
			var current_layers = new List<AULayer>(_rootLayers);
			for (int i = current_layers.Count - 1; i >= 0; i--) {
				current_layers[i].CancelChildrenTouches();
			}
		}
	}
}
