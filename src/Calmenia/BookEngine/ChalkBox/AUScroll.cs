/*
 * Drags a layer with one or more fingers, then lets it coast and springs it back inside its
 * parent. The touch overrides only track finger ids and the phase, while Update does the motion
 * work each frame. In Held it samples velocity from how far the layer center moved in the frame,
 * and in Momentum it moves the layer by that velocity and applies friction. If the content has
 * left the parent's bounds, PrepareForBounce starts _bounceAnim toward the nearest in-bounds
 * center. OnBasicAnimEnded returns the state to None when that animation finishes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
  [AddComponentMenu("Calmenia/AU Scroll")]
  public class AUScroll : AUMovable, AUBasicAnimListener   {

    public enum State {
      None,
      Held,
      Momentum,
      Bounce
    };

    /// <summary>
    /// Per-frame velocity multipliers: 0.9 while the content is inside the parent, 0.2 once it is
    /// out, so an overshoot dies out within a few frames.
    /// </summary>
    private static readonly float FRICTION_IN = 0.9f;
    private static readonly float FRICTION_OUT = 0.2f;
    /// <summary>
    /// Speeds in units per second. For example, leaving the bounds at 1000 gives 200 after one
    /// frame, which is not below 200, and 40 on the next frame, which starts the bounce.
    /// </summary>
    private static readonly float BOUNCE_THRESHOLD = 200.0f;
    private static readonly float STOP_THRESHOLD = 50.0f;
    private static readonly float BOUNCE_DURATION = 0.2f;

    State _state = State.None;
    Vector2 _previousCenter;
    Vector2 _velocity;

    Vector2 _contentSize;
    /// <summary>
    /// Ids of the fingers currently dragging. The scroll leaves Held only when the last of them
    /// lifts.
    /// </summary>
    List<int> _fingerIds = new List<int>();
    AUBasicAnim<Vector2> _bounceAnim = new AUBasicAnim<Vector2>();

    #region public api
    public new bool horizontalEnabled {
      get { return base.horizontalEnabled; }
      set { base.horizontalEnabled = value; }
    }

    public new bool verticalEnabled {
      get { return base.verticalEnabled; }
      set { base.verticalEnabled = value; }
    }

    public State state {
      get { return _state; }
    }
    #endregion

    #region override methods
    public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
      if (!enabled) return false;

      // New touches are refused while the bounce animation runs, so a drag cannot fight the
      // animation over the layer center.
      if (_state == State.Bounce) return false;
      base.OnLayerTouchBegan(layer, evt);
      _fingerIds.Add(evt.fingerId);
      _state = State.Held;
      // Seeds the sample point so the first Held frame in Update measures only this drag's motion.
      _previousCenter = _layer.center;
      return false;
    }

    public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
      if (!enabled) return false;
      if (!_fingerIds.Contains(evt.fingerId)) return false;

      base.OnLayerTouchMoved(layer, evt);
      return false;
    }

    public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
      if (!enabled) return false;
      if (!_fingerIds.Contains(evt.fingerId)) return false;

      base.OnLayerTouchEnded(layer, evt);
      _fingerIds.Remove(evt.fingerId);

      if (_fingerIds.Count == 0) {
        _state = State.Momentum;
        // The rotated and scaled footprint is measured once, at release. Both OutOfBoundary and
        // PrepareForBounce rely on it for the whole coast.
        CalculateContentSize();
      }
      return false;
    }

    public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
      // A cancel releases its finger exactly like a lift, so it can also start momentum.
      OnLayerTouchEnded(layer, evt);
    }

    public void OnBasicAnimEnded(AUBasicAnim anim) {
      _state = State.None;
    }
    #endregion

    #region unity events
    protected override void Start() {
      base.Start();

      _bounceAnim.duration = BOUNCE_DURATION;
      _bounceAnim.easingFunc = AUBasicAnim.EaseInOut;
      _bounceAnim.AddTarget((val) => { _layer.center = val; });
      _bounceAnim.AddListener(this);
    }

    protected override void OnDisable() {
      base.OnDisable();
      _fingerIds.Clear();
    }

    void Update() {
      _bounceAnim.Update();

      if (_state == State.Held) {
        // Velocity is the center's change in this frame divided by the frame time. The last value
        // before release becomes the coasting speed.
        _velocity = (_layer.center - _previousCenter) / Time.deltaTime;
        _previousCenter = _layer.center;

      } else if (_state == State.Momentum) {
        _layer.position += _velocity * Time.deltaTime;

        if (!OutOfBoundary()) {
          _velocity *= FRICTION_IN;
          if (_velocity.magnitude < STOP_THRESHOLD) {
            _velocity = Vector2.zero;
            _state = State.None;
          }
        } else {
          _velocity *= FRICTION_OUT;
          if (_velocity.magnitude < BOUNCE_THRESHOLD) {
            _velocity = Vector2.zero;
            _state = State.Bounce;
            PrepareForBounce();
          }
        }
      }
    }
    #endregion

    #region private methods
    /// <summary>
    /// Uses the footprint measured at release to test whether any edge of the content exposes the
    /// parent's area. Coordinates are read according to the parent's anchor. Without a parent, or
    /// with any other anchor, the content never counts as out, so it never bounces.
    /// </summary>
    bool OutOfBoundary() {
      AULayer parentLayer = _layer.parent;
      if (!parentLayer) return false;

      float left = _layer.center.x - _contentSize.x / 2;
      float right = _layer.center.x + _contentSize.x / 2;
      float bottom = _layer.center.y - _contentSize.y / 2;
      float top = _layer.center.y + _contentSize.y / 2;

      switch(parentLayer.anchor) {
        case AULayer.Anchor.BottomLeft:
          if (left > 0) return true;
          if (right < parentLayer.size.x) return true;
          if (bottom > 0) return true;
          if (top < parentLayer.size.y) return true;
          break;

        case AULayer.Anchor.Center:
          if (left > -parentLayer.size.x / 2) return true;
          if (right < parentLayer.size.x / 2) return true;
          if (bottom > -parentLayer.size.y / 2) return true;
          if (top < parentLayer.size.y / 2) return true;
          break;
      }

      return false;
    }
    
    /// <summary>
    /// Gives the axis-aligned size of the rotated, scaled layer. For example, a 100×50 layer at
    /// scale 1 rotated 90° measures 50 wide and 100 tall.
    /// </summary>
    void CalculateContentSize() {
      float width = Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x + Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;
      float height = Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x + Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;
      _contentSize = new Vector2(width, height);
    }

    /// <summary>
    /// Is called only after OutOfBoundary has reported true, which requires a parent, so
    /// parentLayer is not null here.
    /// </summary>
    void PrepareForBounce() {
      _bounceAnim.fromValue = _layer.center;

      float left = _layer.center.x - _contentSize.x / 2;
      float right = _layer.center.x + _contentSize.x / 2;
      float bottom = _layer.center.y - _contentSize.y / 2;
      float top = _layer.center.y + _contentSize.y / 2;

      float toX = 0;
      float toY = 0;

      AULayer parentLayer = _layer.parent;

      switch(parentLayer.anchor) {
        case AULayer.Anchor.BottomLeft:
          // Content narrower than the parent is centered. Otherwise the edge that pulled inside is
          // snapped to the parent's edge. For example, a parent 800 wide with content 1000 wide
          // and its left edge at 50 gives toX = 500, so the left edge lands at 0.
          if (_contentSize.x < parentLayer.size.x) {
            toX = parentLayer.size.x / 2;
          } else if (left > 0) {
            toX = _contentSize.x / 2;
          } else if (right < parentLayer.size.x) {
            toX = parentLayer.size.x - _contentSize.x / 2;
          } else {
            toX = _layer.center.x;
          }

          if (_contentSize.y < parentLayer.size.y) {
            toY = parentLayer.size.y / 2;
          } else if (bottom > 0) {
            toY = _contentSize.y / 2;
          } else if (top < parentLayer.size.y) {
            toY = parentLayer.size.y - _contentSize.y / 2;
          } else {
            toY = _layer.center.y;
          }
          break;

        case AULayer.Anchor.Center:
          if (_contentSize.x < parentLayer.size.x) {
            toX = 0;
          } else if (left > -parentLayer.size.x / 2) {
            toX = -parentLayer.size.x / 2 + _contentSize.x / 2;
          } else if (right < parentLayer.size.x / 2) {
            toX = parentLayer.size.x / 2 - _contentSize.x / 2;
          } else {
            toX = _layer.center.x;
          }

          if (_contentSize.y < parentLayer.size.y) {
            toY = 0;
          } else if (bottom > -parentLayer.size.y / 2) {
            toY = -parentLayer.size.y / 2 + _contentSize.y / 2;
          } else if (top < parentLayer.size.y / 2) {
            toY = parentLayer.size.y / 2 - _contentSize.y / 2;
          } else {
            toY = _layer.center.y;
          }
          break;
      }
      _bounceAnim.toValue = new Vector2(toX, toY);
      // Playing the animation drives _layer.center through the target added in Start. The state
      // stays Bounce until OnBasicAnimEnded.
      _bounceAnim.Play(true);
    }
    #endregion
  }
}
