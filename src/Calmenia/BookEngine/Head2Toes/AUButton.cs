/*
 * Turns touches on its layer into button presses. A touch that begins while no finger is held
 * claims the button, shows the pressed image and sends OnButtonDown; when it ends, the default
 * image returns and OnButtonUp is sent. Moving off the layer or more than MOVE_LIMIT from the
 * start, a cancel, or disabling releases the finger without OnButtonUp. Every handler returns
 * false.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(AUSprite))]	
	[AddComponentMenu("Calmenia/AU Button")]
	public class AUButton : AUListenableMonoBehaviour<AUButtonListener>, AUTouchListener
	{
		protected int _fingerId = -1;
		
		private string _defaultImageName;
		private const float MOVE_LIMIT = 20.0f;
		private Vector2 _initialScreenPos;

		#region Serialized attributes	
		[SerializeField]
		private string _pressedImageName;
		#endregion

		#region Properties
		/// <summary>
		/// While the button is held the sprite shows the pressed image, so the default is kept in
		/// the field; setting it then changes what is restored on release.
		/// </summary>
		public string defaultImageName { 
			get { 
				if (!isHeld)
					return sprite.imageName;
				return _defaultImageName; 
			} 
			set { 
				if (!isHeld)
					sprite.SetImage( value );
				else
					_defaultImageName = value;
			} 
		}
		public string pressedImageName { get { return _pressedImageName; } set { _pressedImageName = value; } }
		
		/// <summary>
		/// -1 means no finger; only the finger that began the press is handled.
		/// </summary>
		public bool isHeld{ get { return _fingerId != -1; } }
		
		private AULayer _layer;
		private AULayer layer { get { return _layer != null ? _layer : _layer = GetComponent<AULayer>(); } }	
		
		protected AUSprite _sprite;
		protected AUSprite sprite { get { return _sprite != null ?_sprite :_sprite = GetComponent<AUSprite>(); } }	
		
		#endregion
	
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt) {
			if ( enabled == false )
				return false;
			
			if (_fingerId != -1) {
				return false;
			}
			
			_fingerId = evt.fingerId;
			
			// The start point is kept in screen coordinates, so the move limit is measured in
			// screen units.
			_initialScreenPos = layer.LocalToScreen( evt.pos );
			_defaultImageName = sprite.imageName;
			if ( _pressedImageName != string.Empty ) {
				sprite.SetImage( _pressedImageName );	
			} 
			
			foreach (AUButtonListener listener in listeners) {			
				listener.OnButtonDown(this);
			}
			
			return false;
		}
		
		public bool OnLayerTouchMoved( AULayer layer, AUTouchEvent evt ) 
		{
			if ( enabled == false )
				return false;
			
			if (evt.fingerId != _fingerId){ 
				return false;
			}
			
			Vector2 currentScreenPos = layer.LocalToScreen( evt.pos );			
			if ( !layer.ContainsLocalPoint( evt.pos ) || Vector2.Distance(currentScreenPos, _initialScreenPos) > MOVE_LIMIT ) {
				_fingerId = -1;				
				sprite.SetImage( _defaultImageName );
			}
				
			return false;
		}
		
		public bool OnLayerTouchEnded( AULayer layer, AUTouchEvent evt ) {
			if ( enabled == false )
				return false;
			
			if (evt.fingerId != _fingerId) return false;

			_fingerId = -1;
			
			sprite.SetImage( _defaultImageName );
			
			foreach (AUButtonListener listener in listeners) {			
				listener.OnButtonUp(this);
			}
			
			return false;
		}

		public void OnLayerTouchCanceled ( AULayer layer, AUTouchEvent evt ) {
			if (evt.fingerId != _fingerId) return;

			_fingerId = -1;
			sprite.SetImage( _defaultImageName );
		}
		
		
		/// <summary>
		/// Registers for touch callbacks on the required layer.
		/// </summary>
		private void Start () {
			layer.AddListener(this); 
		}

		private void OnDisable () {
			if (isHeld){
				_fingerId = -1;
				sprite.SetImage( _defaultImageName );
			}
		}
	}
}
