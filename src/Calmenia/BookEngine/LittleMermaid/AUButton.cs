/*
 * Turns a layer into a press button driven by the touch events its AULayer forwards once Start
 * registers it. The first finger to touch is captured, the sprite switches to the pressed image
 * and listeners get OnButtonDown. The finger is dropped without OnButtonUp if it leaves the layer
 * or drifts too far. Lifting a still-captured finger restores the resting image and sends
 * OnButtonUp, while cancel and disable release the finger silently.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
    using UnityEngine;

    [AddComponentMenu("Calmenia/AU Button")]
    [RequireComponent(typeof(AUSprite))]
    [RequireComponent(typeof(AULayer))]
    public class AUButton : AUListenableMonoBehaviour<AUButtonListener>, AUTouchListener
    {
        #region Constants

        /// <summary>
        /// Maximum screen-space drift from the press point: pressing at (100, 100) and moving to
        /// (115, 115) is about 21.2 away, which releases the button.
        /// </summary>
        private const float MOVE_LIMIT = 20.0f;

        #endregion

        #region Fields

        /// <summary>
        /// -1 means no finger is captured; isHeld is derived from it.
        /// </summary>
        private int _fingerId = -1;
        private string _defaultImageName;
        [SerializeField]
        private string _pressedImageName;
        private Vector2 _initialScreenPos;
        private AULayer _layer;
        private AUSprite _sprite;

        #endregion

        #region Properties

        /// <summary>
        /// While held, the sprite shows the pressed image, so the resting name is kept in the
        /// field. Setting it during a hold changes what is restored on release; otherwise the name
        /// goes straight to the sprite.
        /// </summary>
        public string defaultImageName
        {
            get
            {
                return this.isHeld ? this._defaultImageName : this.sprite.imageName;
            }
            set
            {
                if (this.isHeld)
                {
                    this._defaultImageName = value;
                }
                else
                {
                    this.sprite.SetImage(value);
                }
            }
        }

        public string pressedImageName
        {
            get { return this._pressedImageName; }
            set { this._pressedImageName = value; }
        }

        public bool isHeld
        {
            get { return this._fingerId != -1; }
        }

        private AULayer layer
        {
            get
            {
                if (this._layer) return this._layer;
                return this._layer = GetComponent<AULayer>();
            }
        }

        private AUSprite sprite
        {
            get
            {
                if (this._sprite) return this._sprite;
                return this._sprite = GetComponent<AUSprite>();
            }
        }

        #endregion

        #region Touch listener methods

        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            if (!this.enabled) return false;
            // Only one finger at a time; a second touch while held is ignored.
            if (this._fingerId != -1) return false;

            this._fingerId = evt.fingerId;
            this._initialScreenPos = layer.LocalToScreen(evt.pos);
            this._defaultImageName = this.sprite.imageName;
            // An empty pressed name keeps the current image while still capturing the finger.
            if (this._pressedImageName != string.Empty)
            {
                this.sprite.SetImage(this._pressedImageName);
            }
            foreach (AUButtonListener lsn in listeners)
            {
                lsn.OnButtonDown(this);
            }
            return false;
        }

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            if (!this.enabled) return false;
            if (evt.fingerId != this._fingerId) return false;

            Vector2 newScreenPos = layer.LocalToScreen(evt.pos);
            // Dropping the capture here makes the later OnLayerTouchEnded for this finger fail its
            // id check, so no OnButtonUp is sent.
            if (!layer.ContainsLocalPoint(evt.pos) ||
                Vector2.Distance(newScreenPos, this._initialScreenPos) > MOVE_LIMIT)
            {
                this._fingerId = -1;
                this.sprite.SetImage(this._defaultImageName);
            }
            return false;
        }

        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            if (!this.enabled) return false;
            if (evt.fingerId != this._fingerId) return false;

            this._fingerId = -1;
            this.sprite.SetImage(this._defaultImageName);
            foreach (AUButtonListener lsn in listeners)
            {
                lsn.OnButtonUp(this);
            }
            return false;
        }

        /// <summary>
        /// Runs even while the component is disabled, and notifies no listener.
        /// </summary>
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
            if (evt.fingerId != this._fingerId) return;

            this._fingerId = -1;
            this.sprite.SetImage(this._defaultImageName);
        }

        #endregion

        #region Unity methods

        private void Start()
        {
            this.layer.AddListener(this);
        }

        /// <summary>
        /// Releases a captured finger so the pressed image does not stay after disabling, without
        /// telling listeners.
        /// </summary>
        private void OnDisable()
        {
            if (this.isHeld)
            {
                this._fingerId = -1;
                this.sprite.SetImage(this._defaultImageName);
            }
        }

        #endregion
    }
}
