using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	/// <summary>
	/// 버튼 동작을 원하는 레이어에 추가하는 스크립트
	/// </summary>
	[AddComponentMenu("Calmenia/AU Button")]
	[RequireComponent(typeof(AUSprite))]
	[RequireComponent(typeof(AULayer))]
	public class AUButton : AUListenableMonoBehaviour<AUButtonListener>, AUTouchListener
	{
		/// <summary>
		/// The pixel distance in screen space a held finger may move before the press is dropped
		/// without a release event.
		/// </summary>
		private const float MOVE_LIMIT = 20.0f;

		private string _defaultImageName;

		[UnityEngine.SerializeField]
		private string _pressedImageName;

		private Vector2 _initialScreenPos;

		private AULayer _layer = null;

		private AUSprite _sprite = null;

		private int _fingerId = -1;

		/// <summary>
		/// 버튼을 누르지 않았을 때의 이미지 이름
		/// (이름을 바꾸면 화면에 중복된 이미지가 나타나는 경우가 발생하므로 주의!)
		/// </summary>
		/// <value>The name of the default image.</value>
		public string defaultImageName
		{
			// While held, the sprite shows the pressed image, so the saved name is returned.
			// Otherwise the sprite's current image is the default.
			get { return isHeld ? _defaultImageName : sprite.imageName; }
			set 
			{
				if (!isHeld)
				{
					// When not held, the default image is set directly on the sprite. While held,
					// the name is saved and shown on release.
					sprite.SetImage(value);	
				}
				else
				{
					_defaultImageName = value;
				}
			}
		}

		/// <summary>
		/// 버튼을 눌렀을 때의 이미지 이름
		/// </summary>
		/// <value>The name of the pressed image.</value>
		public string pressedImageName
		{
			get { return _pressedImageName; }
			set { _pressedImageName = value; }
		}

		/// <summary>
		/// 버튼이 눌리고 있는지 확인
		/// </summary>
		/// <value><c>true</c> if this instance is held; otherwise, <c>false</c>.</value>
		public bool isHeld
		{
			get { return _fingerId != -1; }
		}

		private AULayer layer
		{
			get
			{
				if (_layer)
					return _layer;

				return _layer = GetComponent<AULayer>();
			}
		}

		private AUSprite sprite
		{
			get
			{
				if (_sprite)
					return _sprite;

				return _sprite = GetComponent<AUSprite>();
			}
		}

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;

			// Only one finger can hold the button. Further touches are ignored until it is
			// released.
			if (_fingerId != -1)
				return false;

			_fingerId = evt.fingerId;
			_initialScreenPos = layer.LocalToScreen(evt.pos);

			// The image shown before the press is saved so it can be put back on release, cancel
			// or disable.
			_defaultImageName = sprite.imageName;

			if (_pressedImageName != string.Empty)
			{
				sprite.SetImage(_pressedImageName);
			}

			foreach (AUButtonListener listener in listeners)
			{
				listener.OnButtonDown(this);
			}

			// Returning false in each handler leaves the touch unconsumed.
			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;

			if (evt.fingerId != _fingerId)
				return false;

			Vector2 curScreenPos = layer.LocalToScreen(evt.pos);

			// Sliding off the layer or past MOVE_LIMIT cancels the press without OnButtonUp, so
			// listeners see a down with no up.
			if (!layer.ContainsLocalPoint(evt.pos) || (Vector2.Distance(curScreenPos, _initialScreenPos) > MOVE_LIMIT))
			{
				_fingerId = -1;
				sprite.SetImage(_defaultImageName);
			}

			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if (!enabled)
				return false;

			if (evt.fingerId != _fingerId)
				return false;

			_fingerId = -1;
			sprite.SetImage(_defaultImageName);

			foreach (AUButtonListener listener in listeners)
			{
				listener.OnButtonUp(this);
			}

			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			if (evt.fingerId != _fingerId)
				return;

			_fingerId = -1;
			sprite.SetImage(_defaultImageName);
		}

		private void Start()
		{
			layer.AddListener(this);
		}

		// 버튼 게임 오브젝트가 비활성화되는 경우를 대비해 버튼의 상태를 강제로 초기화
		private void OnDisable()
		{
			// Without this reset, a press cut short by disabling would leave the pressed image
			// showing and the finger id held.
			if (isHeld)
			{
				_fingerId = -1;
				sprite.SetImage(_defaultImageName);
			}
		}
	}
}
