/*
 * Flips an on/off state when a finger touches its layer, shows the matching sprite image and
 * notifies listeners. The flip happens on touch begin, not on release, and only one finger is
 * tracked at a time. Start shows the initial image and registers the button with the layer for
 * touches.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid {
	[AddComponentMenu("Calmenia/AU ToggleButton")]
	[RequireComponent(typeof (AUSprite))]
	[RequireComponent(typeof (AULayer))]
	public class AUToggleButton : AUListenableMonoBehaviour<AUToggleButtonListener>, AUTouchListener {
		private const float				MOVE_LIMIT = 25f;

		[SerializeField]
		private string					_onImageName;

		[SerializeField]
		private string					_offImageName;

		[SerializeField]
		private bool					_isOn;

		private AULayer					_layer;
		private AUSprite				_sprite;

		/// <summary>
		/// −1 means no finger is down; any other value is the id of the finger that last toggled.
		/// </summary>
		private int						_fingerId = -1;

		/*
		 * Public methods
		 */
		public string					onImageName {
			get {
				return _onImageName;
			}
			set {
				_onImageName = value;
			}
		}

		public string					offImageName {
			get {
				return _offImageName;
			}
			set {
				_offImageName = value;
			}
		}

		public bool						isOn {
			get {
				return _isOn;
			}
			set {
				// The image is swapped only when the value actually changes, through
				// AUSprite.SetImage with the on or off name.
				if (_isOn == value) {
					return;
				}

				_isOn = value;

				if (isOn) {
					sprite.SetImage (_onImageName);
				}
				else {
					sprite.SetImage (_offImageName);
				}
			}
		}

		private AULayer					layer {
			get {
				if (_layer) {
					return _layer;
				}
				else {
					return _layer = GetComponent<AULayer> ();
				}
			}
		}

		private AUSprite				sprite {
			get {
				if (_sprite) {
					return _sprite;
				}
				else {
					return _sprite = GetComponent<AUSprite> ();
				}
			}
		}

		/*
		 * AUTouchListener methods
		 */
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt) {
			if (!this.enabled) {
				return false;
			}

			if (!gameObject.activeInHierarchy) {
				return false;
			}

			// While a finger is being tracked, further touches are ignored, so a second finger
			// cannot toggle again.
			if (_fingerId != -1) {
				return false;
			}

			_fingerId = evt.fingerId;

			// Goes through the property so the image is swapped before listeners hear about the
			// change.
			isOn = !isOn;

			foreach (AUToggleButtonListener listener in listeners) {
				listener.OnButtonToggled (this);
			}

			return false;
		}

		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt) {
			return false;
		}

		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt) {
			// Any ended touch clears the tracked finger, whatever its id.
			_fingerId = -1;
			return false;
		}

		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt) {
			// A cancel clears tracking only for the finger being tracked.
			if (evt.fingerId != _fingerId) {
				return;
			}


			_fingerId = -1;
		}

		/*
		 * Monobehaviour methods
		 */
		private void Start () {
			// Sets the image directly because the isOn setter skips unchanged values and would not
			// apply the serialized state.
			if (_isOn) {
				sprite.SetImage (_onImageName);
			}
			else {
				sprite.SetImage (_offImageName);
			}

			layer.AddListener (this);
		}

		private void OnDisable () {

		}
	}
}
