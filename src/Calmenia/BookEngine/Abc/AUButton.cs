/*
 * Turns a sprite-backed layer into a push button fed by the layer's touch callbacks, which Start
 * subscribes to. A touch that begins while no finger is tracked captures that finger id, saves the
 * sprite's current image, swaps in the pressed image and notifies listeners of a press. Ending
 * that touch restores the saved image and notifies a release. Drifting away, cancellation or
 * disabling also restore it, but without notifying.
 */
using UnityEngine;

/* AUButton uses AU image swapping to push button on and off.
 * Registered listeners are notified when the button goes down and up.
 * 
 * A button can only be pushed in when the previous touch on it has ended.
 */
namespace Calmenia.BookEngine.Abc
{
    [AddComponentMenu("Calmenia/AU Button")]
    [RequireComponent(typeof(AULayer))]
    [RequireComponent(typeof(AUSprite))]
    public class AUButton : AUListenableMonoBehaviour<AUButtonListener>, AUTouchListener
    {
        /// <summary>
        /// Drift limit in screen units, measured from where the touch began; e.g. moving 15 right
        /// and 16 down is about 21.9, which drops the press.
        /// </summary>
        private const float MOVE_LIMIT = 20;

        [SerializeField]
        private string _pressedImageName;
        private string _defaultImageName;

        private Vector2 _initialScreenPos;
        /// <summary>
        /// Id of the finger holding the button, or -1. It is the only held state, and the callbacks
        /// ignore events from other fingers.
        /// </summary>
        private int _fingerId = -1;

        private AULayer _layer;
        private AUSprite _sprite;

        /// <summary>
        /// While held, the sprite shows the pressed image, so reads and writes use the saved field
        /// and take effect on release; otherwise they go to the sprite directly.
        /// </summary>
        public string defaultImageName
        {
            get
            {
                if (isHeld == false)
                {
                    return sprite.imageName;
                }
                else
                {
                    return _defaultImageName;
                }
            }

            set
            {
                if (isHeld == false)
                {
                    sprite.SetImage(value);
                }
                else
                {
                    _defaultImageName = value;
                }
            }
        }

        public string pressedImageName { get { return _pressedImageName; } set { _pressedImageName = value; } }

        public bool isHeld { get { return _fingerId != -1; } }

        /// <summary>
        /// Cached lazily; Unity's object truth test treats a destroyed component as missing and
        /// fetches it again.
        /// </summary>
        private AULayer layer
        {
            get
            {
                if (_layer)
                {
                    return _layer;
                }

                return _layer = GetComponent<AULayer>();
            }
        }

        private AUSprite sprite
        {
            get
            {
                if (_sprite)
                {
                    return _sprite;
                }

                return _sprite = GetComponent<AUSprite>();
            }
        }

        #region AUTouchListener

        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled)
            {
                return false;
            }

            if (_fingerId != -1)
            {
                return false;
            }
            _fingerId = evt.fingerId;

            // Stored in screen space so OnLayerTouchMoved measures drift in screen units.
            _initialScreenPos = layer.LocalToScreen(evt.pos);

            // Save the image have been set by user
            _defaultImageName = sprite.imageName;

            // Push it button on
            if (_pressedImageName != string.Empty)
            {
                sprite.SetImage(_pressedImageName);
            }

            foreach (AUButtonListener listener in listeners)
            {
                listener.OnButtonDown(this);
            }

            return false;
        }

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled)
            {
                return false;
            }

            if (evt.fingerId != _fingerId)
            {
                return false;
            }

            Vector2 screenPos = layer.LocalToScreen(evt.pos);
            // Leaving the layer or exceeding MOVE_LIMIT releases the button without OnButtonUp.
            // The later end event then no longer matches _fingerId, so listeners see a down with
            // no up.
            if (!layer.ContainsLocalPoint(evt.pos) || Vector2.Distance(screenPos, _initialScreenPos) > MOVE_LIMIT)
            {
                _fingerId = -1;

                // Push it button off
                sprite.SetImage(_defaultImageName);
            }

            return false;
        }

        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            if (!enabled)
            {
                return false;
            }

            if (evt.fingerId != _fingerId)
            {
                return false;
            }

            _fingerId = -1;

            // Push it button off
            sprite.SetImage(_defaultImageName);

            foreach (AUButtonListener listener in listeners)
            {
                listener.OnButtonUp(this);
            }

            return false;
        }

        /// <summary>
        /// Runs even when disabled, unlike the other callbacks.
        /// </summary>
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
            if (evt.fingerId != _fingerId)
            {
                return;
            }

            _fingerId = -1;

            // Push it button off
            sprite.SetImage(_defaultImageName);
        }
        #endregion

        #region Life Cycle

        void Start()
        {
            layer.AddListener(this);
        }

        void OnDisable()
        {
            // Began, Moved and Ended return early while disabled, so a held press is dropped here
            // to bring back the default image.
            if (isHeld == true)
            {
                _fingerId = -1;
                // Push it button off
                sprite.SetImage(_defaultImageName);
            }
        }
        #endregion
    }
}
