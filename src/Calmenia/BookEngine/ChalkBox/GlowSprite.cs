/*
 * Makes a layer pulse by alternating two float tweens on its opacity, 0 to 1 and then 1 to 0, each
 * started by the end of the other while a flag is set. Start wires both tweens to the layer and
 * registers this component as the layer's listener, and Update advances the tweens only while
 * pulsing. A qualifying touch on the layer stops the pulse, hides the layer and reports user
 * activity to PageManager. It then tells every listener how far the touch position lies from the
 * origin.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
    public class GlowSprite : AUListenableMonoBehaviour<GlowSpriteListener>, AUBasicAnimListener, AUTouchListener
    {
        private AULayer _layer;
        /// <summary>
        /// Gates both the tween stepping in Update and the chaining in OnBasicAnimEnded; clearing
        /// it halts the pulse wherever it is.
        /// </summary>
        private bool _isAnimating;

        [SerializeField]
        private float _fadeinDuration = 0.5f;
        public float fadeinDuration
        {
            get { return _fadeinDuration; }
            set { _fadeinDuration = value; }
        }
        
        [SerializeField]
        private float _fadeoutDuration = 0.5f;
        public float fadeoutDuration
        {
            get { return _fadeoutDuration; }
            set { _fadeoutDuration = value; }
        }

        [SerializeField]
        private bool _touchableWhenNotAnimating = true;
        public bool touchableWhenNotAnimating
        {
            get { return _touchableWhenNotAnimating; }
            set { _touchableWhenNotAnimating = value; }
        }

        private AUBasicAnim<float> _fadeinAnim = new AUBasicAnim<float>();
        private AUBasicAnim<float> _fadeoutAnim = new AUBasicAnim<float>();

        void Start()
        {
            _layer = GetComponent<AULayer>();

            _layer.AddListener(this);

            _fadeinAnim.fromValue = 0f;
            _fadeinAnim.toValue = 1f;
            _fadeinAnim.AddTarget(val => _layer.opacity = val);
            _fadeinAnim.AddListener(this);

            _fadeoutAnim.fromValue = 1f;
            _fadeoutAnim.toValue = 0f;
            _fadeoutAnim.AddTarget(val => _layer.opacity = val);
            _fadeoutAnim.AddListener(this);
        }

        void Update()
        {
            if (_isAnimating)
            {
                _fadeinAnim.Update();
                _fadeoutAnim.Update();
            }
        }

        public void StartAnimation()
        {
            // Durations are copied only here, so changing them mid-pulse takes effect at the next
            // StartAnimation call.
            _fadeinAnim.duration = _fadeinDuration;
            _fadeoutAnim.duration = _fadeoutDuration;

            // Exactly 0 starts with the fade-in; any other opacity, such as 0.3, starts with the
            // 1-to-0 fade-out.
            if (layer.opacity == 0f)
            {
                _fadeinAnim.Play(true);
            }
            else
            {
                _fadeoutAnim.Play(true);
            }

            _isAnimating = true;
        }

        public void StopAnimation()
        {
            _isAnimating = false;
        }        

        /// <summary>
        /// Fetches the component if Start has not cached it yet, so StartAnimation can safely read
        /// opacity first.
        /// </summary>
        private AULayer layer {
            get {
                if (_layer)
                {
                    return _layer;
                }
                else
                {
                    return _layer = GetComponent<AULayer>();
                }
            }
        }

        #region AUBasicAnimListener implementation

        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            // Without this check, a tween that ends after StopAnimation would restart the other
            // one.
            if (_isAnimating)
            {
                if (anim == _fadeinAnim)
                {
                    _fadeoutAnim.Play(true);
                }
                else if (anim == _fadeoutAnim)
                {
                    _fadeinAnim.Play(true);
                }
            }
        }
        #endregion

        #region AUTouchListener implementation
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            // Reduces to _touchableWhenNotAnimating || _isAnimating: with the flag off, only
            // touches made during a pulse count.
            if (_touchableWhenNotAnimating || (!_touchableWhenNotAnimating && _isAnimating))
            {
                if (layer == _layer)
                {
                    StopAnimation();

                    _layer.opacity = 0;

                    PageManager.Instance.OnUserActivity();

                    // Length of evt.pos from (0,0); for example, (3,4) gives 5.
                    float dist = Mathf.Sqrt(evt.pos.x * evt.pos.x + evt.pos.y * evt.pos.y);

                    foreach (GlowSpriteListener listener in listeners)
                    {
                        listener.OnGlowSpriteTouched(this, dist);
                    }
                }
            }

            return false;
        }

        public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
        {
            return false;
        }

        public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
        {
            return false;
        }

        public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
        {
        }
        #endregion
    }
}
