/*
 * Slides a layer vertically between a shown and a hidden position, optionally fading it out while
 * hiding, and tells its listeners when each slide ends. Start turns the serialized offsets into
 * absolute positions, measured from the camera's visible band inside a design height of 1366, and
 * builds both animations. Show and Hide then retarget the move animation from wherever the layer
 * currently is.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
    [RequireComponent(typeof(AULayer))]
    public class DalviZaHead2ToesShowHideLayer : AUListenableMonoBehaviour<DalviZaHead2ToesShowHideLayerListener>, AUBasicAnimListener
    {
        public enum AlignBorder
        {
            Top,
            Bottom
        }

        private const float _DESIGNED_HEIGHT = 1366;

        /// <summary>
        /// Offsets, duration and alignment are read only in Start. Changing them through the
        /// properties afterward does not move the stored positions or retime the animations.
        /// </summary>
        [SerializeField]
        private float _showOffset = -60;

        [SerializeField]
        private float _hideOffset;

        [SerializeField]
        private float _duration = 0.5f;

        [SerializeField]
        private bool _useFadeAnim;

        [SerializeField]
        private AlignBorder _alignBorder;

        private float _showPos;
        private float _hidePos;

        private AULayer _layer;

        private AUBasicAnim<Vector2> _moveAnim;
        private AUBasicAnim<float> _fadeAnim;

        public float showOffset
        {
            get { return _showOffset; }
            set { _showOffset = value; }
        }

        public float hideOffset
        {
            get { return _hideOffset; }
            set { _hideOffset = value; }
        }

        public float duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public bool useFadeAnim
        {
            get { return _useFadeAnim; }
            set { _useFadeAnim = value; }
        }

        public AlignBorder alignBorder
        {
            get { return _alignBorder; }
            set { _alignBorder = value; }
        }

        private AULayer layer
        {
            get { return _layer ? _layer : _layer = GetComponent<AULayer>(); }
        }

        /// <summary>
        /// Starting from the current position lets Show interrupt a Hide partway through without a
        /// jump. Only y changes and x is kept. Any fade is stopped and opacity is forced to 1, so
        /// the layer stays visible for the whole slide.
        /// </summary>
        public void Show()
        {
            if (_moveAnim.isPlaying)
            {
                _moveAnim.Stop();
            }

            _moveAnim.fromValue = layer.position;
            _moveAnim.toValue = new Vector2(layer.position.x, _showPos);

            if (_fadeAnim.isPlaying)
            {
                _fadeAnim.Stop();
            }

            layer.opacity = 1;
            _moveAnim.Play(false);
        }

        /// <summary>
        /// When enabled, the fade-out runs alongside the move with the same duration, so the layer
        /// reaches zero opacity as it arrives.
        /// </summary>
        public void Hide()
        {
            if (_moveAnim.isPlaying)
            {
                _moveAnim.Stop();
            }

            _moveAnim.fromValue = layer.position;
            _moveAnim.toValue = new Vector2(layer.position.x, _hidePos);

            _moveAnim.Play(false);

            if (_useFadeAnim)
            {
                _fadeAnim.Play(false);
            }
        }

        /// <summary>
        /// Fires after every completed slide, Show or Hide alike, so a listener cannot tell which
        /// one ended from this call alone. The fade has no listener.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            if (anim == _moveAnim)
            {
                foreach (DalviZaHead2ToesShowHideLayerListener listener in listeners)
                {
                    listener.OnLayerShowHideComplete(this);
                }
            }
        }

        private void Start()
        {
            // Example: orthographicSize 600 gives visibleHeight 1200, topBorder (1366 - 1200) / 2
            // = 83 and bottomBorder 1283. With Top alignment and the default show offset of -60,
            // the shown y is 1223.
            float visibleHeight = Camera.main.orthographicSize * 2;
            float topBorder = (_DESIGNED_HEIGHT - visibleHeight) / 2;
            float bottomBorder = topBorder + visibleHeight;

            if (_alignBorder == AlignBorder.Top)
            {
                _showPos = bottomBorder + _showOffset;
                _hidePos = bottomBorder + _hideOffset;
            }
            else
            {
                _showPos = topBorder + _showOffset;
                _hidePos = topBorder + _hideOffset;
            }

            // The move animation gets its from and to values in Show or Hide. Only its duration
            // and listener are fixed here.
            _moveAnim = new AUBasicAnim<Vector2>();
            _moveAnim.AddTarget(delegate (Vector2 val) { layer.position = val; });
            _moveAnim.duration = _duration;
            _moveAnim.AddListener(this);

            _fadeAnim = new AUBasicAnim<float>();
            _fadeAnim.AddTarget(delegate (float val) { layer.opacity = val; });
            _fadeAnim.duration = _duration;
            _fadeAnim.fromValue = 1;
            _fadeAnim.toValue = 0;
        }

        private void Update()
        {
            if (_moveAnim != null)
            {
                _moveAnim.Update();
            }

            if (_fadeAnim != null)
            {
                _fadeAnim.Update();
            }
        }
    }
}
