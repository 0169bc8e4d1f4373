using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/*
	 * Class used to control sprites images or transformations animations.
	 * 
	 */
	[AddComponentMenu("Calmenia/AU Animations")]
	[RequireComponent(typeof(AUSprite))]
	[RequireComponent(typeof(AULayer))]
	public class AUAnimations : AUListenableMonoBehaviour<AUAnimationsListener>
	{
		public enum AnimationType
		{
			/** The animation plays once. */
			Once,
			/** The animation plays in loop forever. */
			Loop
		}
		
		/*
		 * Base class for implementing animations
		 * 
		 */
		[System.Serializable]
		public class AUFrameAnim
		{
			// The animation name
			[SerializeField]
			private string _animName = string.Empty;
			
			// The number of loops of this animation
			[SerializeField]
			private int _numOfLoops = 1;
			
			/// <summary>
			/// Gets or sets the name of the animation.
			/// </summary>
			/// <value>The name of the animation.</value>
			public string animName {
				get {
					return _animName;
				}
				set {
					_animName = value;
				}
			}
			
			/// <summary>
			/// Gets or sets the number of loops of this animation.
			/// </summary>
			/// <value>The number of loops.</value>
			public int numOfLoops {
				get {
					return _numOfLoops;
				}
				set {
					_numOfLoops = value;
				}
			}
			
			/// <summary>
			/// Gets the number of frames of this animation.
			/// </summary>
			/// <value>The frame count.</value>
			public virtual int frameCount {
				get {
					return 0;
				}
				set {}
			}
		};
		
		/*
		 * Image animation
		 * 
		 */
		[System.Serializable]
		public class AUImageAnim : AUFrameAnim
		{
			// List of atlas indexes ordered by frames indexes
			[SerializeField]
			private List<int> _imageAtlasIndexes = new List<int>();
			
			/// <summary>
			/// Gets the number of frames of this animation.
			/// </summary>
			/// <value>The frame count.</value>
			public override int frameCount {
				get {
					return _imageAtlasIndexes.Count;
				}
			}
			
			/// <summary>
			/// Gets the atlas index of the image at the specified frame index.
			/// </summary>
			/// <returns>The atlas index.</returns>
			/// <param name="frameIndex">Frame index.</param>
			public int GetAtlasIndexAt(int frameIndex)
			{
				if(frameIndex < 0 || frameIndex >= frameCount) {
					Debug.LogError("Try to get an image name with an out-of-range index.");
					return -1;
				}
				
				return _imageAtlasIndexes[frameIndex];
			}
		};
		
		/*
		 * Transformation animation
		 * 
		 */
		[System.Serializable]
		public class AUTransformAnim : AUFrameAnim
		{
			/*
			 * Frame content
			 * 
			 */
			[System.Serializable]
			public class AUTransformFrame
			{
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
				
				/// <summary>
				/// Initializes a new instance of the <see cref="Calmenia.BookEngine.CrazyHairDay.AUAnimations.AUTransformAnim.AUTransformFrame"/> class.
				/// </summary>
				/// <param name="x">The x co-ordinate.</param>
				/// <param name="y">The y co-ordinate.</param>
				/// <param name="rotation">The rotation.</param>
				/// <param name="scaleX">Scale x.</param>
				/// <param name="scaleY">Scale y.</param>
				public AUTransformFrame(float x, float y, float rotation, float scaleX, float scaleY)
				{
					_x = x;
					_y = y;
					_rotation = rotation;
					_scaleX = scaleX;
					_scaleY = scaleY;
				}
				
				/// <summary>
				/// Gets the x co-ordinate.
				/// </summary>
				/// <value>The x.</value>
				public float x {
					get {
						return _x;
					}
				}
				
				/// <summary>
				/// Gets the y co-ordinate.
				/// </summary>
				/// <value>The y.</value>
				public float y {
					get {
						return _y;
					}
				}
				
				/// <summary>
				/// Gets the rotation of this frame.
				/// </summary>
				/// <value>The rotation.</value>
				public float rotation {
					get {
						return _rotation;
					}
				}
				
				/// <summary>
				/// Gets the x scale of this frame.
				/// </summary>
				/// <value>The scale x.</value>
				public float scaleX {
					get {
						return _scaleX;
					}
				}
				
				/// <summary>
				/// Gets the y scale of this frame.
				/// </summary>
				/// <value>The scale y.</value>
				public float scaleY {
					get {
						return _scaleY;
					}
				}
			}
			
			// Determine if we should interpolate this animation between two frames
			[SerializeField]
			private bool _interpolationEnabled = false;
			
			// List of frame transformations
			[SerializeField]
			private List<AUTransformFrame> _transformFrames = new List<AUTransformFrame>();
			
			/// <summary>
			/// Gets the number of frames of this animation.
			/// </summary>
			/// <value>The frame count.</value>
			public override int frameCount {
				get {
					return _transformFrames.Count;
				}
			}
			
			/// <summary>
			/// Gets or sets a value determining if we should interpolate this animation between two frames.
			/// </summary>
			/// <value><c>true</c> if this animation should be interpolated; otherwise, <c>false</c>.</value>
			public bool interpolationEnabled {
				get {
					return _interpolationEnabled;
				}
				set {
					_interpolationEnabled = value;
				}
			}
			
			/// <summary>
			/// Gets the transform frame at the specified frame index.
			/// </summary>
			/// <returns>The transform frame.</returns>
			/// <param name="frameIndex">Frame index.</param>
			public AUTransformFrame GetTransformFrameAt(int frameIndex)
			{
				if(frameIndex < 0 || frameIndex >= frameCount) {
					Debug.LogError("Try to get a transform frame with an out-of-range index.");
					return null;
				}
				
				return _transformFrames[frameIndex];
			}
		};
		
		// The current frame animation type;
		AnimationType _imageAnimType = AnimationType.Once;
		
		// The current transform animation type;
		AnimationType _transformAnimType = AnimationType.Once;
		
		// The frame rate for all animations
		[SerializeField]
		private float _frameRate = 24.0f;
		
		// Play the default animation at the begin of the scene.
		[SerializeField]
		private bool _playDefaultAtBegin = true;
		
		// The number of loops of current playing animation
		[SerializeField]
		private int _numOfLoops = 1;
		
		// List of image animations
		[SerializeField]
		private List<AUImageAnim> _imageAnims = new List<AUImageAnim>();
		
		// List of transformation animations
		[SerializeField]
		private List<AUTransformAnim> _transformAnims = new List<AUTransformAnim>();
		
		// The default image animation index, play this animation by default
		[SerializeField]
		private int _defaultImageAnimIndex = -1;
		
		// The default transform animation index, play this animation by default
		[SerializeField]
		private int _defaultTransformAnimIndex = -1;
		
		// The index of currently played image animation
		private int _curImageAnimIndex = -1;
		
		// The index of currently played transform animation
		private int _curTransformAnimIndex = -1;
		
		// The index of previously played image animation
		private int _previousImageAnimIndex = -1;
		
		// The index of previously played transform animation
		private int _previousTransformAnimIndex = -1;
		
		// The frame timer of current image animation
		float _imageAnimTimer = 0;
		
		// The end frame of current image animation
		int _imageAnimEndFrame = 0;
		
		// The count that the current image animation is looped
		int _imageAnimLoopCount = 0;
		
		// The frame timer of current transform animation
		float _transformAnimTimer = 0;
		
		// The end frame of current transform animation
		int _transformAnimEndFrame = 0;
		
		// The count that the current transform animation is looped
		int _transformAnimLoopCount = 0;
		
		// Determine if we are playing an image animation
		bool _isPlayingImageAnim = false;
		
		// Determine if we are playing an transforma animation
		bool _isPlayingTransformAnim = false;
		
		// Determine if we should update the frame in image animation, using this variable to avoid update the frame right after setting frame
		bool _shouldUpdateImageAnim = false;
		
		// Determine if we should update the frame in transform animation, using this variable to avoid update the frame right after setting frame
		bool _shouldUpdateTransformAnim = false;
		
		// The layer
		AULayer _layer;
		
		// The sprite
		AUSprite _sprite;
		
		/// <summary>
		/// Gets or sets the frame rate of all animations.
		/// </summary>
		/// <value>The frame rate.</value>
		public float frameRate {
			get {
				return _frameRate;
			}
			set {
				_frameRate = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value determining if we play the default animation at the begin of the scene.
		/// </summary>
		/// <value><c>true</c> if play default at begin; otherwise, <c>false</c>.</value>
		public bool playDefaultAtBegin {
			get {
				return _playDefaultAtBegin;
			}
			set {
				_playDefaultAtBegin = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the number of loops. It will be disabled if play once.
		/// </summary>
		/// <value>The number of loops.</value>
		public int numOfLoops {
			get {
				return _numOfLoops;
			}
			set {
				_numOfLoops = value;
			}
		}
		
		/// <summary>
		/// Gets the number of image animations.
		/// </summary>
		/// <value>The image anim count.</value>
		public int imageAnimCount {
			get {
				return _imageAnims.Count;
			}
		}
		
		/// <summary>
		/// Gets the number of transformation animations.
		/// </summary>
		/// <value>The transform anim count.</value>
		public int transformAnimCount {
			get {
				return _transformAnims.Count;
			}
		}
		
		/// <summary>
		/// Gets or sets the default image animation index.
		/// </summary>
		/// <value>The default image anim index.</value>
		public int defaultImageAnimIndex {
			get {
				return _defaultImageAnimIndex;
			}
			set {
				// -1 is accepted and means no default animation.
				if(value >= -1 && value < _imageAnims.Count) {
					_defaultImageAnimIndex = value;
					
					// In the editor, picking a default copies that animation's loop count into the
					// component-wide count; at play time the shared count is left alone.
					if(!Application.isPlaying && value != -1)
						_numOfLoops = _imageAnims[_defaultImageAnimIndex].numOfLoops;
				} else {
					Debug.LogError("Set default animation with an out-of-range index");
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the default transformation animation index.
		/// </summary>
		/// <value>The default transform anim index.</value>
		public int defaultTransformAnimIndex {
			get {
				return _defaultTransformAnimIndex;
			}
			set {
				if(value >= -1 && value < _transformAnims.Count) {
					_defaultTransformAnimIndex = value;
					
					if(!Application.isPlaying && value != -1)
						_numOfLoops = _transformAnims[_defaultTransformAnimIndex].numOfLoops;
				} else {
					Debug.LogError("Set default animation with an out-of-range index");
				}
			}
		}
		
		/// <summary>
		/// Gets the previous image animation.
		/// </summary>
		/// <value>The previous image anim.</value>
		public AUImageAnim previousImageAnim {
			get {
				if(_previousImageAnimIndex != -1) {
					return _imageAnims[_previousImageAnimIndex];
				}
				
				return null;
			}
		}
		
		/// <summary>
		/// Gets the current image animation.
		/// </summary>
		/// <value>The current image anim.</value>
		public AUImageAnim currentImageAnim {
			get {
				if(_curImageAnimIndex != -1) {
					return _imageAnims[_curImageAnimIndex];
				}
				
				return null;
			}
		}
		
		/// <summary>
		/// Gets the previous transformation animation.
		/// </summary>
		/// <value>The previous transform anim.</value>
		public AUTransformAnim previousTransformAnim {
			get {
				if(_previousTransformAnimIndex != -1) {
					return _transformAnims[_previousTransformAnimIndex];
				}
				
				return null;
			}
		}
		
		/// <summary>
		/// Gets the current transformation animation.
		/// </summary>
		/// <value>The current transform anim.</value>
		public AUTransformAnim currentTransformAnim {
			get {
				if(_curTransformAnimIndex != -1) {
					return _transformAnims[_curTransformAnimIndex];
				}
				
				return null;
			}
		}
		
		/// <summary>
		/// Gets the current image animation frame index.
		/// </summary>
		/// <value>The current image anim frame index.</value>
		public int currentImageAnimFrameIndex {
			get {
				if(_isPlayingImageAnim) {
					// The timer counts frames as a float, so truncating gives the frame shown,
					// e.g. 3.7 is frame 3.
					return (int)_imageAnimTimer;
				}
				
				return -1;
			}
		}
		
		/// <summary>
		/// Gets the current transformation animation frame index.
		/// </summary>
		/// <value>The current transform anim frame index.</value>
		public int currentTransformAnimFrameIndex {
			get {
				if(_isPlayingTransformAnim) {
					return (int)_transformAnimTimer;
				}
				
				return -1;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether we are playing an animation.
		/// </summary>
		/// <value><c>true</c> if playing an animation; otherwise, <c>false</c>.</value>
		public bool isPlayingAnim {
			get {
				return _isPlayingImageAnim || _isPlayingTransformAnim;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether we are playing an image animation.
		/// </summary>
		/// <value><c>true</c> if playing image anim; otherwise, <c>false</c>.</value>
		public bool isPlayingImageAnim {
			get {
				return _isPlayingImageAnim;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether we are playing an transformation animation.
		/// </summary>
		/// <value><c>true</c> if playing transform anim; otherwise, <c>false</c>.</value>
		public bool isPlayingTransformAnim {
			get {
				return _isPlayingTransformAnim;
			}
		}
		
		/// <summary>
		/// Gets the layer.
		/// </summary>
		/// <value>The layer.</value>
		private AULayer layer {
			get {
				if(_layer) {
					return _layer;
				}
				
				return _layer = GetComponent<AULayer>();
			}
		}
		
		/// <summary>
		/// Gets the sprite.
		/// </summary>
		/// <value>The sprite.</value>
		private AUSprite sprite {
			get {
				if(_sprite) {
					return _sprite;
				}
				
				return _sprite = GetComponent<AUSprite>();
			}
		}
		
		/// <summary>
		/// Plays the default animation.
		/// </summary>
		public void PlayDefault()
		{
			// -1 for start and end frame means "keep or reset the timer" and "last frame"
			// respectively.
			PlayDefault(AnimationType.Once, -1, -1);
		}
		
		/// <summary>
		/// Plays the default animation with animation type.
		/// </summary>
		/// <param name="type">Type.</param>
		public void PlayDefault(AnimationType type)
		{
			PlayDefault(type, -1, -1);
		}
		
		/// <summary>
		/// Plays the default animation with animation type and start frame.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="startFrame">Start frame.</param>
		public void PlayDefault(AnimationType type, int startFrame)
		{
			PlayDefault(type, startFrame, -1);
		}

		/// <summary>
		/// Plays the default animation with animation type, start frame and end frame.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="startFrame">Start frame.</param>
		/// <param name="endFrame">End frame.</param>
		public void PlayDefault(AnimationType type, int startFrame, int endFrame)
		{
			if(_defaultImageAnimIndex == -1 && _defaultTransformAnimIndex == -1) {
				Debug.LogWarning("There is no default animation to play on " + name);
				return;
			}
			
			// Image and transform defaults start together and share the same type and frame range.
			if(_defaultImageAnimIndex != -1)
				PlayImageAnimAt(_defaultImageAnimIndex, type, startFrame, endFrame);
			
			if(_defaultTransformAnimIndex != -1)
				PlayTransformAnimAt(_defaultTransformAnimIndex, type, startFrame, endFrame);
		}
		
		/// <summary>
		/// Plays the animation by name.
		/// </summary>
		/// <param name="animName">Name of the animation.</param>
		public void PlayAnimByName(string animName)
		{
			PlayAnimByName(animName, AnimationType.Once, -1, -1);
		}
		
		/// <summary>
		/// Plays the animation by name with animation type, start frame and end frame.
		/// </summary>
		/// <param name="animName">Name of the animation.</param>
		/// <param name="type">Type.</param>
		/// <param name="startFrame">Start frame.</param>
		/// <param name="endFrame">End frame.</param>
		public void PlayAnimByName(string animName, AnimationType type, int startFrame, int endFrame)
		{
			// Image animations are searched first, so a transform animation with the same name as
			// an image animation can never be played by name.
			int index = GetImageAnimIndexByName(animName);
			if(index != -1) {
				PlayImageAnimAt(index, type, startFrame, endFrame);
				
				return;
			}
			
			index = GetTransformAnimIndexByName(animName);
			if(index != -1) {
				PlayTransformAnimAt(index, type, startFrame, endFrame);
				
				return;
			}
			
			Debug.LogError("There is no animation named " + animName + " on " + name);
		}
		
		/// <summary>
		/// Plays the image animation at specified index.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		public void PlayImageAnimAt(int animIndex)
		{
			PlayImageAnimAt(animIndex, AnimationType.Once, -1, -1);
		}

		/// <summary>
		/// Plays the image animation at specified index with animation type, start frame and end frame.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		/// <param name="type">Type.</param>
		/// <param name="startFrame">Start frame.</param>
		/// <param name="endFrame">End frame.</param>
		public void PlayImageAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame)
		{
			if(animIndex < 0 || animIndex >= _imageAnims.Count) {
				Debug.LogError("Try to play an animation with an out-of-range index");
				return;
			}
			
			if(_imageAnims[animIndex].frameCount == 0) {
				Debug.LogError("Image animation " + _imageAnims[animIndex].animName + " has no frame");
				return;
			}
			
			// -1 is allowed as a start or end frame meaning "not given"; anything below it or past
			// the last frame is rejected before any state changes.
			if(startFrame < -1 || startFrame >= _imageAnims[animIndex].frameCount) {
				Debug.LogError("Try to play an animation with an out-of-range start frame");
				return;
			}
			
			if(endFrame < -1 || endFrame >= _imageAnims[animIndex].frameCount) {
				Debug.LogError("Try to play an animation with an out-of-range end frame");
				return;
			}

			if(startFrame != -1) {
				_imageAnimTimer = startFrame;
			} else {
				// Without a start frame, replaying the animation that was last stopped resumes
				// from where the timer stood; any other animation starts at frame 0.
				if(animIndex != _previousImageAnimIndex || (_curImageAnimIndex != -1 && _curImageAnimIndex != animIndex))
					_imageAnimTimer = 0;
			}
				
			if(endFrame == -1)
				_imageAnimEndFrame = _imageAnims[animIndex].frameCount - 1;
			else
				_imageAnimEndFrame = endFrame;
			
			_curImageAnimIndex = animIndex;
			_imageAnimType = type;
			// Restarting always clears the loop count, even when resuming.
			_imageAnimLoopCount = 0;
			_isPlayingImageAnim = true;
		}
		
		/// <summary>
		/// Plays the transformation animation at specified index.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		public void PlayTransformAnimAt(int animIndex)
		{
			PlayTransformAnimAt(animIndex, AnimationType.Once, -1, -1);
		}
		
		/// <summary>
		/// Plays the transformation animation at specified index with animation type, start frame and end frame.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		/// <param name="type">Type.</param>
		/// <param name="startFrame">Start frame.</param>
		/// <param name="endFrame">End frame.</param>
		public void PlayTransformAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame)
		{
			if(animIndex < 0 || animIndex >= _transformAnims.Count) {
				Debug.LogError("Try to play an animation with an out-of-range index");
				return;
			}
			
			if(_transformAnims[animIndex].frameCount == 0) {
				Debug.LogError("Transform animation " + _transformAnims[animIndex].animName + " has no frame");
				return;
			}
			
			if(startFrame < -1 || startFrame >= _transformAnims[animIndex].frameCount) {
				Debug.LogError("Try to play an animation with an out-of-range start frame");
				return;
			}
			
			if(endFrame < -1 || endFrame >= _transformAnims[animIndex].frameCount) {
				Debug.LogError("Try to play an animation with an out-of-range end frame");
				return;
			}
		
			if(startFrame != -1) {
				_transformAnimTimer = startFrame;
			} else {
				if(animIndex != _previousTransformAnimIndex || (_curTransformAnimIndex != -1 && _curTransformAnimIndex != animIndex))
					_transformAnimTimer = 0;
			}
				
			if(endFrame == -1)
				_transformAnimEndFrame = _transformAnims[animIndex].frameCount - 1;
			else
				_transformAnimEndFrame = endFrame;
			
			_curTransformAnimIndex = animIndex;
			_transformAnimType = type;
			_transformAnimLoopCount = 0;
			_isPlayingTransformAnim = true;
		}
		
		/// <summary>
		/// Stops all animations.
		/// </summary>
		public void StopAllAnims()
		{
			StopImageAnim();
			StopTransformAnim();
		}
		
		/// <summary>
		/// Stops the image animation.
		/// </summary>
		public void StopImageAnim()
		{
			_isPlayingImageAnim = false;
			
			_previousImageAnimIndex = _curImageAnimIndex;
			_curImageAnimIndex = -1;
		}
		
		/// <summary>
		/// Stops the transformation animation.
		/// </summary>
		public void StopTransformAnim()
		{
			_isPlayingTransformAnim = false;
			
			_previousTransformAnimIndex = _curTransformAnimIndex;
			_curTransformAnimIndex = -1;
		}
		
		/// <summary>
		/// Stops all animations and reset all animation states
		/// </summary>
		public void StopAndResetAllAnims()
		{
			StopAndResetImageAnim();
			StopAndResetTransformAnim();
		}
		
		/// <summary>
		/// Stops the image animation and reset the image animation state
		/// </summary>
		public void StopAndResetImageAnim()
		{
			_isPlayingImageAnim = false;
			
			_previousImageAnimIndex = -1;
			_curImageAnimIndex = -1;
		}
		
		/// <summary>
		/// Stops the transformation animation and reset the transformation animation state
		/// </summary>
		public void StopAndResetTransformAnim()
		{
			_isPlayingTransformAnim = false;
			
			_previousTransformAnimIndex = -1;
			_curTransformAnimIndex = -1;
		}
		
		/// <summary>
		/// Gets the image animation at the specified index.
		/// </summary>
		/// <returns>The image animation.</returns>
		/// <param name="animIndex">Animation index.</param>
		public AUImageAnim GetImageAnimAt(int animIndex)
		{
			if(animIndex < 0 || animIndex >= _imageAnims.Count) {
				Debug.LogError("Try to get an animation with an out-of-range index");
				return null;
			}
			
			return _imageAnims[animIndex];
		}

		/// <summary>
		/// Gets the transformation animation at the specified index.
		/// </summary>
		/// <returns>The transforma nimation.</returns>
		/// <param name="animIndex">Animation index.</param>
		public AUTransformAnim GetTransformAnimAt(int animIndex)
		{
			if(animIndex < 0 || animIndex >= _transformAnims.Count) {
				Debug.LogError("Try to get an animation with an out-of-range index");
				return null;
			}
			
			return _transformAnims[animIndex];
		}
		
		/// <summary>
		/// Gets the index of the image animation by name.
		/// </summary>
		/// <returns>The image animation index.</returns>
		/// <param name="animName">Animation name.</param>
		private int GetImageAnimIndexByName(string animName)
		{
			for(int i=0; i < _imageAnims.Count; ++i) {
				if(_imageAnims[i].animName == animName) {
					return i;
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// Gets the index of the transformation animation by name.
		/// </summary>
		/// <returns>The transformation animation index.</returns>
		/// <param name="animName">Animation name.</param>
		private int GetTransformAnimIndexByName(string animName)
		{
			for(int i=0; i < _transformAnims.Count; ++i) {
				if(_transformAnims[i].animName == animName) {
					return i;
				}
			}
			
			return -1;
		}
		
		void Start()
		{
			if(playDefaultAtBegin) {
				// The default plays in a loop here, unlike the PlayDefault overloads, which play
				// once.
				if(_defaultImageAnimIndex != -1 || _defaultTransformAnimIndex != -1)
					PlayDefault(AnimationType.Loop);
			}
		}
		
		void Update()
		{
			if(_shouldUpdateImageAnim && currentImageAnim != null) {
				// Remembered before advancing so that a timer already past the end frame does not
				// count a loop again on the same pass.
				bool shouldCheckLoops = _imageAnimTimer < _imageAnimEndFrame;
				
				// frameRate frames per second, e.g. 24 fps over a 0.05 s frame advances the timer
				// by 1.2 frames.
				_imageAnimTimer += frameRate * Time.deltaTime;
					
				if(shouldCheckLoops && _imageAnimTimer >= _imageAnimEndFrame) {
					_imageAnimLoopCount ++;
				}
				
				// The timer wraps modulo the frame count, and each wrap that lands at or past the
				// end frame counts another loop, so a large time step can count several loops at
				// once.
				while(_imageAnimTimer >= currentImageAnim.frameCount) {
					_imageAnimTimer -= currentImageAnim.frameCount;
					
					if(_imageAnimTimer >= _imageAnimEndFrame) {
						_imageAnimLoopCount ++;
					}
				}
				
				if(_imageAnimType == AnimationType.Once) {
					// The single shared _numOfLoops, not the animation's own numOfLoops, limits
					// every Once animation.
					if(_imageAnimLoopCount >= _numOfLoops) {
						SetImageAtFrame(_imageAnimEndFrame);
						AutoStopImageAnimation();
						
						// Listeners hear OnAnimationEnded only when the other track is not also
						// running, so two tracks ending together do not both report.
						if(!_shouldUpdateTransformAnim) {
							foreach(AUAnimationsListener listener in listeners) {
								listener.OnAnimationEnded(this);
							}
						}
					} else {
						SetImageAtFrame(_imageAnimTimer);
					}
				} else if(_imageAnimType == AnimationType.Loop) {
					SetImageAtFrame(_imageAnimTimer);
				}
			}
			
			if(_shouldUpdateTransformAnim && currentTransformAnim != null) {
				bool shouldCheckLoops = _transformAnimTimer < _transformAnimEndFrame;
				
				_transformAnimTimer += frameRate * Time.deltaTime;
				
				if(shouldCheckLoops && _transformAnimTimer >= _transformAnimEndFrame) {
					_transformAnimLoopCount ++;
				}
				
				while(_transformAnimTimer >= currentTransformAnim.frameCount) {
					_transformAnimTimer -= currentTransformAnim.frameCount;
					
					if(_transformAnimTimer >= _transformAnimEndFrame) {
						_transformAnimLoopCount ++;
					}
				}
				
				if(_transformAnimType == AnimationType.Once) {
					if(_transformAnimLoopCount >= _numOfLoops) {
						Interpolation(_transformAnimEndFrame);
						AutoStopTransformAnimation();
						
						if(!_shouldUpdateImageAnim) {
							foreach(AUAnimationsListener listener in listeners) {
								listener.OnAnimationEnded(this);
							}
						}
					} else {
						Interpolation(_transformAnimTimer);
					}
				} else if(_transformAnimType == AnimationType.Loop) {
					Interpolation(_transformAnimTimer);
				}
			}
		}
		
		void LateUpdate() {
			// The update flags lag one frame behind the playing flags, so a Play call made during
			// this frame does not advance the timer until the next Update and the chosen start
			// frame is shown first.
			_shouldUpdateImageAnim = _isPlayingImageAnim;
			_shouldUpdateTransformAnim = _isPlayingTransformAnim;
		}
		
		/// <summary>
		/// Sets the first frame.
		/// </summary>
		public void SetFirstFrame()
		{
			// This always uses the first image animation and needs at least one to exist.
			int atlasIndex = _imageAnims[0].GetAtlasIndexAt(0);
			if(!sprite.SetImageAtAtlasIndex(atlasIndex)) {
				Debug.LogError("Could not set the first frame for " + name);
			}
		}
		
		/// <summary>
		/// Sets the image at specified frame.
		/// </summary>
		/// <param name="frameIndex">Frame index.</param>
		private void SetImageAtFrame(float frameIndex)
		{
			int atlasIndex = currentImageAnim.GetAtlasIndexAt((int)frameIndex);
			
			if(!sprite.SetImageAtAtlasIndex(atlasIndex)) {
				Debug.LogError("Image animation stopped because data was corrupted. Please refresh animation data.");
				
				// Stop without increasing loop
				_isPlayingImageAnim = false;
				_previousImageAnimIndex = _curImageAnimIndex;
				_curImageAnimIndex = -1;
				_imageAnimTimer = 0;
			}
		}
		
		/// <summary>
		/// Applies the transformation.
		/// </summary>
		/// <param name="frameIndex">A float number, this float number determine an interpolation between two frames.</param>
		private void Interpolation(float frameIndex)
		{
			int floorFrameIndex = Mathf.FloorToInt(frameIndex);
			// Floor and ceil bound the fractional frame, e.g. 2.25 gives frames 2 and 3 and a 0.25
			// blend toward frame 3.
			int ceilFrameIndex = Mathf.CeilToInt(frameIndex);
				
			float x, y, rot, scaleX, scaleY;
			
			// At the last frame the ceil would be past the end, so the frame is used unblended; it
			// does not wrap around to frame 0.
			if(!currentTransformAnim.interpolationEnabled || ceilFrameIndex == currentTransformAnim.frameCount) {
				AUTransformAnim.AUTransformFrame transForm = currentTransformAnim.GetTransformFrameAt(floorFrameIndex);
				
				// Don't smooth transform
				x = transForm.x;
				y = transForm.y; 
				rot = transForm.rotation;
				scaleX = transForm.scaleX; 
				scaleY = transForm.scaleY;
			} else {
				// Linear blend of each channel, e.g. x of 10 and 20 with a 0.25 difference gives
				// 12.5.
				float frameDiff = frameIndex - floorFrameIndex;
				AUTransformAnim.AUTransformFrame floorTransform = currentTransformAnim.GetTransformFrameAt(floorFrameIndex);
				AUTransformAnim.AUTransformFrame ceilTransform = currentTransformAnim.GetTransformFrameAt(ceilFrameIndex);
			
				x = floorTransform.x * (1 - frameDiff) + ceilTransform.x * frameDiff;
				y = floorTransform.y * (1 - frameDiff) + ceilTransform.y * frameDiff;
				rot = floorTransform.rotation * (1 - frameDiff) + ceilTransform.rotation * frameDiff;
				scaleX = floorTransform.scaleX * (1 - frameDiff) + ceilTransform.scaleX * frameDiff;
				scaleY = floorTransform.scaleY * (1 - frameDiff) + ceilTransform.scaleY * frameDiff;
			}
			
			// The rotation is clockwise in photoshop, anti-clock wise in AU Animation Data Editor, anti-clock wise in Unity.
			layer.rotation = -rot;
			layer.scale = new Vector2(scaleX, scaleY);
			SetPosUsingPhotoshopCoord(new Vector2(x, y));
		}
		
		/// <summary>
		/// Sets the position using Photoshop coordinates.
		/// </summary>
		/// <param name="pos">Position.</param>
		private void SetPosUsingPhotoshopCoord(Vector2 pos)
		{
			// The anchor is switched only for the duration of this assignment so the given point
			// is treated as the layer's top-left corner; the original anchor is put back
			// afterwards.
			AULayer.Anchor originalAnchor = layer.anchor;
			
			// change anchor to top left, so photoshop coordinate is compatible.
			layer.anchor = AULayer.Anchor.TopLeft;
			// Photoshop y grows downward from the top, so it is flipped against the parent's
			// height, e.g. y 100 in a 768-high parent becomes 668.
			layer.position = new Vector2(pos.x, layer.parent.size.y - pos.y);
			
			layer.anchor = originalAnchor;
		}
		
		/// <summary>
		/// Auto stop image animation.
		/// </summary>
		private void AutoStopImageAnimation()
		{
			_isPlayingImageAnim = false;

			_previousImageAnimIndex = _curImageAnimIndex;
			_curImageAnimIndex = -1;
			_imageAnimTimer = 0;
				
			// Cleared at once rather than waiting for LateUpdate, so the other track's end check
			// in this same Update sees this track as finished.
			_shouldUpdateImageAnim = _isPlayingImageAnim;
		}

		/// <summary>
		/// Auto stop transformation animation.
		/// </summary>
		private void AutoStopTransformAnimation()
		{
			_isPlayingTransformAnim = false;
			
			_previousTransformAnimIndex = _curTransformAnimIndex;
			_curTransformAnimIndex = -1;
			_transformAnimTimer = 0; 
				
			_shouldUpdateTransformAnim = _isPlayingTransformAnim;
		}
	}
}
