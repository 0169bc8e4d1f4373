/*
 * A draggable game piece that remembers where it started. On release it glides back if it ended
 * near the start; otherwise it tells its listeners. Fadeout ends by putting the piece back at its
 * start and fading it in again. Both animations are stepped in Update only while playing.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc {
	[RequireComponent(typeof(AULayer))]
	public class AlphabetGameAnimalLetter: AUListenableMonoBehaviour<AlphabetGameAnimalLetterMoveListener>, AUBasicAnimListener, AUTouchListener {
		// private properties
		private Vector2 _startPos;
		private AULayer _layer;

		private AUBasicAnim<Vector2> _moveAnim = new AUBasicAnim<Vector2>();
		private AUBasicAnim<float> _fadeAnim = new AUBasicAnim<float>();

		// private constants
		private const float _animalMoveDuration = 0.5f;
		private const float _fadeInDuration = 0.5f;
		private const float _fadeOutDuration = 0.05f;
		/// <summary>
		/// Compared with a squared distance, so the snap radius is about 54.8 units.
		/// </summary>
		private const float _snapDistance = 3000;

		// private methods
		void Start() {
			_layer = GetComponent<AULayer>();
			_layer.AddListener(this);
			// Captured once in Start and used as the home position for every snap and reset.
			_startPos = _layer.position;

			_fadeAnim.AddTarget(delegate(float val) {
				_layer.opacity = val;
			});

			_moveAnim.duration = _animalMoveDuration;
			_moveAnim.AddTarget(delegate(Vector2 val) {
				_layer.position = val;
			});
		}
		
		void Update() {
			if (_fadeAnim.isPlaying) {
				_fadeAnim.Update();
			}

			if (_moveAnim.isPlaying) {
				_moveAnim.Update();
			}
		}

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			AULayer parent = layer.parent;
			layer.parent = null;
			layer.parent = parent;

			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			// Ending 50 units away gives 2500 < 3000, so the piece snaps back; ending 60 units
			// away gives 3600, so listeners are told.
			if ((_layer.position - _startPos).SqrMagnitude() < _snapDistance) {
				Snapin();

			}
			else {
				foreach (AlphabetGameAnimalLetterMoveListener child in listeners) {
					child.OnAnimalLetterMoveEnded(_layer);
				}
			}
			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			OnLayerTouchEnded(layer, evt);
		}
		
		public void OnBasicAnimEnded(AUBasicAnim anim) {
			// Only the fade-out has this listener, so its end moves the piece home and starts the
			// fade-in. Fadein removes the listener, so the fade-in's end triggers nothing.
			if (anim == _fadeAnim) {
				_layer.position = _startPos;
				Fadein();
			}
		}

		public void Fadeout() {
			// Added here and removed in Fadein, so that only the fade-out's end is reported.
			_fadeAnim.AddListener(this);
			_fadeAnim.fromValue = 1;
			_fadeAnim.toValue = 0;
			_fadeAnim.duration = _fadeOutDuration;
			_fadeAnim.Play(true);
		}
		
		private void Fadein() {
			_fadeAnim.RemoveListener(this);
			_fadeAnim.fromValue = 0;
			_fadeAnim.toValue = 1;
			_fadeAnim.duration = _fadeInDuration;
			_fadeAnim.Play(true);
		}

		public void Snapin() {
			// Glides from wherever the layer is now back to the start over 0.5 seconds.
			_moveAnim.fromValue = _layer.position;
			_moveAnim.toValue = _startPos;
			_moveAnim.Play(true);
		}
	}
}
