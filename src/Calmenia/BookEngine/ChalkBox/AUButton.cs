using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	/// <summary>
	/// Interface to listen to AUButton events.
	/// </summary>
	public interface AUButtonListener {
		void OnButtonDown(AUButton button);
		void OnButtonUp(AUButton button);
	}
	/// <summary>
	/// AUButton is used to treat AUSprite as Button, using simple code.
	/// AUButton is a subclass of AUSprite, so all properties/methods of AUSprite is
	/// accessible. Attach an AUButton component close to root of AULayer hierarchy.<br/>
	/// 1) Normal button: only change image on pressing.
	/// 	Use this to make default button behaviour. No coding is needed.
	/// 	Click button in button group(image) in BookView, and change its SpriteComponent
	/// 	in the Inspector.
	/// 	Button Group: ButtonA
	/// 	 - Normal: ButtonAnormal --- AUButton(no code) --- default image name (in inspector)
	/// 	 - Pressed: ButtonApressed - - - - - - - - - - - - pressed image name (in inspector)
	/// 2) Normal button with event: user can listen to button events. 
	///		AUButton is a kind of AUListenableMonoBehaviour, so users can add a listener
	/// 	to receive button down/up events. See AUButtonListener for detail.
	/// </summary>
	[RequireComponent(typeof(AUSprite))]
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Button")]
	public class AUButton : AUListenableMonoBehaviour<AUButtonListener>, AUTouchListener {
		private const float MOVE_LIMIT = 20;
		private string _defaultImageName;
		private int _fingerId = -1;
		
		[SerializeField]
		private string _pressedImageName;

		private Vector2 _initialScreenPos;

		private AULayer _layer;
		private AUSprite _sprite;

		#region public properties
		/// <summary>
		/// Gets or sets the default image name of button layer.
		/// If button is being held down, holding state is canceled and gets image name
		/// to show empty button.
		/// </summary>
		/// <value>The name of the default image.</value>
		public string defaultImageName {
			get { 
				// While the button is held, the sprite shows the pressed image, so the image to
				// restore is kept in _defaultImageName instead. Setting it then changes only the
				// image that is restored on release.
				if (!isHeld) {
					return sprite.imageName;
				} else {
					return _defaultImageName;
				}
			}
			set { 
				if (isHeld == false) {
					sprite.SetImage(value);
				} else {
					_defaultImageName = value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the name of the pressed image.
		/// </summary>
		/// <value>The name of the pressed image.</value>
		public string pressedImageName {
			get { return _pressedImageName; }
			set { _pressedImageName = value; }
		}
		/// <summary>
		/// Gets a value indicating whether this instance is currently held down.
		/// </summary>
		/// <value><c>true</c> if this instance is held; otherwise, <c>false</c>.</value>
		public bool isHeld {
			get { return _fingerId != -1; }
		}
		#endregion
		#region private properties
		private AULayer layer {
			get { 
				if (_layer) {
					return _layer;
				} else {
					return _layer = GetComponent<AULayer>();
				}
			}
		}
		private AUSprite sprite {
			get { 
				if (_sprite) {
					return _sprite;
				} else {
					return _sprite = GetComponent<AUSprite>();
				}
			}
		}
		#endregion

		#region AUTouchListener Impl
		/// <summary>
		/// This method is called by AULayer, when AULayer receives OnTouchBegan event.
		/// </summary>
		/// <param name="layer">AULayer which calls this method.</param>
		/// <param name="evt">Touch event.</param>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			if (!enabled) {
				return false;
			}
			// Only the first finger is tracked. Another finger touching while the button is held
			// is ignored until the first one lifts or is canceled.
			if (_fingerId != -1) {
				return false;
			}

			_fingerId = evt.fingerId;
			_initialScreenPos = layer.LocalToScreen (evt.pos);

			// The current image is saved at touch-down so the release restores it even if it
			// changed after Start.
			_defaultImageName = sprite.imageName;
			// An empty pressed name keeps the current image, so the button still raises events
			// without an image swap. A null name is not equal to the empty string and is passed to
			// SetImage as it is.
			if (_pressedImageName != string.Empty) {
				sprite.SetImage(_pressedImageName);
			}
			
			foreach(AUButtonListener listener in listeners) {
				listener.OnButtonDown(this);
			}
			// Every handler returns false.
			return false;
		}
		/// <summary>
		/// This method is called by AULayer, when AULayer receives OnTouchMoved event.
		/// </summary>
		/// <param name="layer">AULayer which calls this method.</param>
		/// <param name="evt">Touch event.</param>
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			if (!enabled) {
				return false;
			}
			if (evt.fingerId != _fingerId) {
				return false;
			}

			Vector2 screenPos = layer.LocalToScreen (evt.pos);
			// Moving off the layer, or more than MOVE_LIMIT screen units from where the touch
			// began, drops the press without raising OnButtonUp, so dragging out of the button
			// cancels the click.
			if (layer.ContainsLocalPoint (evt.pos) == false || 
			    Vector2.Distance (screenPos, _initialScreenPos) > MOVE_LIMIT) {
				// isHeld will be set to false, resetting its image
				_fingerId = -1;
				sprite.SetImage(_defaultImageName);
			} 
			return false;
		}
		/// <summary>
		/// This method is called by AULayer, when AULayer receives OnTouchEnded event.
		/// </summary>
		/// <param name="layer">AULayer which calls this method.</param>
		/// <param name="evt">Touch event</param>
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			if (!enabled) {
				return false;
			}
			if (evt.fingerId != _fingerId) {
				return false;
			}

			// The finger is cleared before the listeners run, so isHeld already reads false inside
			// OnButtonUp.
			_fingerId = -1;
			sprite.SetImage(_defaultImageName);
			
			foreach(AUButtonListener listener in listeners) {
				listener.OnButtonUp(this);
			}
			return false;
		}
		/// <summary>
		/// This method is called by AULayer, when AULayer receives OnTouchCanceled event.
		/// This method is generated for implementing AUTouchListener, so do not call it.
		/// </summary>
		/// <param name="layer">AULayer which calls this method.</param>
		/// <param name="evt">Touch event</param>
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			// Cancel runs even while the component is disabled, which lets a held button still
			// drop its press.
			if (evt.fingerId != _fingerId) {
				return;
			}

			// isHeld will be set to false, resetting its image
			_fingerId = -1;
			sprite.SetImage(_defaultImageName);
		}
		#endregion
		private void Start() {
			layer.AddListener (this);
		}
		/// <summary>
		/// Disabling the component mid-press restores the default image without raising OnButtonUp.
		/// </summary>
		private void OnDisable() {
			if (isHeld) {
				_fingerId = -1;
				sprite.SetImage(_defaultImageName);
			}		
		}
	}
}
