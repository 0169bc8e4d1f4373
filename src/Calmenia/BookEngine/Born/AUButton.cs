/*
 * Tracks a single finger pressing a sprite-backed layer. A touch-began claims that finger, swaps
 * the sprite to the pressed image and sends OnButtonDown to listeners. Moving off the layer, or
 * farther than the move limit, drops the press without notifying anyone. Touch-ended restores the
 * image and sends OnButtonUp. The default image is saved at press time and restored on every
 * release path, including cancel and disable.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	[RequireComponent(typeof(AUSprite))]
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Button")]
	public class AUButton : AUListenableMonoBehaviour<AUButtonListener>, AUTouchListener 
	{
		/// <summary>
		/// Screen-space distance from the press point beyond which a move abandons the press. For
		/// example, a 25-unit drag releases the button and no OnButtonUp is sent.
		/// </summary>
		private const float MOVE_LIMIT = 20.0f;
		
		private string _defaultImageName;
		[SerializeField]private string _pressedImageName;
		
		/// <summary>
		/// -1 means no finger holds the button; any other value is the id of the holding finger.
		/// </summary>
		private int _fingerId = -1;
		private Vector2 _initialScreenPos;
		
		private AULayer _layer;
		private AULayer layer {
			get { return _layer ? _layer : _layer = GetComponent<AULayer>() ; }
		}
		
		private AUSprite _sprite;
		private AUSprite sprite {
			get { return _sprite ? _sprite : _sprite = GetComponent<AUSprite>() ; }
		}
		
		/// <summary>
		/// While held, the sprite shows the pressed image. So the getter returns the saved default,
		/// and the setter only updates that saved name, which is then applied on release.
		/// </summary>
		public string defaultImageName
		{
			get { return isHeld ? _defaultImageName : sprite.imageName; }
			set { if (!isHeld) { sprite.SetImage(value); } else { _defaultImageName = value; } }
		}
		
		public string pressedImageName
		{
			get { return _pressedImageName; }
			set { _pressedImageName = value; }
		}
		
		public bool isHeld
		{ 
			get { return _fingerId != -1; } 
		}	
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) { return false; }

			// A second finger touching while another already holds the button is ignored.
			if(_fingerId != -1) { return false; }

			_fingerId = evt.fingerId;
			_initialScreenPos = layer.LocalToScreen(evt.pos);
			
			_defaultImageName = sprite.imageName;

			// An empty pressed name leaves the sprite showing its current image.
			if(_pressedImageName != string.Empty) 
			{
				sprite.SetImage(_pressedImageName);
			}

			foreach(AUButtonListener listener in listeners)
			{
				listener.OnButtonDown(this);
			}

			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) { return false; }

			if(evt.fingerId != _fingerId) { return false; }
			
			var pos = layer.LocalToScreen(evt.pos);
			// Leaving the layer or drifting past MOVE_LIMIT releases silently, so OnButtonUp is
			// sent only when the finger lifts near where it went down.
			if(!layer.ContainsLocalPoint(evt.pos) || Vector2.Distance(pos, _initialScreenPos) > MOVE_LIMIT)
			{
				_fingerId = -1;
				sprite.SetImage(_defaultImageName);
			}
			
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if(!enabled) { return false; }

			if(evt.fingerId != _fingerId) { return false; }
			
			_fingerId = -1;
			sprite.SetImage(_defaultImageName);
			
			foreach(AUButtonListener listener in listeners)
			{
				listener.OnButtonUp(this);
			}
			
			return false;
		}
		
		/// <summary>
		/// Restores the default image without notifying listeners.
		/// </summary>
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			if(evt.fingerId != _fingerId) { return; }
			
			_fingerId = -1;
			sprite.SetImage(_defaultImageName);
		}
		
		private void Start()
		{
			// The button receives no touch callbacks until this registration in Start.
			layer.AddListener(this);
		}
		
		private void OnDisable()
		{
			// Disabling mid-press restores the default image, so the sprite does not stay on the
			// pressed image.
			if(isHeld)
			{
				_fingerId = -1;
				sprite.SetImage(_defaultImageName);
			}
		}
		
	}

}
