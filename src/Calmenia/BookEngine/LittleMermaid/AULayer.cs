using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmenia.BookEngine.LittleMermaid
{
	[ExecuteInEditMode]
	[AddComponentMenu("Calmenia/AU Layer")]
	public class AULayer : AUListenableMonoBehaviour<AUTouchListener> , IComparable {
		
		public enum Anchor {Center,BottomLeft,TopLeft,BottomCenter,TopCenter}

		[SerializeField] private bool				_gizmosEnabled				= true;
		[SerializeField] private bool				_swallowsTouches				= false;
		[SerializeField] private bool				_childrenTouchDisabled			= false;
		[SerializeField] private bool				_disableTouchWhenInvisible	 	= true;
		[SerializeField] private bool				_touchSwallowedByChildren		= true;
		[SerializeField] private bool				_manualZ						= false;
		[SerializeField] private bool				_rayCastTouch					= false;
		[SerializeField] private int 				_maxTouches						= 1;
		[SerializeField] private float				_opacity						= 1.0f;
		[SerializeField] private Anchor				_anchor						=	Anchor.BottomLeft;
		[SerializeField] private Vector2 				_customSize	   				= Vector2.zero;
		[SerializeField] private List<AULayer>		_children						= new List<AULayer>();
		
		private		Vector2						_previousMouseScreenPos			= Vector2.zero;
		private		Transform					_transform						= null;
		private		MeshFilter					_meshFilter						= null;
		private		Dictionary<int, Vector2>	_fingersLocalPos				= new Dictionary<int, Vector2>();
		private		Anchor						_previousAnchor				= Anchor.BottomLeft;

		private const int MAX_LAYER_COUNT = 500;
		private const float MOUSE_MOVE_THRESHOLD = 0.5f; // if the mouse has been moved by this number, a touch will be trigged

		private class AUInternalTouchEvent{
			private int _fingerId;
			private Ray _ray;
			private Vector2 _pos;
			private TouchPhase _phase;
		
			public AUInternalTouchEvent(int fingerId, Ray ray, Vector2 pos, TouchPhase phase){
				_fingerId = fingerId;
				_ray = ray;
				_pos = pos;
				_phase = phase;
			}
			public AUInternalTouchEvent(AUInternalTouchEvent evt){
				_fingerId = evt.fingerId;
				_ray = evt.ray;
				_pos = evt.pos;
				_phase = evt.phase;
			}
			public int		 fingerId			{ get { return _fingerId;		 } }
			public Ray		 ray				{ get { return _ray;			 } }
			public Vector2	 pos				{ get { return _pos;			 } }
			public TouchPhase phase				{ get { return _phase;			 } }
		
			public void MakeSwallowed(){
				_phase = TouchPhase.Canceled;
			}
		}
		
		//for optimization, store all the root layers
		private static List<AULayer> _rootLayers = new List<AULayer>(); 

		//----------Public Properties to explore transform properties----------
		public Transform transform{
			get{
				if( _transform )
					return _transform;
				else
					return _transform = base.transform;
			}
		}
		
		public Vector2 size {
			get {
				if( mesh ){
					Vector3 meshSize = mesh.bounds.size;
					return new Vector2( meshSize.x, meshSize.y );
				}else{
					return _customSize;
				}
			}
			set{
				if( value.x >= 0 && value.y >= 0 ){
					_customSize = value;
				}
			}
		}
		
		public Vector2 position {
			get {
				Vector3 pos = transform.localPosition;
				return new Vector2( pos.x, pos.y );
			}
			set {
				transform.localPosition = new Vector3( value.x, value.y, transform.localPosition.z );
			}
		}
		
		public Vector2 worldPosition {
			get {
				Vector3 pos = transform.position;
				return new Vector2( pos.x, pos.y );
			}
			set {
				transform.position = new Vector3( value.x, value.y, transform.position.z );
			}
		}

		public Vector2 screenPosition {
			get {
				if( Camera.main ){
					Vector3 pos = Camera.main.WorldToScreenPoint( transform.position );
					return new Vector2( pos.x, pos.y );
				}else{
					Debug.LogError( "Access screenPosition when there is no main camera" );
					return Vector2.zero;
				}
			}
			set {
				if( Camera.main ){
					Vector3 pos = Camera.main.ScreenToWorldPoint( new Vector3( value.x, value.y, 0 ) );
					transform.position = new Vector3( pos.x, pos.y, transform.position.z );
				}else{
					Debug.LogError( "Access screenPosition when there is no main camera" );
				}
			}
		}

		//the user is expected to handle the case that, when we decide a point is contained in a layer, this layer is not visible at all
		public Vector2 center {
			get {
				Vector2 currentSize = size;
				switch( anchor ){
				case Anchor.Center:			return position;
				case Anchor.BottomLeft:		return LocalToParent( currentSize / 2 );
				case Anchor.TopLeft:		return LocalToParent( new Vector2( currentSize.x / 2, -currentSize.y / 2 ) );
				case Anchor.BottomCenter:	return LocalToParent( new Vector2( 0, currentSize.y / 2 ) );
				case Anchor.TopCenter:		return LocalToParent( new Vector2( 0, -currentSize.y / 2 ) );
				}
				return position;
			}
			set {
				position = position + value - center;
			}
		}
		
		public Vector2 worldCenter {
			get {
				Vector2 currentSize = size;
				switch( anchor ){
				case Anchor.Center:			return LocalToWorld( Vector2.zero );
				case Anchor.BottomLeft:		return LocalToWorld( currentSize / 2 );
				case Anchor.TopLeft:		return LocalToWorld( new Vector2( currentSize.x / 2, -currentSize.y / 2 ) );
				case Anchor.BottomCenter:	return LocalToWorld( new Vector2( 0, currentSize.y / 2 ) );
				case Anchor.TopCenter:		return LocalToWorld( new Vector2( 0, -currentSize.y / 2 ) );
				}
				return LocalToWorld( Vector2.zero );
			}
			set {
				worldPosition = worldPosition + value - worldCenter;
			}
		}

		public Vector2 screenCenter {
			get {
				if( Camera.main ){
					Vector3 pos = Camera.main.WorldToScreenPoint( new Vector3( worldCenter.x, worldCenter.y, 0 ) );
					return new Vector2( pos.x, pos.y );
				}else{
					Debug.LogError( "Access screenCenter when there is no main camera" );
					return Vector2.zero;
				}
			}
			set {
				if( Camera.main ){
					Vector3 pos = Camera.main.ScreenToWorldPoint( new Vector3( value.x, value.y, 0 ) );
					worldCenter = new Vector2( pos.x, pos.y );
				}else{
					Debug.LogError( "Access screenCenter when there is no main camera" );
				}
			}
		}
		
		public float rotation {
			get {
				return transform.localEulerAngles.z;
			}
			set {
				transform.localEulerAngles = new Vector3( 0, 0, value );
			}
		}
		
		public float worldRotation {
			get {
				return transform.eulerAngles.z;
			}
			set {
				transform.eulerAngles = new Vector3( 0, 0, value );
			}
		}

		public float screenRotation {
			get {
				if( Camera.main ){
					return worldRotation - Camera.main.transform.eulerAngles.z;
				}else{
					Debug.LogError( "Access screenRotation when there is no main camera" );
					return 0;
				}
			}
			set {
				if( Camera.main ){
					worldRotation = value + Camera.main.transform.eulerAngles.z;
				}else{
					Debug.LogError( "Access screenRotation when there is no main camera" );
				}
			}
		}

		public Vector2 scale {
			get {
				return (Vector2)transform.localScale;
			}
			set {
				Vector3 scale = transform.localScale;
				transform.localScale = new Vector3( value.x, value.y, scale.z );
			}
		}

		//--------------
		//Deal with scene graph
		
		public int childCount {
			get {
				return _children.Count;
			}
		}
		
		public AULayer root {
			get{
				AULayer _node = this;
				AULayer _parent;
				while( (_parent = _node.parent) ){
					_node = _parent;
				}
				return _node;
			}
		}
		
		public AULayer parent {
			get {
				Transform parentTransform = transform.parent;
				if( parentTransform ){
					return parentTransform.GetComponent<AULayer>();
				}else{
					//unity will return a null Transform if parent is null, but a cast from null gormal unity object to AUNode
					//will NOT return null but rather a unity null with a incorrectly implenmented != overload
					//https://msdn.microsoft.com/en-us/library/ms173147.aspx
					return null;
				}
			}
			set {
				if( value ){
					value.AddChildAt( this, value.childCount );
				}else{
					AULayer parentNode = parent;
					if( parentNode ) parentNode._children.Remove( this );
					transform.parent = null;
					AddToRootLayers();
				}
				UpdateMeshOpacity( worldOpacity );
			}
		}
		
		//--------------
		//Deal with layer state
		
		public float opacity {
			get {
				return _opacity;
			}
			set {
				//setting opacity to zero when the layer was not invisible causes touches to be cancelled
				if( _disableTouchWhenInvisible && _opacity > 0 && value <= 0 ) CancelChildrenTouches();
				_opacity = Mathf.Clamp01( value );
				UpdateMeshOpacity( worldOpacity );
			}
		}

		public float worldOpacity {
			get {
				AULayer parentNode = parent;
				if( parentNode ){
					return parentNode.worldOpacity * _opacity;
				}
				return _opacity;
			}
		}

		public int touchesCount {
			get{ return _fingersLocalPos.Count; }
		}
		
		public bool swallowsTouches{
			set { _swallowsTouches = value; }
			get { return _swallowsTouches; }
		}

		public bool childrenTouchDisabled {
			set {
				//setting childrenTouchDisabled to true when it was false causes touches to be cancelled
				if( !_childrenTouchDisabled && value ) CancelChildrenTouches();
				_childrenTouchDisabled = value;
			}
			get { return _childrenTouchDisabled; }
		}
		
		public bool disableTouchWhenInvisible{
			set {
				if( opacity == 0 && !_disableTouchWhenInvisible && value ) CancelChildrenTouches();
				_disableTouchWhenInvisible = value;
			}
			get { return _disableTouchWhenInvisible; }
		}
		
		public bool touchSwallowedByChildren{
			set { _touchSwallowedByChildren = value; }
			get { return _touchSwallowedByChildren; }
		}

		public int maxTouches {
			set { if (value >= 0) _maxTouches = value; }
			get { return _maxTouches; }
		}

		//After changing this value, position will stay and the layer and size will be changed accordingly.
		public Anchor anchor {
			set {
				if (_anchor == value)
					return;
				
				Vector2 previousCenter = center;
				Vector2 previousPosition = position;
				_anchor = value;
				center = previousCenter;
				Vector2 displacement = (UnityEngine.Vector2.zero) - ParentToLocal (previousPosition);
				foreach (AULayer child in _children) {
					child.position = child.position - displacement;
				}
			}
			get { return _anchor; }
		}

		//If true, the z value will be user chosen instead of being automatically set by the engine
		public bool manualZ {
			set{ _manualZ = value; }
			get{ return _manualZ; }
		}
		
		//Whether or not we should use interest method instead of intersection method
		public bool rayCastTouch{
			set { 
				_rayCastTouch = value; 
			}
			get { return _rayCastTouch; }
		}

		public bool gizmosEnabled{
			set {
				_gizmosEnabled = value; 
			}
			get { return _gizmosEnabled; }
		}

		//--------------
		//Deal with geometry
		
		public Vector2 LocalToWorld( Vector2 point ){
			
			Vector3 pointInLocalSpace = new Vector3( point.x, point.y, 0 );
			Vector3 worldPoint = transform.TransformPoint( pointInLocalSpace );
			return new Vector2( worldPoint.x, worldPoint.y );
		}
		
		public Vector2 WorldToLocal( Vector2 point ){
			
			Vector3 worldPoint = new Vector3( point.x, point.y, 0 );
			Vector3 pointInLocalSpace = transform.InverseTransformPoint( worldPoint );
			return new Vector2( pointInLocalSpace.x, pointInLocalSpace.y );
		}
		
		public Vector2 LocalToParent( Vector2 point ){
			Vector3 localPoint = new Vector3( point.x, point.y, 0 );
			Vector3 parentPoint = matrix.MultiplyPoint( localPoint );
			return new Vector2( parentPoint.x, parentPoint.y );
		}
		
		public Vector2 ParentToLocal( Vector2 point ){
			Vector3 parentPoint = new Vector3( point.x, point.y, 0 );
			Vector3 localPoint = matrix.inverse.MultiplyPoint( parentPoint );
			return new Vector2( localPoint.x, localPoint.y );
		}
		
		public Vector2 LocalToScreen( Vector2 point ){
			if( Camera.main ){
				Vector2 worldPoint = LocalToWorld( point );
				Vector3 worldPoint3 = new Vector3( worldPoint.x, worldPoint.y, 0 );
				Vector3 pointInScreenSpace = Camera.main.WorldToScreenPoint( worldPoint3 );
				return new Vector2( pointInScreenSpace.x, pointInScreenSpace.y );
			}else{
				Debug.LogError( "Calling LocalToScreen when there is no main camera" );
				return Vector2.zero;
			}
		}
		
		public Vector2 ScreenToLocal( Vector2 point ){
			if( Camera.main ){
				Vector3 worldPoint = Camera.main.ScreenToWorldPoint( new Vector3( point.x, point.y, 0 ) );
				Vector2 worldPoint2 = new Vector2( worldPoint.x, worldPoint.y );
				return WorldToLocal( worldPoint2 );
			}else{
				Debug.LogError( "Calling ScreenToLocal when there is no main camera" );
				return Vector2.zero;
			}
		}
		
		public bool ContainsPoint( Vector2 point ){
			// a layer with zero scale should not be visible at all
			if( scale.x == 0 || scale.y == 0 ) return false;
			
			Vector2 pointInLocalSpace = ParentToLocal( point );
			return ContainsLocalPoint( pointInLocalSpace );
		}
		
		public bool ContainsWorldPoint( Vector2 point ){
			// a layer with zero scale should not be visible at all
			if( scale.x == 0 || scale.y == 0 ) return false;
			
			Vector2 pointInLocalSpace = WorldToLocal( point );
			return ContainsLocalPoint( pointInLocalSpace );
		}

		public bool ContainsScreenPoint( Vector2 point ){
			// a layer with zero scale should not be visible at all
			if( scale.x == 0 || scale.y == 0 ) return false;
			
			if( Camera.main ){
				Vector2 pointInLocalSpace = ScreenToLocal( point );
				return ContainsLocalPoint( pointInLocalSpace );
			}else{
				Debug.LogError( "Calling ContainsScreenPoint when there is no main camera" );
				return false;
			}
		}

		public bool ContainsLocalPoint( Vector2 point ){
			Vector2 currentSize = size;
			switch( anchor ){
			case Anchor.Center:
				if( point.x >= -currentSize.x / 2 && point.x <= currentSize.x / 2 && point.y >= -currentSize.y / 2 && point.y <= currentSize.y / 2 )	return true;
				break;
			case Anchor.BottomLeft:
				if( point.x >= 0 && point.x <= currentSize.x && point.y >= 0 && point.y <= currentSize.y )										return true;
				break;
			case Anchor.TopLeft:
				if( point.x >= 0 && point.x <= currentSize.x && point.y <= 0 && point.y >= -currentSize.y )									return true;
				break;
			case Anchor.BottomCenter:
				if( point.x >= -currentSize.x / 2 && point.x <= currentSize.x / 2 && point.y >= 0 && point.y <= currentSize.y )					return true;
				break;
			case Anchor.TopCenter:
				if( point.x >= -currentSize.x / 2 && point.x <= currentSize.x / 2 && point.y <= 0 && point.y >= -currentSize.y )					return true;
				break;
				
			default:
				break;
			}

			return false;
		}
		
		//--------------
		//Deal with children
		
		public void AddChildAt( AULayer layer, int index ){
			if( !layer ){
				Debug.LogWarning( "Try to add a child layer which doesn't exist" );
				return;
			}
			
			if( layer == this ){
				Debug.LogWarning( "A layer can not add itself as a child" );
				return;
			}
			
			if( index < 0 || index > _children.Count ){
				Debug.LogError( "Try to add a child with an out-of-range index" );
				return;
			}
			
			if( _children.Contains( layer ) ) return;
			
			//remove the node from its previous parent before adding to new parent
			layer.parent = null;
			_children.Insert( index, layer );
			layer.transform.parent = transform;
			
			layer.RemoveFromRootLayers();
			
			//The node was inserted into a new parent, this requires update z value for all the objects
			root.UpdateZ();
			
			//The node was inserted into a new parent, we need update the mesh opacity
			layer.UpdateMeshOpacity( worldOpacity * layer.opacity );
		}

		public void RemoveAllChildren(){
			//start from the last object which means it is drawn to the front
			for( int i = _children.Count - 1; i >= 0; i-- ) {
                AULayer layer = _children[i];
                if( layer && layer.parent == this ) {
					//for optimization, setting parent will remove the child from the list of children.
					//So it is a bad idea to use foreach or a normal for, since the loop will be broken.
                    layer.parent = null;
				} else {
					_children.RemoveAt(i);
					
				}
			}
		}
		
		public AULayer GetChild( int index ) {
			if (index < 0 || index >= _children.Count) {
				Debug.LogError( "Try to get a child with an out-of-range index" );
				return null;
			}

			return _children[index];
		}

		//when vertices position of the mesh get updated, we should recalculate the center and position values if anchor is changed
		public void OnVerticesUpdate(){
			_previousAnchor = _anchor;
		}

		public static void CancelAllTouches(){
			List<AULayer> layers = new List<AULayer>(_rootLayers);
			//start from the last object which means it is drawn to the front
			for( int i = layers.Count - 1; i >= 0; i-- ) {
				layers [i].CancelChildrenTouches();
			}
		}

		//--------------
		//Deal with MonoBehaviour
		
		private void Awake(){
			//in Awake(), we can only deal with parent-child relationship.
			//Because there might be more children of this node which is
			//not awaken, we can not get their AULayer component.
			_children.Clear();
			foreach( Transform childTF in transform ){
				AULayer layer = childTF.GetComponent<AULayer>();
				if( layer ){
					_children.Add( layer );
				}
			}
			
			if( !transform.parent || !transform.parent.GetComponent<AULayer>() ){
				AddToRootLayers();
			}
		}
		
		private void Start(){
			//start update only when we are at root
			//because the root will update the whole scene graph at once.
			if( this == root ){
				UpdateZ();
				UpdateMeshOpacity( opacity );
			}
		}

		private void Update(){
			//Find the roots that is visible and at the front
			AULayer frontRoot = null;
			for( int i = 0; i < _rootLayers.Count; ++i ){
				if( _rootLayers[i].gameObject.activeSelf ) {
					frontRoot = _rootLayers[i];
				}
			}
			
			if( Application.isPlaying && _rootLayers.Count > 0 && this == frontRoot && !AUScene.isPlayingTransition ){
				DetectTouch();
			}
		}
		
		private void LateUpdate(){
			if (_anchor != _previousAnchor) {
                AUSprite sprite = GetComponent<AUSprite>();
                if( sprite ){
                    sprite.OnAnchorChanged();
                }
				_previousAnchor = _anchor;
			}
			
			// We sort the root layers so the top layer receives the events first.
			// This is done in late update so that changes to the hierarchy in Update will not
			// cause the roots to be reordered mid update.
			if( _rootLayers.Count > 0 && this == _rootLayers.Find( layer => layer.gameObject.activeInHierarchy ) ) {
				_rootLayers = _rootLayers.OrderByDescending( layer => layer.transform.position.z ).ToList();
			}
		}
		
		//if a gameobject of layer becomes disabled or destroyed, layer should remove itself from the root list
		//however, disabling a GameObject is not the only way to hide the layer
		//Using opacity = 0 will just make the mesh "invisible"
		//so we decide that a layer will always be enabled so that it will just be invisible instead of actually being disabled
		private void OnDisable(){
			enabled = true;
		}

		private void OnDestroy(){
			parent = null;
			RemoveFromRootLayers();
		}
		//--------------
		
		//Make sure that the child node is drawn in front of its parent
		private void UpdateZ(){
			//usually, objects are rendered in a left-hand coordinate system, the further they are, the large the z value they have.
			float cameraZ = Camera.main.transform.position.z;
			float nearPlaneZValue = cameraZ + Camera.main.near;
			float farPlaneZValue = cameraZ + Camera.main.far;
			float increment = -( farPlaneZValue - nearPlaneZValue ) / 2.0f / MAX_LAYER_COUNT;
			
			//draw layers in the back first
			float currentZ = farPlaneZValue;
			RecursivelyUpdateZ( currentZ, increment );
		}

		private float RecursivelyUpdateZ( float currentZ, float increment ){
			// deal with manual z
			if( _manualZ ){
				float maxChildZ = increment;
				foreach( AULayer child in _children ){
					maxChildZ = child.RecursivelyUpdateZ( maxChildZ, increment );
				}
				return currentZ;
			}

			//update end pos
			Vector3 position = transform.localPosition;
			transform.localPosition = new Vector3( position.x, position.y, currentZ );
			
			float childZ = increment;
			foreach( AULayer child in _children ){
				childZ = child.RecursivelyUpdateZ( childZ, increment );
			}
			
			//update start pos
			return currentZ + childZ;
		}
		
		//Root node must be visible by itself
		private void AddToRootLayers(){
			if( _rootLayers.Contains( this ) ) return;
			_rootLayers.Add( this );
		}
		
		private void RemoveFromRootLayers(){
			_rootLayers.Remove( this );
		}
		
		//--------------
		//Dealing with touches
		
		private void StartTouchEvent( AUInternalTouchEvent evt ){
			//We first propagate events to the layer with highest render position
			List<AULayer> layers = new List<AULayer>(_rootLayers);
			for( int i = layers.Count - 1; i >= 0; i-- ) {
				layers[i].PropagateTouchEvent( evt );
			}
		}
		
		private void PropagateTouchEvent( AUInternalTouchEvent evt ){
			if( _childrenTouchDisabled ){
				return;
			}
			if( _disableTouchWhenInvisible && opacity == 0 ){
				return;
			}

			//get local position based on different method
			Vector2 localPos;
			if( _rayCastTouch || parent == null ) localPos = FindIntersectionPos( evt.ray );
			else localPos = ParentToLocal( evt.pos );


			AUInternalTouchEvent tmpEvt = new AUInternalTouchEvent( evt.fingerId, evt.ray, localPos, evt.phase );

			//first pass the event to children
			List<AULayer> children = new List<AULayer>(_children);
			for( int i = children.Count - 1; i >= 0; i-- ) {
				AULayer child = children [i];
				child.PropagateTouchEvent (tmpEvt);
			}
			
			//if touch is swallowed by a children, touch cancel should be sent to the layer itself
			if( !_touchSwallowedByChildren && tmpEvt.phase!=evt.phase && tmpEvt.phase == TouchPhase.Canceled ){
				tmpEvt = new AUInternalTouchEvent( evt.fingerId, evt.ray, localPos, evt.phase );
			}
			
			//then process
			ProcessTouchEvent( tmpEvt );

			//if it propagates back to parent and swallowed, parent will get the swallow status
			if( tmpEvt.phase != evt.phase && tmpEvt.phase == TouchPhase.Canceled ){
				evt.MakeSwallowed();
			}
		}
		
		private void ProcessTouchEvent( AUInternalTouchEvent evt ){
			if( evt.phase == TouchPhase.Began ){
                if( ContainsLocalPoint( evt.pos ) ){
                    if( _swallowsTouches ){
                        evt.MakeSwallowed();
                    }
                    // don't allow more touches then maxTouch
                    if( _fingersLocalPos.Count < _maxTouches ) {
                        //The touch started on me, record the event start location.
                        _fingersLocalPos[evt.fingerId] = evt.pos;
                        foreach( AUTouchListener listener in listeners ) {
                            AUTouchEvent touchEvent = new AUTouchEvent(evt.fingerId, evt.pos);
                            bool swallowTouch = listener.OnLayerTouchBegan(this, touchEvent);
                            //if this layer swallow the event that should be sent to other layers.
                            if (swallowTouch) {
                                evt.MakeSwallowed();
                            }
                        }
                    }
                }else{
					_fingersLocalPos.Remove( evt.fingerId );
                }
            }else if( evt.phase == TouchPhase.Moved || evt.phase == TouchPhase.Stationary ){
                //if the finger is move away from the layer, the layer should still swallow this event
                if( ContainsLocalPoint( evt.pos ) ){
                    if( _swallowsTouches )
                        evt.MakeSwallowed();
                }
                
				if (_fingersLocalPos.ContainsKey(evt.fingerId)) {
					_fingersLocalPos[evt.fingerId] = evt.pos;
					foreach( AUTouchListener listener in listeners ) {
						AUTouchEvent touchEvent = new AUTouchEvent( evt.fingerId, evt.pos );
						bool swallowTouch = listener.OnLayerTouchMoved( this, touchEvent );
						if( swallowTouch ){
							evt.MakeSwallowed();
						}
					}
				}
            }else if( evt.phase == TouchPhase.Ended ){
                //if the touch is ended over me, it should be swallowed.
                if( ContainsLocalPoint( evt.pos ) ){
                    if( _swallowsTouches )
                        evt.MakeSwallowed();
                }

                //if the previous event was recorded, we should call the methods. otherwise we should just ignore the event
				if (_fingersLocalPos.ContainsKey(evt.fingerId)) {
					_fingersLocalPos.Remove(evt.fingerId);
					foreach( MonoBehaviour listener in listeners ) {
						if( listener is AUTouchListener ) {
							AUTouchEvent touchEvent = new AUTouchEvent( evt.fingerId, evt.pos );
							bool swallowTouch = ((AUTouchListener)(object)listener).OnLayerTouchEnded( this, touchEvent );
	                        if( swallowTouch ){
	                            evt.MakeSwallowed();
	                        }
						}
                    }
                }
            }else if( evt.phase == TouchPhase.Canceled ){
				//a touch cancel event should be passed to everybody even if the object has already be swallowed
				if (_fingersLocalPos.ContainsKey(evt.fingerId)) {
					_fingersLocalPos.Remove (evt.fingerId);
					foreach( MonoBehaviour listener in listeners ) {
						if( listener is AUTouchListener ) {
							AUTouchEvent touchEvent = new AUTouchEvent( evt.fingerId, evt.pos );
							((AUTouchListener)(object)listener).OnLayerTouchCanceled( this, touchEvent );
						}
					}
				}
			} 
		}
		
		private void CancelChildrenTouches(){
			List<AULayer> children = new List<AULayer>(_children);
			for( int i = children.Count - 1; i >= 0; i-- ) {
				AULayer child = children [i];
				child.CancelChildrenTouches();
			}
			
			List<int> keysToRemove = new List<int>();
			foreach( var item in _fingersLocalPos ){
				keysToRemove.Add( item.Key );
			}
			foreach( var key in keysToRemove ){
				Vector2 pos = _fingersLocalPos[key];
				_fingersLocalPos.Remove( key );
				foreach( MonoBehaviour listener in listeners ) {
					if( listener is AUTouchListener ) {
						AUTouchEvent touchEvent = new AUTouchEvent( key, pos );
						((AUTouchListener)(object)listener).OnLayerTouchCanceled( this, touchEvent );
					}
				}
			}
		}
		
		//find the intersection point relative of the pivot of the layer, in world space
		private Vector2 FindIntersectionPos( Ray ray ){
			//Find the intercestion of ray and plane
			Vector3 pointOfPlane = transform.position;
			Plane layerPlane = new Plane( transform.forward, pointOfPlane );
			
			float distance;
			if( layerPlane.Raycast( ray, out distance ) ){
				//get the intersection point
				Vector3 intersectionWorld = ray.GetPoint( distance );
				
				//get position on plane

				Vector3 direction = intersectionWorld - pointOfPlane;
				float x = Vector3.Dot( direction, transform.right );
				float y = Vector3.Dot( direction, transform.up );
				
				Vector2 intersection = new Vector2( x, y );
				
				return new Vector2( intersection.x / transform.lossyScale.x , intersection.y  / transform.lossyScale.y );
			}
			return new Vector2( 1000000f, 1000000f );
		}
		
		private void DetectTouch(){
			#if UNITY_STANDALONE || UNITY_WEBPLAYER
			
			DetectTouchMouse();
			
			#else
		
			DetectTouchMobile();
		
			#endif
		}
		
		private void DetectTouchMouse(){
			if( !Camera.main )return;
			Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
			int fingerID = 0;
			if( Input.GetMouseButtonDown( 0 ) ){
				AUInternalTouchEvent evt = new AUInternalTouchEvent( fingerID, ray, Vector2.zero, TouchPhase.Began );
				StartTouchEvent( evt );
				_previousMouseScreenPos = (Vector2)Input.mousePosition;
			}else if( Input.GetMouseButtonUp( 0 ) ){
				AUInternalTouchEvent evt = new AUInternalTouchEvent( fingerID, ray, Vector2.zero, TouchPhase.Ended );
				StartTouchEvent( evt );
				_previousMouseScreenPos = (Vector2)Input.mousePosition;
			}else if( Input.GetMouseButton( 0 ) 
			         && Vector2.Distance( (Vector2)Input.mousePosition, _previousMouseScreenPos ) > MOUSE_MOVE_THRESHOLD){
				AUInternalTouchEvent evt = new AUInternalTouchEvent( fingerID, ray, Vector2.zero, TouchPhase.Moved );
				StartTouchEvent( evt );
				_previousMouseScreenPos = (Vector2)Input.mousePosition;
			}
		}
		
		private void DetectTouchMobile(){
			if( !Camera.main ) {
				Debug.LogWarning("Touch was not handled because there is no main camera.");
				return;
			}
			
			foreach( Touch touch in Input.touches ){
				Ray ray = Camera.main.ScreenPointToRay( touch.position );
				AUInternalTouchEvent evt = new AUInternalTouchEvent( touch.fingerId, ray, Vector2.zero, touch.phase );
				StartTouchEvent( evt );
			}
		}
		
		private Vector2 GetWorldPosOnRay( Ray ray ){
			float currentZ  = transform.position.z;
			
			float t = ( currentZ - ray.origin.z ) / ray.direction.z;			
			return new Vector2( ray.origin.x + ray.direction.x * t, ray.origin.y + ray.direction.y * t );
		}
		
		private Matrix4x4 matrix{
			get {
				Vector2 scale = this.scale;
				Vector2 position = this.position;
				Vector3 s = new Vector3( scale.x, scale.y, 1 );
				Vector3 t = new Vector3( position.x, position.y, 0 );
				Quaternion r = Quaternion.Euler( new Vector3( 0, 0, rotation ) );
				return Matrix4x4.TRS( t, r, s );
			}
		}

		//Update opacity value in mesh Colors
		private void UpdateMeshOpacity( float alpha ){
			if( mesh ){
				//set the opacity to all the vertices of the mesh
				Color[] meshColors = mesh.colors;// logs a warning when run in non-playing state
				for( int i = 0; i < meshColors.Length; i++ ){
					Color color = meshColors[i];
					color.a = alpha;
					meshColors[i] = color;
				}
				mesh.colors = meshColors;
			}

			//set mesh color to all the children
			foreach( AULayer child in _children ){
				if (child) child.UpdateMeshOpacity( alpha * child.opacity );
			}
		}

		public void UpdateMeshColor( Color new_color ){
			if( mesh ){
				//set the color to all the vertices of the mesh
				Color[] meshColors = mesh.colors;
				for( int i = 0; i < meshColors.Length; i++ ){
					meshColors[i] = new_color;
				}
				mesh.colors = meshColors;
			}
			
			//set mesh color to all the children
			foreach( AULayer child in _children ){
				if (child) child.UpdateMeshColor( new_color );
			}
		}
		
		//--------------
		//Dealing with properties of mesh
		//a node without mesh
		private MeshFilter meshFilter{
			get{
				if( _meshFilter ){
					return _meshFilter;
				}else{
					return _meshFilter = GetComponent<MeshFilter>();
				}
			}
		}

		public Mesh mesh{
			get{
				if( meshFilter ){
					if( !Application.isPlaying ){
						return meshFilter.sharedMesh;
					}else{
						if( meshFilter.mesh.vertices.Length > 0 ){
							return meshFilter.mesh;
						}else{
							//No warning here, leave this for UpdateZ
							return null;
						}
					}
				}else{
					return null;
				}
			}
		}
		
		public int CompareTo(object o) {
			AULayer f = (AULayer)o;
			if( transform.position.z > f.transform.position.z )
				return 1;
			else if( transform.position.z < f.transform.position.z )
				return -1;
			else
				return 0;
		}

		public static string[] rootLayerNames{
			get{
				string[] _names = new string[_rootLayers.Count];
				for( int i = 0; i < _rootLayers.Count; ++i ){
					_names[i] = _rootLayers[i].name;
				}
				return _names;
			}
		}
	}
}
