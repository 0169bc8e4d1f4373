using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
  /// <summary>
  /// AULayer is the most basic UI component. All other UI components (e.g. AUSprite,
  /// AULabel, AUButton, etc) extend from AULayer.
  ///
  /// AULayer can be anchored either at the bottom-left corner, top-left corner,
  /// bottom-center, top-center or the center. Once a layer has been anchored at one
  /// of those places, all of the layer's properties (e.g. position, rotation, etc)
  /// will be relative to its anchor point. This is especially useful for positioning
  /// a UI component at the corners of a mobile device's screen.
  ///
  /// Besides, all AULayers in a scene can be organized in a tree structure. The root of
  /// the tree is the background layer which fills the whole screen. The leaves of
  /// the tree are the info layers which display the texts and images that the user
  /// sees and interacts with. Parent layers are used to group similar info layers
  /// together, so that certain operations can be done on them at the same time. For
  /// example, toggling the opacity of a parent layer will also toggle the opacity of
  /// its children layers.
  ///
  /// Since AULayers can capture user touches, the capturing functionality is also
  /// organized in a tree structure. If the root captures a touch, it propagates
  /// through the child layers at a certain order. The bottom leaf is the first to
  /// capture a touch. After it, the touch moves back up the tree till it reaches the
  /// root. The default behavior of touch propagation is captured layers will block
  /// the successive layers. Nonetheless, there're some exceptions. A layer can
  /// capture any number of finger touches if it wants. A layer can also allow touches
  /// to pass when it is invisible, so that another layer can do other things.
  /// The touch propagation model is similar to DOM in HTML.
  /// </summary>
  [AddComponentMenu("Calmenia/AU Layer")]
  [ExecuteInEditMode]
  public class AULayer : AUListenableMonoBehaviour<AUTouchListener>, IComparable
  {
    public enum Anchor
    {
      Center,
      BottomLeft,
      TopLeft,
      BottomCenter,
      TopCenter
    }

    /// <summary>
    /// Renders are arranged from back to front. Maximum layer supported by
    /// Unity is 32. Calmenia Book Engine supports 500 layers. Layers are sorted
    /// based on their relative z-depth. However, some very special layer
    /// should always appear at the front even though it has a farther
    /// z-depth. Therefore we add this constant so that we can skip some
    /// z-depth value.
    /// </summary>
    private const int MAX_LAYER_COUNT = 500;

    private static List<AULayer> _rootLayers = new List<AULayer>();

    /// <summary>
    /// All the top level layers.
    /// </summary>
    public static string[] rootLayerNames
    {
      get
      {
        // A snapshot of the root names; later changes to the root list do not affect it.
        string[] layerNames = new string[_rootLayers.Count];
        for (int i=0; i<_rootLayers.Count; ++i)
          layerNames[i] = _rootLayers[i].name;
        return layerNames;
      }
    }

    private const float MOUSE_MOVE_THRESHOLD = 0.5f;

    [SerializeField]
    private bool _gizmosEnabled = true;

    /// <summary>
    /// If this property is set to false, layers will still capture touches
    /// even though they are invisible. If the tag is set to true, layers
    /// will disable touch functionality if it's invisible, therefore touches
    /// will be passed to lower layers.
    /// </summary>
    [SerializeField]
    private bool _disableTouchWhenInvisible = true;

    /// <summary>
    /// If it is set to false, touchBegan will be passed to lower layers
    /// regardless of whether it is captured by this layer or not. If it is set to true,
    /// touchBegan will be either blocked by lower layers or passed to lower layers.
    /// The reason why we need this property is that sometimes a child needs to
    /// execute a certain action after all events are processed by parent layer.
    /// </summary>
    [SerializeField]
    private bool _touchSwallowedByChildren = true;

    /// <summary>
    /// How many different fingers that a layer can hold at the same time.
    /// </summary>
    [SerializeField]
    private int _maxTouches = 1;

    /// <summary>
    /// When a layer is re-sized or moved around, its anchor point remains
    /// unchanged. The default value is BottomLeft.
    /// </summary>
    /// <see cref="Anchor"/>
    [SerializeField]
    private Anchor _anchor = Anchor.BottomLeft;

    /// <summary>
    /// The opacity value which the layer is multiplied by. Note that both the
    /// attempst to read or change the value will always read or effect the
    /// local opacity value instead of the world one.
    /// </summary>
    /// <see cref="worldOpacity"/>
    [SerializeField]
    private float _opacity = 1f;

    /// <summary>
    /// If this property is set to true, the layer and its children are
    /// incapable of touching even though the parent layer and the parent's
    /// parent layer are touchable.
    /// </summary>
    [SerializeField]
    private bool _childrenTouchDisabled;

    /// <summary>
    /// If it is set to true, the layer doesn't use depth (or z-axis) for
    /// drawing. Instead, its children layers will decide the z-depth for
    /// themselves.
    /// </summary>
    [SerializeField]
    private bool _manualZ;

    [SerializeField]
    private Vector2 _customSize = Vector2.zero;

    [SerializeField]
    private List<AULayer> _children = new List<AULayer>();

    private Vector2 _previousMouseWorldPos;

    /// <summary>
    /// An dictionary where the key is finger id and value is finger position (of
    /// course finge's world position).
    /// </summary>
    private Dictionary<int, Vector2> _fingersWorldPos = new Dictionary<int, Vector2>();

    private Transform _transform;

    private MeshFilter _meshFilter;
    private Anchor _previousAnchor = Anchor.BottomLeft;

    private Camera _orthographicCam;
    private GameObject _orthographicCamRenderTexture;


    /// <summary>
    /// The transform of the gameobject. For performance reasons, we cache the transform
    /// for every layer.
    /// </summary>
    public Transform transform
    {
      get
      {
        // The Unity null check lets a destroyed cached transform be fetched again.
        return _transform ? _transform : _transform = base.transform;
      }
    }

    /// <summary>
    /// Get/set the layer size. By default, layer size is generated based on its sprite.
    /// If user setup a customized size value, layer size will use that value instead.
    /// </summary>
    public Vector2 size
    {
      get
      {
        // Mesh bounds take priority over the custom size. They are in local space, so scale is not
        // included.
        if (mesh)
        {
          Vector3 size = mesh.bounds.size;
          return new Vector2(size.x, size.y);
        }
        return _customSize;
      }

      set
      {
        // A value with a negative component is ignored as a whole.
        if (value.x >= 0 && value.y >= 0)
          _customSize = value;
      }
    }

    /// <summary>
    /// Get/set the current position relative to its parent.
    /// </summary>
    public Vector2 position
    {
      get
      {
        Vector3 pos = transform.localPosition;
        return new Vector2(pos.x, pos.y);
      }

      set
      {
        transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
      }
    }

    /// <summary>
    /// Get/set the current position in world coordinates.
    /// </summary>
    public Vector2 worldPosition
    {
      get
      {
        Vector3 pos = transform.position;
        return new Vector2(pos.x, pos.y);
      }

      set
      {
        transform.position = new Vector3(value.x, value.y, transform.position.z);
      }
    }

    /// <summary>
    /// Get/set the current position in screen coordinates. Screen coordinates
    /// means (0, 0) is the left bottom corner of the screen and
    /// (screen.width, screen.height) is the right top corner of the screen.
    /// Not be confused with device pixel resolution.
    /// </summary>
    public Vector2 screenPosition
    {
      get
      {
        if (Camera.main != null)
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
        if (Camera.main != null)
        {
          // The layer keeps its own z, and only x and y come from the converted point.
          Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(value.x, value.y, 0));
          transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        }
        else
        {
          Debug.LogError("Access screenPosition when there is no main camera");
        }
      }
    }

    /// <summary>
    /// Get/set the current position of the layer center relative to its parent.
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
            // Example: with BottomLeft, size (100,50), position (0,0), scale 1 and no rotation,
            // this gives (50,25).
            return LocalToParent(size / 2);
          case Anchor.TopLeft:
            Vector2 size1 = size;
            return LocalToParent(new Vector2(size1.x / 2, -size1.y / 2));
          case Anchor.BottomCenter:
            Vector2 size2 = size;
            return LocalToParent(new Vector2(0, size2.y / 2));
          case Anchor.TopCenter:
            Vector2 size3 = size;
            return LocalToParent(new Vector2(0, -size3.y / 2));
          default:
            return position;
        }
      }
      set
      {
        // The center moves one-to-one with the position, so shifting the position by the
        // difference puts the center on value.
        position += value - center;
      }
    }

    /// <summary>
    /// Get/set the position of the center in world coordinates.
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
            Vector2 size1 = this.size;
            return LocalToWorld(new Vector2(size1.x / 2, -size1.y / 2));
          case Anchor.BottomCenter:
            Vector2 size2 = this.size;
            return LocalToWorld(new Vector2(0, size2.y / 2));
          case Anchor.TopCenter:
            Vector2 size3 = this.size;
            return LocalToWorld(new Vector2(0, -size3.y / 2));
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
    /// Get/set the position of the center in screen coordinates.
    /// </summary>
    public Vector2 screenCenter
    {
      get
      {
        if (Camera.main != null)
        {
          Vector3 pos = Camera.main.WorldToScreenPoint(new Vector3(worldCenter.x, worldCenter.y, 0));
          return new Vector2(pos.x, pos.y);
        }
        else
        {
          Debug.LogError("Access screenCenter when there is no main camera");
          return Vector2.zero;
        }
      }

      set
      {
        if (Camera.main != null)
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

    /// <summary>
    /// Get/set the layer rotation in degrees relative to its parent.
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

    /// <summary>
    /// Get/set the layer rotation in degrees in world coordinates.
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
    /// Get/set the layer rotation in degrees relative to screen.
    /// </summary>
    public float screenRotation
    {
      get
      {
        if (Camera.main != null)
        {
          // Example: a world rotation of 30 under a camera rolled 10 gives 20.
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
        if (Camera.main != null)
          worldRotation = value + Camera.main.transform.eulerAngles.z;
        else
          Debug.LogError("Access screenRotation when there is no main camera");
      }
    }

    /// <summary>
    /// Get/set the layer scale in its local axes.
    /// </summary>
    public Vector2 scale
    {
      get
      {
        return transform.localScale;
      }

      set
      {
        Vector3 pos = transform.localScale;
        transform.localScale = new Vector3(value.x, value.y, pos.z);
      }
    }

    public int childCount
    {
      get
      {
        return _children.Count;
      }
    }

    private Matrix4x4 matrix
    {
      get
      {
        // This is rebuilt from the local transform on every call. The z position is dropped, so
        // the parent conversions are purely 2D.
        Vector2 s = scale;
        Vector2 p = position;
        Vector3 scaleVector = new Vector3(s.x, s.y, 1);
        Vector3 positionVector = new Vector3(p.x, p.y, 0);
        Quaternion rotationQuaternion = Quaternion.Euler(new Vector3(0, 0, this.rotation));
        return Matrix4x4.TRS(positionVector, rotationQuaternion, scaleVector);
      }
    }

    private MeshFilter meshFilter
    {
      get
      {
        return _meshFilter ? _meshFilter : _meshFilter = GetComponent<MeshFilter>();
      }
    }

    public AULayer root
    {
      get
      {
        AULayer node = this;
        AULayer parent = null;
        // The walk goes up through transform parents and stops at the first transform that is not
        // an AULayer.
        while ((parent = node.parent))
          node = parent;
        return node;
      }
    }

    /// <summary>
    /// Get/set the parent node. Setting parent to null will make the layer be the
    /// root node of its all children.
    /// </summary>
    /// <value>The parent.</value>
    public AULayer parent
    {
      get
      {
        Transform parentTransform = transform.parent;
        if (parentTransform)
          return parentTransform.GetComponent<AULayer>();
        else
          return null;
      }

      set
      {
        if (value)
        {
          // AddChildAt appends the layer and also detaches it from any previous parent.
          value.AddChildAt(this, value.childCount);
        }
        else
        {
          AULayer parent = this.parent;
          if (parent)
            parent._children.Remove(this);
          // After this, the layer is a root, and opacity is recomputed below from its own value
          // alone.
          transform.parent = null;
          // Since the layer is removed from its parent node, it becomes a root
          // node instead.
          AddToRootLayers();
        }

        this.UpdateMeshOpacity(worldOpacity);
      }
    }

    /// <summary>
    /// Get/set the opacity value which the layer is multiplied by. Note that both
    /// the attempst to read or change the value will always read or effect the
    /// local opacity value instead of the world one.
    /// </summary>
    /// <see cref="worldOpacity"/>
    public float opacity
    {
      get
      {
        return _opacity;
      }
      set
      {
        // Touches are cancelled only on the change from visible to invisible, and the test uses
        // the unclamped value. The value is then clamped, e.g. 1.5 becomes 1 and -0.2 becomes 0.
        if (_disableTouchWhenInvisible && _opacity > 0.0f && value <= 0.0f)
          CancelChildrenTouches();
        _opacity = Mathf.Clamp01(value);
        this.UpdateMeshOpacity(worldOpacity);
      }
    }

    /// <summary>
    /// The aggregated value of the layer's opacity and its parents, grandparents,
    /// greatgrandparents and all ancestors' opacity values. Also known as the ultimate
    /// opacity of the layer.
    /// </summary>
    public float worldOpacity
    {
      get
      {
        // The opacities of all ancestors are multiplied on every read, e.g. 0.5 × 0.4 × 1 = 0.2.
        AULayer parent = this.parent;
        if (parent)
          return parent.worldOpacity * _opacity;
        else
          return _opacity;
      }
    }

    /// <summary>
    /// How many fingers are touching the layer now. It can not exceed maxTouches.
    /// </summary>
    public int touchesCount
    {
      get
      {
        return _fingersWorldPos.Count;
      }
    }

    /// <summary>
    /// If it is set to false, both this layer and its parents will accept
    /// the same touch. It is likely the layer placed below is not accessible
    /// if its parent is set to false. If it is set to true, the layer will
    /// block all touch events for its children layers. That means for each touch,
    /// only one child layer is able to accept both begin and continue, as well as stop
    /// events.
    /// </summary>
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

    [SerializeField]
    private bool _swallowsTouches;

    /// <summary>
    /// If this property is set to true, the layer and its children are
    /// incapable of touching even though the parent layer and the parent's
    /// parent layer are touchable.
    /// </summary>
    public bool childrenTouchDisabled
    {
      get
      {
        return _childrenTouchDisabled;
      }

      set
      {
        // Touches are cancelled only on the change from false to true.
        if (!_childrenTouchDisabled && value)
          CancelChildrenTouches();
        _childrenTouchDisabled = value;
      }
    }

    /// <summary>
    /// If this property is set to false, layers will still capture touches
    /// even though they are invisible. If the tag is set to true, layers
    /// will disable touch functionality if it's invisible, therefore touches
    /// will be passed to lower layers.
    /// </summary>
    public bool disableTouchWhenInvisible
    {
      get
      {
        return _disableTouchWhenInvisible;
      }

      set
      {
        // Held touches are cancelled when the layer is already invisible and this flag turns on,
        // since from then on the layer stops receiving them.
        if (opacity == 0.0f && !_disableTouchWhenInvisible && value)
          CancelChildrenTouches();
        _disableTouchWhenInvisible = value;
      }
    }

    /// <summary>
    /// If it is set to false, touchBegan will be passed to lower layers
    /// regardless of whether it is captured by this layer or not. If it is set to true,
    /// touchBegan will be either blocked by lower layers or passed to lower layers.
    /// The reason why we need this property is that sometimes a child needs to
    /// execute a certain action after all events are processed by parent layer.
    /// </summary>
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

    /// <summary>
    /// How many different fingers that a layer can hold at the same time.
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
          _maxTouches = value;
      }
    }

    /// <summary>
    /// When a layer is re-sized or moved around, its anchor point remains
    /// unchanged. The default value is BottomLeft.
    /// </summary>
    /// <see cref="Anchor"/>
    public Anchor anchor
    {
      get
      {
        return _anchor;
      }

      set
      {
        if (_anchor == value)
          return;
        // The center is kept in place while the anchor changes. Children are then shifted so that
        // they stay where they were. Example: a layer of size 100x50 at (0,0) goes from BottomLeft
        // to Center. The new position is (50,25), the old origin lies at (-50,-25) in the new
        // local space, and a child at (10,10) moves to (-40,-15).
        Vector2 originalCenter = center;
        Vector2 originalPosition = position;
        _anchor = value;
        center = originalCenter;
        Vector2 newPosition = ParentToLocal(originalPosition);
        Vector2 positionOffset = Vector2.zero - newPosition;
        foreach (AULayer child in _children)
          child.position -= positionOffset;
      }
    }

    /// <summary>
    /// If it is set to true, the layer doesn't use depth (or z-axis) for
    /// drawing. Instead, its children layers will decide the z-depth for
    /// themselves.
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

    public Mesh mesh
    {
      get
      {
        if (meshFilter)
        {
          // In edit mode the shared mesh is used, because reading MeshFilter.mesh instantiates a
          // per-object copy. A play-mode mesh with no vertices counts as absent, so size falls
          // back to the custom size.
          if (!Application.isPlaying)
            return meshFilter.sharedMesh;
          else
            return (meshFilter.mesh.vertices.Length > 0) ? meshFilter.mesh : null;
        }
        return null;
      }
    }

    public Camera orthographicCam
    {
      get
      {
        return _orthographicCam;
      }

      set
      {
        _orthographicCam = value;
      }
    }

    public GameObject orthographicCamRenderTexture
    {
      get
      {
        return _orthographicCamRenderTexture;
      }

      set
      {
        _orthographicCamRenderTexture = value;
      }
    }

    /// <summary>
    /// Convert the local position into world position.
    /// </summary>
    /// <returns>The world position.</returns>
    /// <param name="point">The local position.</param>
    public Vector2 LocalToWorld(Vector2 point)
    {
      Vector3 input = new Vector3(point.x, point.y, 0);
      Vector3 output = transform.TransformPoint(input);
      return new Vector2(output.x, output.y);
    }

    /// <summary>
    /// Convert the world position into local position.
    /// </summary>
    /// <returns>The local position.</returns>
    /// <param name="point">The world position.</param>
    public Vector2 WorldToLocal(Vector2 point)
    {
      Vector3 input = new Vector3(point.x, point.y, 0);
      Vector3 output = transform.InverseTransformPoint(input);
      return new Vector2(output.x, output.y);
    }

    /// <summary>
    /// Convert the local position into parent position.
    /// </summary>
    /// <returns>The parent position.</returns>
    /// <param name="point">The local position.</param>
    public Vector2 LocalToParent(Vector2 point)
    {
      Vector3 output = matrix.MultiplyPoint(new Vector3(point.x, point.y, 0));
      return new Vector2(output.x, output.y);
    }

    /// <summary>
    /// Convert the parent position into local position.
    /// </summary>
    /// <returns>The local position.</returns>
    /// <param name="point">The parent position.</param>
    public Vector2 ParentToLocal(Vector2 point)
    {
      Vector3 output = matrix.inverse.MultiplyPoint(new Vector3(point.x, point.y, 0));
      return new Vector2(output.x, output.y);
    }

    /// <summary>
    /// Convert the local position into screen position.
    /// </summary>
    /// <returns>The screen position.</returns>
    /// <param name="point">The local position.</param>
    public Vector2 LocalToScreen(Vector2 point)
    {
      if (Camera.main != null)
      {
        Vector2 worldPos = LocalToWorld(point);
        Vector3 temp = new Vector3(worldPos.x, worldPos.y, 0);
        Vector3 output = Camera.main.WorldToScreenPoint(temp);
        return new Vector2(output.x, output.y);
      }
      else
      {
        Debug.LogError("Calling LocalToScreen when there is no main camera");
        return Vector2.zero;
      }
    }

    /// <summary>
    /// Convert the screen position into local position.
    /// </summary>
    /// <returns>The local position.</returns>
    /// <param name="point">The screen position.</param>
    public Vector2 ScreenToLocal(Vector2 point)
    {
      if (Camera.main != null)
      {
        Vector3 temp = Camera.main.ScreenToWorldPoint(new Vector3(point.x, point.y, 0));
        Vector2 worldPos = new Vector2(temp.x, temp.y);
        return WorldToLocal(worldPos);
      }
      else
      {
        Debug.LogError("Calling ScreenToLocal when there is no main camera");
        return Vector2.zero;
      }
    }

    /// <summary>
    /// If the point is in the layer's boundary. The point is in its
    /// parent's coordinate space. Take care, return false if the layer is invisble.
    /// </summary>
    /// <returns><c>true</c>, if point is in the layer's boundary, <c>false</c> otherwise.</returns>
    /// <param name="point">The point is in its parent's coordinate space.</param>
    public bool ContainsPoint(Vector2 point)
    {
      // A zero scale has no inverse transform, so the point is rejected before any conversion.
      if (scale.x == 0 || scale.y == 0)
        return false;
      Vector2 localPoint = ParentToLocal(point);
      return ContainsLocalPoint(localPoint);
    }

    /// <summary>
    /// If the world position is in the layer's boundary. Take care, return false if
    /// the layer is invisble.
    /// </summary>
    /// <returns><c>true</c>, if point is in the layer's boundary, <c>false</c> otherwise.</returns>
    /// <param name="point">The world point</param>
    public bool ContainsWorldPoint(Vector2 point)
    {
      if (scale.x == 0 || scale.y == 0)
        return false;
      Vector2 localPoint = WorldToLocal(point);
      return ContainsLocalPoint(localPoint);
    }

    /// <summary>
    /// If the screen position is in the layer's boundary. Take care, return false if
    /// the layer is invisble.
    /// </summary>
    /// <returns><c>true</c>, if point is in the layer's boundary, <c>false</c> otherwise.</returns>
    /// <param name="point">The screen point.</param>
    public bool ContainsScreenPoint(Vector2 point)
    {
      if (scale.x == 0 || scale.y == 0)
        return false;
      if (Camera.main != null)
      {
        Vector2 localPoint = ScreenToLocal(point);
        return ContainsLocalPoint(localPoint);
      }
      else
      {
        Debug.LogError("Calling ContainsScreenPoint when there is no main camera");
        return false;
      }
    }

    /// <summary>
    /// If the local position is in the layer's boundary.
    /// </summary>
    /// <returns><c>true</c>, if point is in the layer's boundary, <c>false</c> otherwise.</returns>
    /// <param name="point">The parent position.</param>
    public bool ContainsLocalPoint(Vector2 point)
    {
      Vector2 layerSize = size;
      switch (anchor)
      {
        // The edges count as inside. With Center and size (100,50), x runs from -50 to 50 and y
        // from -25 to 25.
        case Anchor.Center: // anchor at center
          if (point.x >= -layerSize.x / 2 && point.x <= layerSize.x / 2 && point.y >= -layerSize.y / 2 && point.y <= layerSize.y / 2)
            return true;
          break;
        case Anchor.BottomLeft: // anchor at bottom left corner
          if (point.x >= 0 && point.x <= layerSize.x && point.y >= 0 && point.y <= layerSize.y)
            return true;
          break;
        case Anchor.TopLeft: // anchor at top left corner
          if (point.x >= 0 && point.x <= layerSize.x && point.y <= 0 && point.y >= -layerSize.y)
            return true;
          break;
        case Anchor.BottomCenter: // anchor at bottom center
          if (point.x >= -layerSize.x / 2 && point.x <= layerSize.x / 2 && point.y >= 0 && point.y <= layerSize.y)
            return true;
          break;
        case Anchor.TopCenter: // anchor at top center
          if (point.x >= -layerSize.x / 2 && point.x <= layerSize.x / 2 && point.y <= 0 && point.y >= -layerSize.y)
            return true;
          break;
      }
      return false;
    }

    /// <summary>
    /// Adds a AULayer to the front of a list of children.
    /// </summary>
    /// <param name="layer">A specific AULayer.</param>
    /// <param name="index">The specific z-order that the user expects.</param>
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
      // An index equal to Count appends. A layer that is already a child is left where it is.
      if ((index < 0) || (index > _children.Count))
      {
        Debug.LogError("Try to add a child with an out-of-range index");
        return;
      }
      if (_children.Contains(layer))
        return;

      // Detaching first takes the layer out of its old parent's list. That step also registers it
      // as a root, which is undone two lines later.
      layer.parent = null;
      _children.Insert(index, layer);
      layer.transform.parent = transform;

      layer.RemoveFromRootLayers();

      // Since one of root's children layer is added to or removed from another layer node,
      // the root node needs to recalculate z-depth for all layer nodes.
      this.root.UpdateZ();
      // The alpha passed is this layer's world opacity times the child's local opacity, matching
      // what UpdateMeshOpacity expects.
      layer.UpdateMeshOpacity(worldOpacity * layer.opacity);
    }

    /// <summary>
    /// Remove all the layer's children.
    /// </summary>
    public void RemoveAllChildren()
    {
      // The loop runs backwards because setting parent to null removes the entry from _children.
      // Entries that are destroyed or now belong to another parent are removed directly.
      for (int i=_children.Count-1; i>=0; --i)
      {
        if (_children[i] && _children[i].parent == this)
          _children[i].parent = null;
        else
          _children.RemoveAt(i);
      }
    }

    /// <summary>
    /// Gets the child.
    /// </summary>
    /// <returns>The child.</returns>
    /// <param name="index">The out-of-range index.</param>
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
    /// Recording the anchor here keeps LateUpdate from calling OnAnchorChanged for this change.
    /// </summary>
    public void OnVerticesUpdate()
    {
      _previousAnchor = _anchor;
    }

    private void Awake()
    {
      // The child list is rebuilt from the transform hierarchy in sibling order, and that order
      // fixes drawing depth and touch order.
      _children.Clear();
      foreach (Transform child in transform)
      {
        AULayer layer = child.GetComponent<AULayer>();
        if (layer)
          _children.Add(layer);
      }

      // A layer whose transform parent has no AULayer is registered as a root.
      if (!transform.parent || !transform.parent.GetComponent<AULayer>())
        AddToRootLayers();
    }

    private void Start()
    {
      // It is super important we update z value in Start() instead of Awake()
      // because AULayer overrides the ordering of Awake() so that all other
      // monobehaviours can use the AULayer's properties in their Awake() methods
      // Such an update will violate the mutex rule.
      if (this == root)
      {
        UpdateZ();
        UpdateMeshOpacity(opacity);
      }
    }

    private void Update()
    {
      // Only the first active root layer polls input, so each touch is dispatched once per frame
      // instead of once per layer. Input is ignored while a scene transition plays.
      if (Application.isPlaying && _rootLayers.Count > 0 && (this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy)) && !AUScene.isPlayingTransition)
      {
        DetectTouch();
      }
    }

    private void LateUpdate()
    {
      // AUSprite is told about an anchor change once, on the frame after the change.
      if (_anchor != _previousAnchor)
      {
        AUSprite sprite = GetComponent<AUSprite>();
        if (sprite)
          sprite.OnAnchorChanged();
        _previousAnchor = _anchor;
      }

      if (_rootLayers.Count > 0 && (this == _rootLayers.Find(layer => layer.gameObject.activeInHierarchy)))
      {
        // The list is ordered by descending z, keeping roots of equal z in place. StartTouchEvent
        // walks this list from the end, so the root with the smallest z receives a touch first.
        // Only the first active root does this, so the sort runs once per frame.
        _rootLayers = _rootLayers.OrderByDescending(layer => layer.transform.position.z).ToList();
      }
    }

    private void OnDisable()
    {
      // The component re-enables itself at once, so setting enabled to false never stops Update or
      // LateUpdate.
      enabled = true;
    }

    private void OnDestroy()
    {
      // Detaching registers the layer as a root, so removing it from the root list has to come
      // after that.
      parent = null;
      RemoveFromRootLayers();
    }

    /// <summary>
    /// Update the layer depth recursively.
    /// </summary>
    private void UpdateZ()
    {
      float cameraZ = Camera.main.transform.position.z;
      float cameraNear = cameraZ + Camera.main.near;
      float cameraFar = cameraZ + Camera.main.far;

      // Each automatic layer steps toward the camera by this amount, and 500 steps cover half the
      // span between the near and far planes. With the camera at z -10, near 0.3 and far 1000, the
      // span is 999.7 and each step is about -1.
      float increment = -(cameraFar - cameraNear) / 2f / MAX_LAYER_COUNT;
      float initialZ = cameraFar;
      RecursivelyUpdateZ(ref initialZ, increment);
    }

    /// <summary>
    /// Depth-first walk: a parent gets its depth before its children, and later children get nearer
    /// depths than earlier ones. The running value is shared by reference, so siblings continue
    /// where the previous subtree stopped.
    /// </summary>
    private void RecursivelyUpdateZ(ref float currentZ, float increment)
    {
      // A manualZ layer keeps its own depth. Its children count on from it with a local counter,
      // so the running depth of the rest of the tree does not advance for this subtree.
      if (_manualZ)
      {
        float newZ = transform.position.z + increment;
        foreach (AULayer child in _children)
          child.RecursivelyUpdateZ(ref newZ, increment);
      }
      else
      {
        Vector3 currPos = transform.position;
        transform.position = new Vector3(currPos.x, currPos.y, currentZ);
        currentZ += increment;
        foreach (AULayer child in _children)
          child.RecursivelyUpdateZ(ref currentZ, increment);
      }
    }

    private void AddToRootLayers()
    {
      if (_rootLayers.Contains(this))
        return;
      _rootLayers.Add(this);
    }

    private void RemoveFromRootLayers()
    {
      _rootLayers.Remove(this);
    }

    private void StartTouchEvent(AUTouchEvent evt)
    {
      // This is a snapshot, because listeners may add or remove root layers while the event is
      // being dispatched.
      List<AULayer> copy = new List<AULayer>(_rootLayers);
      for (int i = copy.Count - 1; i >= 0; i--)
        copy[i].PropagateTouchEvent(evt);
    }

    private void PropagateTouchEvent(AUTouchEvent evt)
    {
      if (_childrenTouchDisabled)
        return;

      if (_disableTouchWhenInvisible && opacity == 0.0f)
        return;

      // The children are copied because listeners may reparent layers during dispatch. Children
      // run from the last index down, and this layer runs after all of them, so the deepest,
      // latest-added layer handles a touch before its ancestors.
      List<AULayer> copy = new List<AULayer>(_children);
      if (!_touchSwallowedByChildren)
      {
        // Children get their own copy of the event, so a swallow mark set by a child lands on the
        // copy and never on evt.
        AUTouchEvent childEvt = new AUTouchEvent(evt.fingerId, evt.pos, evt.phase);
        for (int i = copy.Count - 1; i >= 0; i--)
        {
          AULayer child = copy[i];
          child.PropagateTouchEvent(childEvt);
        }
      }
      else
      {
        for (int i = copy.Count - 1; i >= 0; i--)
        {
          AULayer child = copy[i];
          child.PropagateTouchEvent(evt);
        }
      }
      ProcessTouchEvent(evt);
    }

    private void ProcessTouchEvent(AUTouchEvent evt)
    {
      if (evt.phase == TouchPhase.Began)
      {
        if (ContainsWorldPoint(evt.pos))
        {
          // The touch is swallowed whenever it falls inside the bounds, even if maxTouches is
          // already reached. With maxTouches 0 the layer never tracks a finger but can still
          // swallow.
          if (_swallowsTouches)
            evt.MakeSwallowed();
          if (_fingersWorldPos.Count < _maxTouches)
          {
            // Make sure we have this fingerId in the list.
            _fingersWorldPos[evt.fingerId] = evt.pos;
            foreach (AUTouchListener listener in listeners)
            {
              Vector2 localPoint = WorldToLocal(evt.pos);
              AUTouchEvent localEvt = new AUTouchEvent(
                  evt.fingerId, localPoint, TouchPhase.Began);
              if (listener.OnLayerTouchBegan(this, localEvt))
                evt.MakeSwallowed();
            }
          }
        }
        else
        {
          // A Began outside the bounds drops any stale entry left under the same finger id.
          _fingersWorldPos.Remove(evt.fingerId);
        }
      }
      else if (evt.phase == TouchPhase.Moved || evt.phase == TouchPhase.Stationary)
      {
        // Stationary touches are reported to listeners as Moved. Delivery depends only on whether
        // the finger id is tracked, so a finger that began inside keeps reporting after it leaves
        // the bounds.
        if (ContainsWorldPoint(evt.pos) && _swallowsTouches)
          evt.MakeSwallowed();
        // This fingerId must exist in the dictionary if the layer is able to receive
        // the touch event. If the dictionary doesn't contain this finger id, the event
        // must be passed to other layers.
        if (_fingersWorldPos.ContainsKey(evt.fingerId))
        {
          _fingersWorldPos[evt.fingerId] = evt.pos;
          foreach (AUTouchListener listener in listeners)
          {
            Vector2 localPoint = WorldToLocal(evt.pos);
            AUTouchEvent localEvt = new AUTouchEvent(
                evt.fingerId, localPoint, TouchPhase.Moved);
            if (listener.OnLayerTouchMoved(this, localEvt))
              evt.MakeSwallowed();
          }
        }
      }
      else if (evt.phase == TouchPhase.Ended)
      {
        if (ContainsWorldPoint(evt.pos) && _swallowsTouches)
          evt.MakeSwallowed();
        // This fingerId must exist in the dictionary if the layer is able to receive
        // the touch event. If the dictionary doesn't contain this fingerId, the event
        // must be passed to other layers.
        if (_fingersWorldPos.ContainsKey(evt.fingerId))
        {
          // The finger is removed before the listeners run, so touchesCount already excludes it
          // inside OnLayerTouchEnded.
          _fingersWorldPos.Remove(evt.fingerId);
          foreach (MonoBehaviour listener in listeners)
          {
            if (listener is AUTouchListener)
            {
              Vector2 localPoint = WorldToLocal(evt.pos);
              AUTouchEvent localEvt = new AUTouchEvent(
                  evt.fingerId, localPoint, TouchPhase.Ended);
              if (((AUTouchListener)listener).OnLayerTouchEnded(this, localEvt))
                evt.MakeSwallowed();
            }
          }
        }
      }

      else if (evt.phase == TouchPhase.Canceled)
      {
        // This fingerId must exist in the dictionary if the layer is able to receive
        // the touch event. If the dictionary doesn't contain this fingerId, the event
        // must be passed to other layers.
        if (_fingersWorldPos.ContainsKey(evt.fingerId))
        {
          // Listener results are ignored for Canceled, and a cancel never swallows.
          _fingersWorldPos.Remove(evt.fingerId);
          foreach (MonoBehaviour listener in listeners)
          {
            if (listener is AUTouchListener)
            {
              Vector2 localPoint = WorldToLocal(evt.pos);
              AUTouchEvent localEvt = new AUTouchEvent(
                  evt.fingerId, localPoint, TouchPhase.Canceled);
              ((AUTouchListener)listener).OnLayerTouchCanceled(this, localEvt);
            }
          }
        }
      }
    }

    private void CancelChildrenTouches()
    {
      // Descendants are cancelled before this layer, so the innermost listeners hear the cancel
      // first.
      List<AULayer> copy = new List<AULayer>(_children);
      for (int i = copy.Count - 1; i >= 0; i--)
      {
        AULayer layer = copy[i];
        layer.CancelChildrenTouches();
      }

      // The keys are copied first, because removing entries from a Dictionary while enumerating it
      // throws.
      List<int> fingerIdKeys = new List<int>();
      foreach (KeyValuePair<int, Vector2> pair in _fingersWorldPos)
        fingerIdKeys.Add(pair.Key);
      foreach (int fingerId in fingerIdKeys)
      {
        Vector2 fingerPos = _fingersWorldPos[fingerId];
        _fingersWorldPos.Remove(fingerId);

        foreach (MonoBehaviour listener in listeners)
        {
          if (listener is AUTouchListener)
          {
            Vector2 localPoint = WorldToLocal(fingerPos);
            AUTouchEvent localEvt = new AUTouchEvent(
                fingerId, localPoint, TouchPhase.Canceled);
            ((AUTouchListener)listener).OnLayerTouchCanceled(this, localEvt);
          }
        }
      }
    }

    /// <summary>
    /// Cancels all UI element's touch events.
    /// </summary>
    public static void CancelAllTouches()
    {
      List<AULayer> copy = new List<AULayer>(_rootLayers);
      for (int i = copy.Count - 1; i >= 0; i--)
        copy[i].CancelChildrenTouches();
    }

    private void DetectTouch()
    {
      // Mouse input is read only in the macOS editor and finger input only on iOS and Android.
      // Other platforms get no touches.
      if (Application.platform == RuntimePlatform.OSXEditor)        // Remote
      {
        DetectTouchMouse();
      }
      else if (Application.platform == RuntimePlatform.IPhonePlayer ||
          Application.platform == RuntimePlatform.Android)          // device
      {
        DetectTouchMobile();
      }
    }

    private void DetectTouchMouse()
    {
      if (!Camera.main)
        return;
      Vector2 worldPos = ScreenToWorldPoint((Vector2)Input.mousePosition);
      int fingerId = 0;
      // Only the left button is read, and it is reported as finger id 0.
      if (Input.GetMouseButtonDown(0))
      {
        AUTouchEvent evt = new AUTouchEvent(fingerId, worldPos, TouchPhase.Began);
        StartTouchEvent(evt);
        _previousMouseWorldPos = worldPos;
      }
      else if (Input.GetMouseButtonUp(0))
      {
        AUTouchEvent evt = new AUTouchEvent(fingerId, worldPos, TouchPhase.Ended);
        StartTouchEvent(evt);
        _previousMouseWorldPos = worldPos;
      }
      else if (Input.GetMouseButton(0) &&
          Vector2.Distance(worldPos, _previousMouseWorldPos) > MOUSE_MOVE_THRESHOLD)
      {
        AUTouchEvent evt = new AUTouchEvent(fingerId, worldPos, TouchPhase.Moved);
        StartTouchEvent(evt);
        _previousMouseWorldPos = worldPos;
      }
    }

    private void DetectTouchMobile()
    {
      if (!Camera.main)
      {
        Debug.LogWarning("Touch was not handled because there is no main camera.");
        return;
      }
      Touch[] touches = Input.touches;
      foreach (Touch t in touches)
      {
        Vector2 worldPos = ScreenToWorldPoint(t.position);
        AUTouchEvent evt = new AUTouchEvent(t.fingerId, worldPos, t.phase);
        StartTouchEvent(evt);
      }
    }

    private Vector2 ScreenToWorldPoint(Vector2 screenPos)
    {
      // Without both an orthographic camera and a render-texture object, the main camera converts
      // the point directly.
      if (_orthographicCam == null || _orthographicCamRenderTexture == null)
      {
        return Camera.main.ScreenToWorldPoint(screenPos);
      }

      // A BoxCollider with doubled size is added on first use so that the ray can hit the
      // render-texture object.
      if (!_orthographicCamRenderTexture.collider)
      {
        // Lazy initialize.
        BoxCollider boxCollider = _orthographicCamRenderTexture.AddComponent<BoxCollider>();
        boxCollider.size *= 2;
      }

      Ray ray = Camera.main.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0));
      RaycastHit hitInfo = new RaycastHit();
      // The first collider the ray hits supplies the x and y. If nothing is hit, the main camera
      // converts the point.
      if (Physics.Raycast(ray, out hitInfo))
      {
        return new Vector2(hitInfo.point.x, hitInfo.point.y);
      }
      else
      {
        return Camera.main.ScreenToWorldPoint(screenPos);
      }
    }

    /// <summary>
    /// Recursively update the mesh opacity and all its children. A alpha value
    /// is passed in when calling this method so that we avoid the duplicate
    /// calculation in every level.
    /// </summary>
    private void UpdateMeshOpacity(float alpha)
    {
      // Only vertex alpha is overwritten and the RGB values are kept. A mesh without vertex colors
      // gets no change.
      if (mesh)
      {
        Color[] colors = mesh.colors;
        for (int i=0; i<colors.Length; ++i)
        {
          Color col = colors[i];
          col.a = alpha;
          colors[i] = col;
        }
        mesh.colors = colors;
      }

      foreach (AULayer child in _children)
      {
        // Each child receives the parent's alpha times its own local opacity, so worldOpacity is
        // not walked again at each level.
        if (child)
          child.UpdateMeshOpacity(alpha * child.opacity);
      }
    }

    public int CompareTo(object o)
    {
      // The argument is cast directly, so it must be an AULayer. Layers are ordered by ascending
      // world z.
      AULayer layer = (AULayer)o;
      if (transform.position.z > layer.transform.position.z)
        return 1;
      else if (transform.position.z < layer.transform.position.z)
        return -1;
      else
        return 0;
    }
  }
}
