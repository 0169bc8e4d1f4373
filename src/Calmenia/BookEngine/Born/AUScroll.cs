using System;
using System.Collections.Generic;

using UnityEngine;

namespace Calmenia.BookEngine.Born {
	/// <summary>
    /// Provides scroll functions for UI layers.
    /// </summary>
    [AddComponentMenu("Calmenia/AU Scroll")]
    public class AUScroll : AUMovable, AUBasicAnimListener {
        /// <summary>
        /// Held while any tracked finger is down, Momentum after the last finger lifts, Bounce
        /// while the spring-back animation runs, and None once motion stops or the bounce ends.
        /// </summary>
        public enum State {
            None,
            Held,
            Momentum,
            Bounce
        }

        // Specifies how scroll slows down while it's moving with momentum inside its boundaries.
        private const float FRICTION_IN = 0.9f;
        // Specifies how scroll slows down while it's moving with momentum out of its boundaries.
        private const float FRICTION_OUT = 0.2f;
        // While scroll is loosing it's momentum, when it's speed is below this value,
        // it's behavior will be changed to bounce.
        private const float BOUNCE_THRESHOLD = 200.0f;
        // When scroll is moving with momentum inside its boundaries and it's speed is below this threshold it will be stopped.
        private const float STOP_THRESHOLD = 50.0f;
        // Time duration of scroll bounce animation.
        private const float BOUNCE_DURATION = 0.2f;

        // Scroll's behavior state.
        private State _state;
        // Parent's position where scroll is being touched.
        private Vector2 _previousCenter;
        // Scroll's velocity while being touched and moved.
        private Vector2 _velocity;
        // Scroll's content size.
        private Vector2 _contentSize;
        // Finger IDs of current fingers touching scroll.
        private List<int> _fingerIds = new List<int>();
        // Bounce animation object.
        private AUBasicAnim<Vector2> _bounceAnim = new AUBasicAnim<Vector2>();

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether horizontal scroll is enabled.
        /// </summary>
        /// <value>
        /// If set to true, scroll object's parent layer will be able to have
        /// horizontal scroll behavior.
        /// </value>
        public bool horizontalEnabled {
            get {
                return base.horizontalEnabled;
            }

            set {
                base.horizontalEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether vertical scroll is enabled.
        /// </summary>
        /// <value>
        /// If set to true, scroll object's parent layer will be able to have
        /// vertical scroll behavior.
        /// </value>
        public bool verticalEnabled {
            get {
                return base.verticalEnabled;
            }

            set {
                base.verticalEnabled = value;
            }
        }

        /// <summary>
        /// Gets current state of scrollable layer.
        /// Returns none if layer is not going under any of "Held",
        /// "Momentum" or "Bounce" states.
        /// </summary>
        public State state {
            get {
                return _state;
            }
        }

        #endregion

        #region AULayerTouchListener implementation

        /// <summary>
        /// Will be called when a finger is being touched on the parent layer.
        /// </summary>
        /// <param name="layer">Sender.</param>
        /// <param name="evt">Event.</param>
        public override bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
            if (!enabled) {
                return false;
            }

            // Don't permit interruption while scrolling is in Bounce state.
            if (_state == State.Bounce) {
                return false;
            }

            // The base handler runs before this finger is recorded, and it runs even when another
            // finger is already down, so a second finger joins the same drag.
            base.OnLayerTouchBegan(layer, evt);

            _fingerIds.Add(evt.fingerId);

            _state = State.Held;

            // Resetting the sample point here keeps the first Held frame from measuring velocity
            // against a stale position left over from an earlier drag.
            _previousCenter = _layer.center;

            return false;
        }

        /// <summary>
        /// Will be called when a finger is being moved on the parent layer.
        /// </summary>
        /// <param name="layer">Sender.</param>
        /// <param name="evt">Event.</param>
        public override bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
            if (!enabled) {
                return false;
            }

            // Moves from fingers that began while the scroll was disabled or bouncing are ignored,
            // so they never drag the layer.
            if (!_fingerIds.Contains(evt.fingerId)) {
                return false;
            }

            base.OnLayerTouchMoved(layer, evt);

            return false;
        }

        /// <summary>
        /// Will be called when a finger is being released from the parent layer.
        /// </summary>
        /// <param name="layer">Sender.</param>
        /// <param name="evt">Event.</param>
        public override bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
            if (!enabled) {
                return false;
            }

            if (!_fingerIds.Contains(evt.fingerId)) {
                return false;
            }

            base.OnLayerTouchEnded(layer, evt);

            // Remove drops only one entry, so a finger id that was added twice needs two end
            // events before the count reaches zero.
            _fingerIds.Remove(evt.fingerId);

            if (_fingerIds.Count == 0) {
                _state = State.Momentum;

                // Content size is measured once per release, before momentum starts, so boundary
                // checks during momentum and bounce use the layer's size, scale and rotation as
                // they were at release.
                CalculateContentSize();
            }

            return false;
        }

        /// <summary>
        /// A canceled touch is handled exactly like a release, so it also hands the scroll over to
        /// momentum.
        /// </summary>
        public override void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
            OnLayerTouchEnded(layer, evt);
        }

        #endregion

        #region AUBasicAnimListener implementation

        /// <summary>
        /// The only listener registration is for the bounce animation, so its end always returns
        /// the scroll to rest.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim) {
            _state = State.None;
        }

        #endregion

        protected override void Start() {
            base.Start();

            // The bounce tween drives the layer center directly, so nothing else should move the
            // layer during the 0.2 s Bounce state; touches are refused then for that reason.
            _bounceAnim.duration = BOUNCE_DURATION;
            _bounceAnim.easingFunc = AUBasicAnim.EaseInOut;
            _bounceAnim.AddTarget((Vector2 val) => {
                _layer.center = val;
            });
            _bounceAnim.AddListener(this);
        }

        protected override void OnDisable() {
            base.OnDisable();

            // A disabled component never receives the end events for fingers that are down, so the
            // list is cleared here to stop stale ids from blocking the return to Momentum.
            _fingerIds.Clear();
        }

        /// <summary>
        /// Updates scroll behavior at each frame. 
        /// </summary>
        private void Update() {
            // The tween is advanced every frame whatever the state, since Bounce has no branch of
            // its own below.
            _bounceAnim.Update();

            // Scroll is Held.
            if (_state == State.Held) {
                // Save swift speed.
                _velocity = (_layer.center - _previousCenter) / Time.deltaTime;
                _previousCenter = _layer.center;
            } else if (_state == State.Momentum) {
                // Scroll is Moved with momentum.
                _layer.position += _velocity * Time.deltaTime;

                // Friction is applied per frame, not per second, so the deceleration depends on
                // the frame rate.
                if (!OutOfBoundary()) {
                    // At 0.9 per frame, 1000 units/s drops below the stop threshold of 50 after
                    // about 29 frames.
                    _velocity *= FRICTION_IN;

                    if (_velocity.magnitude < STOP_THRESHOLD) {
                        _velocity = Vector2.zero;
                        _state = State.None;
                    }
                } else {
                    // Outside the frame speed decays much faster: 1000 units/s becomes 200 after
                    // one frame, then 40, falling under the bounce threshold on the second frame.
                    _velocity *= FRICTION_OUT;
                    if (_velocity.magnitude < BOUNCE_THRESHOLD) {
                        _velocity = Vector2.zero;

                        _state = State.Bounce;

                        PrepareForBounce();
                    }
                }
            }
        }

        /// <summary>
        /// Checks if scroll is out of the parent layer's rect boundaries or not.
        /// </summary>
        /// <returns>True if scroll is out of it's parent layer's boundary; otherwise false.</returns>
        private bool OutOfBoundary() {
            AULayer parentLayer = _layer.parent;
            // Without a parent there is nothing to compare against, so the layer never counts as
            // outside and never bounces.
            if (!parentLayer) {
                return false;
            }

            float contentLeft = _layer.center.x - _contentSize.x / 2;
            float contentRight = _layer.center.x + _contentSize.x / 2;
            float contentBottom = _layer.center.y - _contentSize.y / 2;
            float contentTop = _layer.center.y + _contentSize.y / 2;

            // The content edges come from the layer center, so the checks treat the layer center
            // as the content's own center. The parent's anchor only selects where the frame lies:
            // from 0 to size with BottomLeft, or from -size/2 to +size/2 with Center. Any other
            // anchor never counts as outside.
            switch (parentLayer.anchor) {
                case AULayer.Anchor.BottomLeft:
                    // Horizontal out of boundary.
                    if (contentLeft > 0) {
                        return true;
                    }
                    if (contentRight < parentLayer.size.x) {
                        return true;
                    }

                    // Vertical out of boundary.
                    if (contentBottom > 0) {
                        return true;
                    }
                    if (contentTop < parentLayer.size.y) {
                        return true;
                    }

                    break;

                case AULayer.Anchor.Center:
                    // Hotizontal out of boundary.
                    if (contentLeft > -parentLayer.size.x / 2) {
                        return true;
                    }
                    if (contentRight < parentLayer.size.x / 2) {
                        return true;
                    }

                    // Vertical out of boundary.
                    if (contentBottom > -parentLayer.size.y / 2) {
                        return true;
                    }
                    if (contentTop < parentLayer.size.y / 2) {
                        return true;
                    }

                    break;
                default:
                    break;
            }

            return false;
        }

        private void CalculateContentSize() {
            // This is the axis-aligned bounding box of the rotated, scaled layer. For a 100x50
            // layer at scale 1 rotated 90 degrees it gives 50x100, and at 45 degrees about
            // 106x106.
            float xComp = Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x + 
                Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;
            float yComp = Mathf.Abs(Mathf.Sin(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.x * _layer.scale.x +
                Mathf.Abs(Mathf.Cos(_layer.rotation * Mathf.Deg2Rad)) * _layer.size.y * _layer.scale.y;

            _contentSize = new Vector2(xComp, yComp);
        }

        private void PrepareForBounce() {
            _bounceAnim.fromValue = _layer.center;

            float contentLeft = _layer.center.x - _contentSize.x / 2;
            float contentRight = _layer.center.x + _contentSize.x / 2;
            float contentBottom = _layer.center.y - _contentSize.y / 2;
            float contentTop = _layer.center.y + _contentSize.y / 2;

            float toXValue = 0.0f;
            float toYValue = 0.0f;

            AULayer parentLayer = _layer.parent;
            // Unlike OutOfBoundary, this reads the parent without a null check. It is only reached
            // after OutOfBoundary returned true, which already required a parent.
            switch (parentLayer.anchor) {
                case AULayer.Anchor.BottomLeft:
                    // Horizontal resting position.
                    if (_contentSize.x < parentLayer.size.x) {
                        toXValue = parentLayer.size.x / 2;
                    } else if (contentLeft > 0) {
                        toXValue = _contentSize.x / 2;
                    } else if (contentRight < parentLayer.size.x) {
                        toXValue = parentLayer.size.x - _contentSize.x / 2;
                    } else {
                        toXValue = _layer.center.x;
                    }

                    // Vertical resting position.
                    if (_contentSize.y < parentLayer.size.y) {
                        toYValue = parentLayer.size.y / 2;
                    } else if (contentBottom > 0) {
                        toYValue = _contentSize.y / 2;
                    } else if (contentTop < parentLayer.size.y) {
                        toYValue = parentLayer.size.y - _contentSize.y / 2;
                    } else {
                        toYValue = _layer.center.y;
                    }

                    break;
                case AULayer.Anchor.Center:
                    // Horizontal resting position.
                    if (_contentSize.x < parentLayer.size.x) {
                        // Under a Center anchor the frame's center is the origin. With width 800
                        // and content 1000, a left gap gives a target of -400 + 500 = 100.
                        toXValue = 0.0f;
                    } else if (contentLeft > -parentLayer.size.x / 2) {
                        toXValue = -parentLayer.size.x / 2 + _contentSize.x / 2;
                    } else if (contentRight < parentLayer.size.x / 2) {
                        toXValue = parentLayer.size.x / 2 - _contentSize.x / 2;
                    } else {
                        toXValue = _layer.center.x;
                    }

                    // Vertical resting position.
                    if (_contentSize.y < parentLayer.size.y) {
                        toYValue = 0.0f;
                    } else if (contentBottom > -parentLayer.size.y / 2) {
                        toYValue = -parentLayer.size.y / 2 + _contentSize.y / 2;
                    } else if (contentTop < parentLayer.size.y / 2) {
                        toYValue = parentLayer.size.y / 2 - _contentSize.y / 2;
                    } else {
                        toYValue = _layer.center.y;
                    }

                    break;
                // Any other anchor leaves both targets at zero, which snaps the layer center to
                // the origin.
                default:
                    break;
            }

            _bounceAnim.toValue = new Vector2(toXValue, toYValue);
            // Play(true) starts the tween from fromValue. State is already Bounce, and the scroll
            // stays in it until OnBasicAnimEnded.
            _bounceAnim.Play(true);
        }
    }
}
