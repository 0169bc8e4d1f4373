/*
 * Toggles the main camera between its current view and a top-down view above this object each time
 * this object's layer is touched. Start registers the touch listener and wires three animations to
 * the camera, and Update advances them every frame. GoToName saves the starting camera position so
 * that QuitName can return to it. A tap while the position or angle animation is still playing is
 * ignored.
 */
namespace Calmenia.BookEngine.Born {
	using UnityEngine;
	
	using Calmenia.BookEngine.Facade;

	public class BornGroundName : MonoBehaviour, AUTouchListener {
		private const float DURATION = 1.0f;
		private const float DISTANCE_TO_NAME = 1000.0f;
		private const float ADDITIONAL_HEIGHT = 1000.0f;

		private bool _isWatchingName = false;
		private Vector3 _cameraOriginalPos;

		private AUBasicAnim<Vector3> _cameraPosAnim = new AUBasicAnim<Vector3>();
		private AUBasicAnim<float> _cameraHeightAnim = new AUBasicAnim<float>();
		private AUBasicAnim<float> _cameraAngleAnim = new AUBasicAnim<float>();

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			// The height animation is not checked here, but all three animations use DURATION and
			// start together, so they finish together.
			if (_cameraPosAnim.isPlaying || _cameraAngleAnim.isPlaying) {
				return false;
			}

			if (!_isWatchingName) {
				GoToName();
			} else {
				QuitName();
			}

			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		}

		private void Start() {
			GetComponent<AULayer>().AddListener(this);

			_cameraPosAnim.AddTarget((Vector3 val) => { Camera.main.transform.position = val; });
			_cameraPosAnim.duration = DURATION;
			_cameraPosAnim.easingFunc = AUBasicAnim.EaseInOut;

			_cameraAngleAnim.AddTarget((float val) => { Camera.main.transform.eulerAngles = new Vector3(val, Camera.main.transform.eulerAngles.y, Camera.main.transform.eulerAngles.z); });
			_cameraAngleAnim.duration = DURATION;
			_cameraAngleAnim.easingFunc = AUBasicAnim.EaseInOut;

			// This adds an offset on top of the position the position animation has just written,
			// so the camera arcs upward in mid-flight. It depends on Update running the position
			// animation before the height one.
			_cameraHeightAnim.AddTarget((float val) => { Camera.main.transform.position += new Vector3(0, val, 0); });
			_cameraHeightAnim.fromValue = 0;
			_cameraHeightAnim.toValue = ADDITIONAL_HEIGHT;
			_cameraHeightAnim.duration = DURATION;
			_cameraHeightAnim.easingFunc = CameraHeight;
		}

		private void Update() {
			_cameraPosAnim.Update();
			_cameraHeightAnim.Update();
			_cameraAngleAnim.Update();
		}

		private void GoToName() {
			// 카메라 내려가야 함
			_cameraPosAnim.fromValue = Camera.main.transform.position;
			// The target is DISTANCE_TO_NAME straight above this object in world space.
			_cameraPosAnim.toValue = transform.position + new Vector3(0, DISTANCE_TO_NAME, 0);
			_cameraPosAnim.Play(true);
			// fromValue was captured from the camera at the start of this call, so QuitName
			// returns the camera to where it was before the first tap.
			_cameraOriginalPos = _cameraPosAnim.fromValue;

			_cameraHeightAnim.Play(true);

			// 카메라 각도 돌아가야 함
			_cameraAngleAnim.fromValue = 0;
			_cameraAngleAnim.toValue = 90;
			_cameraAngleAnim.Play(true);

			_isWatchingName = true;
		}

		private void QuitName() {
			// 원위치 가기
			_cameraPosAnim.fromValue = Camera.main.transform.position;
			_cameraPosAnim.toValue = _cameraOriginalPos;
			_cameraPosAnim.Play(true);

			_cameraHeightAnim.Play(true);

			// 카메라 각도도 돌아 오기 
			_cameraAngleAnim.fromValue = 90;
			_cameraAngleAnim.toValue = 0;
			_cameraAngleAnim.Play(true);

			_isWatchingName = false;
		}

		/// <summary>
		/// This easing rises to 1 at the midpoint and falls back to 0, so the height offset peaks
		/// at ADDITIONAL_HEIGHT halfway through. For example, t=0.25 gives SmoothStep(0,1,0.5)=0.5,
		/// which is 500 units, and t=1 gives 0 again.
		/// </summary>
		private float CameraHeight(float val) {
			if (val < 0.5f) {
				return Mathf.SmoothStep(0.0f, 1.0f, val * 2.0f);
			}
			else {
				return Mathf.SmoothStep(1.0f, 0.0f, (val - 0.5f) * 2.0f);
			}
		}
	}
}
