/*
 * Turns touches on its AULayer into an on/off switch. Start shows the image for the serialized
 * state and registers the button as the layer's touch listener. Each accepted touch-down flips the
 * state, swaps the AUSprite image and notifies every AUToggleButtonListener. Only one finger is
 * tracked at a time, so other touches are ignored until that finger ends or is cancelled.
 */
using UnityEngine;
namespace Calmenia.BookEngine.TeddyDay {
///
/// Toggle button for AU Layer
///
[RequireComponent(typeof(AULayer))]
[RequireComponent(typeof(AUSprite))]
[AddComponentMenu("Calmenia/AU ToggleButton")]
public class AUToggleButton : AUListenableMonoBehaviour<AUToggleButtonListener>, AUTouchListener {
    #region Serialized Fields
    [SerializeField] private string _onImageName;
    [SerializeField] private string _offImageName;
    [SerializeField] private bool _isOn;
    #endregion
    const float MOVE_LIMIT=25.0f;
    #region Private Fields
    private AULayer _layer;
    private AUSprite _sprite;
    private int _fingerId = -1;
    #endregion

    #region Public Properties
    /// <summary>
    /// Image for ON state
    /// </summary>
    public string onImageName {
        get { return _onImageName; }
        set { _onImageName = value; }
    }

    /// <summary>
    /// Image for OFF state
    /// </summary>
    public string offImageName {
        get { return _offImageName; }
        set { _offImageName = value; }
    }

    /// <summary>
    /// Retrieve the toggle button state
    /// </summary>
    public bool isOn {
        get { return _isOn; }
        set {
            // Assigning the current value returns early, so the image is only reset on a real
            // change.
            if (_isOn == value)
                return;
            _isOn = value;
            if (isOn) {
                sprite.SetImage(_onImageName);
            }
            else {
                sprite.SetImage(_offImageName);
            }
        }
    }
    private AULayer layer {
        get {
            if (_layer)
                return _layer;
            return _layer = GetComponent<AULayer>();
        }
    }

    private AUSprite sprite {
        get {
            if (_sprite)
                return _sprite;
            return _sprite = GetComponent<AUSprite>();
        }
    }
    #endregion

    // AUTouchListener

    #region AUTouchListener
    public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
        if (!enabled || !gameObject.activeInHierarchy) {
            // disabled; make sure to complete Ignore anyway right
            return false;
        }

        // While a finger is tracked, further touch-downs don't toggle. The id is cleared when the
        // touch ends or is cancelled.
        if (_fingerId != -1) {
            return false;
        }
        _fingerId = evt.fingerId;
        isOn = !isOn;
        foreach (var each in listeners) {
            each.OnButtonToggled(this);
        }

        return false;
    }

    public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
        return false;
    }

    public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
        // The end of any finger's touch clears the tracking, while cancel only clears it for the
        // tracked finger.
        _fingerId = -1;
        return false;
    }

    public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
        if (evt.fingerId != _fingerId)
            return;
        _fingerId = -1;
    }
    #endregion

    #region Monobehaviour Methods
    private void Start() {
        // The image is set directly because the isOn setter would return early for an unchanged
        // value.
        if (_isOn)
            sprite.SetImage(_onImageName);
        else {
            sprite.SetImage(_offImageName);
        }
        layer.AddListener(this);
    }

    private void OnDisable() {

    }
    #endregion
}

}
