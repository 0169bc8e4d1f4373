/*
 * Toggles between on and off images each time a touch begins on its layer and notifies every
 * listener after the flip. Start shows the image for the serialized state and registers with the
 * AULayer for touch callbacks. Only one finger is tracked at a time; _fingerId is -1 when no
 * finger is held.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
/// <summary>
/// Represents a button that switches between on and off on touch.
/// The hit area is restricted by the layer's size.
/// </summary>
[AddComponentMenu("Calmenia/AU ToggleButton")]
[RequireComponent(typeof(AULayer))]
[RequireComponent(typeof(AUSprite))]
public class AUToggleButton : AUListenableMonoBehaviour<AUToggleButtonListener>, AUTouchListener {
	private const float MOVE_LIMIT = 25f;

	[SerializeField] private string _onImageName;
	[SerializeField] private string _offImageName;
	[SerializeField] private bool _isOn;

	private AULayer _layer;
	private AUSprite _sprite;

	/// <summary>
	/// -1 means no finger is held; while another finger is held, new touches are ignored.
	/// </summary>
	private int _fingerId = -1;

	public string onImageName {
		get { return _onImageName; }
		set { _onImageName = value; }
	}


	public string offImageName {
		get { return _offImageName; }
		set { _offImageName = value; }
	}

	public bool isOn {
		get { return _isOn; }
		set {
			// Assigning the current value does nothing, so the image is reloaded only on a real
			// change.
			if(_isOn == value) return;
			
			_isOn = value;

			if(isOn) sprite.SetImage(_onImageName);
			else	 sprite.SetImage(_offImageName);
		}
	}

	AULayer layer { get { return _layer ? _layer : _layer = GetComponent<AULayer>(); } }

	AUSprite sprite { get { return _sprite ? _sprite : _sprite = GetComponent<AUSprite>(); } }

	#region AUTouchListener implementations

	public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
		// if not enabled, do not response touch event
		if(!enabled) return false;

		if(_fingerId != -1) return false;
		_fingerId = evt.fingerId;

		// The state flips before listeners run, so OnButtonToggled callers read the new value.
		isOn = !isOn;

		foreach(AUToggleButtonListener listener in listeners) {
			listener.OnButtonToggled(this);
		}

		return false;
	}
	
	#pragma warning disable 0219 // variable assigned but never used.
	public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {

		return false;
	}
	#pragma warning restore 0219
	
	public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
		// Any finger's end clears the tracked finger, while a cancel clears it only for the
		// matching finger.
		_fingerId = -1;

		return false;
	}
	
	public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		if(evt.fingerId != _fingerId) return;
		
		_fingerId = -1;
	}
	
	#endregion
	
	#region UnityEngine.MonoBehaviour implementations

	private void Start() {
		// Applied directly because the serialized value never passes through the isOn setter.
		if(_isOn) sprite.SetImage(_onImageName);
		else 	  sprite.SetImage(_offImageName);
		
		layer.AddListener(this);
	}

	private void OnDisable() {
	}

	#endregion

}

} // namespace Calmenia.BookEngine.QuickBook
