using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// A layer that flips between on and off when a finger touches it, showing the image of its
	/// state and telling its listeners. One finger at a time.
	/// </summary>
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(AUSprite))]
	[AddComponentMenu("Calmenia/AU ToggleButton")]
	public class AUToggleButton : AUListenableMonoBehaviour<AUToggleButtonListener>, AUTouchListener
	{
		[SerializeField] private string _onImageName;
		[SerializeField] private string _offImageName;
		[SerializeField] private bool _isOn;
		private int _fingerId = -1;

		/// <summary>
		/// Setting the state shows its image; listeners only hear of touches.
		/// </summary>
		public bool isOn
		{
			get { return _isOn; }
			set {
				_isOn = value;
				GetComponent<AUSprite>().SetImage(_isOn ? _onImageName : _offImageName);
			}
		}

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled || !gameObject.activeInHierarchy || _fingerId != -1) return false;
			_fingerId = evt.fingerId;
			isOn = !isOn;
			foreach (AUToggleButtonListener listener in listeners) listener.OnButtonToggled(this);
			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if (evt.fingerId == _fingerId) _fingerId = -1;
			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			if (evt.fingerId == _fingerId) _fingerId = -1;
		}

		private void Start()
		{
			isOn = _isOn;
			GetComponent<AULayer>().AddListener(this);
		}
	}
}
