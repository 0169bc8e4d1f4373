using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/*
	 * Class for handle touched on buttons.
	 * 
	 */
	[RequireComponent(typeof(AULayer)), RequireComponent(typeof(AUSprite))]
	[AddComponentMenu("Calmenia/AU Button")]
	public class AUButton : AUListenableMonoBehaviour<AUButtonListener>, AUTouchListener
	{
		/// <summary>
		/// Maximum drift in screen units from the first touch before the press is cancelled.
		/// </summary>
		private const float MOVE_LIMIT = 20.0f;
		
		// The default sprite image name.
		string _defaultImageName;
		
		// The pressed sprite image name.
		[SerializeField]
		string _pressedImageName;
		
		// The screen position of initial touch.
		Vector2 _initialScreenPos;
		
		// The layer
		AULayer _layer;
		
		// The sprite
		AUSprite _sprite;
		
		// The touch finger id.
		private int _fingerId = -1;
		
		/// <summary>
		/// Gets or sets the default sprite image name.
		/// </summary>
		/// <value>The name of the image file.</value>
		public string defaultImageName {
			get {
				// While held, the sprite shows the pressed image, so the real default is kept in
				// _defaultImageName; a new default set during a press is applied when the press
				// ends.
				if(!isHeld) {
					return sprite.imageName;
				}
				
				return _defaultImageName;
			}
			set {
				if(!isHeld) {
					sprite.SetImage(value);
				} else {
					_defaultImageName = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the pressed sprite image name.
		/// </summary>
		/// <value>The pressed image name.</value>
		public string pressedImageName {
			get {
				return _pressedImageName;
			}
			set {
				_pressedImageName = value;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this button is being touched.
		/// </summary>
		/// <value><c>true</c> if this button is being touched; otherwise, <c>false</c>.</value>
		public bool isHeld {
			get {
				return !(_fingerId == -1);
			}
		}
		
		/// <summary>
		/// Gets the layer.
		/// </summary>
		/// <value>The layer.</value>
		private AULayer layer {
			get {
				if(_layer) {
					return _layer;
				}
				
				return _layer = GetComponent<AULayer>();
			}
		}
		
		/// <summary>
		/// Gets the sprite.
		/// </summary>
		/// <value>The sprite.</value>
		private AUSprite sprite {
			get {
				if(_sprite) {
					return _sprite;
				}
				
				return _sprite = GetComponent<AUSprite>();
			}
		}
		
		/// <summary>
		/// Raises the layer touch began event.
		/// </summary>
		/// <param name="layer">Layer.</param>
		/// <param name="evt">Evt.</param>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) {
				return false;
			}
			
			// Only one finger may hold the button; a second touch is ignored.
			if(_fingerId != -1) {
				return false;
			}
			
			_fingerId = evt.fingerId;
			_initialScreenPos = layer.LocalToScreen(evt.pos);
			
			// Saved before swapping to the pressed image so the image can be restored on release,
			// cancel or disable.
			_defaultImageName = sprite.imageName;
			
			// An empty pressed name leaves the image unchanged during the press.
			if(_pressedImageName != string.Empty) {
				sprite.SetImage(_pressedImageName);
			}
			
			foreach(AUButtonListener listener in listeners) {
				listener.OnButtonDown(this);
			}
			
			// Always false, so the touch is not consumed and other listeners on the layer still
			// receive it.
			return false;
		}
		
		/// <summary>
		/// Raises the layer touch moved event.
		/// </summary>
		/// <param name="layer">Layer.</param>
		/// <param name="evt">Evt.</param>
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) {
				return false;
			}
			
			if(evt.fingerId != _fingerId) {
				return false;
			}
			
			Vector2 curScreenPos = layer.LocalToScreen(evt.pos);
			// Leaving the layer or drifting too far cancels the press without telling listeners;
			// the later touch end is then ignored, so OnButtonUp never fires.
			if(!layer.ContainsLocalPoint(evt.pos) || Vector2.Distance(curScreenPos, _initialScreenPos) > MOVE_LIMIT) {
				_fingerId = -1;
				
				// Recover image
				sprite.SetImage(_defaultImageName);
			}
			
			return false;
		}
			
		/// <summary>
		/// Raises the layer touch ended event.
		/// </summary>
		/// <param name="layer">Layer.</param>
		/// <param name="evt">Evt.</param>
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) {
				return false;
			}
			
			if(evt.fingerId != _fingerId) {
				return false;
			}
			
			_fingerId = -1;
			
			// Recover image
			sprite.SetImage(_defaultImageName);
			
			foreach(AUButtonListener listener in listeners) {
				listener.OnButtonUp(this);
			}
			
			return false;
		}
		
		/// <summary>
		/// Raises the layer touch canceled event.
		/// </summary>
		/// <param name="layer">Layer.</param>
		/// <param name="evt">Evt.</param>
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			if(evt.fingerId != _fingerId) {
				return;
			}
			
			_fingerId = -1;
			
			// Recover image
			sprite.SetImage(_defaultImageName);
		}
		
		void Start()
		{
			// The button registers itself with its own layer to receive touches.
			layer.AddListener(this);
		}
		
		// Release finger id, and reset sprite to default if disable this button while touching it.
		void OnDisable()
		{
			// Otherwise the pressed image would stay and the finger id would block any new press
			// after re-enabling.
			if(isHeld) {
				_fingerId = -1;
				sprite.SetImage(_defaultImageName);
			}
		}
	}
}
