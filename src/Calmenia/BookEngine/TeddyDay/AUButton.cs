/*
 * Turns touches on the object's layer into button presses. A touch that begins on the layer swaps
 * the sprite to the pressed image and sends OnButtonDown, and lifting that finger restores the
 * image and sends OnButtonUp. One finger is tracked at a time. Sliding off the layer or too far
 * from the start point drops the press with no up event. Start registers the component as a touch
 * listener of its layer.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay {
    [RequireComponent(typeof(AULayer))]
    [RequireComponent(typeof(AUSprite))]
    [AddComponentMenu("Calmenia/AU Button")]
    public class AUButton : AUListenableMonoBehaviour<AUButtonListener>, AUTouchListener {
        /// <summary>
        /// Largest distance in screen coordinates the finger may move from where it went down
        /// before the press is dropped.
        /// </summary>
        private const float MOVE_LIMIT = 20f;

        /// <summary>
        /// Image the sprite showed when the press began, put back on every release path.
        /// </summary>
        private string _defaultImageName;
        [SerializeField] private string _pressedImageName;

        //Touch info
        private int _fingerId = -1;
        private Vector2 _initialScreenPos;

        private AULayer _layer;
        private AUSprite _sprite;

        /// <summary>
        /// While the button is held the sprite shows the pressed image, so reads and writes go to
        /// the kept default name, which the release then applies; otherwise they go straight to the
        /// sprite.
        /// </summary>
        public string defaultImageName {
            get {
                if (!isHeld) {
                    return sprite.imageName;
                } else {
                    return _defaultImageName;
                }
            }

            set {
                if (!isHeld) {
                    sprite.SetImage(value);
                } else {
                    _defaultImageName = value;
                }
            }
        }

        public string pressedImageName {
            get { return _pressedImageName; }
            set { _pressedImageName = value; }
        }

        public bool isHeld {
            get { return _fingerId != -1; }
        }

        private AULayer layer {
            get {
                if (_layer != null) {
                    return _layer;
                }
                return _layer = GetComponent<AULayer>();
            }
        }

        private AUSprite sprite {
            get {
                if (_sprite != null) {
                    return _sprite;
                }
                return _sprite = GetComponent<AUSprite>();
            }
        }

        #region AUTouchListener Methods
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
            if (!enabled) {
                return false;
            }

            // A second finger is ignored while one already holds the button.
            if (_fingerId != -1) {
                return false;
            }

            _fingerId = evt.fingerId;
            _initialScreenPos = layer.LocalToScreen(evt.pos);

            _defaultImageName = sprite.imageName;
            // With an empty pressed name the image stays unchanged during the press.
            if (_pressedImageName != string.Empty) {
                sprite.SetImage(_pressedImageName);
            }

            foreach (AUButtonListener listener in listeners) {
                listener.OnButtonDown(this);
            }

            return false;
        }

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
            if (!enabled) {
                return false;
            }

            if (evt.fingerId != _fingerId) {
                return false;
            }

            Vector2 screenPos = layer.LocalToScreen(evt.pos);
            // Leaving the layer or moving more than 20 units releases the hold without OnButtonUp.
            // The later end event then no longer matches _fingerId and is ignored.
            if (!layer.ContainsLocalPoint(evt.pos) || Vector2.Distance(screenPos, _initialScreenPos) > MOVE_LIMIT) {
                _fingerId = -1;
                sprite.SetImage(_defaultImageName);
            }

            return false;
        }

        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
            if (!enabled) {
                return false;
            }

            if (evt.fingerId != _fingerId) {
                return false;
            }

            _fingerId = -1;
            sprite.SetImage(_defaultImageName);

            foreach (AUButtonListener listener in listeners) {
                listener.OnButtonUp(this);
            }

            return false;
        }

        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
            // Runs even when the component is disabled, and releases the hold without calling any
            // listener.
            if (evt.fingerId != _fingerId) {
                return;
            }

            _fingerId = -1;
            sprite.SetImage(_defaultImageName);
        }
        #endregion

        #region MonoBehaviours' Methods
        void Start() {
            layer.AddListener(this);
        }

        /// <summary>
        /// Restores the default image if the button is disabled mid-press; no up event is sent.
        /// </summary>
        void OnDisable() {
            if (isHeld) {
                _fingerId = -1;
                sprite.SetImage(_defaultImageName);
            }
        }
        #endregion
    }
}
