/*
 * Smooths Unity's accelerometer input. Init fixes the blend factor and seeds both vectors from
 * Input.acceleration. Each Update then averages the frame's acceleration events and moves the
 * smoothed value toward that average. Init must run before Update, since the factor stays zero
 * until then and the smoothed value would never move.
 */
using UnityEngine;


namespace Calmenia.BookEngine.LittleMermaid
{
    public class AUAccelerometer
    {

        private float _lowPassFilterFactor;
        /// <summary>
        /// The factor is this interval divided by the kernel width, so 1/60 over 1 second gives
        /// about 0.0167: each Update closes roughly 1.7% of the gap.
        /// </summary>
        private float _accelerometerUpdateInterval = 1.0f / 60.0f;
        private float _lowPassKernelWidthInSeconds = 1.0f;
        private Vector3 _lowPassValue = new Vector3(0, 0, 0);
        private Vector3 _rawValue = new Vector3(0, 0, 0);
        private bool _is_apply_lowpass_filter = true;

        public AUAccelerometer() {
            
        }

        /// <summary>
        /// The factor is only recomputed in Init, so a new width takes effect at the next Init.
        /// </summary>
        public float lowPassKernelWidth {
            get {
                return _lowPassKernelWidthInSeconds;
            }
            set {
                _lowPassKernelWidthInSeconds = value;
            }
        }

        public void Init(bool is_apply_lowpass_filter = true) {
            _lowPassFilterFactor = _accelerometerUpdateInterval / _lowPassKernelWidthInSeconds;
            _lowPassValue = Input.acceleration;
            _rawValue = _lowPassValue;

            _is_apply_lowpass_filter = is_apply_lowpass_filter;
        }

        public Vector3 GetData() {
            return _lowPassValue;
        }

        public Vector3 GetRawData() {
            return _rawValue;
        }

        public void Update() {
            float length = 0;
            Vector3 acceleration = new Vector3(0, 0, 0);

            // Time-weighted mean: events (0,1,0) for 0.01s and (0,0,1) for 0.03s give
            // (0,0.25,0.75).
            foreach (AccelerationEvent evnt in Input.accelerationEvents) {
                acceleration += evnt.acceleration * evnt.deltaTime;
                length += evnt.deltaTime;
            }

            // With no events this frame, the raw value becomes the zero vector.
            if (length > 0) {
                acceleration = (1.0f / length) * acceleration;
            }

            _rawValue = acceleration;

            if (_is_apply_lowpass_filter) {
                _lowPassValue = Vector3.Lerp(_lowPassValue, _rawValue, _lowPassFilterFactor);
            } else {
                _lowPassValue = _rawValue;
            }
        }
    }
}
