/*
 * Implements a two-state button that flips on touch down, shows the on or off image through
 * AUSprite.SetImage and then tells each AUToggleButtonListener. One finger at a time owns the
 * button through _fingerId until that finger ends or cancels.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	[RequireComponent(typeof(AUSprite), typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU ToggleButton")]
	public class AUToggleButton : AUListenableMonoBehaviour<AUToggleButtonListener>, AUTouchListener
	{
		const float MOVE_LIMIT = 25f;
		
		public string onImageName
		{
			get
			{
				return _onImageName;
			}
			set
			{
				_onImageName = value; 
			}
		}
		public string offImageName
		{
			get 
			{
				return _offImageName;
			}
			set
			{
				_offImageName = value;
			}
		}
		public bool isOn
		{
			get 
			{
				return _isOn;
			}
			set 
			{
				// Setting the same value does nothing, including leaving the image as it is, which
				// is why Start applies the serialized state once.
				if (_isOn == value)
					return;
				
				_isOn = value;
				if (isOn)
				{
					sprite.SetImage(_onImageName);
				}
				else
				{
					sprite.SetImage(_offImageName);
				}
			}
		}

		AULayer layer
		{
			get 
			{
				if (_layer)
					return _layer;
				else
					return _layer = GetComponent<AULayer>();
			}
		}
		AUSprite sprite
		{
			get 
			{
				if (_sprite)
					return _sprite;
				else
					return _sprite = GetComponent<AUSprite>();
			}
		}

		[SerializeField]
		private string _onImageName;
		[SerializeField]
		private string _offImageName;
		[SerializeField]
		private bool _isOn;

		private AULayer _layer;
		private AUSprite _sprite;

		private int _fingerId = -1;


		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled || !gameObject.activeInHierarchy)
				return false;

			// While a finger holds the button, touches from other fingers do not toggle it.
			if (_fingerId != -1)
				return false;

			_fingerId = evt.fingerId;

			// The toggle happens on touch down, and listeners see the new isOn value.
			isOn = !isOn;
			foreach (AUToggleButtonListener l in listeners)
			{
				l.OnButtonToggled(this);
			}

			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			// Any touch end releases the lock, whichever finger it came from; a cancel releases it
			// only for the owning finger.
			_fingerId = -1;
			
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			if (evt.fingerId != _fingerId)
				return;
			
			_fingerId = -1;
		}

		void Start()
		{
			if (_isOn)
				sprite.SetImage(_onImageName);
			else
				sprite.SetImage(_offImageName);

			layer.AddListener(this);
		}
	
		void OnDisable()
		{

		}
		
	}
}
