/*
 * Flashes a rotated hint arrow at random preset spots. Once started, it fades in for one second at
 * one of eight positions, fades out, then picks another spot, repeating until StopHint. The state
 * field gates the loop, and the fade-out's end callback is what advances it. Stopping therefore
 * only has to flip the state and halt the animations.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
    [RequireComponent(typeof(AULayer))]
    [RequireComponent(typeof(AUSprite))]
    public class DalviZaHead2ToesTouchHint : MonoBehaviour, AUBasicAnimListener
    {
        enum HintState
        {
            HintStateNormal,
            HintStatePlaying,
        }

        private const float _FADE_DURATION = 1;
        private const int _NUM_POSITION = 8;

        private AULayer _layer;

        private AUBasicAnim<float> _fadeinAnim;
        private AUBasicAnim<float> _fadeoutAnim;

        /// <summary>
        /// The default HintStateNormal means idle. PlayHint moves it to HintStatePlaying.
        /// </summary>
        private HintState _state;

        /// <summary>
        /// Parallel arrays: the same index selects a spot and its rotation, so both must keep
        /// _NUM_POSITION entries.
        /// </summary>
        private Vector2[] _arrowPos;
        private float[] _arrowRotation;

        private AULayer layer
        {
            get { return _layer ? _layer : _layer = GetComponent<AULayer>(); }
        }

        private void Start()
        {
            layer.opacity = 0;

            _fadeinAnim = new AUBasicAnim<float>();
            _fadeinAnim.AddTarget(delegate (float val) { layer.opacity = val; });
            _fadeinAnim.duration = _FADE_DURATION;
            _fadeinAnim.fromValue = 0;
            _fadeinAnim.toValue = 1;
            _fadeinAnim.AddListener(this);

            _fadeoutAnim = new AUBasicAnim<float>();
            _fadeoutAnim.AddTarget(delegate (float val) { layer.opacity = val; });
            _fadeoutAnim.duration = _FADE_DURATION;
            _fadeoutAnim.fromValue = 1;
            _fadeoutAnim.toValue = 0;
            _fadeoutAnim.AddListener(this);

            _arrowPos = new Vector2[_NUM_POSITION];
            _arrowPos[0] = new Vector2(581, 349);
            _arrowPos[1] = new Vector2(546, 759);
            _arrowPos[2] = new Vector2(435, 808);
            _arrowPos[3] = new Vector2(465, 899);
            _arrowPos[4] = new Vector2(277, 1005);
            _arrowPos[5] = new Vector2(233, 862);
            _arrowPos[6] = new Vector2(332, 846);
            _arrowPos[7] = new Vector2(202, 478);
            _arrowRotation = new float[_NUM_POSITION] {
                11.61f,
                39.81f,
                10.62f,
                20.73f,
                246.53f,
                177.98f,
                152.21f,
                157.91f
            };
        }

        private void Update()
        {
            if (_fadeinAnim != null)
            {
                _fadeinAnim.Update();
            }

            if (_fadeoutAnim != null)
            {
                _fadeoutAnim.Update();
            }
        }

        /// <summary>
        /// Calling this while already playing does nothing, so repeated calls never start a second
        /// loop.
        /// </summary>
        public void PlayHint()
        {
            if (_state == HintState.HintStateNormal)
            {
                _state = HintState.HintStatePlaying;
                PlayNextHint();
            }
        }

        /// <summary>
        /// Opacity is forced to 0 because stopping a fade partway through would leave the layer
        /// partly visible.
        /// </summary>
        public void StopHint()
        {
            _state = HintState.HintStateNormal;

            if (_fadeinAnim.isPlaying)
            {
                _fadeinAnim.Stop();
            }

            if (_fadeoutAnim.isPlaying)
            {
                _fadeoutAnim.Stop();
            }

            layer.opacity = 0;
        }

        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            if (anim == _fadeinAnim)
            {
                _fadeoutAnim.Play(false);
            }
            else if (anim == _fadeoutAnim)
            {
                // This check stops a fade-out that finishes after StopHint from restarting the
                // loop.
                if (_state == HintState.HintStatePlaying)
                {
                    PlayNextHint();
                }
            }
        }

        private void PlayNextHint()
        {
            // Random.Range with ints excludes the upper bound, so it returns 1 to 99, and modulo 8
            // maps that to 0..7. For example, 17 % 8 = 1 selects (546, 759) with rotation 39.81.
            // The same spot can come up twice in a row.
            int posIdx = Random.Range(1, 100) % _NUM_POSITION;
            layer.opacity = 0;
            layer.center = _arrowPos[posIdx];
            layer.rotation = _arrowRotation[posIdx];

            _fadeinAnim.Play(false);
        }
    }
}
