/*
 * Lets one or more fingers drag the sibling AULayer. Each finger's position is tracked in screen
 * space by finger id, and the layer is shifted so that the layer point under the fingers' centroid
 * stays under it as they move. Touch-began and touch-ended call PrepareForMove to rebase that
 * point, so a change in the set of fingers does not by itself move the layer. Touch-moved calls
 * ProcessMove to reposition the layer. The horizontal and vertical switches pin the layer's center
 * on a disabled axis. Start must have run before any touch arrives, because it both fetches the
 * layer and registers this component with it.
 */
namespace Calmenia.BookEngine.Born {
  using System.Collections.Generic;
  using UnityEngine;

  [RequireComponent(typeof(AULayer))]
  public class AUMovable : MonoBehaviour, AUTouchListener {
    protected AULayer _layer;

    /// <summary>
    /// Last known screen position of each finger that began on this layer, keyed by finger id. A
    /// began event for an id that is already present throws from Dictionary.Add.
    /// </summary>
    Dictionary<int, Vector2> _fingersScreenPos = new Dictionary< int, Vector2>();
    [SerializeField] bool _moveEnabled       = true;
    [SerializeField] bool _horizontalEnabled = true;
    [SerializeField] bool _verticalEnabled   = true;

    /// <summary>
    /// Layer-local point that sat under the fingers' centroid when the finger set last changed.
    /// ProcessMove keeps this point under the current centroid.
    /// </summary>
    Vector2 _initialFingersLocalCenter = Vector2.zero;


    /// <summary>
    /// Turning movement back on rebases the anchor point, so a centroid taken before movement was
    /// disabled is not reused.
    /// </summary>
    protected bool moveEnabled {
      get { return _moveEnabled; }
      set {
        if ( _moveEnabled == value ) {
          return;
        }

        _moveEnabled = value;
        if ( _moveEnabled ) {
          PrepareForMove();
        }
      }
    }


    protected bool horizontalEnabled {
      get { return _horizontalEnabled; }
      set {
        if ( _horizontalEnabled == value ) {
          return;
        }

        _horizontalEnabled = value;
        // Movement stays on while at least one axis is free, and clearing both axes switches it
        // off entirely.
        if ( _horizontalEnabled || _verticalEnabled ) {
          moveEnabled = true;
          PrepareForMove();
        } else {
          moveEnabled = false;
        }
      }
    }


    protected bool verticalEnabled {
      get { return _verticalEnabled; }
      set {
        if ( _verticalEnabled == value ) {
          return;
        }

        _verticalEnabled = value;
        if ( _horizontalEnabled || _verticalEnabled ) {
          moveEnabled = true;
          PrepareForMove();
        } else {
          moveEnabled = false;
        }
      }
    }

    #region AUTouchListener implementation
    public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
      if ( ! enabled ) {
        return false;
      }

      // Positions are stored in screen space because the layer itself moves, and that would shift
      // any layer-local coordinate.
      _fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));

      PrepareForMove();

      return false;
    }

    public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
      if ( ! enabled ) {
        return false;
      }

      if ( ! _fingersScreenPos.ContainsKey(evt.fingerId) ) {
        return false;
      }

      _fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);

      ProcessMove();

      return false;
    }

    public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
      if ( ! enabled ) {
        return false;
      }

      if ( ! _fingersScreenPos.ContainsKey(evt.fingerId) ) {
        return false;
      }

      _fingersScreenPos.Remove(evt.fingerId);

      // Rebases on the fingers that are still down, so lifting one finger does not jump the layer
      // toward the others.
      PrepareForMove();

      return false;
    }

    public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
      // A canceled touch is handled exactly like a touch that ended.
      OnLayerTouchEnded(layer, evt);
    }
    #endregion

    protected virtual void Start() {
      _layer = GetComponent<AULayer>();
      _layer.AddListener(this);
    }


    protected virtual void OnDisable() {
      // Drops the tracked fingers, so ids whose end events were ignored while disabled do not
      // linger and collide with a later began event.
      _fingersScreenPos.Clear();
    }


    void PrepareForMove() {
      if ( ! _moveEnabled ) {
        return;
      }

      // The centroid is averaged in layer-local space here, while ProcessMove averages in screen
      // space.
      Vector2 total = Vector2.zero;
      foreach ( KeyValuePair<int, Vector2> pair in _fingersScreenPos ) {
        total += _layer.ScreenToLocal(pair.Value);
      }

      _initialFingersLocalCenter = total / _fingersScreenPos.Count;
    }


    void ProcessMove() {
      if ( ! _moveEnabled ) {
        return;
      }

      // For example, fingers at screen (0,0) and (100,40) give a centroid of (50,20).
      Vector2 total = Vector2.zero;
      foreach ( KeyValuePair<int, Vector2> pair in _fingersScreenPos ) {
        total += pair.Value;
      }
      Vector2 fingersScreenCenter = total / _fingersScreenPos.Count;

      // Saved so that a locked axis can be restored after the two-axis move below.
      Vector2 oldCenter = _layer.center;

      MatchLayerLocalScreen(_initialFingersLocalCenter, fingersScreenCenter);

      if ( ! horizontalEnabled ) {
        _layer.center = new Vector2(oldCenter.x, _layer.center.y);
      }

      if ( ! verticalEnabled ) {
        _layer.center = new Vector2(_layer.center.x, oldCenter.y);
      }
    }


    void MatchLayerLocalScreen(Vector2 local, Vector2 screen) {
      // Shifts the layer by the gap between the target screen point and where the local point
      // projects now. If the point projects to (40,20) and the fingers are at (50,20), the layer
      // moves 10 to the right.
      _layer.screenPosition += screen - _layer.LocalToScreen(local);
    }
  }
}
