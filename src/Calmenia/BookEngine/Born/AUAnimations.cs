using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born {

	/// <summary>
	/// Animation control class.
	/// </summary>
	[AddComponentMenu("Calmenia/AU Animations")]
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(AUSprite))]
	public class AUAnimations : AUListenableMonoBehaviour<AUAnimationsListener>
	{
		/// <summary>
		/// Animation type, determines the ending behaviour.
		/// </summary>
		public enum AnimationType
		{
			/// <summary>
			/// Once stops after numOfLoops passes and notifies listeners; Loop never ends on its
			/// own.
			/// </summary>
			Once=0,
			Loop
		}

		/// <summary>
		/// Base animation data class which only has a name and a frame count.
		/// </summary>
		[Serializable]
		public class AUFrameAnim
		{
			[SerializeField]
			private string	_animName = string.Empty;

			/// <summary>
			/// Per-animation loop count, copied into the component's count in the editor when
			/// chosen as default.
			/// </summary>
			[SerializeField]
			private int		_numOfLoops = 1;

			public string animName
			{
				get { return _animName; }
				set { _animName = value; }
			}

			public int numOfLoops
			{
				get { return _numOfLoops; }
				set { _numOfLoops = value; }
			}

			public virtual int frameCount
			{
				get { return 0; }
				set	{}
			}
		}

		/// <summary>
		/// Animation data class containing a list of image atlas indexes.
		/// </summary>
		[Serializable]
		public class AUImageAnim : AUFrameAnim
		{
			[SerializeField]
			private List<int>	_imageAtlasIndexes = new List<int>();

			/// <summary>
			/// The image atlas index list length is the frame count.
			/// </summary>
			public override int frameCount
			{
				get { return _imageAtlasIndexes.Count; }
			}

			public int GetAtlasIndexAt(int frameIndex)
			{
				if(frameIndex < 0 || frameIndex >= frameCount)
				{
					Debug.LogError("Try to get an image name with an out-of-range index.");
					// -1 signals a bad index to the caller.
					return -1;
				}

				return _imageAtlasIndexes[frameIndex];
			}
		}

		/// <summary>
		/// Animation data class containing a list of transform informations in each frame.
		/// </summary>
		[Serializable]
		public class AUTransformAnim : AUFrameAnim
		{
			/// <summary>
			/// Transform frame data class containing transform informations in a frame.
			/// </summary>
			[Serializable]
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

				public AUTransformFrame(float x, float y, float rotation, float scaleX, float scaleY)
				{
					_x 			= x;
					_y 			= y;
					_rotation 	= rotation;
					_scaleX 	= scaleX;
					_scaleY 	= scaleY;
				}

				public float x
				{
					get { return _x; }
				}

				public float y
				{
					get { return _y; }
				}

				public float rotation
				{
					get { return _rotation; }
				}

				public float scaleX
				{
					get { return _scaleX; }
				}

				public float scaleY
				{
					get { return _scaleY; }
				}
			}
			
			[SerializeField]
			private bool _interpolationEnabled = false;
			
			[SerializeField]
			private List<AUTransformFrame> _transformFrames = new List<AUTransformFrame>();

			public override int frameCount
			{
				get { return _transformFrames.Count; }
			}

			public bool interpolationEnabled
			{
				get { return _interpolationEnabled; }
				set { _interpolationEnabled = value; }
			}

			public AUTransformFrame GetTransformFrameAt(int frameIndex)
			{
				if(frameIndex < 0 || frameIndex >= frameCount)
				{
					Debug.LogError("Try to get a transform frame with an out-of-range index.");
					return null;
				}
				
				return _transformFrames[frameIndex];
			}
		}

		/// <summary>
		/// Frames advanced per second; the timers are measured in frames, not seconds.
		/// </summary>
		[SerializeField]
		private float	_frameRate = 24f;
		
		[SerializeField]
		private bool 	_playDefaultAtBegin = true;
		
		[SerializeField]
		private int	 	_numOfLoops = 1;
		
		[SerializeField]
		private List<AUImageAnim> 		_imageAnims = new List<AUImageAnim>();
		
		[SerializeField]
		private List<AUTransformAnim> 	_transformAnims = new List<AUTransformAnim>();
		
		/// <summary>
		/// -1 means no default animation of this kind.
		/// </summary>
		[SerializeField]
		private int						_defaultImageAnimIndex = -1;
		
		[SerializeField]
		private int						_defaultTransformAnimIndex = -1;

		private AnimationType 			_imageAnimType;
		private AnimationType 			_transformAnimType;

		private int						_curImageAnimIndex = -1;
		private int						_curTransformAnimIndex = -1;
		
		private int						_previousImageAnimIndex = -1;
		private int						_previousTransformAnimIndex = -1;

		/// <summary>
		/// Fractional frame position; its integer part is the frame shown.
		/// </summary>
		private float					_imageAnimTimer;
		private float					_transformAnimTimer;

		private int						_imageAnimEndFrame;
		private int						_transformAnimEndFrame;

		private int						_imageAnimLoopCount;
		private int						_transformAnimLoopCount;

		private bool					_isPlayingImageAnim;
		private bool					_isPlayingTransformAnim;

		/// <summary>
		/// Copied from the playing flags in LateUpdate, so a Play call takes effect one frame
		/// later.
		/// </summary>
		private bool					_shouldUpdateImageAnim;
		private bool					_shouldUpdateTransformAnim;
		
		private AULayer					_layer;
		private AUSprite				_sprite;

		/// <summary>
		/// Set frame play rate.
		/// </summary>
		public float frameRate
		{
			get { return _frameRate; }
			set { _frameRate = value; }
		}
		
		/// <summary>
		/// Whether the default animation is played at start.
		/// </summary>
		public bool playDefaultAtBegin
		{
			get { return _playDefaultAtBegin; }
			set { _playDefaultAtBegin = value; }
		}
		
		/// <summary>
		/// Loop count. Play animations with 0 will result in undefined behaviours.
		/// </summary>
		public int numOfLoops
		{
			get { return _numOfLoops; }
			set { _numOfLoops = value; }
		}
		
		/// <summary>
		/// The image animation countt.
		/// </summary>
		public int imageAnimCount
		{
			get { return _imageAnims.Count; }
		}
		
		/// <summary>
		/// The transform animation count.
		/// </summary>
		public int transformAnimCount
		{
			get { return _transformAnims.Count; }
		}
		
		/// <summary>
		/// The default image animation index.
		/// </summary>
		public int defaultImageAnimIndex
		{
			get { return _defaultImageAnimIndex; }
			set 
			{
				if(value >= -1 && value < _imageAnims.Count)
				{
					_defaultImageAnimIndex = value;

					if(!Application.isPlaying && value != -1)
					{
						// Only in the editor, choosing a default copies that animation's loop
						// count into the component.
						_numOfLoops = _imageAnims[_defaultImageAnimIndex].numOfLoops;
					}
				}
				else
				{
					Debug.LogError("Set default animation with an out-of-range index");
				}
			}
		}
		
		/// <summary>
		/// The default transform animation index.
		/// </summary>
		public int defaultTransformAnimIndex
		{
			get { return _defaultTransformAnimIndex; }
			set 
			{
				if(value >= -1 && value < _transformAnims.Count)
				{
					_defaultTransformAnimIndex = value;

					if(!Application.isPlaying && value != -1)
					{
						_numOfLoops = _transformAnims[_defaultTransformAnimIndex].numOfLoops;
					}
				}
				else
				{
					Debug.LogError("Set default animation with an out-of-range index");
				}
			}
		}
		
		/// <summary>
		/// The previous image animation.
		/// </summary>
		public AUImageAnim previousImageAnim
		{
			get
			{
				// Indexes the list directly, so it throws if the list shrank after the index was
				// stored.
				if(_previousImageAnimIndex != -1)
					return _imageAnims[_previousImageAnimIndex];
				return null;
			}
		}
		
		/// <summary>
		/// The current image animation.
		/// </summary>
		public AUImageAnim currentImageAnim
		{
			get
			{
				if(_curImageAnimIndex != -1)
					return _imageAnims[_curImageAnimIndex];
				return null;
			}
		}
		
		/// <summary>
		/// The previous transform animation.
		/// </summary>
		public AUTransformAnim previousTransformAnim
		{
			get
			{
				if(_previousTransformAnimIndex != -1)
					return _transformAnims[_previousTransformAnimIndex];
				return null;
			}
		}
		
		/// <summary>
		/// The current transform animation.
		/// </summary>
		public AUTransformAnim currentTransformAnim
		{
			get
			{
				if(_curTransformAnimIndex != -1)
					return _transformAnims[_curTransformAnimIndex];
				return null;
			}
		}
		
		/// <summary>
		/// The current image animation frame index.
		/// </summary>
		public int currentImageAnimFrameIndex
		{
			get
			{
				if(_isPlayingImageAnim)
					return (int)_imageAnimTimer;
				return -1;
			}
		}
		
		/// <summary>
		/// The current transform animation frame index.
		/// </summary>
		public int currentTransformAnimFrameIndex
		{
			get
			{
				if(_isPlayingTransformAnim)
					return (int)_transformAnimTimer;
				return -1;
			}
		}
		
		/// <summary>
		/// If any animation is playing.
		/// </summary>
		public bool isPlayingAnim
		{
			get
			{
				return _isPlayingImageAnim || _isPlayingTransformAnim;
			}
		}
		
		/// <summary>
		/// If image animation is playing.
		/// </summary>
		public bool isPlayingImageAnim
		{
			get
			{
				return _isPlayingImageAnim;
			}
		}
		
		/// <summary>
		/// If transform animation is playing.
		/// </summary>
		public bool isPlayingTransformAnim
		{
			get
			{
				return _isPlayingTransformAnim;
			}
		}

		private AULayer layer
		{
			get
			{
				if(_layer)
					return _layer;
				return _layer = GetComponent<AULayer>();
			}
		}

		private AUSprite sprite
		{
			get
			{
				if(_sprite)
					return _sprite;
				return _sprite = GetComponent<AUSprite>();
			}
		}

		/// <summary>
		/// Plays the default animation once.
		/// </summary>
		public void PlayDefault()
		{
			PlayDefault(AnimationType.Once, -1, -1);
		}
		
		/// <summary>
		/// Plays the default animation with specified animation type.
		/// </summary>
		/// <param name="type">Animation type.</param>
		public void PlayDefault(AnimationType type)
		{
			PlayDefault(type, -1, -1);
		}
		
		/// <summary>
		/// Plays the default animation with specified animation type and start frame.
		/// </summary>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame index.</param>
		public void PlayDefault(AnimationType type, int startFrame)
		{
			PlayDefault(type, startFrame, -1);
		}
		
		/// <summary>
		/// Plays the default animation with specified animation type, start frame and end frame.
		/// </summary>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame index.</param>
		/// <param name="endFrame">End frame index.</param>
		public void PlayDefault(AnimationType type, int startFrame, int endFrame)
		{
			// Both defaults may be set; then both play together with the same frame range.
			if(_defaultImageAnimIndex == -1 && _defaultTransformAnimIndex == -1)
			{
				Debug.LogWarning("There is no default animation to play on "+name);
				return;
			}

			if(_defaultImageAnimIndex != -1)
			{
				PlayImageAnimAt(_defaultImageAnimIndex, type, startFrame, endFrame);
			}
			if(_defaultTransformAnimIndex != -1)
			{
				PlayTransformAnimAt(_defaultTransformAnimIndex, type, startFrame, endFrame);
			}
		}
		
		/// <summary>
		/// Play an animation with name.
		/// </summary>
		/// <param name="animName">Animation name.</param>
		public void PlayAnimByName(string animName)
		{
			PlayAnimByName(animName, AnimationType.Once, -1, -1);
		}
		
		/// <summary>
		/// Play an animation with name, type, start frame and end frame.
		/// </summary>
		/// <param name="animName">Animation name.</param>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame index.</param>
		/// <param name="endFrame">End frame index.</param>
		public void PlayAnimByName(string animName, AnimationType type, int startFrame, int endFrame)
		{
			// Image animations are searched first; a transform animation with the same name is
			// never reached.
			int animIndex = GetImageAnimIndexByName(animName);

			if(animIndex != -1)
			{
				PlayImageAnimAt(animIndex, type, startFrame, endFrame);
				return;
			}

			animIndex = GetTransformAnimIndexByName(animName);

			if(animIndex != -1)
			{
				PlayTransformAnimAt(animIndex, type, startFrame, endFrame);
				return;
			}

			Debug.LogError("There is no animation named "+animName+" on "+name);
		}
		
		/// <summary>
		/// Play the image animation with index.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		public void PlayImageAnimAt(int animIndex)
		{
			PlayImageAnimAt(animIndex, AnimationType.Once, -1, -1);
		}
		
		/// <summary>
		/// Play the image animation with index, type, start frame and end frame.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame index.</param>
		/// <param name="endFrame">End frame index.</param>
		public void PlayImageAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame)
		{
			if(animIndex < 0 || animIndex >= _imageAnims.Count)
			{
				Debug.LogError("Try to play an animation with an out-of-range index");
				return;
			}

			if(_imageAnims[animIndex].frameCount == 0)
			{
				Debug.LogError("Image animation "+_imageAnims[animIndex].animName+" has no frame");
				return;
			}

			// -1 means keep position: the timer is left unchanged when replaying the previous
			// animation, otherwise it starts at 0.
			if(startFrame < -1 || startFrame >= _imageAnims[animIndex].frameCount)
			{
				Debug.LogError("Try to play an animation with an out-of-range start frame");
				return;
			}

			// -1 means the last frame.
			if(endFrame < -1 || endFrame >= _imageAnims[animIndex].frameCount)
			{
				Debug.LogError("Try to play an animation with an out-of-range end frame");
				return;
			}

			if(startFrame != -1)
			{
				_imageAnimTimer = startFrame;
			}
			else if(animIndex != _previousImageAnimIndex || (_curImageAnimIndex != -1 && _curImageAnimIndex != animIndex))
			{
				_imageAnimTimer = 0;
			}

			if(endFrame == -1)
			{
				_imageAnimEndFrame = _imageAnims[animIndex].frameCount-1;
			}
			else
			{
				_imageAnimEndFrame = endFrame;
			}

			_curImageAnimIndex = animIndex;
			_imageAnimType 	   = type;
			// Starts a fresh loop count, so a new Play resets progress toward numOfLoops.
			_imageAnimLoopCount= 0;
			_isPlayingImageAnim= true;
		}
		
		/// <summary>
		/// Play the transform animation with index.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		public void PlayTransformAnimAt(int animIndex)
		{
			PlayTransformAnimAt(animIndex, AnimationType.Once, -1, -1);
		}
		
		/// <summary>
		/// Play the transform animation with index, type, start frame and end frame.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame index.</param>
		/// <param name="endFrame">End frame index.</param>
		public void PlayTransformAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame)
		{
			if(animIndex < 0 || animIndex >= _transformAnims.Count)
			{
				Debug.LogError("Try to play an animation with an out-of-range index");
				return;
			}

			if(_transformAnims[animIndex].frameCount == 0)
			{
				Debug.LogError("Transform animation "+_transformAnims[animIndex].animName+" has no frame");
				return;
			}

			if(startFrame < -1 || startFrame >= _transformAnims[animIndex].frameCount)
			{
				Debug.LogError("Try to play an animation with an out-of-range start frame");
				return;
			}
			
			if(endFrame < -1 || endFrame >= _transformAnims[animIndex].frameCount)
			{
				Debug.LogError("Try to play an animation with an out-of-range end frame");
				return;
			}
			
			if(startFrame != -1)
			{
				_transformAnimTimer = startFrame;
			}
			else if(animIndex != _previousTransformAnimIndex || (_curTransformAnimIndex != -1 && _curTransformAnimIndex != animIndex))
			{
				_transformAnimTimer = 0;
			}

			if(endFrame == -1)
			{
				_transformAnimEndFrame = _transformAnims[animIndex].frameCount-1;
			}
			else
			{
				_transformAnimEndFrame = endFrame;
			}

			_curTransformAnimIndex 	= animIndex;
			_transformAnimType 		= type;
			_transformAnimLoopCount = 0;
			_isPlayingTransformAnim = true;
		}
		
		/// <summary>
		/// Stop all animations.
		/// </summary>
		public void StopAllAnims()
		{
			StopImageAnim();
			StopTransformAnim();
		}
		
		/// <summary>
		/// Stop currently playing image animation.
		/// </summary>
		public void StopImageAnim()
		{
			_isPlayingImageAnim = false;
			// Remembered so the next play of the same animation can resume; the timer is kept.
			_previousImageAnimIndex = _curImageAnimIndex;
			_curImageAnimIndex = -1;
		}
		
		/// <summary>
		/// Stop currently playing transform animation.
		/// </summary>
		public void StopTransformAnim()
		{
			_isPlayingTransformAnim = false;
			_previousTransformAnimIndex = _curTransformAnimIndex;
			_curTransformAnimIndex = -1;
		}
		
		/// <summary>
		/// Get the image animation at index.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		public AUImageAnim GetImageAnimAt(int animIndex)
		{
			if(animIndex < 0 || animIndex >= _imageAnims.Count)
			{
				Debug.LogError("Try to get an animation with an out-of-range index");
				return null;
			}
			
			return _imageAnims[animIndex];
		}
		
		/// <summary>
		/// Get the transform animation at index.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		public AUTransformAnim GetTransformAnimAt(int animIndex)
		{
			if(animIndex < 0 || animIndex >= _transformAnims.Count)
			{
				Debug.LogError("Try to get an animation with an out-of-range index");
				return null;
			}
			
			return _transformAnims[animIndex];
		}

		/// <summary>
		/// Returns the first match; -1 when none.
		/// </summary>
		private int GetImageAnimIndexByName(string animName)
		{
			for(var i=0; i<_imageAnims.Count; ++i)
			{
				if(_imageAnims[i].animName == animName)
				{
					return i;
				}
			}

			return -1;
		}

		private int GetTransformAnimIndexByName(string animName)
		{
			for(var i=0; i<_transformAnims.Count; ++i)
			{
				if(_transformAnims[i].animName == animName)
				{
					return i;
				}
			}

			return -1;
		}

		private void Start()
		{
			// play on creation if needed
			if(playDefaultAtBegin)
			{
				if(_defaultImageAnimIndex != -1 || _defaultTransformAnimIndex != -1)
				{
					// Starts the defaults looping, not once.
					this.PlayDefault(AnimationType.Loop);
				}
			}
		}
		
		private void Update()
		{
			if(_shouldUpdateImageAnim && currentImageAnim != null)
			{
				// True when the timer had not yet reached the end frame, so crossing it this frame
				// counts as one pass.
				var wasBeforeEndFrame = _imageAnimTimer < _imageAnimEndFrame;

				// Example: 24 fps and deltaTime 0.05 advance 1.2 frames.
				_imageAnimTimer += frameRate*Time.deltaTime;

				if(wasBeforeEndFrame == true && _imageAnimTimer >= _imageAnimEndFrame)
				{
					_imageAnimLoopCount++;
				}

				// Wraps past the last frame; a large step can wrap more than once and each wrap
				// that lands at or past the end counts a pass.
				while(_imageAnimTimer >= currentImageAnim.frameCount)
				{
					_imageAnimTimer -= currentImageAnim.frameCount;

					if(_imageAnimTimer >= _imageAnimEndFrame)
					{
						_imageAnimLoopCount++;
					}
				}
				
				if(_imageAnimType == AnimationType.Once)
				{
					// With numOfLoops 0 the animation stops on its first update.
					if(_imageAnimLoopCount >= _numOfLoops)
					{
						// Shows the end frame so the animation rests on it, not on a wrapped
						// frame.
						SetImageAtFrame(_imageAnimEndFrame);
						AutoStopImageAnimation();

						// Only notifies when the transform animation is not also running, so two
						// parallel animations give one end event.
						if(_shouldUpdateTransformAnim == false)
						{
							foreach(var listener in listeners)
							{
								listener.OnAnimationEnded(this);
							}
						}
					}
					else
					{
						SetImageAtFrame(_imageAnimTimer);
					}
				}
				else if(_imageAnimType == AnimationType.Loop)
				{
					SetImageAtFrame(_imageAnimTimer);
				}
			}

			if(_shouldUpdateTransformAnim && currentTransformAnim != null)
			{
				var wasBeforeEndFrame = _transformAnimTimer < _transformAnimEndFrame;

				_transformAnimTimer += frameRate*Time.deltaTime;

				if(wasBeforeEndFrame == true && _transformAnimTimer >= _transformAnimEndFrame)
				{
					_transformAnimLoopCount++;
				}
				
				while(_transformAnimTimer >= currentTransformAnim.frameCount)
				{
					_transformAnimTimer -= currentTransformAnim.frameCount;

					if(_transformAnimTimer >= _transformAnimEndFrame)
					{
						_transformAnimLoopCount++;
					}
				}
				
				if(_transformAnimType == AnimationType.Once)
				{
					if(_transformAnimLoopCount >= _numOfLoops)
					{
						Interpolation(_transformAnimEndFrame);
						AutoStopTransformAnimation();
						
						// Same single-notification rule as the image branch.
						if(_shouldUpdateImageAnim == false)
						{
							foreach(var listener in listeners)
							{
								listener.OnAnimationEnded(this);
							}
						}
					}
					else
					{
						Interpolation(_transformAnimTimer);
					}
				}
				else if(_transformAnimType == AnimationType.Loop)
				{
					Interpolation(_transformAnimTimer);
				}
			}
		}

		private void LateUpdate()
		{
			// Done late so changes from Play or Stop this frame are seen only in the next Update.
			_shouldUpdateImageAnim 		= _isPlayingImageAnim;
			_shouldUpdateTransformAnim 	= _isPlayingTransformAnim;
		}

		private void SetImageAtFrame(float frameIndex)
		{
			var atlasIndex = currentImageAnim.GetAtlasIndexAt((int)frameIndex);
			// A missing atlas image stops this animation without notifying listeners.
			if(!sprite.SetImageAtAtlasIndex(atlasIndex))
			{
				Debug.LogError("Image animation stopped because data was corrupted. Please refresh animation data.");
				_isPlayingImageAnim = false;
				_previousImageAnimIndex = _curImageAnimIndex;
				_curImageAnimIndex = -1;
				_imageAnimTimer = 0;
			}
		}

		private void Interpolation(float frameIndex)
		{
			float x, y, rotation, scaleX, scaleY;
			
			int floorIndex = Mathf.FloorToInt(frameIndex);
			int ceilIndex  = Mathf.CeilToInt(frameIndex);
			
			// The last frame has no next frame to blend with, so it is shown as is.
			if(!currentTransformAnim.interpolationEnabled || ceilIndex == currentTransformAnim.frameCount)
			{
				var frame 	= currentTransformAnim.GetTransformFrameAt(floorIndex);
				x 			= frame.x;
				y 			= frame.y;
				rotation 	= frame.rotation;
				scaleX 		= frame.scaleX;
				scaleY 		= frame.scaleY;
			}
			else
			{
				// Example: frameIndex 2.25 blends 75% of frame 2 with 25% of frame 3.
				float remainTime	= frameIndex-floorIndex;
				var floorFrame		= currentTransformAnim.GetTransformFrameAt(floorIndex);
				var ceilFrame		= currentTransformAnim.GetTransformFrameAt(ceilIndex);
				
				x			= (floorFrame.x		*(1-remainTime) + ceilFrame.x		*remainTime);
				y			= (floorFrame.y		*(1-remainTime) + ceilFrame.y		*remainTime);
				rotation	= (floorFrame.rotation*(1-remainTime) + ceilFrame.rotation	*remainTime);
				scaleX		= (floorFrame.scaleX*(1-remainTime) + ceilFrame.scaleX		*remainTime);
				scaleY		= (floorFrame.scaleY*(1-remainTime) + ceilFrame.scaleY		*remainTime);
			}

			// rotate
			layer.rotation = -rotation;
			
			// scale
			layer.scale = new Vector2(scaleX, scaleY);

			// X and Y
			SetPosUsingPhotoshopCoord(new Vector2(x, y));
		}

		/// <summary>
		/// Y is measured down from the parent's top, so it is flipped against the parent height.
		/// </summary>
		private void SetPosUsingPhotoshopCoord(Vector2 pos)
		{
			var oriAnchor = layer.anchor;
			// The anchor is switched to TopLeft only for the move and restored, so the caller's
			// anchor is kept.
			layer.anchor = AULayer.Anchor.TopLeft;
			layer.position = new Vector2(pos.x, layer.parent.size.y-pos.y);
			layer.anchor = oriAnchor;
		}

		private void AutoStopImageAnimation()
		{
			_isPlayingImageAnim = false;
			_previousImageAnimIndex = _curImageAnimIndex;
			_curImageAnimIndex = -1;
			_imageAnimTimer = 0;

			// Cleared at once so the other animation's branch in this same Update sees it stopped
			// when deciding to notify.
			_shouldUpdateImageAnim = _isPlayingImageAnim;
		}
		
		private void AutoStopTransformAnimation()
		{
			_isPlayingTransformAnim = false;
			_previousTransformAnimIndex = _curTransformAnimIndex;
			_curTransformAnimIndex = -1;
			_transformAnimTimer = 0;

			// Cleared at once, matching the image stop, so the end check sees current state.
			_shouldUpdateTransformAnim = _isPlayingTransformAnim;
		}
	}
}
