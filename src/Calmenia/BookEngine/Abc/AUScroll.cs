/*
 * Turns a layer into a flickable scroll view on top of AUMovable's touch handling. The touch
 * handlers track which fingers belong to this scroll and move the state from Held to Momentum when
 * the last one lifts. Update samples velocity while the content is held, then coasts with
 * per-frame friction, slowing hard while the content does not cover its parent. Once that
 * out-of-bounds speed is low enough, PrepareForBounce animates the layer centre back to an
 * edge-aligned or centred position. The animation's end returns the state to None.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
/// <summary>
/// AUScrollableが付いているコンテンツが
/// ユーザーが指で操作できるようにするクラス。
/// </summary>
[AddComponentMenu("Calmenia/AU Scroll")]
public class AUScroll : AUMovable, AUBasicAnimListener
{
    /// <summary>
    /// None is idle, Held means a tracked finger is down, Momentum is coasting after release, and
    /// Bounce is snapping back, during which new touches are refused.
    /// </summary>
    public enum State {
        None,
        Held,
        Momentum,
        Bounce,
    };

    /// <summary>
    /// Velocity multipliers applied once per frame during momentum, so the decay depends on frame
    /// rate.
    /// </summary>
    private const float FRICTION_IN = 0.9f;
    private const float FRICTION_OUT = 0.2f;
    /// <summary>
    /// Speeds in units per second: out of bounds, a speed under 200 starts the bounce; in bounds, a
    /// speed under 50 stops the scroll.
    /// </summary>
    private const float BOUNCE_THRESHOLD = 200f;
    private const float STOP_THRESHOLD = 50f;
    private const float BOUNCE_DURATION = 0.2f;

    // AUScrollの状態
    private AUScroll.State _state = AUScroll.State.None;

    /// <summary>
    /// Centre from the previous Update while held; each velocity sample is the difference from it.
    /// </summary>
    private Vector2 _previousCenter = new Vector2();
    private Vector2 _velocity = new Vector2();
    /// <summary>
    /// Rotated, scaled bounding size of the layer, measured when the last finger lifts and used by
    /// both the boundary test and the bounce target.
    /// </summary>
    private Vector2 _contentSize = new Vector2();   // コンテンツの大きさ
    /// <summary>
    /// Finger ids that began on this scroll; moves and ends from other fingers are ignored.
    /// </summary>
    private List<int> _fingerIds = new List<int>();

    private AUBasicAnim<Vector2> _bounceAnim = new AUBasicAnim<Vector2>();

    public bool horizontalEnabled
    {
        get
        {
            return base.horizontalEnabled;
        }
        set
        {
            base.horizontalEnabled = value;
        }
    }

    public bool verticalEnabled
    {
        get
        {
            return base.verticalEnabled;
        }
        set
        {
            base.verticalEnabled = value;
        }
    }

    public AUScroll.State state
    {
        get { return _state; }
    }

    public override bool OnLayerTouchBegan( AULayer layer, AUTouchEvent evt)
    {
        // A touch during Momentum switches back to Held and stops the coast.
        if(!enabled || _state == AUScroll.State.Bounce) { return false; }

        base.OnLayerTouchBegan(layer, evt);

        _fingerIds.Add(evt.fingerId);

        _state = AUScroll.State.Held;

        // Resetting the previous centre makes the first velocity sample measure only movement
        // since this touch.
        _previousCenter = _layer.center;

        return false;
    }

    public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
    {
        if(!enabled || !_fingerIds.Contains(evt.fingerId)) { return false; }
        base.OnLayerTouchMoved(layer, evt);
        return false;
    }

    public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
    {
        if(!enabled || !_fingerIds.Contains(evt.fingerId)) { return false; }

        base.OnLayerTouchEnded(layer, evt);

        _fingerIds.Remove(evt.fingerId);

        // The content size is measured here because Momentum and Bounce both depend on it.
        if(_fingerIds.Count == 0)
        {
            _state = AUScroll.State.Momentum;
            CalculateContentSize();
        }

        return false;
    }

    public override void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
    {
        // A cancelled touch counts as a release, so it can also start momentum.
        OnLayerTouchEnded(layer, evt);
    }

    /// <summary>
    /// AUBasicAnimListenerのimplementation。
    /// </summary>
    public void OnBasicAnimEnded(AUBasicAnim anim)
    {
        // Only the bounce animation registers this listener, so its end means the scroll is idle
        // again.
        _state = AUScroll.State.None;
    }

    protected override void Start()
    {
        base.Start();

        _bounceAnim.duration = BOUNCE_DURATION;
        _bounceAnim.easingFunc = AUBasicAnim.EaseInOut;
        // The bounce writes the layer centre directly each time Update advances it.
        _bounceAnim.AddTarget(delegate(Vector2 val)
        {
            _layer.center = val;
        });
        _bounceAnim.AddListener(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // AUSceneMachineの自動制御でページ移動した場合、
        // AUScrollの可動性を変わることがあるので、
        // 可動元のページに指でタッチしてページ送りした場合、
        // 指のフィンガーIDが残って次のページにおいて可動性の判定する。
        _fingerIds.Clear();
    }

    private void Update()
    {
        _bounceAnim.Update();

        if(_state == AUScroll.State.Held)
        {
            // Moving 10 units in a 1/60 s frame gives a velocity of 600.
            _velocity = (_layer.center - _previousCenter) / Time.deltaTime;
            _previousCenter = _layer.center;
        }
        else if(_state == AUScroll.State.Momentum)
        {
            // Inside bounds, 600 is multiplied by 0.9 each frame and falls under 50 after 24
            // frames.
            _layer.position += _velocity * Time.deltaTime;

            if(OutOfBoundary())
            {
                // Out of bounds, 600 becomes 120 after one frame, which is under 200, so the
                // bounce starts at once.
                _velocity *= FRICTION_OUT;

                if(_velocity.magnitude < BOUNCE_THRESHOLD)
                {
                    _velocity = Vector2.zero;
                    _state = AUScroll.State.Bounce;
                    PrepareForBounce();
                }
            }
            else
            {
                _velocity *= FRICTION_IN;
                if(_velocity.magnitude < STOP_THRESHOLD)
                {
                    _velocity = Vector2.zero;
                    _state = AUScroll.State.None;
                }
            }
        }
    }

    /// <summary>
    /// 現在位置がオーバーフローしているかを判定する
    /// </summary>
    private bool OutOfBoundary()
    {
        // Without a parent there are no bounds, so momentum never switches to Bounce;
        // PrepareForBounce relies on this because it reads parent directly.
        AULayer parent = _layer.parent;
        if(!parent)
        {
            return false;
        }

        // 位置範囲
        float posMinX = _layer.center.x - _contentSize.x / 2f;
        // Edges come from the centre and the size measured at release.
        float posMaxX = _layer.center.x + _contentSize.x / 2f;
        float posMinY = _layer.center.y - _contentSize.y / 2f;
        float posMaxY = _layer.center.y + _contentSize.y / 2f;

        // 親の範囲
        switch(parent.anchor)
        {
            // Out when the content fails to cover the parent on any side. A BottomLeft parent
            // spans 0 to its size: a 200-wide content in a 100-wide parent is in bounds at centre
            // 40 (edges -60, 140) but out at centre 110 (left edge 10). Content smaller than the
            // parent is always out.
            case AULayer.Anchor.BottomLeft:
                if(posMinX > 0f)
                {
                    return true;
                }
                if(posMaxX < parent.size.x)
                {
                    return true;
                }
                if(posMinY > 0f)
                {
                    return true;
                }
                if(posMaxY < parent.size.y)
                {
                    return true;
                }
                break;
            // A Center-anchored parent spans -size/2 to size/2 on each axis.
            case AULayer.Anchor.Center:
                if(posMinX > -parent.size.x / 2f)
                {
                    return true;
                }
                if(posMaxX < parent.size.x / 2f)
                {
                    return true;
                }
                if(posMinY > -parent.size.y / 2f)
                {
                    return true;
                }
                if(posMaxY < parent.size.y / 2f)
                {
                    return true;
                }
                break;
            // Other anchors log a warning on every call and count as in bounds.
            default:
                Debug.LogWarning("Scroll cannot work properly because this anchor setting is not implemented for scroll parent yet");
                break;
        }

        return false;
    }

    /// <summary>
    /// 画面上の大きさを計算する
    /// </summary>
    private void CalculateContentSize()
    {
        // 回転した大きさを計算する
        float width =
            Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x +
            Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;
        // Together with width, this is the axis-aligned box of the rotated, scaled rectangle, with
        // rotation in degrees: size (200, 100) at 90° gives width 100 and height 200.
        float height = Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x +
            Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;

        _contentSize = new Vector2(width, height);
    }

    /// <summary>
    /// 跳ねるアニメーションの準備
    /// </summary>
    private void PrepareForBounce()
    {
        // The target is chosen per axis, in order: centre content smaller than the parent, else
        // align the edge that has pulled inside the parent's edge, else keep the current
        // coordinate.
        _bounceAnim.fromValue = _layer.center;

        // レイヤーの現在の入場範囲
        float minX = _layer.center.x - _contentSize.x / 2f;
        float maxX = _layer.center.x + _contentSize.x / 2f;
        float minY = _layer.center.y - _contentSize.y / 2f;
        float maxY = _layer.center.y + _contentSize.y / 2f;

        // These stay at 0 for anchors the switch does not handle.
        float boundCenterX = 0f;
        float boundCenterY = 0f;

        // parent is not null here, because Bounce is entered only after OutOfBoundary returned
        // true.
        AULayer parent = _layer.parent;
        switch(parent.anchor)
        {
            case AULayer.Anchor.BottomLeft:
                // レイヤーの幅が親レイヤーの幅より狭かったら、
                // 親レイヤーの幅の半分は跳ねる目標位置である
                if(_contentSize.x < parent.size.x)
                {
                    boundCenterX = parent.size.x / 2f;
                }
                // レイヤーの左の辺が親レイヤーの左の辺より入場した場合、
                // アンカーは左の辺にしたいので、
                // レイヤーの幅の半分が跳ねる目標位置である
                else if(minX > 0f)
                {
                    // With a 100-wide parent and 200-wide content at centre 110, the left edge is
                    // 10, so the target 100 puts the left edge at 0.
                    boundCenterX = _contentSize.x / 2f;
                }
                // レイヤーの右の辺が親レイヤーの右の辺より入場した場合、
                // アンカーは右の辺にしたいので、
                // 親レイヤーの幅からレイヤーの幅の半分を引いた位置が跳ねる目標位置である
                else if(maxX < parent.size.x)
                {
                    // At centre -10 the right edge is 90, so the target 100 - 100 = 0 puts the
                    // right edge at 100.
                    boundCenterX = parent.size.x - _contentSize.x / 2f;
                }
                // それ以外はレイヤーの座標を維持する
                else
                {
                    boundCenterX = _layer.center.x;
                }

                // 以上のことをＸ軸と同じ処理する
                if(_contentSize.y < parent.size.y)
                {
                    boundCenterY = parent.size.y / 2f;
                }
                else if(minY > 0f)
                {
                    boundCenterY = _contentSize.y / 2f;
                }
                else if(maxY < parent.size.y)
                {
                    boundCenterY = parent.size.y - _contentSize.y / 2f;
                }
                else
                {
                    boundCenterY = _layer.center.y;
                }

                break;
            case AULayer.Anchor.Center:
                // レイヤーの幅が親レイヤーの幅より狭かったら、
                // 親レイヤーの中心は跳ねる目標位置である
                if(_contentSize.x < parent.size.x)
                {
                    boundCenterX = 0f;
                }
                // レイヤーの左の辺が親レイヤーの左の辺より入場した場合、
                // アンカーは左の辺にしたいので、
                // 左の辺を親レイヤーの左の辺に合わせる位置が跳ねる目標位置である
                else if(minX > -parent.size.x / 2f)
                {
                    // With a 100-wide parent and 200-wide content, the target -50 + 100 = 50 puts
                    // the left edge at -50.
                    boundCenterX = -parent.size.x / 2f + _contentSize.x / 2f;
                }
                // レイヤーの右の辺が親レイヤーの右の辺より入場した場合、
                // アンカーは右の辺にしたいので、
                // 右の辺を親レイヤーの右の辺に合わせる位置が跳ねる目標位置である
                else if(maxX < parent.size.x / 2f)
                {
                    boundCenterX = parent.size.x / 2f - _contentSize.x / 2f;
                }
                // それ以外はレイヤーの座標を維持する
                else
                {
                    boundCenterX = _layer.center.x;
                }

                // 以上のことをＸ軸と同じ処理する
                if(_contentSize.y < parent.size.y)
                {
                    boundCenterY = 0f;
                }
                else if(minY > -parent.size.y / 2f)
                {
                    boundCenterY = -parent.size.y / 2f + _contentSize.y / 2f;
                }
                else if(maxY < parent.size.y / 2f)
                {
                    boundCenterY = parent.size.y / 2f - _contentSize.y / 2f;
                }
                else
                {
                    boundCenterY = _layer.center.y;
                }

                break;
            default:
                Debug.LogWarning("Scroll cannot work properly because this anchor setting is not implemented for scroll parent yet");
                break;
        }
        // Each axis is decided separately, so one axis may move while the other keeps its
        // coordinate.
        _bounceAnim.toValue = new Vector2(boundCenterX, boundCenterY);

        _bounceAnim.Play();
    }
}

}
