/*
 * Turns touches on this object's layer into button presses. The first finger down holds the
 * button, shows the pressed image and sends OnButtonDown. Lifting that finger restores the image
 * and sends OnButtonUp. Moving out of the layer or past MOVE_LIMIT, a cancel, or disabling the
 * component all release the button with no OnButtonUp. Every handler returns false.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight {
[AddComponentMenu("Calmenia/AU Button")]
[RequireComponent(typeof(AUSprite))]
[RequireComponent(typeof(AULayer))]
public class AUButton : AUListenableMonoBehaviour<AUButtonListener>, AUTouchListener {
	/// <summary>
	/// Maximum drift in screen coordinates, measured from the touch-down point. For example,
	/// (100,100) to (115,115) is about 21.2, which releases the button.
	/// </summary>
	private const float MOVE_LIMIT = 20.0f;

    /// <summary>
    /// Image to restore on release. It is only meaningful while the button is held.
    /// </summary>
    private string _defaultImageName;
    [SerializeField]
    private string _pressedImageName;

    private int _fingerId = -1;
    private Vector2 _initialScreenPos;
    private AULayer _layer;
    private AUSprite _sprite;

    /// <summary>
    /// While the button is not held, the sprite already shows the default image, so get and set go
    /// straight to it. While held, the sprite shows the pressed image, so a new value is stored and
    /// applied on release.
    /// </summary>
    public string defaultImageName {
        get {
            if (!isHeld) {
                return sprite.imageName;
            }
            return _defaultImageName;
        }
        set {
            if (!isHeld) {
                sprite.SetImage(value);
            }
            else {
                _defaultImageName = value;
            }
        }
    }

    public string pressedImageName {
        get {
            return _pressedImageName;
        }
        set {
            _pressedImageName = value;
        }
    }

    public bool isHeld {
        get {
            return _fingerId != -1;
        }
    }

    private AULayer layer {
        get {
            if (_layer) {
                return _layer;
            }
            else {
                return _layer = GetComponent<AULayer>();
            }
        }
    }

    private AUSprite sprite {
        get {
            if (_sprite) {
                return _sprite;
            }
            else {
                return _sprite = GetComponent<AUSprite>();
            }
        }
    }

    public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
        if (!enabled) {
            return false;
        }
        // A second finger is ignored while one is already holding the button.
        if (_fingerId != -1) {
            return false;
        }
        
        _fingerId = evt.fingerId;
        _initialScreenPos = layer.LocalToScreen(evt.pos);
        _defaultImageName = sprite.imageName;
        // An empty pressed image name leaves the current image unchanged during the press.
        if (_pressedImageName != string.Empty) {
            sprite.SetImage(_pressedImageName);
        }
        foreach (AUButtonListener i in listeners) {
            i.OnButtonDown(this);
        }
        return false;
    }

    public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
        if (!enabled) {
            return false;
        }
        if (evt.fingerId != _fingerId) {
            return false;
        }
        
        Vector2 curScreenPos = layer.LocalToScreen(evt.pos);
        // Releasing here restores the image without calling OnButtonUp, so listeners see a down
        // event with no matching up.
        if (!layer.ContainsLocalPoint(evt.pos) || Vector2.Distance(curScreenPos, _initialScreenPos) > MOVE_LIMIT) {
            _fingerId = -1;
            sprite.SetImage(_defaultImageName);
        }
        return false;
    }

    public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
        if (!enabled) {
            return false;
        }
        if (evt.fingerId != _fingerId) {
            return false;
        }

        _fingerId = -1;
        sprite.SetImage(_defaultImageName);
        foreach (AUButtonListener i in listeners) {
            i.OnButtonUp(this);
        }
        return false;
    }

    /// <summary>
    /// Unlike the other handlers, this one does not check enabled.
    /// </summary>
    public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
        if (evt.fingerId != _fingerId) {
            return;
        }

        _fingerId = -1;
        sprite.SetImage(_defaultImageName);
    }

    /// <summary>
    /// Registers with the layer, so no touch events reach the button before Start runs.
    /// </summary>
    private void Start() {
        layer.AddListener(this);
    }

	/// <summary>
	/// Releases a held button, because the handlers ignore later events while the component is
	/// disabled.
	/// </summary>
	private void OnDisable() {
		if (isHeld) {
            _fingerId = -1;
            sprite.SetImage(_defaultImageName);
        }
    }
}
}
