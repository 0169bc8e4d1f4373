/*
 * Fades its layer in or out over 0.3 seconds. Calling either method during a fade stops it and
 * restarts from the fixed end value, so the opacity can jump.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc {
	[RequireComponent(typeof(AULayer))]
	public class AlphabetGameLetterBox:MonoBehaviour {
		private AULayer _layer;
		private AUBasicAnim<float> _fadeAnim = new AUBasicAnim<float>();
		private const float _duration = 0.3f;

		void Start() {
			_layer = GetComponent<AULayer>();

			_fadeAnim.duration = _duration;
			_fadeAnim.AddTarget(delegate(float val) {
				_layer.opacity = val;
			});
		}
		
		void Update() {
			if (_fadeAnim.isPlaying) {
				_fadeAnim.Update();
			}
		}

		public void Fadein() {
			if (_fadeAnim.isPlaying) {
				_fadeAnim.Stop();
			}

			// Starts from 0 rather than the current opacity.
			_fadeAnim.fromValue = 0;
			_fadeAnim.toValue = 1;
			_fadeAnim.Play(true);
		}
		
		public void Fadeout() {
			if (_fadeAnim.isPlaying) {
				_fadeAnim.Stop();
			}

			_fadeAnim.fromValue = 1;
			_fadeAnim.toValue = 0;
			_fadeAnim.Play(true);
		}
	}
}
