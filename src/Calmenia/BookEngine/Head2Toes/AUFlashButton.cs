/*
 * Turns a sprite into a button that, when tapped, flashes between its default and flash images and
 * tells listeners when flashing begins and ends. The touch handlers follow one finger: a touch
 * beginning shows the pressed image, moving off the layer or more than MOVE_LIMIT away cancels,
 * and lifting the finger starts the flashing. Update alternates the images every _INTERVAL seconds
 * for _NUM_FLASHS steps, then holds the flash image in the FlashEnded state. That state ignores
 * touches until ResetFlashButton or OnEnable returns the button to Normal. Every touch handler
 * returns false.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(AUSprite))]
	[AddComponentMenu("Calmenia/AU Flash Button")]
	public class AUFlashButton : AUListenableMonoBehaviour<AUFlashButtonListener>, AUTouchListener
	{
		private enum FlashButtonState
		{
			FlashButtonStateNormal = 0,
			FlashButtonStateFlashing,
			FlashButtonStateFlashEnded
		}

		/// <summary>
		/// Screen-space distance, measured between LocalToScreen positions.
		/// </summary>
		private const float MOVE_LIMIT = 20;

		/// <summary>
		/// Sprite image captured when a touch begins, restored on cancel and used as the off image
		/// while flashing.
		/// </summary>
		private string				_defaultImageName;
		[SerializeField]
		private string				_pressedImageName;
		[SerializeField]
		private string				_flashImageName;

		private Vector2				_initialScreenPos;
		private FlashButtonState	_flashState;
		private int					_flashs;
		private int					_NUM_FLASHS = 6;
		private float				_INTERVAL = 0.5f;
		private float				_startTime;

		private AULayer				_layer;
		private AUSprite			_sprite;

		/// <summary>
		/// -1 means no finger is held.
		/// </summary>
		protected int				_fingerId = -1;

		/// <summary>
		/// While no finger is held, this reads and writes the sprite directly. While one is held,
		/// it goes through the saved name, so the pressed image stays on screen and the new default
		/// is used on cancel.
		/// </summary>
		public string defaultImageName
		{
			get {
				if (!isHeld) return sprite.imageName;
				return _defaultImageName;
			}
			set {
				if (!isHeld) sprite.SetImage(value);
				else _defaultImageName = value;
			}
		}

		public string pressedImageName
		{
			get { return _pressedImageName; }
			set { _pressedImageName= value; }
		}

		public string flashImageName
		{
			get { return _flashImageName; }
			set { _flashImageName = value; }
		}

		public bool isHeld { get { return (_fingerId != -1); } }
		private AULayer layer { get { return _layer ? _layer : (_layer = GetComponent<AULayer>()); } }
		protected AUSprite sprite { get { return _sprite ? _sprite : (_sprite = GetComponent<AUSprite>()); } }
		
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			if	(!enabled) {
				return false;
			}

			// Only one finger is followed at a time.
			if (_fingerId != -1) {
				return false;
			}
			
			if (_flashState != FlashButtonState.FlashButtonStateNormal) {
				return false;
			}
			
			_fingerId = evt.fingerId;
			_initialScreenPos = layer.LocalToScreen(evt.pos);
			_defaultImageName = sprite.imageName;
			
			// An empty pressed name leaves the current image shown.
			if (_pressedImageName != string.Empty) {
				sprite.SetImage (_pressedImageName);
			}
			
			return false;
		}
		
		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			if	(!enabled) {
				return false;
			}
			
			if (evt.fingerId != _fingerId)
			{
				return false;
			}
			
			if (_flashState != FlashButtonState.FlashButtonStateNormal) {
				return false;
			}
			
			Vector2 screenPos = layer.LocalToScreen(evt.pos);
			// Cancels the press without flashing. Once _fingerId is reset, the Ended event for
			// this finger is ignored.
			if (!layer.ContainsLocalPoint(evt.pos) || Vector2.Distance(screenPos, _initialScreenPos) > MOVE_LIMIT) {
				_fingerId = -1;
				sprite.SetImage (_defaultImageName);
			}
			
			return false;
		}
		
		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			if	(!enabled) {
				return false;
			}
			
			if (evt.fingerId != _fingerId) {
				return false;
			}
			
			if (_flashState != FlashButtonState.FlashButtonStateNormal) {
				return false;
			}

			_fingerId = -1;
			sprite.SetImage(_flashImageName);
			_flashState	= FlashButtonState.FlashButtonStateFlashing;
			_flashs = 0;
			// Flash timing is measured from this point in level time.
			_startTime = Time.timeSinceLevelLoad;
			foreach (var listener in listeners) {
				listener.OnFlashingBegan (this);
			}
			return false;
		}
		
		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
			if (evt.fingerId != _fingerId) {
				return;
			}
			
			if (_flashState != FlashButtonState.FlashButtonStateNormal) {
				return;
			}

			_fingerId = -1;
			sprite.SetImage (_defaultImageName);
		}

		public void ResetFlashButton()
		{
			sprite.SetImage (_defaultImageName);
			_flashState = FlashButtonState.FlashButtonStateNormal;
		}

		void Start()
		{
			// Registers with the layer so it receives the touch callbacks.
			layer.AddListener (this);
		}

		void Awake()
		{

		}

		/// <summary>
		/// Steps at least _INTERVAL apart: step 0 shows the default image, step 1 the flash image,
		/// and so on. After the sixth step, about 3 seconds with the values above, the state
		/// becomes FlashEnded, the flash image stays, and listeners are told.
		/// </summary>
		void Update()
		{
			if	(_flashState == FlashButtonState.FlashButtonStateFlashing) {
				Debug.Log ("Update: flashing");
				float timeDiff = Time.timeSinceLevelLoad - _startTime;
				if (timeDiff >= _INTERVAL) {
					_startTime = Time.timeSinceLevelLoad;
					if(_flashs%2 == 0){
						sprite.SetImage(_defaultImageName);
					}else{
						sprite.SetImage(_flashImageName);
					}

					_flashs++;

					if(_flashs >= _NUM_FLASHS){
						_flashState = FlashButtonState.FlashButtonStateFlashEnded;
						_flashs = 0;
						sprite.SetImage(_flashImageName);
						foreach (var listener in listeners) {
							listener.OnFlashingEnded (this);
						}
					}
				}
			}
		}

		void OnDisable ()
		{
			// Releases a held finger so the button does not stay pressed while disabled.
			if (isHeld) {
				_fingerId = -1;
				sprite.SetImage (_defaultImageName);
			}
		}

		void OnEnable ()
		{
			// Reapplies the sprite's current image and returns to Normal, which also clears a
			// finished flash.
			sprite.SetImage (defaultImageName);
			_flashState = FlashButtonState.FlashButtonStateNormal;
		}
	}
}
