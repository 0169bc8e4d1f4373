/*
 * Drives two separate animation tracks on a layer. The image track swaps the sprite's atlas frame,
 * and the transform track sets the layer's position, rotation and scale from keyed frames. Play
 * and stop calls only set state. LateUpdate copies each track's playing flag into its update flag,
 * so Update starts moving a newly played track on the following frame. Update moves a float frame
 * timer by frameRate per second, wraps it at the frame count and counts passes over the end frame.
 * A Once track stops after numOfLoops passes, and listeners get OnAnimationEnded when the other
 * track is no longer updating.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Head2Toes
{
	[AddComponentMenu("Calmenia/AU Animations")]
	[RequireComponent(typeof(AULayer))]    
	[RequireComponent(typeof(AUSprite))]
	public class AUAnimations : AUListenableMonoBehaviour<AUAnimationsListener>
	{
		#region Attributes		
		/// <summary>
		/// A Once track stops and notifies after numOfLoops passes over its end frame; a Loop track
		/// wraps and keeps playing until it is stopped.
		/// </summary>
		public enum AnimationType
		{
			Once, // Animation play once
			Loop, // Animation play loop
		}

		#region Serialized attributes		
		/// <summary>
		/// Frames per second added to both timers; at 24, a 0.05 s frame moves a timer by 1.2
		/// frames.
		/// </summary>
		[SerializeField]
		private float _frameRate = 24.0f;
		[SerializeField]
		private bool _playDefaultAtBegin = true;
		/// <summary>
		/// Shared by both tracks and checked in Update against each track's loop count; an
		/// animation's own numOfLoops matters only once a default index setter copies it here.
		/// </summary>
		[SerializeField]
		private int _numOfLoops = 1;
		[SerializeField]
		private List<AUImageAnim> _imageAnims = new List<AUImageAnim>();
		[SerializeField]
		private List<AUTransformAnim> _transformAnims = new List<AUTransformAnim>();
		/// <summary>
		/// -1 means no default; PlayDefault and Start play each track whose default index isn't -1.
		/// </summary>
		[SerializeField]
		private int _defaultImageAnimIndex = -1;
		[SerializeField]
		private int _defaultTransformAnimIndex = -1;
		#endregion
		
		#region Private attributes
		private AnimationType _imageAnimType;
		private AnimationType _transformAnimType;

		/// <summary>
		/// After wrapping, these stay in [0, frameCount). The integer part picks the frame and the
		/// fraction drives transform interpolation.
		/// </summary>
		private float _imageAnimTimer;
		private float _transformAnimTimer;

		/// <summary>
		/// A pass is counted when the timer reaches this frame, and a finished Once track is left
		/// showing it.
		/// </summary>
		private int _imageAnimEndFrame;
		private int _transformAnimEndFrame;

		/// <summary>
		/// Passes over the end frame since the last Play call.
		/// </summary>
		private int _imageAnimLoopCount;
		private int _transformAnimLoopCount;

		private bool _isPlayingImageAnim;
		private bool _isPlayingTransformAnim;
		
		/// <summary>
		/// Copies of the playing flags taken in LateUpdate, so Update advances only tracks that
		/// were playing at the end of the previous frame.
		/// </summary>
		private bool _shouldUpdateImageAnim;
		private bool _shouldUpdateTransformAnim;

		private int _curImageAnimIndex = -1;
		private int _curTransformAnimIndex = -1;
		/// <summary>
		/// Set on stop, auto stop or image data failure; the Play methods compare against it to
		/// decide whether to keep the timer.
		/// </summary>
		private int _previousImageAnimIndex = -1;
		private int _previousTransformAnimIndex = -1;
		#endregion
		#endregion

		#region Properties
		public float frameRate { get { return _frameRate; } set { _frameRate = value; } }
		public bool playDefaultAtBegin { get { return _playDefaultAtBegin; } set { _playDefaultAtBegin = value; } }
		public int  numOfLoops { get { return _numOfLoops; } set { _numOfLoops = value; } } 
			
		public int imageAnimCount { get { return _imageAnims.Count; } }
		public int transformAnimCount { get { return _transformAnims.Count; } }
		/// <summary>
		/// Accepts -1 up to Count-1 and logs anything else. Outside play mode, a non-negative value
		/// also copies that animation's numOfLoops into the shared field. The transform setter does
		/// the same, so whichever is set last wins.
		/// </summary>
		public int defaultImageAnimIndex {
			get { return _defaultImageAnimIndex; }
			set {
				if ( value >= -1 && value < _imageAnims.Count ){
					_defaultImageAnimIndex = value;
					if ( !Application.isPlaying && value != -1 )
						_numOfLoops = _imageAnims[_defaultImageAnimIndex].numOfLoops;
				} else {
					Debug.LogError ( "Set default animation with an out-of-range index" );
				}
            }
        }
        public int defaultTransformAnimIndex {
           	get { return _defaultTransformAnimIndex; }
           	set {
   				if ( value >= -1 && value < _transformAnims.Count ){
					_defaultTransformAnimIndex = value;
					if ( !Application.isPlaying && value != -1 )
						_numOfLoops = _transformAnims[_defaultTransformAnimIndex].numOfLoops;
				} else {
					Debug.LogError ( "Set default animation with an out-of-range index" );
				}
			}
		}
		/// <summary>
		/// The previous and current accessors return null for -1 and index the list directly
		/// otherwise.
		/// </summary>
		public AUImageAnim previousImageAnim {
            get {
                if (_previousImageAnimIndex != -1)
                {
                    return _imageAnims[_previousImageAnimIndex];
                }
                else
                {
                    return null;
                }
            }
        }
		public AUImageAnim currentImageAnim {
            get {
                if (_curImageAnimIndex != -1)
                {
                    return _imageAnims[_curImageAnimIndex];
                }
                else
                {
                    return null;
                }
            }
        }
        public AUTransformAnim previousTransformAnim {
            get {
                if (_previousTransformAnimIndex != -1)
                {
                    return _transformAnims[_previousTransformAnimIndex];
                }
                else
                {
                    return null;
                }
            }
        }
        public AUTransformAnim currentTransformAnim {
            get
            {
                if (_curTransformAnimIndex != -1)
                {
                    return _transformAnims[_curTransformAnimIndex];
                }
                else
                {
                    return null;
                }
            }
        }
        
		/// <summary>
		/// The timer truncated, so 6.8 gives frame 6; -1 while the track isn't playing.
		/// </summary>
		public int currentImageAnimFrameIndex { get { if ( _isPlayingImageAnim ) return (int)_imageAnimTimer; return -1; } }
		public int currentTransformAnimFrameIndex { get { if ( _isPlayingTransformAnim ) return (int)_transformAnimTimer; return -1; } }
		
		public bool isPlayingAnim { get { return _isPlayingImageAnim ||_isPlayingTransformAnim; } }		
		public bool isPlayingImageAnim { get { return _isPlayingImageAnim; } }
		public bool isPlayingTransformAnim { get { return _isPlayingTransformAnim; } }
		
		private AULayer _layer;
		/// <summary>
		/// Fetched once and cached; RequireComponent on the class makes Unity add the component to
		/// the object.
		/// </summary>
		private AULayer layer { get { return _layer !=null ? _layer :_layer = GetComponent<AULayer>(); } }
		
		private AUSprite _sprite;
		private AUSprite sprite { get { return _sprite !=null ?_sprite :_sprite = GetComponent<AUSprite>(); } }	
		#endregion
		
		#region Public methods
		public void PlayDefault () { PlayDefault (AnimationType.Once, -1, -1); }
		public void PlayDefault ( AnimationType type ) { PlayDefault ( type, -1, -1 ); }
		public void PlayDefault ( AnimationType type, int startFrame ) { PlayDefault ( type, startFrame, -1); }
		/// <summary>
		/// Both tracks get the same start and end frames, but each checks them against its own
		/// frame count. A frame valid for one track can therefore be rejected and logged by the
		/// other while the first still plays.
		/// </summary>
		public void PlayDefault ( AnimationType type, int startFrame, int endFrame ) {
			if ( _defaultImageAnimIndex == -1 && _defaultTransformAnimIndex == -1 ) {
				Debug.LogWarning ( "There is no default animation to play on " + name );
				return;
			}
			
			if ( _defaultImageAnimIndex != -1 )
				PlayImageAnimAt ( _defaultImageAnimIndex, type, startFrame, endFrame );
			if ( _defaultTransformAnimIndex != -1 )
				PlayTransformAnimAt ( _defaultTransformAnimIndex, type, startFrame, endFrame );
		}
		
		public void PlayAnimByName ( string animName ) { PlayAnimByName ( animName, AnimationType.Once, -1, -1 ); }
		
		/// <summary>
		/// Image animations are searched first, so a name found in both lists plays only the image
		/// animation. Only one track is started.
		/// </summary>
		public void PlayAnimByName ( string animName, AnimationType type, int startFrame, int endFrame ) {
			int imageAnimIndex = GetImageAnimIndexByName ( animName );
			if (imageAnimIndex != -1 ) { 
				PlayImageAnimAt(imageAnimIndex, type, startFrame, endFrame);
				return;
			} 
		
			int transformAnimIndex = GetTransformAnimIndexByName(animName);
			if ( transformAnimIndex != -1) {
				PlayTransformAnimAt (transformAnimIndex, type, startFrame, endFrame); 
				return;					
			} 
			
			Debug.LogError ( "There is no animation named " + animName + " on " + name );
		}
		        
        public void PlayImageAnimAt ( int animIndex ) { PlayImageAnimAt ( animIndex, AnimationType.Once, -1, -1); }
        /// <summary>
        /// An index outside the list, an empty animation, or a start or end frame outside
        /// -1..frameCount-1 is logged and rejected, leaving all state unchanged.
        /// </summary>
        public void PlayImageAnimAt ( int animIndex, AnimationType type, int startFrame, int endFrame ) {
			if ( animIndex < 0 || animIndex >= _imageAnims.Count ) {
				Debug.LogError ( "Try to play an animation with an out-of-range index" );
				return;
			}
			
			if ( _imageAnims[animIndex].frameCount == 0 ) {
				Debug.LogError ( "Image animation " + _imageAnims[animIndex].animName + " has no frame" );
				return;
			}			
			
			if ( startFrame < -1 || startFrame >= _imageAnims[animIndex].frameCount ) {
				Debug.LogError ( "Try to play an animation with an out-of-range start frame" );
				return;
			}
			
			if ( endFrame < -1 || endFrame >= _imageAnims[animIndex].frameCount ) {
				Debug.LogError ( "Try to play an animation with an out-of-range end frame" );
				return;
			}
			
			// With no start frame, replaying the animation that was last stopped keeps the old
			// timer, which is 0 after an auto stop but left as it was after StopImageAnim, unless
			// another animation is playing now. Any other animation restarts from 0.
			if ( startFrame != -1 )
				_imageAnimTimer = startFrame;
			else if (animIndex != _previousImageAnimIndex || (_curImageAnimIndex != -1 && _curImageAnimIndex != animIndex) )
				_imageAnimTimer = 0.0f;
				
			// The default end is the last frame, so 10 frames give 9.
			if (  endFrame == -1 )
				_imageAnimEndFrame = _imageAnims[animIndex].frameCount - 1;
			else
				_imageAnimEndFrame = endFrame;
				
			// The timer doesn't move here; Update starts advancing it after the next LateUpdate
			// copies the playing flag.
			_curImageAnimIndex = animIndex;
			_imageAnimType = type;
			_imageAnimLoopCount = 0;
			_isPlayingImageAnim = true;
        }

		public void PlayTransformAnimAt ( int animIndex ) { PlayTransformAnimAt ( animIndex, AnimationType.Once, -1, -1 ); } 
        public void PlayTransformAnimAt ( int animIndex, AnimationType type, int startFrame, int endFrame ) {
			if ( animIndex < 0 || animIndex >= _transformAnims.Count ) {
				Debug.LogError ( "Try to play an animation with an out-of-range index" );
				return;
			}
			
			if ( _transformAnims[animIndex].frameCount == 0 ) {
				Debug.LogError ( "Transform animation " + _transformAnims[animIndex].animName + " has no frame" );
				return;
			}			
			
			if ( startFrame < -1 || startFrame >= _transformAnims[animIndex].frameCount ) {
				Debug.LogError ( "Try to play an animation with an out-of-range start frame" );
				return;
			}
			
			if ( endFrame < -1 || endFrame >= _transformAnims[animIndex].frameCount ) {
				Debug.LogError ( "Try to play an animation with an out-of-range end frame" );
				return;
			}
			
			// Same timer rule as the image track.
			if ( startFrame != -1 )
				_transformAnimTimer = startFrame;
			else if (animIndex != _previousTransformAnimIndex || (_curTransformAnimIndex != -1 && _curTransformAnimIndex != animIndex) )
				_transformAnimTimer = 0.0f;
			
			if (  endFrame == -1 )
				_transformAnimEndFrame = _transformAnims[animIndex].frameCount - 1;
			else
				_transformAnimEndFrame = endFrame;
				
			_curTransformAnimIndex = animIndex;            
			_transformAnimType = type;
			_transformAnimLoopCount = 0;
			_isPlayingTransformAnim = true;					
        }
        
        /// <summary>
        /// Stopping keeps the timers. A later Play of the same animation without a start frame
        /// resumes where it stopped, if no other animation was played in between.
        /// </summary>
        public void StopAllAnims()
        {
            StopImageAnim();
            StopTransformAnim();
        }
        
        public void StopImageAnim() 
		{
            _isPlayingImageAnim = false;
			_previousImageAnimIndex = _curImageAnimIndex; 
			_curImageAnimIndex = -1;
        }
		
        public void StopTransformAnim() 
		{
            _isPlayingTransformAnim = false;
			_previousTransformAnimIndex = _curTransformAnimIndex; 
			_curTransformAnimIndex = -1;
        }
		
		public AUImageAnim GetImageAnimAt ( int animIndex ) {
			if ( animIndex < 0 || animIndex >= _imageAnims.Count ) {
				Debug.LogError ( "Try to get an animation with an out-of-range index" );
				return null;
			}
			
			return _imageAnims[animIndex];
		}
		
		public AUTransformAnim GetTransformAnimAt ( int animIndex ) {
			if ( animIndex < 0 || animIndex >= _transformAnims.Count ) {
				Debug.LogError ( "Try to get an animation with an out-of-range index" );
				return null;
			}
			
			return _transformAnims[animIndex];			
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Linear scan with ordinal string equality; the lowest matching index wins, and -1 means
		/// not found.
		/// </summary>
		private int GetImageAnimIndexByName ( string animName ) {
			for ( int i = 0; i < _imageAnims.Count; i++ ) {
				if (_imageAnims[i].animName == animName ) 
					return i;
			}
			return -1;		
		}
		
		private int GetTransformAnimIndexByName ( string animName ) {
			for ( int i = 0; i < _transformAnims.Count; i++ ) {
				if ( _transformAnims[i].animName == animName ) 
					return i;
			}
			return -1;				
		}
		#endregion

		#region Monobehaviour messages
		/// <summary>
		/// Defaults start looping here, not once as the parameterless PlayDefault does.
		/// </summary>
		void Start () {
			if ( playDefaultAtBegin && (_defaultImageAnimIndex != -1 || _defaultTransformAnimIndex != -1))
				PlayDefault ( AnimationType.Loop );
		}
		
		/// <summary>
		/// For each track, note whether the timer was already past the end frame, advance it, and
		/// count one pass if it newly reaches the end. Then wrap by the frame count, counting
		/// another pass whenever the wrapped value is still at or past the end. Example with 10
		/// frames, end 9 and timer 8.5: a step of 1.2 gives 9.7 and one pass. A step of 3 gives
		/// 11.5 and one pass, then wraps to 1.5 with no further pass.
		/// </summary>
		void Update() {	
			if ( _shouldUpdateImageAnim && currentImageAnim != null) {			
				bool lastFrameGTEndFrame = _imageAnimTimer >= _imageAnimEndFrame;	
				
				_imageAnimTimer += frameRate * Time.deltaTime;
				
				if ( lastFrameGTEndFrame == false && _imageAnimTimer >= _imageAnimEndFrame )
					_imageAnimLoopCount++;
								
				while ( _imageAnimTimer >= currentImageAnim.frameCount ) {
					_imageAnimTimer -= currentImageAnim.frameCount;
					
					if ( _imageAnimTimer >= _imageAnimEndFrame )
						_imageAnimLoopCount++;
				}
				
				// A finished Once track is shown at its end frame before it stops. AutoStop clears
				// its update flag, so the transform block below sees this track as done in the
				// same Update.
				if ( _imageAnimType == AnimationType.Once) { // Animation play once					
					if ( _imageAnimLoopCount >= _numOfLoops) {
						SetImageAtFrame ( _imageAnimEndFrame );
						AutoStopImageAnimation();
						
						// Listeners hear only when the other track isn't updating. When both run,
						// the last one to finish reports, and nothing is sent while the other
						// track loops.
						if ( !_shouldUpdateTransformAnim ) {
							foreach ( AUAnimationsListener listener in listeners ) {
								listener.OnAnimationEnded ( this );
							}
						}
					} else { 
						SetImageAtFrame ( _imageAnimTimer );
					}
				} else if ( _imageAnimType == AnimationType.Loop ) { // Animation play loop
					SetImageAtFrame ( _imageAnimTimer );
				}
			}
			
			if ( _shouldUpdateTransformAnim &&  currentTransformAnim != null) {
				bool lastFrameGTEndFrame = _transformAnimTimer >= _transformAnimEndFrame;	
				
				_transformAnimTimer += frameRate * Time.deltaTime;
				
				if ( lastFrameGTEndFrame == false && _transformAnimTimer >= _transformAnimEndFrame )
					_transformAnimLoopCount++;
				
				while ( _transformAnimTimer >= currentTransformAnim.frameCount ) {
					_transformAnimTimer -= currentTransformAnim.frameCount;
					
					if ( _transformAnimTimer >= _transformAnimEndFrame )
						_transformAnimLoopCount++;
				}
				
				if ( _transformAnimType == AnimationType.Once) {
					if ( _transformAnimLoopCount >= _numOfLoops) {
						Interpolation ( _transformAnimEndFrame);
						AutoStopTransformAnimation();
						
						if ( !_shouldUpdateImageAnim ) {
							foreach ( AUAnimationsListener listener in listeners ) {
								listener.OnAnimationEnded ( this );
							}
						}
					} else {
						Interpolation ( _transformAnimTimer );
					}
				} else if ( _transformAnimType == AnimationType.Loop ) {
					Interpolation ( _transformAnimTimer );
				}
			}	
        }
        
        /// <summary>
        /// A Play call reaches Update only after this copies the playing flag, so the new animation
        /// advances from the next frame on.
        /// </summary>
        void LateUpdate () {		

			_shouldUpdateImageAnim = _isPlayingImageAnim;
			_shouldUpdateTransformAnim = _isPlayingTransformAnim ;         
		}
	    #endregion
	    
	    #region Private methods
	    /// <summary>
	    /// Truncates the timer to a frame and asks the sprite for that atlas entry. If that fails,
	    /// the track stops as StopImageAnim would, also resets the timer to 0, and notifies no
	    /// listener.
	    /// </summary>
	    private void SetImageAtFrame ( float frameIndex ) {
			int atlasIndex = currentImageAnim.GetAtlasIndexAt ( (int)frameIndex );		
			if ( !sprite.SetImageAtAtlasIndex ( atlasIndex )) {
				Debug.LogError ( "Image animation stopped because data was corrupted. Please refresh animation data.");
				
				_isPlayingImageAnim = false;
				_previousImageAnimIndex = _curImageAnimIndex; 
				_curImageAnimIndex = -1;
				
				_imageAnimTimer = 0.0f;
			}
		}
		
		/// <summary>
		/// Uses the floor frame alone when interpolation is off or the ceiling is one past the last
		/// frame; otherwise it blends linearly. Example: 2.25 blends 75% of frame 2 with 25% of
		/// frame 3. A whole-number index has equal floor and ceiling, so the blend is just that
		/// frame.
		/// </summary>
		private void Interpolation ( float frameIndex ) {
			float x, y, rotation, scaleX, scaleY;
			
			int minFrameIndex = Mathf.FloorToInt(frameIndex);
			int maxFrameIndex = Mathf.CeilToInt(frameIndex);
 	
			if ( !currentTransformAnim.interpolationEnabled || maxFrameIndex == currentTransformAnim.frameCount) {
				AUTransformAnim.AUTransformFrame frame = currentTransformAnim.GetTransformFrameAt(minFrameIndex);
				x = frame.x; 			y = frame.y;
				rotation = frame.rotation;
				scaleX = frame.scaleX;	scaleY = frame.scaleY;
			} else {
				float percent = frameIndex - minFrameIndex;
				
				AUTransformAnim.AUTransformFrame minFrame = currentTransformAnim.GetTransformFrameAt(minFrameIndex);
				AUTransformAnim.AUTransformFrame maxFrame = currentTransformAnim.GetTransformFrameAt(maxFrameIndex);
				
				x = minFrame.x  * (1 - percent) + maxFrame.x * percent;
				y = minFrame.y  * (1 - percent) + maxFrame.y * percent;
				rotation = minFrame.rotation  * (1 - percent) + maxFrame.rotation * percent;
				scaleX = minFrame.scaleX  * (1 - percent) + maxFrame.scaleX * percent;
				scaleY = minFrame.scaleY  * (1 - percent) + maxFrame.scaleY * percent;
			}
			
			// The stored rotation is negated before it is given to the layer.
			layer.rotation = -rotation;
			layer.scale = new Vector2(scaleX, scaleY);
			SetPosUsingPhotoshopCoord(new Vector2(x, y));
		}
		
		/// <summary>
		/// Frame positions have a top-left origin with y pointing down. The anchor switches to
		/// TopLeft, and y is flipped against the parent's height, so a parent 768 high turns y 100
		/// into 668. Then the original anchor is put back.
		/// </summary>
		private void SetPosUsingPhotoshopCoord ( Vector2 pos ) {
			AULayer.Anchor oldAnchor = layer.anchor;
			layer.anchor = AULayer.Anchor.TopLeft;
			layer.position = new Vector2(pos.x, layer.parent.size.y - pos.y);
			layer.anchor = oldAnchor;
		}
		
		/// <summary>
		/// Unlike StopImageAnim, resets the timer so a replay starts at frame 0, and clears the
		/// update flag at once.
		/// </summary>
		private void AutoStopImageAnimation () {
			_isPlayingImageAnim = false;
			_previousImageAnimIndex = _curImageAnimIndex;
			_curImageAnimIndex = -1;
			_imageAnimTimer = 0.0f;
			_shouldUpdateImageAnim = _isPlayingImageAnim;
		}
		
		private void AutoStopTransformAnimation () {
			_isPlayingTransformAnim = false;
			_previousTransformAnimIndex = _curTransformAnimIndex;
			_curTransformAnimIndex = -1;
			_transformAnimTimer = 0.0f;
			_shouldUpdateTransformAnim = _isPlayingTransformAnim;
		}
		#endregion
		
		#region Inner classes
		
		#region Base classes
		[System.Serializable]
		public class AUFrameAnim {
			#region Attributes
			#region Serialized attributes
			[SerializeField]
			private string _animName = string.Empty;
			
		    [SerializeField]
			private int _numOfLoops = 1;
			#endregion
			#endregion
			
			#region Properties
			public string animName { get { return _animName; } set { _animName = value; } }
			public int numOfLoops { get { return _numOfLoops; } set { _numOfLoops = value; } }
			/// <summary>
			/// The base count is 0 and its setter does nothing; subclasses override the getter with
			/// their list size.
			/// </summary>
			public virtual int frameCount { get { return 0; } set {} }
			#endregion
		}

		#region Inner classes
		
		[System.Serializable]
		public class AUImageAnim : AUFrameAnim {
			#region Attributes		
			#region Serialized attributes		
			[SerializeField]
			private List<int> _imageAtlasIndexes = new List<int>();
			#endregion
			#endregion
			
			#region Properties
			public override int frameCount { get { return _imageAtlasIndexes.Count; } }
			#endregion

			#region Public methods
			/// <summary>
			/// Logs and returns -1 for an index outside the list.
			/// </summary>
			public int GetAtlasIndexAt ( int frameIndex ) {
				if ( frameIndex < 0 || frameIndex >= frameCount ) {
					Debug.LogError ( "Try to get an image name with an out-of-range index." );
					return -1;
				}
					
				return _imageAtlasIndexes[frameIndex];
			}
			#endregion
		}
		
		[System.Serializable]
		public class AUTransformAnim : AUFrameAnim {
			/// <summary>
			/// Fields are set only by the constructor or Unity serialization; the properties are
			/// read-only.
			/// </summary>
			[System.Serializable]
			public class AUTransformFrame
			{
				#region Properties
				public float x { get { return _x; } }
				public float y { get { return _y; } }
				public float rotation { get { return _rotation; } }
				public float scaleX { get { return _scaleX; } }
				public float scaleY { get { return _scaleY; } }
				#endregion
				
				#region Instance constructors
				public AUTransformFrame ( float x, float y, float rotation, float scaleX, float scaleY) {
					_x = x;
					_y = y;
					_rotation = rotation;
					_scaleX = scaleX;
					_scaleY = scaleY;
				}
				#endregion			
							
				#region Serialized attributes
				[SerializeField]
				private float _x;
				[SerializeField]
				private float _y;
				[SerializeField]
				private float _rotation;
				[SerializeField]
				private float _scaleX;
				[SerializeField]
				private float _scaleY;
				#endregion			
			}
			
			#region Attributes
			#region Serialized attributes			
			[SerializeField]
			private bool _interpolationEnabled;
			[SerializeField]
			private List<AUTransformFrame> _transformFrames = new List<AUTransformFrame>();
			#endregion
			#endregion
			
			#region Properties
			public override int frameCount { get { return _transformFrames.Count; } }
			public bool interpolationEnabled {get { return _interpolationEnabled; } set {_interpolationEnabled = value; } }
			#endregion
			
			#region Public methods
			/// <summary>
			/// Logs and returns null for an index outside the list.
			/// </summary>
			public AUTransformFrame GetTransformFrameAt ( int frameIndex ) {
				if ( frameIndex < 0 || frameIndex >= frameCount ) {
					Debug.LogError ( "Try to get a transform frame with an out-of-range index." );
					return null;
				}
					
				return _transformFrames[frameIndex];
			}
			#endregion					
		}
		#endregion
		#endregion
		#endregion
	}
}
