using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.ChalkBox {
	/// <summary>
	/// Interface to listen to AUAnimations events.
	/// </summary>
	public interface AUAnimationsListener {
		void OnAnimationEnded(AUAnimations animations);
	}
	/// <summary>
	/// AUAnimations is used to manage image animations and transform animations.
	/// AUAnimations can be used when multiple animations exist on one layer.
	/// Image animation only changes images over times, and transform animation
	/// only changes translation/rotation/scale of layer over times. <br/>
	/// ChalkResourceExporter can be used to export FrameMaker's image/transform
	/// data as SO files. Please check ChalkResourceExporter's usage on unity editor
	/// for more information.<br/>
	/// After animations are parsed as C# objects from extracted SO files, there are
	/// three ways to start animations.<br/>
	/// 1) Start a default animation for image/transform animation.<br/>
	/// 2) Start an animation with a name. If multiple animation with same name exist
	/// on this component, first found animation is played.<br/>
	/// 3) Start an animation at index. Index value is in range of [0, animationCount).<br/>
	/// You can refer AUButton for details.
	/// </summary>
	[RequireComponent(typeof(AUSprite))]
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU Animations")]
	public class AUAnimations : AUListenableMonoBehaviour<AUAnimationsListener> {
		/// <summary>
		/// Animation type. Single time animation(Once) or infinite animation(Loop).
		/// </summary>
		public enum AnimationType {
			Once,
			Loop
		}
		#region inner classes
		/// <summary>
		/// The base class for both image/transform animation.
		/// </summary>
		[System.Serializable]
		public class AUFrameAnim {
			[SerializeField]
			private string _animName = string.Empty;
			[SerializeField]
			private int _numOfLoops = 1;
			
			/// <summary>
			/// Gets the animation name.
			/// </summary>
			/// <value>The animation name.</value>
			public string animName {
				get { return _animName; }
				set { _animName = value; }
			}
			/// <summary>
			/// Gets the number of animation loops.
			/// It's -1 when it should loops forever.
			/// </summary>
			/// <value>The number of loops.</value>
			public int numOfLoops {
				get { return _numOfLoops; }
				set { _numOfLoops = value; }
			}
			/// <summary>
			/// Gets the frame count of animation.
			/// </summary>
			/// <value>The frame count of animation.</value>
			public virtual int frameCount {
				get { return 0; }
				set {}
			}
		}
		/// <summary>
		/// The inner class for image animation.
		/// </summary>
		[System.Serializable]
		public class AUImageAnim : AUFrameAnim {
			[SerializeField]
			private List<int> _imageAtlasIndexes = new List<int>();
			/// <summary>
			/// Gets the frame count of animation.
			/// </summary>
			/// <value>The frame count of animation.</value>
			public override int frameCount {
				get { return _imageAtlasIndexes.Count; }
			}
			/// <summary>
			/// Gets the atlas index of image at the specified index frame.
			/// </summary>
			/// <returns>The atlas index at frame.</returns>
			/// <param name="frameIndex">Frame index.</param>
			public int GetAtlasIndexAt(int frameIndex) {
				if (frameIndex < 0 || frameIndex >= frameCount) {
					Debug.LogError("Try to get an image name with an out-of-range index.");
					return -1;
				}
				return _imageAtlasIndexes[frameIndex];
			}
		}
		/// <summary>
		/// The inner class for transform animation.
		/// </summary>
		[System.Serializable]
		public class AUTransformAnim : AUFrameAnim {
			/// <summary>
			/// The inner class for transform animation frame.
			/// </summary>
			[System.Serializable]
			public class AUTransformFrame {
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

				public AUTransformFrame(float x, float y, float rotation, float scaleX, float scaleY) {
					_x = x;
					_y = y;
					_rotation = rotation;
					_scaleX = scaleX;
					_scaleY = scaleY;
				}

				/// <summary>
				/// Gets the x-coordinate, assuming top-left origin.
				/// </summary>
				/// <value>The x-coordinate in FrameMaker.</value>
				public float x {
					get { return _x; }
				}
				/// <summary>
				/// Gets the y-coordinate for top-left origin coordinate system  .
				/// </summary>
				/// <value>The y-coordinate for top-left origin coordinate system.</value>
				public float y {
					get { return _y; }
				}
				/// <summary>
				/// Gets the rotation, assuming top-left origin.
				/// </summary>
				/// <value>The rotation in FrameMaker.</value>
				public float rotation {
					get { return _rotation; }
				}
				/// <summary>
				/// Gets the scale in x-axis.
				/// </summary>
				/// <value>The scale in x-axis.</value>
				public float scaleX {
					get { return _scaleX; }
				}
				/// <summary>
				/// Gets the scale in y-axis.
				/// </summary>
				/// <value>The scale in y-axis.</value>
				public float scaleY {
					get { return _scaleY; }
				}
			}
			[SerializeField]
			private bool _interpolationEnabled = false;
			[SerializeField]
			private List<AUTransformFrame> _transformFrames = new List<AUTransformFrame>();
			/// <summary>
			/// Gets the frame count of animation.
			/// </summary>
			/// <value>The frame count of animation.</value>
			public override int frameCount {
				get { return _transformFrames.Count; }
			}
			/// <summary>
			/// Gets a value indicating whether this <see cref="Calmenia.BookEngine.ChalkBox.AUAnimations+AUTransformAnim"/> is interpolation enabled.
			/// Interpolation is enabled only when transformation becomes smooth. By using
			/// it, animation file size can be decreased significantly, with performance hit.
			/// </summary>
			/// <value><c>true</c> if interpolation enabled; otherwise, <c>false</c>.</value>
			public bool interpolationEnabled {
				get { return _interpolationEnabled; }
				set { _interpolationEnabled = value; }
			}
			/// <summary>
			/// Gets the transform frame at index.
			/// The returned transform frame is extracted from SO file without any modification.
			/// </summary>
			/// <returns>The transform frame at index.</returns>
			/// <param name="frameIndex">Frame index.</param>
			public AUTransformFrame GetTransformFrameAt(int frameIndex) {
				if (frameIndex < 0 || frameIndex >= frameCount) {
					Debug.LogError("Try to get a transform frame with an out-of-range index.");
					return null;
				}
				return _transformFrames[frameIndex];
			}
			/// <summary>
			/// Sets the transform frame at the specified index.
			/// </summary>
			/// <param name="frameIndex">Frame index.</param>
			/// <param name="frame">Transform frame.</param>
			public void SetTransformFrameAt(int frameIndex, AUTransformFrame frame) {
				if (frameIndex < 0 || frameIndex >= frameCount) {
					Debug.LogError("Try to set a transform frame with an out-of-range index.");
					return;
				}
				// Inserting at the index and then removing the shifted element at index + 1
				// replaces the frame in place, and the frame count stays the same.
				_transformFrames.Insert(frameIndex, frame);
				_transformFrames.RemoveAt(frameIndex+1);
			}
		}
		#endregion
		[SerializeField]
		private float _frameRate = 24;
		[SerializeField]
		private bool _playDefaultAtBegin = true;
		[SerializeField]
		private int _numOfLoops = 1;
		[SerializeField]
		private List<AUImageAnim> _imageAnims = new List<AUImageAnim>();
		[SerializeField]
		private List<AUTransformAnim> _transformAnims = new List<AUTransformAnim>();
		[SerializeField]
		private int _defaultImageAnimIndex = -1;
		[SerializeField]
		private int _defaultTransformAnimIndex = -1;

		private AnimationType _imageAnimType, _transformAnimType;
		private float _imageAnimTimer, _transformAnimTimer;
		private float _imageAnimStartFrame, _transformAnimStartFrame;
		private int _imageAnimEndFrame, _transformAnimEndFrame;
		private int _imageAnimLoopCount, _transformAnimLoopCount;
		private int _curImageAnimIndex = -1, _curTransformAnimIndex = -1;
		private int _previousImageAnimIndex = -1, _previousTransformAnimIndex = -1;
		private bool _isPlayingImageAnim = false, _isPlayingTransformAnim = false;
		private bool _shouldUpdateImageAnim = false, _shouldUpdateTransformAnim = false;

		private AULayer _layer;
		private AUSprite _sprite;
		
		#region public properties
		/// <summary>
		/// Gets or sets the frame rate of animations.
		/// Default is 24.
		/// </summary>
		/// <value>The frame rate of animations.</value>
		public float frameRate {
			get { return _frameRate; }
			set { _frameRate = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether default animations should be played at Start().
		/// If true, default animations are played at Start() with AUAnimations.AnimationType.Loop type.
		/// Default is true.
		/// </summary>
		/// <value><c>true</c> if default at begin; otherwise, <c>false</c>.</value>
		public bool playDefaultAtBegin {
			get { return _playDefaultAtBegin; }
			set { _playDefaultAtBegin = value; }
		}
		/// <summary>
		/// Gets or sets the number of loops.
		/// </summary>
		/// <value>The number of loops.</value>
		public int numOfLoops {
			get { return _numOfLoops; }
			set { _numOfLoops = value; }
		}
		/// <summary>
		/// Gets the image animation count.
		/// </summary>
		/// <value>The image animation count.</value>
		public int imageAnimCount {
			get { return _imageAnims.Count; }
		}
		/// <summary>
		/// Gets the transform animation count.
		/// </summary>
		/// <value>The transform animation count.</value>
		public int transformAnimCount {
			get { return _transformAnims.Count; }
		}
		/// <summary>
		/// Gets or sets the index of the default image animation.
		/// Default animation is stopped, if defaultImageAnimIndex is set with -1. <para/>
		/// Because this value should return current index of animation if default animation
		/// is not set(not stopped by setting -1), you can NOT set/get this by using 
		/// <see cref="AUAnimations+AUImageAnim"/>.
		/// In order to set/get this, this class should have indexes for all animations,
		/// but sometimes it creates getter/setter overloading issue for different arguments. 
		/// </summary>
		/// <value>The index of the default image animation.</value>
		public int defaultImageAnimIndex {
			get { return _defaultImageAnimIndex; }
			set { 
				if (value >= -1 && value < _imageAnims.Count) {
					_defaultImageAnimIndex = value;
					// In the editor, choosing a default animation copies that animation's loop
					// count into the component-wide count, which Update compares against. The
					// image and transform setters overwrite the same field, so the one set last
					// wins.
					if (!Application.isPlaying && value != -1) {
						_numOfLoops = _imageAnims[_defaultImageAnimIndex].numOfLoops;
					}
				} else {
					Debug.LogError("Set default animation with an out-of-range index");
				}
			}
		}
		/// <summary>
		/// Gets or sets the index of the default transform animation.
		/// <see cref="Calmenia.BookEngine.ChalkBox.AUAnimations.defaultImageAnimIndex"/>
		/// </summary>
		/// <value>The index of the default transform anim.</value>
		public int defaultTransformAnimIndex {
			get { return _defaultTransformAnimIndex; }
			set { 
				if (value >= -1 && value < _transformAnims.Count) {
					_defaultTransformAnimIndex = value;
					if (!Application.isPlaying && value != -1) {
						_numOfLoops = _transformAnims[_defaultTransformAnimIndex].numOfLoops;
					}
				} else {
					Debug.LogError("Set default animation with an out-of-range index");
				}
			}
		}
		/// <summary>
		/// Gets the previous image animation.
		/// </summary>
		/// <value>The previous image animation.</value>
		public AUImageAnim previousImageAnim {
			get {
				if (_previousImageAnimIndex != -1) {
					return _imageAnims[_previousImageAnimIndex];
				} else {
					return null;
				}
			}
		}
		/// <summary>
		/// Gets the current image animation.
		/// </summary>
		/// <value>The current image animation.</value>
		public AUImageAnim currentImageAnim {
			get {
				if (_curImageAnimIndex != -1) {
					return _imageAnims[_curImageAnimIndex];
				} else {
					return null;
				}
			}
		}
		/// <summary>
		/// Gets the previous transform animation.
		/// </summary>
		/// <value>The previous transform animation.</value>
		public AUTransformAnim previousTransformAnim {
			get {
				if (_previousTransformAnimIndex != -1) {
					return _transformAnims[_previousTransformAnimIndex];
				} else {
					return null;
				}
			}
		}
		/// <summary>
		/// Gets the current transform animation.
		/// </summary>
		/// <value>The current transform animation.</value>
		public AUTransformAnim currentTransformAnim {
			get {
				if (_curTransformAnimIndex != -1) {
					return _transformAnims[_curTransformAnimIndex];
				} else {
					return null;
				}
			}
		}
		/// <summary>
		/// Gets the current image animation frame index.
		/// </summary>
		/// <value>The current image animation frame index.</value>
		public int currentImageAnimFrameIndex {
			get {
				if (_isPlayingImageAnim) {
					// The timer is truncated to a whole frame index, so a timer of 4.9 reports
					// frame 4.
					return (int)_imageAnimTimer;
				} else {
					return -1;
				}
			}
		}
		/// <summary>
		/// Gets the current transform animation frame index.
		/// </summary>
		/// <value>The current transform animation frame index.</value>
		public int currentTransformAnimFrameIndex {
			get {
				if (_isPlayingTransformAnim) {
					return (int)_transformAnimTimer;
				} else {
					return -1;
				}
			}
		}
		/// <summary>
		/// Gets a value indicating whether this instance is playing anim.
		/// </summary>
		/// <value><c>true</c> if this instance is playing anim; otherwise, <c>false</c>.</value>
		public bool isPlayingAnim {
			get { return _isPlayingImageAnim || _isPlayingTransformAnim; }
		}
		/// <summary>
		/// Gets a value indicating whether this instance is playing image anim.
		/// </summary>
		/// <value><c>true</c> if this instance is playing image anim; otherwise, <c>false</c>.</value>
		public bool isPlayingImageAnim {
			get { return _isPlayingImageAnim; }
		}
		/// <summary>
		/// Gets a value indicating whether this instance is playing transform anim.
		/// </summary>
		/// <value><c>true</c> if this instance is playing transform anim; otherwise, <c>false</c>.</value>
		public bool isPlayingTransformAnim {
			get { return _isPlayingTransformAnim; }
		}
		#endregion
		#region private properties
		private AULayer layer {
			get { 
				if (_layer) {
					return _layer;
				} else {
					return _layer = GetComponent<AULayer>();
				}
			}
		}
		private AUSprite sprite {
			get { 
				if (_sprite) {
					return _sprite;
				} else {
					return _sprite = GetComponent<AUSprite>();
				}
			}
		}
		#endregion
		#region public methods
		/// <summary>
		/// Plays the default animations.
		/// </summary>
		/// <param name="type">Animation type.</param>
		public void PlayDefault(AnimationType type) {
			PlayDefault(type, -1, -1);
		}
		/// <summary>
		/// Plays the default animations with start frame.
		/// </summary>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame</param>
		public void PlayDefault(AnimationType type, int startFrame) {
			PlayDefault(type, startFrame, -1);
		}
		/// <summary>
		/// Plays the default animations with start/end frame.
		/// </summary>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame.</param>
		/// <param name="endFrame">End frame.</param>
		public void PlayDefault(AnimationType type, int startFrame, int endFrame) {
			// Each default animation is played on its own, so only one of them may be set. The
			// same start and end frames are checked against each animation's own frame count, and
			// an animation whose check fails does not play.
			if (_defaultImageAnimIndex == -1 && _defaultTransformAnimIndex == -1) {
				Debug.LogWarning("There is no default animation to play on " + name);
				return;
			}

			if (_defaultImageAnimIndex != -1) {
				PlayImageAnimAt(_defaultImageAnimIndex, type, startFrame, endFrame);
			}
			if (_defaultTransformAnimIndex != -1) {
				PlayTransformAnimAt(_defaultTransformAnimIndex, type, startFrame, endFrame);
			}
		}
		/// <summary>
		/// Plays animation with a name (image/transform).
		/// If multiple animations exist with same name, first found animation is played.
		/// </summary>
		/// <param name="animName">Animation name.</param>
		public void PlayAnimByName(string animName) {
			PlayAnimByName(animName, AnimationType.Once, -1, -1);
		}
		/// <summary>
		/// Plays animation with a name and type.
		/// If multiple animations exist with same name, first found animation is played.
		/// </summary>
		/// <param name="animName">Animation name.</param>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame.</param>
		/// <param name="endFrame">End frame.</param>
		public void PlayAnimByName(string animName, AnimationType type, int startFrame, int endFrame) {
			// Image animations are searched first, so when an image and a transform animation
			// share a name, only the image one plays.
			int imgAnimIndex = GetImageAnimIndexByName(animName);
			if (imgAnimIndex != -1) {
				PlayImageAnimAt(imgAnimIndex, type, startFrame, endFrame);
				return;
			}
			int transAnimIndex = GetTransformAnimIndexByName(animName);
			if (transAnimIndex != -1) {
				PlayTransformAnimAt(transAnimIndex, type, startFrame, endFrame);
			} else {
				Debug.LogError("There is no animation named " + animName + " on " + name);
			}
		}
		/// <summary>
		/// Plays the image animation at the specified index.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		public void PlayImageAnimAt(int animIndex) {
			PlayImageAnimAt(animIndex, AnimationType.Once, -1, -1);
		}
		/// <summary>
		/// Plays the image animation at the specified index with animation type and start/end frame.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame.</param>
		/// <param name="endFrame">End frame.</param>
		public void PlayImageAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame) {
			if (animIndex < 0 || animIndex >= _imageAnims.Count) {
				Debug.LogError("Try to play an animation with an out-of-range index");
				return;
			}
			if (_imageAnims[animIndex].frameCount == 0) {
				Debug.LogError("Image animation " + _imageAnims[animIndex].animName + " has no frame");
				return;
			}
			if (startFrame < -1 || startFrame >= _imageAnims[animIndex].frameCount) {
				Debug.LogError("Try to play an animation with an out-of-range start frame");
				return;
			}
			if (endFrame < -1 || endFrame >= _imageAnims[animIndex].frameCount) {
				Debug.LogError("Try to play an animation with an out-of-range end frame");
				return;
			}

			// When no start frame is given and the same animation is replayed right after a stop,
			// the timer is kept, so playback resumes where it stopped. A different animation
			// starts from frame 0.
			if (startFrame != -1) {
				_imageAnimTimer = startFrame;
			} else if (animIndex != _previousImageAnimIndex || (_curImageAnimIndex != -1 && _curImageAnimIndex != animIndex)) {
				_imageAnimTimer = 0;
			}
			// The start frame recorded here becomes the lower bound that looping wraps back
			// toward.
			_imageAnimStartFrame = _imageAnimTimer;
			if (endFrame == -1) {
				_imageAnimEndFrame = _imageAnims[animIndex].frameCount - 1;
			} else {
				_imageAnimEndFrame = endFrame;
			}

			_curImageAnimIndex = animIndex;
			_imageAnimType = type;
			// The loop count resets on every play call, so a Once animation restarted mid-run gets
			// its full loop budget again.
			_imageAnimLoopCount = 0;
			_isPlayingImageAnim = true;
		}
		/// <summary>
		/// Plays the transform animation at the specified index.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		public void PlayTransformAnimAt(int animIndex) {
			PlayTransformAnimAt(animIndex, AnimationType.Once, -1, -1);
		}
		/// <summary>
		/// Plays the transform animation at the specified index with animation type and start/end frame.
		/// </summary>
		/// <param name="animIndex">Animation index.</param>
		/// <param name="type">Animation type.</param>
		/// <param name="startFrame">Start frame.</param>
		/// <param name="endFrame">End frame.</param>
		public void PlayTransformAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame) {
			if (animIndex < 0 || animIndex >= _transformAnims.Count) {
				Debug.LogError("Try to play an animation with an out-of-range index");
				return;
			}
			if (_transformAnims[animIndex].frameCount == 0) {
				Debug.LogError("Transform animation " + _transformAnims[animIndex].animName + " has no frame");
				return;
			}
			if (startFrame < -1 || startFrame >= _transformAnims[animIndex].frameCount) {
				Debug.LogError("Try to play an animation with an out-of-range start frame");
				return;
			}
			if (endFrame < -1 || endFrame >= _transformAnims[animIndex].frameCount) {
				Debug.LogError("Try to play an animation with an out-of-range end frame");
				return;
			}

			// The transform animation follows the same resume rule as the image animation: an
			// explicit start frame wins, then the kept timer for the same animation, and otherwise
			// frame 0.
			if (startFrame != -1) {
				_transformAnimTimer = startFrame;
			} else if (animIndex != _previousTransformAnimIndex || (_curTransformAnimIndex != -1 && _curTransformAnimIndex != animIndex)) {
				_transformAnimTimer = 0;
			}
			_transformAnimStartFrame = _transformAnimTimer;
			if (endFrame == -1) {
				_transformAnimEndFrame = _transformAnims[animIndex].frameCount - 1;
			} else {
				_transformAnimEndFrame = endFrame;
			}

			_curTransformAnimIndex = animIndex;
			_transformAnimType = type;
			_transformAnimLoopCount = 0;
			_isPlayingTransformAnim = true;
		}
		/// <summary>
		/// Stops image/transform/both animations.
		/// </summary>
		public void StopAllAnims() {
			StopImageAnim();
			StopTransformAnim();
		}
		/// <summary>
		/// Stops image animations.
		/// </summary>
		public void StopImageAnim() {
			_isPlayingImageAnim = false;
			
			// A manual stop does not reset the timer, unlike the automatic stop, so the next play
			// of the same animation can resume.
			_previousImageAnimIndex = _curImageAnimIndex;
			_curImageAnimIndex = -1;
		}
		/// <summary>
		/// Stops transform animations.
		/// </summary>
		public void StopTransformAnim() {
			_isPlayingTransformAnim = false;

			_previousTransformAnimIndex = _curTransformAnimIndex;
			_curTransformAnimIndex = -1;
		}
		/// <summary>
		/// Gets the image animation at index.
		/// </summary>
		/// <returns>The image animation.</returns>
		/// <param name="animIndex">Animation index.</param>
		public AUImageAnim GetImageAnimAt(int animIndex) {
			if (animIndex < 0 || animIndex >= _imageAnims.Count) {
				Debug.LogError("Try to get an animation with an out-of-range index");
				return null;
			}
			return _imageAnims[animIndex];
		}
		/// <summary>
		/// Gets the transform animation at index.
		/// </summary>
		/// <returns>The transform animation.</returns>
		/// <param name="animIndex">Animation index.</param>
		public AUTransformAnim GetTransformAnimAt(int animIndex) {
			if (animIndex < 0 || animIndex >= _transformAnims.Count) {
				Debug.LogError("Try to get an animation with an out-of-range index");
				return null;
			}
			return _transformAnims[animIndex];
		}
		#endregion
		#region private methods
		private int GetImageAnimIndexByName(string animName) {
			for (int i = 0; i < _imageAnims.Count; ++i) {
				if (_imageAnims[i].animName == animName) {
					return i;
				}
			}
			return -1;
		}
		private int GetTransformAnimIndexByName(string animName) {
			for (int i = 0; i < _transformAnims.Count; ++i) {
				if (_transformAnims[i].animName == animName) {
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Default animations always start as Loop here, whatever numOfLoops says.
		/// </summary>
		private void Start () {
			if (playDefaultAtBegin) {
				if (_defaultImageAnimIndex != -1 || _defaultTransformAnimIndex != -1) {
					PlayDefault (AnimationType.Loop);
				}
			}
		}
		private void Update () {
			if (_shouldUpdateImageAnim && currentImageAnim != null) {
				// timer stops at end, will wrap around when resumes because of <while> condition
				_imageAnimTimer += frameRate * Time.deltaTime;
				float imageAnimSpan = _imageAnimEndFrame - _imageAnimStartFrame + 1;
				// The loop wraps as often as needed, so a long frame hitch that skips several
				// spans counts every loop. For a start of 2 and an end of 8 the span is 7, so a
				// timer of 9.5 becomes 2.5 and the loop count goes up by one.
				while (_imageAnimTimer >= _imageAnimEndFrame + 1) {
					++_imageAnimLoopCount;
					// A start frame past the end frame gives a span of zero or less, and
					// subtracting it would spin forever. The timer is pinned to the end instead,
					// and one loop is counted.
					if (imageAnimSpan <= 0) {
						_imageAnimTimer = _imageAnimEndFrame;
						break;
					}
					// The span is end minus start plus one, so the end frame is shown for a full
					// frame, and after wrapping the timer lands past the start by the overshoot.
					_imageAnimTimer -= imageAnimSpan;
				}
				// animation stops immediately when all animation countings are done 
				if (_imageAnimType == AnimationType.Once) {
					// This is compared with the component-wide _numOfLoops, not with the
					// numOfLoops of the playing animation. A value of zero or less ends a Once
					// animation on its first update.
					if (_imageAnimLoopCount >= _numOfLoops) {
						SetImageAtFrame(_imageAnimEndFrame);
						AutoStopImageAnimation();
						// Listeners hear a single end event, raised by whichever of the two
						// animations finishes last. If the transform animation is still running,
						// it reports the end.
						if (!_shouldUpdateTransformAnim) {
							foreach (AUAnimationsListener listener in listeners) {
								listener.OnAnimationEnded(this);
							}
						}
					} else {
						SetImageAtFrame(_imageAnimTimer);
					}
				} else if (_imageAnimType == AnimationType.Loop) {
					SetImageAtFrame(_imageAnimTimer);
				}
			}
			if (_shouldUpdateTransformAnim && currentTransformAnim != null) {
				// The transform timer wraps as soon as it passes the end frame, and counts loops
				// like the image timer above.
				_transformAnimTimer += frameRate * Time.deltaTime;
				float transformAnimSpan = _transformAnimEndFrame - _transformAnimStartFrame;
				while (_transformAnimTimer > _transformAnimEndFrame) {
					++_transformAnimLoopCount;
					if (transformAnimSpan <= 0) {
						_transformAnimTimer = _transformAnimEndFrame;
						break;
					}
					_transformAnimTimer -= transformAnimSpan;
				}
				if (_transformAnimType == AnimationType.Once) {
					if (_transformAnimLoopCount >= _numOfLoops) {
						Interpolation(_transformAnimEndFrame);
						AutoStopTransformAnimation();
						// Because the image block runs first in the same Update, an image
						// animation that stopped this frame has already cleared its flag, so the
						// event is raised here.
						if (!_shouldUpdateImageAnim) {
							foreach (AUAnimationsListener listener in listeners) {
								listener.OnAnimationEnded(this);
							}
						}
					} else {
						Interpolation(_transformAnimTimer);
					}
				} else if (_transformAnimType == AnimationType.Loop) {
					Interpolation(_transformAnimTimer);
				}
			}
		}
		/// <summary>
		/// The update flags are copied from the playing flags only after every Update has run, so
		/// an animation started during this frame first advances on the next frame. The first frame
		/// therefore plays from the exact start position rather than jumping ahead by one delta.
		/// </summary>
		private void LateUpdate() {	
			_shouldUpdateImageAnim = _isPlayingImageAnim;
			_shouldUpdateTransformAnim = _isPlayingTransformAnim;
		}
		private void SetImageAtFrame(float frameIndex) {
			int atlasIndex = currentImageAnim.GetAtlasIndexAt((int)frameIndex);
			// If the atlas index is bad, including the -1 returned for an out-of-range frame, the
			// image animation stops and its timer resets. A transform animation on the same layer
			// keeps running.
			if (sprite.SetImageAtAtlasIndex(atlasIndex) == false) {
				Debug.LogError("Image animation stopped because data was corrupted. Please refresh animation data.");
				_isPlayingImageAnim = false;
				_previousImageAnimIndex = _curImageAnimIndex;
				_curImageAnimIndex = -1;
				_imageAnimTimer = 0;
			}
		}
		private void Interpolation(float frameIndex) {
			float x, y, rotation, scaleX, scaleY;
			int floorFrameIndex = Mathf.FloorToInt (frameIndex);
			int ceilFrameIndex = Mathf.CeilToInt (frameIndex);
			// When the ceiling frame would be one past the last frame, as it is for fractional
			// timers on the final frame, the floor frame is used unchanged instead of reading
			// beyond the list.
			if (!currentTransformAnim.interpolationEnabled || ceilFrameIndex == currentTransformAnim.frameCount) {
				AUTransformAnim.AUTransformFrame frame 
					= currentTransformAnim.GetTransformFrameAt (floorFrameIndex);
				x = frame.x;
				y = frame.y;
				rotation = frame.rotation;
				scaleX = frame.scaleX;
				scaleY = frame.scaleY;
			} else {
				// alpha is the fractional part of the timer. At a timer of 3.25 the values are
				// frame 3 at 75 percent and frame 4 at 25 percent. Rotation is blended linearly,
				// so a step from 350 to 10 sweeps through 180.
				float alpha = frameIndex - floorFrameIndex;
				AUTransformAnim.AUTransformFrame frame1 
					= currentTransformAnim.GetTransformFrameAt (floorFrameIndex);
				AUTransformAnim.AUTransformFrame frame2
					= currentTransformAnim.GetTransformFrameAt (ceilFrameIndex);
				x = frame1.x * (1-alpha) + frame2.x * alpha;
				y = frame1.y * (1-alpha) + frame2.y * alpha;
				rotation = frame1.rotation * (1-alpha) + frame2.rotation * alpha;
				scaleX = frame1.scaleX * (1-alpha) + frame2.scaleX * alpha;
				scaleY = frame1.scaleY * (1-alpha) + frame2.scaleY * alpha;
			}
			// The rotation is negated before it is applied to the layer.
			layer.rotation = -rotation;
			layer.scale = new Vector2(scaleX, scaleY);
			SetPosUsingPhotoshopCoord (new Vector2(x, y));
		}
		// This is not same as AUSprite's SetPosUsingFrameMakerCoord()
		// This is needed for anim because other methods have some bugs around anchor
		private void SetPosUsingPhotoshopCoord(Vector2 pos) {
			// The position is set with a TopLeft anchor, and the previous anchor is then put back.
			// The stored frame coordinates therefore place the layer's top-left corner no matter
			// which anchor the layer normally uses.
			AULayer.Anchor oldAnchor = layer.anchor;
			layer.anchor = AULayer.Anchor.TopLeft;
			// The y-axis is flipped against the parent height. With a parent 768 high, a stored y
			// of 100 becomes a position y of 668.
			layer.position = new Vector2(pos.x, layer.parent.size.y - pos.y);
			layer.anchor = oldAnchor;
		}
		private void AutoStopImageAnimation() {
			_isPlayingImageAnim = false;

			_previousImageAnimIndex = _curImageAnimIndex;
			_curImageAnimIndex = -1;
			_imageAnimTimer = 0;
			// The update flag is cleared here and not left for LateUpdate, so the transform block
			// later in the same Update sees that the image animation has already ended.
			_shouldUpdateImageAnim = _isPlayingImageAnim;
		}
		private void AutoStopTransformAnimation() {
			_isPlayingTransformAnim = false;
			
			_previousTransformAnimIndex = _curTransformAnimIndex;
			_curTransformAnimIndex = -1;
			_transformAnimTimer = 0;
			_shouldUpdateTransformAnim = _isPlayingTransformAnim;
		}
		#endregion
	}
}
