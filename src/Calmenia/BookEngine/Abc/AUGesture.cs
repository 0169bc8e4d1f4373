/*
 * Turns finger touches on a layer into rotation and scaling of that layer, alongside the movement
 * handled by the base class. Touch began and ended add or drop each finger's screen position and
 * then re-take a baseline: the angle between the first two fingers, the layer's rotation, and its
 * per-axis finger span and scale. Touch moved compares the current positions with that baseline
 * and writes the new rotation and scale to the layer. Only the two earliest fingers still down are
 * used. Spans are measured along the layer's own axes as seen on screen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	[AddComponentMenu("Calmenia/AU Gesture")]
	public class AUGesture : AUMovable
	{
		/// <summary>
		/// Baseline values written by PrepareForRotation and PrepareForScale and read by the
		/// Process methods on each move.
		/// </summary>
		private float				_initialTwoFingersScreenAngle;
		private float				_initialLayerScreenRotation;
		private float				_initialTwoFingersScreenSpanX;
		private float				_initialTwoFingersScreenSpanY;
		private bool				_shouldScaleX;
		private bool				_shouldScaleY;
		private float				_maxX;
		private float				_maxY;
		private float				_minX;
		private float				_minY;
		/// <summary>
		/// Screen position of each tracked finger, keyed by finger id.
		/// </summary>
		private Dictionary<int, Vector2>
									_fingersScreenPos = new Dictionary<int, Vector2>();
		/// <summary>
		/// Finger ids in arrival order. Entries 0 and 1 form the gesture pair, and when one lifts
		/// the next finger moves into its place.
		/// </summary>
		private List<int>			_fingersOrder = new List<int>();
		
		// inspector fields
		
		[SerializeField] private bool				_rotationEnabled = true;
		[SerializeField] private bool				_scaleXEnabled = true;
		[SerializeField] private bool				_scaleYEnabled = true;
		[SerializeField] private bool				_keepRatio = true;
		[SerializeField] private float				_maxScaleX = 1;
		[SerializeField] private float				_maxScaleY = 1;
		[SerializeField] private float				_minScaleX = .5f;
		[SerializeField] private float				_minScaleY = .5f;
		
		/// <summary>
		/// Layer scale at the moment of the last baseline. Each move multiplies these values, not
		/// the live scale.
		/// </summary>
		private float				_initialScaleX = 1;
		private float				_initialScaleY = 1;
		
		
		// getters and setters
		
		public bool rotationEnabled
		{
			get { return _rotationEnabled ; }
			set
			{
				if (_rotationEnabled == value) return;
				_rotationEnabled = value;
				// Re-takes the baseline so that a change in the middle of a gesture continues from
				// the current pose.
				PrepareForRotation();
			}
		}
		
		public bool scaleXEnabled
		{
			get { return _scaleXEnabled ; }
			set
			{
				if (_scaleXEnabled == value) return;
				_scaleXEnabled = value;
				PrepareForScale();
			}
		}
		
		public bool scaleYEnabled
		{
			get { return _scaleYEnabled ; }
			set
			{
				if (_scaleYEnabled == value) return;
				_scaleYEnabled = value;
				PrepareForScale();
			}
		}
		
		public bool keepRatio
		{
			get { return _keepRatio ; }
			set
			{
				if (_keepRatio == value) return;
				_keepRatio = value;
				PrepareForScale();
			}
		}
		
		public new bool moveEnabled
		{
			get { return base.moveEnabled ; }
			set { base.moveEnabled = value ; }
		}
		
		public float maxScaleX
		{
			get { return _maxScaleX ; }
			// Negative values are stored as zero. The same rule applies to the other three limits.
			set { _maxScaleX = (value > 0) ? value : 0 ; }
		}
		
		public float maxScaleY
		{
			get { return _maxScaleY ; }
			set { _maxScaleY = (value > 0) ? value : 0 ; }
		}
		
		public float minScaleX
		{
			get { return _minScaleX ; }
			set { _minScaleX = (value > 0) ? value : 0 ; }
		}
		
		public float minScaleY
		{
			get { return _minScaleY ; }
			set { _minScaleY = (value > 0) ? value : 0 ; }
		}
		
		
		// api methods
		
		public override bool OnLayerTouchBegan ( AULayer layer , AUTouchEvent evt )
		{
			if ( ! enabled ) return false ;
			// Positions are stored in screen space so that angles and spans do not depend on the
			// layer's own transform. Dictionary.Add requires each finger id to end before it
			// begins again.
			_fingersScreenPos.Add( evt.fingerId , _layer.LocalToScreen( evt.pos ) ) ;
			_fingersOrder.Add( evt.fingerId ) ;
			
			// The finger set has changed, so the baseline is re-taken; the pose then continues
			// from its current state.
			PrepareForRotation() ;
			PrepareForScale() ;
			
			base.OnLayerTouchBegan( layer , evt ) ;
			return false ;
		}
		
		public override bool OnLayerTouchMoved ( AULayer layer , AUTouchEvent evt )
		{
			if ( ! enabled ) return false ;
			if ( ! _fingersScreenPos.ContainsKey( evt.fingerId ) ) return false ;
			_fingersScreenPos[evt.fingerId] = _layer.LocalToScreen( evt.pos ) ;
			
			// The anchor is set to Center only while rotation and scale are written, then the
			// layer's own anchor is put back.
			AULayer.Anchor savedAnchor = _layer.anchor ;
			_layer.anchor = AULayer.Anchor.Center ;
			
			ProcessRotation() ;
			ProcessScale() ;
			
			_layer.anchor = savedAnchor ;
			
			base.OnLayerTouchMoved( layer , evt ) ;
			return false ;
		}
		
		public override bool OnLayerTouchEnded ( AULayer layer , AUTouchEvent evt )
		{
			if ( ! enabled ) return false ;
			if ( ! _fingersScreenPos.ContainsKey( evt.fingerId ) ) return false ;
			_fingersScreenPos.Remove( evt.fingerId ) ;
			_fingersOrder.Remove( evt.fingerId ) ;
			
			PrepareForRotation() ;
			PrepareForScale() ;
			
			base.OnLayerTouchEnded( layer , evt ) ;
			return false ;
		}
		
		public override void OnLayerTouchCanceled ( AULayer layer , AUTouchEvent evt )
		{
			// A canceled touch is handled exactly like an ended one.
			OnLayerTouchEnded( layer , evt ) ;
		}
		
		protected override void Start()
		{
			base.Start() ;
		}
		
		protected override void OnDisable()
		{
			base.OnDisable() ;
			// Drops all tracked fingers so that a re-enabled component starts with none.
			_fingersScreenPos.Clear() ;
			_fingersOrder.Clear() ;
		}
		
		
		// internal methods
		
		private void PrepareForRotation()
		{
			if ( ! rotationEnabled ) return ;
			if ( _fingersScreenPos.Count < 2 ) return ;
			
			Vector2 pos1 = _fingersScreenPos[_fingersOrder[0]] ;
			Vector2 pos2 = _fingersScreenPos[_fingersOrder[1]] ;
			
			_initialTwoFingersScreenAngle = GetAngleTwoPoints( pos1 , pos2 ) ;
			_initialLayerScreenRotation = _layer.screenRotation ;
		}
		
		private void PrepareForScale()
		{
			// With both axes disabled the flags are cleared. With fewer than two fingers the flags
			// are left as they were, and ProcessScale also exits in that case.
			if ( ! scaleXEnabled && ! scaleYEnabled ) { _shouldScaleX = _shouldScaleY = false ; return ; }
			if ( _fingersScreenPos.Count < 2 ) return ;
			
			Vector2 pos1 = _fingersScreenPos[_fingersOrder[0]] ;
			Vector2 pos2 = _fingersScreenPos[_fingersOrder[1]] ;
			Vector2 xAxis = GetXAxis() ;
			Vector2 yAxis = GetYAxis() ;
			_initialTwoFingersScreenSpanX = Mathf.Abs( Vector2.Dot( pos1 - pos2 , xAxis ) ) ;
			_initialTwoFingersScreenSpanY = Mathf.Abs( Vector2.Dot( pos1 - pos2 , yAxis ) ) ;
			
			// The dominant axis wins. For example, span X 100 and span Y 40 give a ratio of 2.5,
			// so only X scales. Equal spans scale both, and a zero span on one axis favours the
			// other.
			_shouldScaleX = ( _initialTwoFingersScreenSpanY == 0 || _initialTwoFingersScreenSpanX / _initialTwoFingersScreenSpanY >= 1 ) ;
			_shouldScaleY = ( _initialTwoFingersScreenSpanX == 0 || _initialTwoFingersScreenSpanY / _initialTwoFingersScreenSpanX >= 1 ) ;
			_shouldScaleX = _scaleXEnabled && _shouldScaleX ;
			_shouldScaleY = _scaleYEnabled && _shouldScaleY ;
			
			_initialScaleX = _layer.scale.x ;
			_initialScaleY = _layer.scale.y ;
			
			// Limits are widened to include the starting scale, so a layer already outside the
			// range is not snapped. For example, a starting scale of 1.5 with a max of 1 gives
			// _maxX = 1.5.
			_maxX = ( _initialScaleX > _maxScaleX ) ? _initialScaleX : _maxScaleX ;
			_maxY = ( _initialScaleY > _maxScaleY ) ? _initialScaleY : _maxScaleY ;
			_minX = ( _initialScaleX < _minScaleX ) ? _initialScaleX : _minScaleX ;
			_minY = ( _initialScaleY < _minScaleY ) ? _initialScaleY : _minScaleY ;
		}
		
		private void ProcessRotation()
		{
			if ( ! rotationEnabled ) return ;
			if ( _fingersScreenPos.Count < 2 ) return ;
			
			Vector2 pos1 = _fingersScreenPos[_fingersOrder[0]] ;
			Vector2 pos2 = _fingersScreenPos[_fingersOrder[1]] ;
			
			float angle = GetAngleTwoPoints( pos1 , pos2 ) ;
			// The layer turns by the change in the finger angle. For example, a baseline angle of
			// 30, a current angle of 50 and a layer rotation of 10 give 30.
			float rotation = _initialLayerScreenRotation + ( angle - _initialTwoFingersScreenAngle ) ;
			_layer.screenRotation = rotation ;
		}
		
		private void ProcessScale()
		{
			if ( ! _shouldScaleX && ! _shouldScaleY ) return ;
			if ( _fingersScreenPos.Count < 2 ) return ;
			
			Vector2 pos1 = _fingersScreenPos[_fingersOrder[0]] ;
			Vector2 pos2 = _fingersScreenPos[_fingersOrder[1]] ;
			Vector2 xAxis = GetXAxis() ;
			Vector2 yAxis = GetYAxis() ;
			float currentScreenSpanX = Mathf.Abs( Vector2.Dot( pos1 - pos2 , xAxis ) ) ;
			float currentScreenSpanY = Mathf.Abs( Vector2.Dot( pos1 - pos2 , yAxis ) ) ;
			
			if ( _shouldScaleX && _initialTwoFingersScreenSpanX != 0 )
			{
				float factor = currentScreenSpanX / _initialTwoFingersScreenSpanX ;
				// The factor is floored at 0.1. For example, a span going from 100 to 250 on a
				// scale of 0.8 gives 2.0, which is then clamped to _maxX.
				factor = ( factor < .1f ) ? .1f : factor ;
				float newScaleX = _initialScaleX * factor ;
				if ( newScaleX > _maxX ) newScaleX = _maxX ;
				if ( newScaleX < _minX ) newScaleX = _minX ;
				// X is clamped, Y is derived with the same factor and clamped, then X is
				// recomputed from Y's factor. Both axes therefore keep one common factor inside
				// both ranges.
				if ( _keepRatio )
				{
					factor = newScaleX / _initialScaleX ;
					float newScaleY = _initialScaleY * factor ;
					if ( newScaleY > _maxY ) newScaleY = _maxY ;
					if ( newScaleY < _minY ) newScaleY = _minY ;
					factor = newScaleY / _initialScaleY ;
					newScaleX = _initialScaleX * factor ;
					_layer.scale = new Vector2( newScaleX , newScaleY ) ;
				}
				else
				{
					_layer.scale = new Vector2( newScaleX , _layer.scale.y ) ;
				}
			}
			
			// This runs after the X block. When both flags are set, its result replaces the X
			// block's result; without keepRatio it keeps the X value the X block just wrote.
			if ( _shouldScaleY && _initialTwoFingersScreenSpanY != 0 )
			{
				float factor = currentScreenSpanY / _initialTwoFingersScreenSpanY ;
				factor = ( factor < .1f ) ? .1f : factor ;
				float newScaleY = _initialScaleY * factor ;
				if ( newScaleY > _maxY ) newScaleY = _maxY ;
				if ( newScaleY < _minY ) newScaleY = _minY ;
				if ( keepRatio )
				{
					factor = newScaleY / _initialScaleY ;
					float newScaleX = _initialScaleX * factor ;
					if ( newScaleX > _maxX ) newScaleX = _maxX ;
					if ( newScaleX < _minX ) newScaleX = _minX ;
					factor = newScaleX / _initialScaleX ;
					newScaleY = _initialScaleY * factor ;
					_layer.scale = new Vector2( newScaleX , newScaleY ) ;
				}
				else
				{
					_layer.scale = new Vector2( _layer.scale.x , newScaleY ) ;
				}
			}
		}
		
		private static float GetAngleTwoPoints( Vector2 point1 , Vector2 point2 )
		{
			Vector2 diff = point2 - point1 ;
			// Returns degrees in the range -180 to 180 for the direction from the first point to
			// the second.
			return Mathf.Atan2( diff.y , diff.x ) * Mathf.Rad2Deg ;
		}
		
		private Vector2 GetXAxis()
		{
			// The layer's local x direction on screen, normalized, so that a dot product gives the
			// finger span along that axis whatever the rotation.
			Vector2 vec = VectorLocalToScreen( Vector2.right ) ;
			vec.Normalize() ;
			return vec ;
		}
		
		private Vector2 GetYAxis()
		{
			Vector2 vec = VectorLocalToScreen( Vector2.up ) ;
			vec.Normalize() ;
			return vec ;
		}
		
		private Vector2 VectorLocalToScreen( Vector2 vec )
		{
			// Subtracting the converted origin removes the translation and leaves only the
			// direction of the vector.
			return _layer.LocalToScreen( vec ) - _layer.LocalToScreen( Vector2.zero ) ;
		}
	}
}
