/*
 * Toggle button that switches between an on and an off image each time a touch begins on its
 * layer, then tells every listener. Only one finger is tracked at a time.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	[RequireComponent(typeof(AUSprite))]
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU ToggleButton")]
	public class AUToggleButton : AUListenableMonoBehaviour<AUToggleButtonListener>, AUTouchListener
	{
		private const float MOVE_LIMIT = 25f;

		[SerializeField] private string _onImageName;
		[SerializeField] private string _offImageName;
		[SerializeField] private bool _isOn;

		public string onImageName { get { return _onImageName; } set { _onImageName = value; } }
		public string offImageName { get { return _offImageName; } set { _offImageName = value; } }
		/// <summary>
		/// Assigning the current value does nothing; a change swaps the sprite image.
		/// </summary>
		public bool isOn
		{
			get { return _isOn; }
			set
			{
				if (_isOn == value)
				{
					return;
				}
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

		private AULayer _layer;

		/// <summary>
		/// Fetched on first use and cached; Unity's object check fetches it again if the cached
		/// component has been destroyed.
		/// </summary>
		private AULayer layer
		{
			get
			{
				if (_layer)
				{
					return _layer;
				}
				return _layer = GetComponent<AULayer>();
			}
		}

		private AUSprite _sprite;

		private AUSprite sprite
		{
			get
			{
				if (_sprite)
				{
					return _sprite;
				}
				return _sprite = GetComponent<AUSprite>();
			}
		}
		
		/// <summary>
		/// Finger holding the button, or -1 when none; other touches are refused until it is
		/// released.
		/// </summary>
		private int _fingerId = -1;
		
		// Called by AULayer.
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			if (!enabled || !gameObject.activeInHierarchy)
			{
				return false;
			}
			
			if (_fingerId != -1)
			{
				return false;
			}

			_fingerId = evt.fingerId;
			
			isOn = !isOn;
			
			foreach (AUToggleButtonListener listener in listeners)
			{
				listener.OnButtonToggled(this);
			}

			return false;
		}
		
		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			// Clears the tracked finger without checking which finger ended.
			_fingerId = -1;
			return false;
		}
		
		// Called by AULayer
		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
			if (evt.fingerId != _fingerId)
			{
				return;
			}
			
			_fingerId = -1;
		}

		/// <summary>
		/// The initial image is applied here because the isOn setter skips unchanged values; the
		/// button then registers for layer touches.
		/// </summary>
		private void Start ()
		{
			if (_isOn)
			{
				sprite.SetImage(_onImageName);
			}
			else
			{
				sprite.SetImage(_offImageName);
			}

			layer.AddListener(this);
		}
		
		void OnDisable ()
		{
		}
	}
}
