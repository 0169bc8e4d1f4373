/*
 * Makes a layer blink by fading its opacity from high to low and back, each leg lasting 0.5
 * seconds, 0 to 1 by default. Start builds both animations to write the layer's opacity and
 * registers the star as their listener. Twinkle starts the fade-out, and its end triggers the
 * fade-in. A call is ignored while either leg plays, so requests don't queue.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
    public class TwinkleStar : MonoBehaviour, AUBasicAnimListener
    {
        const float _DURATION = 0.5f;

        AUBasicAnim<float> _fadeinAnim = new AUBasicAnim<float>();
        AUBasicAnim<float> _fadeoutAnim = new AUBasicAnim<float>();

        void Start()
        {
            AULayer layer = GetComponent<AULayer>();

            _fadeinAnim.duration = _DURATION;
            _fadeinAnim.fromValue = 0.0f;
            _fadeinAnim.toValue = 1.0f;
            _fadeinAnim.AddListener(this);
            _fadeinAnim.AddTarget(val => {layer.opacity = val;} );

            _fadeoutAnim.duration = _DURATION;
            _fadeoutAnim.fromValue = 1.0f;
            _fadeoutAnim.toValue = 0.0f;
            _fadeoutAnim.AddListener(this);
            _fadeoutAnim.AddTarget(val => {layer.opacity = val;} );
        }

        void Update()
        {
            _fadeinAnim.Update();
            _fadeoutAnim.Update();
        }

        public void Twinkle()
        {
            if(IsPlaying() == false)
            {
                _fadeoutAnim.Play(false);
            }
        }

        public void Twinkle(float min_opacity, float max_opacity)
        {
            // The bounds are written before the playing check, so they are stored even when the
            // call does not start a twinkle. For example, Twinkle(0.2f, 0.8f) fades from 0.8 to
            // 0.2 and back to 0.8.
            _fadeinAnim.fromValue = min_opacity;
            _fadeinAnim.toValue = max_opacity;
            _fadeoutAnim.fromValue = max_opacity;
            _fadeoutAnim.toValue = min_opacity;

            if(IsPlaying() == false)
            {
                _fadeoutAnim.Play(false);
            }
        }

        public bool IsPlaying()
        {
            if (_fadeoutAnim.isPlaying || _fadeinAnim.isPlaying)
            {
                return true;
            }
            return false;
        }

        #region AnimListener Methods
        public void OnBasicAnimEnded (AUBasicAnim anim)
        {
            // The object casts compare references across the generic and non-generic animation
            // types. Only the fade-out chains onward, so the cycle stops when the fade-in ends.
            if ((object)anim == (object)_fadeoutAnim)
            {
                _fadeinAnim.Play(false);
            }
        }
        #endregion AnimListener Methods
    }
}
