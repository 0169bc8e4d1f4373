/*
 * Flips an on/off state on each new touch of its layer, shows the matching sprite image and tells
 * listeners; while one finger holds it, further presses are ignored.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	[AddComponentMenu("Calmenia/AU ToggleButton")]
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(AUSprite))]
	public class AUToggleButton : AUListenableMonoBehaviour<AUToggleButtonListener>, AUTouchListener
	{
		const float MOVE_LIMIT = 25;
		
		[SerializeField] string _onImageName;
		[SerializeField] string _offImageName;
		[SerializeField] bool _isOn;
		
		AULayer _layer;
		AUSprite _sprite;
		
		int _fingerId = -1;
		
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
			
			// A changed value swaps the sprite image; setting it from code does not notify
			// listeners, only a touch does.
			set
			{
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

				return _layer = GetComponent<AULayer>();
			}
		}
		
		AUSprite sprite
		{
			get
			{
				if (_sprite)
					return _sprite;
				
				return _sprite = GetComponent<AUSprite>();
			}
		}
		
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			if (!enabled || !gameObject.activeInHierarchy)
				return false;
			
			// A second finger is ignored until the held one lifts or is canceled; the toggle
			// happens on press, not on release.
			if (_fingerId != -1)
				return false;
			
			_fingerId = evt.fingerId;
			isOn = !isOn;
			
			foreach (AUToggleButtonListener listener in listeners)
				listener.OnButtonToggled(this);
			
			return false;
		}
		
		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			// A lift by any finger clears the held finger, whereas a cancel clears it only for the
			// matching finger.
			_fingerId = -1;
			return false;
		}
		
		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
			if (evt.fingerId != _fingerId)
				return;

			_fingerId = -1;
		}
		
		/// <summary>
		/// The image is set directly because isOn's setter returns early when the value does not
		/// change.
		/// </summary>
		void Start ()
		{
			if (_isOn)
				sprite.SetImage(_onImageName);
			else
				sprite.SetImage(_offImageName);
			
			layer.AddListener(this);
		}

		void OnDisable ()
		{
		}
	}
}
