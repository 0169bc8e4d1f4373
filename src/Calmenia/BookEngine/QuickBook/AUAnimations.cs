/*
 * Plays two independent animation tracks on one object: frame-by-frame image animations shown
 * through the sibling AUSprite, and keyframed transform animations applied to the sibling AULayer.
 * Each track keeps its own index, timer, end frame, loop counter and flags. PlayImageAnimAt and
 * PlayTransformAnimAt validate their arguments and arm a track. LateUpdate copies the playing
 * flags into the should-update flags, and the next Update advances each armed timer by frameRate
 * times deltaTime, wraps it, counts loops and applies the frame. A Once track stops itself after
 * _numOfLoops loops, and OnAnimationEnded is sent to listeners only when the other track is not
 * updating.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
    /// <summary>
    /// The required AULayer and AUSprite are the components that the lazy layer and sprite
    /// properties fetch; every frame this class applies is written into one of them.
    /// </summary>
    [AddComponentMenu("Calmenia/AU Animations")]
    [RequireComponent(typeof(AULayer))]
    [RequireComponent(typeof(AUSprite))]
    public class AUAnimations : AUListenableMonoBehaviour<AUAnimationsListener>
    {
        /// <summary>
        /// Once ends a track after the component's _numOfLoops passes through its end frame. Loop
        /// never ends by itself; only a Stop call or bad sprite data ends it.
        /// </summary>
        public enum AnimationType
        {
            Once, // only play an animation once
            Loop, // play an animation forever
        }

        /// <summary>
        /// Holds what both animation kinds share. Update reads the component's _numOfLoops, not
        /// this numOfLoops; this value is copied into the component only by the default-index
        /// setters outside play mode.
        /// </summary>
        [System.Serializable]
        public class AUFrameAnim
        {
            [SerializeField]
            private string _animName = string.Empty;

            [SerializeField]
            private int _numOfLoops = 1;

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

            /// <summary>
            /// The base has no frames: it returns 0 and ignores writes. The subclasses override
            /// only the getter, so setting frameCount on them also does nothing.
            /// </summary>
            public virtual int frameCount
            {
                get { return 0; }
                set {}
            }
        }

        /// <summary>
        /// Each frame is an atlas index that SetImageAtFrame passes to
        /// AUSprite.SetImageAtAtlasIndex.
        /// </summary>
        [System.Serializable]
        public class AUImageAnim : AUFrameAnim
        {
            [SerializeField]
            private List<int> _imageAtlasIndexes = new List<int>();

            public override int frameCount
            {
                get { return _imageAtlasIndexes.Count; }
            }

            /// <summary>
            /// An index outside 0..frameCount-1 logs an error and yields -1. SetImageAtFrame hands
            /// that -1 straight to the sprite.
            /// </summary>
            public int GetAtlasIndexAt(int frameIndex)
            {
                if ((frameIndex < 0) || (frameIndex >= frameCount))
                {
                    Debug.LogError("Try to get an image name with an out-of-range index.");
                    return -1;
                }

                return _imageAtlasIndexes[frameIndex];
            }
        }

        [System.Serializable]
        public class AUTransformAnim : AUFrameAnim
        {
            /// <summary>
            /// One keyframe with position, rotation and scale. The fields are set only by the
            /// constructor or by serialization, because the properties have no setters.
            /// </summary>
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

                public AUTransformFrame(float x, float y, float rotation, float scaleX, float scaleY)
                {
                    _x = x;
                    _y = y;
                    _rotation = rotation;
                    _scaleX = scaleX;
                    _scaleY = scaleY;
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

            /// <summary>
            /// When false, Interpolation shows the frame at the floor of the timer; when true, it
            /// blends that frame with the next one by the timer's fraction.
            /// </summary>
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

            /// <summary>
            /// Returns null and logs an error for an out-of-range index, so callers must pass
            /// 0..frameCount-1.
            /// </summary>
            public AUTransformFrame GetTransformFrameAt(int frameIndex)
            {
                if ((frameIndex < 0) || (frameIndex >= frameCount))
                {
                    Debug.LogError("Try to get a transform frame with an out-of-range index.");
                    return null;
                }

                return _transformFrames[frameIndex];
            }
        }

        /// <summary>
        /// Frames advanced per second. For example, 24 with a 0.05 s deltaTime moves a timer by 1.2
        /// frames.
        /// </summary>
        [SerializeField]
        private float _frameRate = 24.0f;

        [SerializeField]
        private bool _playDefaultAtBegin = true;

        /// <summary>
        /// Loop target for Once playback, shared by both tracks. Zero or less makes a Once track
        /// stop on its first Update.
        /// </summary>
        [SerializeField]
        private int _numOfLoops = 1;

        [SerializeField]
        private List<AUImageAnim> _imageAnims = new List<AUImageAnim>();

        [SerializeField]
        private List<AUTransformAnim> _transformAnims = new List<AUTransformAnim>();

        /// <summary>
        /// Index into the matching list, or -1 for no default. The setters keep the value within
        /// -1..Count-1.
        /// </summary>
        [SerializeField]
        private int _defaultImageAnimIndex = -1;

        [SerializeField]
        private int _defaultTransformAnimIndex = -1;

        /// <summary>
        /// -1 while the track is idle. Stop, AutoStop and a failed sprite update set it back to -1.
        /// </summary>
        private int _curImageAnimIndex = -1;

        private int _curTransformAnimIndex = -1;

        /// <summary>
        /// Index of the last stopped animation. The Play methods compare against it to decide
        /// whether to resume the old timer or restart at 0.
        /// </summary>
        private int _previousImageAnimIndex = -1;

        private int _previousTransformAnimIndex = -1;

        private AnimationType _imageAnimType = AnimationType.Once;

        private AnimationType _transformAnimType = AnimationType.Once;

        /// <summary>
        /// Fractional frame position within 0..frameCount; the integer part is the frame shown. For
        /// example, 3.7 shows frame 3.
        /// </summary>
        private float _imageAnimTimer = 0.0f;

        private float _transformAnimTimer = 0.0f;

        /// <summary>
        /// Inclusive index of the frame where a Once pass counts as finished and where playback
        /// halts.
        /// </summary>
        private int _imageAnimEndFrame = 0;

        private int _transformAnimEndFrame = 0;

        /// <summary>
        /// Number of times the timer reached or passed the end frame since the last Play call.
        /// </summary>
        private int _imageAnimLoopCount = 0;

        private int _transformAnimLoopCount = 0;

        /// <summary>
        /// Set by the Play methods and cleared by the stop paths; it is the state that public
        /// callers see.
        /// </summary>
        private bool _isPlayingImageAnim = false;

        private bool _isPlayingTransformAnim = false;

        /// <summary>
        /// Copy of the playing flag taken in LateUpdate and cleared by AutoStop; Update advances a
        /// track only while this is set.
        /// </summary>
        private bool _shouldUpdateImageAnim = false;

        private bool _shouldUpdateTransformAnim = false;

        /// <summary>
        /// Cached by the lazy layer and sprite properties.
        /// </summary>
        private AULayer _layer = null;

        private AUSprite _sprite = null;

        public float frameRate
        {
            get { return _frameRate; }
            set { _frameRate = value; }
        }

        public bool playDefaultAtBegin
        {
            get { return _playDefaultAtBegin; }
            set { _playDefaultAtBegin = value; }
        }

        public int numOfLoops
        {
            get { return _numOfLoops; }
            set { _numOfLoops = value; }
        }

        public int imageAnimCount
        {
            get { return _imageAnims.Count; }
        }

        public int transformAnimCount
        {
            get { return _transformAnims.Count; }
        }

        /// <summary>
        /// Accepts -1..Count-1 and otherwise logs and keeps the old value. In edit mode it also
        /// copies the chosen animation's numOfLoops into _numOfLoops, which both default setters
        /// share, so the last one set decides.
        /// </summary>
        public int defaultImageAnimIndex
        {
            get { return _defaultImageAnimIndex; }
            set
            {
                if ((value < -1) || (value >= _imageAnims.Count))
                {
                    Debug.LogError("Set default animation with an out-of-range index");
                    return;
                }

                _defaultImageAnimIndex = value;

                // Set number of loops from selected anim index to the inspector.
                if (!Application.isPlaying && (value != -1))
                {
                    _numOfLoops = _imageAnims[_defaultImageAnimIndex].numOfLoops;
                }
            }
        }

        public int defaultTransformAnimIndex
        {
            get { return _defaultTransformAnimIndex; }
            set
            {
                if ((value < -1) || (value >= _transformAnims.Count))
                {
                    Debug.LogError("Set default animation with an out-of-range index");
                    return;
                }

                _defaultTransformAnimIndex = value;

                // Set number of loops from selected anim index to the inspector.
                if (!Application.isPlaying && (value != -1))
                {
                    _numOfLoops = _transformAnims[_defaultTransformAnimIndex].numOfLoops;
                }
            }
        }

        /// <summary>
        /// Null when no animation has been stopped yet. The index is not checked against the list,
        /// so removing animations after a stop could make it invalid.
        /// </summary>
        public AUImageAnim previousImageAnim
        {
            get
            {
                if (_previousImageAnimIndex != -1)
                {
                    return _imageAnims[_previousImageAnimIndex];
                }

                return null;
            }
        }

        public AUImageAnim currentImageAnim
        {
            get
            {
                if (_curImageAnimIndex != -1)
                {
                    return _imageAnims[_curImageAnimIndex];
                }

                return null;
            }
        }

        public AUTransformAnim previousTransformAnim
        {
            get
            {
                if (_previousTransformAnimIndex != -1)
                {
                    return _transformAnims[_previousTransformAnimIndex];
                }

                return null;
            }
        }

        public AUTransformAnim currentTransformAnim
        {
            get
            {
                if (_curTransformAnimIndex != -1)
                {
                    return _transformAnims[_curTransformAnimIndex];
                }

                return null;
            }
        }

        /// <summary>
        /// The timer truncated toward zero, or -1 when the track is not playing.
        /// </summary>
        public int currentImageAnimFrameIndex
        {
            get
            {
                if (_isPlayingImageAnim)
                {
                    return (int)_imageAnimTimer;
                }

                return -1;
            }
        }

        public int currentTransformAnimFrameIndex
        {
            get
            {
                if (_isPlayingTransformAnim)
                {
                    return (int)_transformAnimTimer;
                }

                return -1;
            }
        }

        public bool isPlayingAnim
        {
            get
            {
                return _isPlayingImageAnim || _isPlayingTransformAnim;
            }
        }

        public bool isPlayingImageAnim
        {
            get
            {
                return _isPlayingImageAnim;
            }
        }

        public bool isPlayingTransformAnim
        {
            get
            {
                return _isPlayingTransformAnim;
            }
        }

        /// <summary>
        /// The Unity bool test also treats a destroyed component as missing, so it is fetched again
        /// with GetComponent.
        /// </summary>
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

        /// <summary>
        /// Both tracks get the same type and the same start and end frames. A frame that is out of
        /// range for one animation only makes that track log an error and stay unchanged, while the
        /// other track still starts.
        /// </summary>
        public void PlayDefault(AnimationType type = AnimationType.Once, int startFrame = -1, int endFrame = -1)
        {
            if ((_defaultImageAnimIndex == -1) && (_defaultTransformAnimIndex == -1))
            {
                Debug.LogWarning("There is no default animation to play on " + name);
                return;
            }

            if (_defaultImageAnimIndex != -1)
            {
                PlayImageAnimAt(_defaultImageAnimIndex, type, startFrame, endFrame);
            }

            if (_defaultTransformAnimIndex != -1)
            {
                PlayTransformAnimAt(_defaultTransformAnimIndex, type, startFrame, endFrame);
            }
        }

        /// <summary>
        /// Image animations are searched first, so a name found in both lists plays only the image
        /// animation. Within each list the first match wins.
        /// </summary>
        public void PlayAnimByName(string animName, AnimationType type = AnimationType.Once, int startFrame = -1, int endFrame = -1)
        {
            int imageAnimIndex = GetImageAnimIndexByName(animName);

            if (imageAnimIndex != -1)
            {
                PlayImageAnimAt(imageAnimIndex, type, startFrame, endFrame);
                return;
            }

            int transformAnimIndex = GetTransformAnimIndexByName(animName);

            if (transformAnimIndex != -1)
            {
                PlayTransformAnimAt(transformAnimIndex, type, startFrame, endFrame);
                return;
            }

            Debug.LogError("There is no animation named " + animName + " on " + name);
        }

        /// <summary>
        /// An argument of -1 means the default: keep or reset the timer for startFrame, or use the
        /// last frame for endFrame. Nothing checks that startFrame is at most endFrame; a start
        /// past the end makes Update miss the first crossing.
        /// </summary>
        public void PlayImageAnimAt(int animIndex, AnimationType type = AnimationType.Once, int startFrame = -1, int endFrame = -1)
        {
            if ((animIndex < 0) || (animIndex >= _imageAnims.Count))
            {
                Debug.LogError("Try to play an animation with an out-of-range index");
                return;
            }

            if (_imageAnims[animIndex].frameCount == 0)
            {
                Debug.LogError("Image animation " + _imageAnims[animIndex].animName + " has no frame");
                return;
            }

            if ((startFrame < -1) || (startFrame >= _imageAnims[animIndex].frameCount))
            {
                Debug.LogError("Try to play an animation with an out-of-range start frame");
                return;
            }

            if ((endFrame < -1) || (endFrame >= _imageAnims[animIndex].frameCount))
            {
                Debug.LogError("Try to play an animation with an out-of-range end frame");
                return;
            }

            if (startFrame != -1)
            {
                // Start this image animation at the specific frame
                _imageAnimTimer = startFrame;
            }
            else
            {
                // Start this image animation at the beginning only when select anim index is different from previous one
                if ((animIndex != _previousImageAnimIndex) || ((_curImageAnimIndex != -1) && (_curImageAnimIndex != animIndex)))
                {
                    // Reached when the animation differs from the last stopped one, or when
                    // another animation is running. For example, after playing 2 and calling
                    // StopImageAnim, previous is 2 and current is -1, so playing 2 again resumes
                    // from the stopped timer. AutoStop zeroes the timer instead.
                    _imageAnimTimer = 0;
                }
            }

            if (endFrame == -1)
            {
                // End this image animation at the end
                _imageAnimEndFrame = _imageAnims[animIndex].frameCount - 1;
            }
            else
            {
                // End this image animation at the specific frame
                _imageAnimEndFrame = endFrame;
            }

            // Restarting resets the loop count. The track starts advancing only after the next
            // LateUpdate copies _isPlayingImageAnim.
            _curImageAnimIndex = animIndex;
            _imageAnimType = type;
            _imageAnimLoopCount = 0;
            _isPlayingImageAnim = true;
        }

        /// <summary>
        /// Same rules as PlayImageAnimAt, applied to the transform track's own fields.
        /// </summary>
        public void PlayTransformAnimAt(int animIndex, AnimationType type = AnimationType.Once, int startFrame = -1, int endFrame = -1)
        {
            if ((animIndex < 0) || (animIndex >= _transformAnims.Count))
            {
                Debug.LogError("Try to play an animation with an out-of-range index");
                return;
            }

            if (_transformAnims[animIndex].frameCount == 0)
            {
                Debug.LogError("Transform animation " + _transformAnims[animIndex].animName + " has no frame");
                return;
            }

            if ((startFrame < -1) || (startFrame >= _transformAnims[animIndex].frameCount))
            {
                Debug.LogError("Try to play an animation with an out-of-range start frame");
                return;
            }

            if ((endFrame < -1) || (endFrame >= _transformAnims[animIndex].frameCount))
            {
                Debug.LogError("Try to play an animation with an out-of-range end frame");
                return;
            }

            if (startFrame != -1)
            {
                // Start this transform animation at the specific frame
                _transformAnimTimer = startFrame;
            }
            else
            {
                // Start this transform animation at the beginning only when select anim index is different from previous one
                if ((animIndex != _previousTransformAnimIndex) || ((_curTransformAnimIndex != -1) && (_curTransformAnimIndex != animIndex)))
                {
                    _transformAnimTimer = 0;
                }
            }

            if (endFrame == -1)
            {
                // End this transform animation at the end
                _transformAnimEndFrame = _transformAnims[animIndex].frameCount - 1;
            }
            else
            {
                // End this transform animation at the specific frame
                _transformAnimEndFrame = endFrame;
            }

            _curTransformAnimIndex = animIndex;
            _transformAnimType = type;
            _transformAnimLoopCount = 0;
            _isPlayingTransformAnim = true;
        }

        public void StopAllAnims()
        {
            StopImageAnim();
            StopTransformAnim();
        }

        /// <summary>
        /// Unlike AutoStopImageAnimation, this keeps the timer and does not clear
        /// _shouldUpdateImageAnim. Update drops that flag because the current index is -1, and a
        /// later Play of the same animation without startFrame resumes from here.
        /// </summary>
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

        public AUImageAnim GetImageAnimAt(int animIndex)
        {
            if ((animIndex < 0) || (animIndex >= _imageAnims.Count))
            {
                Debug.LogError("Try to get an animation with an out-of-range index");
                return null;
            }

            return _imageAnims[animIndex];
        }

        public AUTransformAnim GetTransformAnimAt(int animIndex)
        {
            if ((animIndex < 0) || (animIndex >= _transformAnims.Count))
            {
                Debug.LogError("Try to get an animation with an out-of-range index");
                return null;
            }

            return _transformAnims[animIndex];
        }

        /// <summary>
        /// Linear search with ordinal string equality. Returns -1 when nothing matches, including
        /// for a null name when no entry is null.
        /// </summary>
        private int GetImageAnimIndexByName(string animName)
        {
            for (int i = 0; i < _imageAnims.Count; i++)
            {
                if (_imageAnims[i].animName == animName)
                {
                    return i;
                }
            }

            return -1;
        }

        private int GetTransformAnimIndexByName(string animName)
        {
            for (int i = 0; i < _transformAnims.Count; i++)
            {
                if (_transformAnims[i].animName == animName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Defaults start in Loop mode. The pre-check skips the warning that PlayDefault would log
        /// when neither default is set.
        /// </summary>
        private void Start()
		{
			if (playDefaultAtBegin)
			{
				// If there is a default animation, start playing this default animation with the looping type.
				if ((_defaultImageAnimIndex != -1) || (_defaultTransformAnimIndex != -1))
				{
					PlayDefault(AnimationType.Loop);
				}
			}
		}

		/// <summary>
		/// Dropping the flags for idle tracks matters because a Stop between LateUpdate and Update
		/// leaves the flag set while currentImageAnim or currentTransformAnim would return null
		/// below.
		/// </summary>
		private void Update()
        {
            if (_curImageAnimIndex == -1)
                _shouldUpdateImageAnim = false;

            if (_curTransformAnimIndex == -1)
                _shouldUpdateTransformAnim = false;

            if (_shouldUpdateImageAnim)
            {
                // Records whether the end frame was still ahead before this step, so a step that
                // crosses it counts one loop. For example, with 10 frames, end frame 9 and timer
                // 8.5, a 1.2 step reaches 9.7, the count becomes 1, and no wrap happens.
                bool timerIsNotOver = _imageAnimTimer < _imageAnimEndFrame;
                _imageAnimTimer += frameRate * Time.deltaTime;

                if (timerIsNotOver && _imageAnimTimer >= _imageAnimEndFrame)
                {
                    _imageAnimLoopCount++;
                }

                // Wraps by whole frame counts. Each wrap that still lands at or past the end frame
                // counts again. For example, with 10 frames and end frame 4, timer 8 plus a 7 step
                // gives 15 (count 1), which wraps to 5 (count 2).
                while (_imageAnimTimer >= currentImageAnim.frameCount)
                {
                    _imageAnimTimer -= currentImageAnim.frameCount;

                    if (_imageAnimTimer >= _imageAnimEndFrame)
                    {
                        _imageAnimLoopCount++;
                    }
                }

                // Once stops after the target and shows the end frame exactly. Listeners hear
                // about it only when the transform track isn't updating; if both tracks run, the
                // event comes from whichever finishes second, because AutoStop clears its own flag
                // immediately.
                if (_imageAnimType == AnimationType.Once)
                {
                    if (_imageAnimLoopCount >= _numOfLoops)
                    {
                        SetImageAtFrame(_imageAnimEndFrame);
                        AutoStopImageAnimation();

                        if (!_shouldUpdateTransformAnim)
                        {
                            foreach (AUAnimationsListener listener in listeners)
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
                else if (_imageAnimType == AnimationType.Loop)
                {
                    SetImageAtFrame(_imageAnimTimer);
                }
            }

            // Mirrors the image track. It runs second, so when both tracks end in the same Update,
            // the image track has already cleared its flag and this branch sends the single end
            // event.
            if (_shouldUpdateTransformAnim)
            {
                bool timerIsNotOver = _transformAnimTimer < _transformAnimEndFrame;
                _transformAnimTimer += frameRate * Time.deltaTime;

                if (timerIsNotOver && _transformAnimTimer >= _transformAnimEndFrame)
                {
                    _transformAnimLoopCount++;
                }

                while (_transformAnimTimer >= currentTransformAnim.frameCount)
                {
                    _transformAnimTimer -= currentTransformAnim.frameCount;

                    if (_transformAnimTimer >= _transformAnimEndFrame)
                    {
                        _transformAnimLoopCount++;
                    }
                }

                if (_transformAnimType == AnimationType.Once)
                {
                    if (_transformAnimLoopCount >= _numOfLoops)
                    {
                        // Applies the exact end keyframe, because the timer may have overshot it.
                        Interpolation(_transformAnimEndFrame);
                        AutoStopTransformAnimation();

                        if (!_shouldUpdateImageAnim)
                        {
                            foreach (AUAnimationsListener listener in listeners)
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
                else if (_transformAnimType == AnimationType.Loop)
                {
                    Interpolation(_transformAnimTimer);
                }
            }
        }
        
		private void LateUpdate()
		{
			// The flags are copied here, and in the auto-stop methods; Update drops the flag of a
			// stopped track. A Stop call made during Update lets the rest of that Update finish
			// first.
			_shouldUpdateImageAnim = _isPlayingImageAnim;
			_shouldUpdateTransformAnim = _isPlayingTransformAnim;
		}

		/// <summary>
		/// Truncates the timer to a frame index. If the sprite rejects the atlas index, the track
		/// stops like AutoStop but leaves the should-update flag for Update to drop and notifies no
		/// listener.
		/// </summary>
		private void SetImageAtFrame(float frameIndex)
		{
			int atlasIndex = currentImageAnim.GetAtlasIndexAt((int)frameIndex);

			if (!sprite.SetImageAtAtlasIndex(atlasIndex))
			{
				Debug.LogError("Image animation stopped because data was corrupted. Please refresh animation data.");
				
				// Stop the animation when the assigned image name does not exist. 
				_isPlayingImageAnim = false;

				_previousImageAnimIndex = _curImageAnimIndex;
				_curImageAnimIndex = -1;
				
				_imageAnimTimer = 0;
			}
		}

        /// <summary>
        /// Uses the floor frame alone when interpolation is off, or when the ceiling equals
        /// frameCount (with 5 frames and timer 4.3, the ceiling is 5), so the last frame never
        /// blends into frame 0. Otherwise it blends linearly: a timer of 2.25 gives 0.75 of frame 2
        /// plus 0.25 of frame 3. A whole-number timer gives fraction 0, which is that frame alone.
        /// </summary>
        private void Interpolation(float frameIndex)
        {
			float x, y, rotation, scaleX, scaleY;

            int floorFrameIndex = Mathf.FloorToInt(frameIndex);
            int ceilFrameIndex = Mathf.CeilToInt(frameIndex);

            if (!currentTransformAnim.interpolationEnabled || (ceilFrameIndex == (currentTransformAnim.frameCount)))
            {
                AUTransformAnim.AUTransformFrame currentTransformFrame = currentTransformAnim.GetTransformFrameAt(floorFrameIndex);
                
                x = currentTransformFrame.x;
                y = currentTransformFrame.y;
                rotation = currentTransformFrame.rotation;
                scaleX = currentTransformFrame.scaleX;
                scaleY = currentTransformFrame.scaleY;
            }
            else
            {
                // Find a fraction of current frame index.
                float fraction = frameIndex - floorFrameIndex;

                AUTransformAnim.AUTransformFrame currentTransformFrame = currentTransformAnim.GetTransformFrameAt(floorFrameIndex);
                AUTransformAnim.AUTransformFrame nextTransformFrame = currentTransformAnim.GetTransformFrameAt(ceilFrameIndex);

                // Interpolate.
                x        = currentTransformFrame.x        * (1 - fraction) + nextTransformFrame.x        * fraction;
                y        = currentTransformFrame.y        * (1 - fraction) + nextTransformFrame.y        * fraction;
                rotation = currentTransformFrame.rotation * (1 - fraction) + nextTransformFrame.rotation * fraction;
                scaleX   = currentTransformFrame.scaleX   * (1 - fraction) + nextTransformFrame.scaleX   * fraction;
                scaleY   = currentTransformFrame.scaleY   * (1 - fraction) + nextTransformFrame.scaleY   * fraction;
            }

			// All transformations will be negated. It is because _layer.rotation and _layer.scale use Unity coordinate system.
        	layer.rotation = -rotation;
			layer.scale = new Vector2(scaleX, scaleY);

			// x and y is the position value of Photoshop coordinate. It is necessary to transform it to Unity coordinate.
			SetPosUsingPhotoshopCoord(new Vector2(x, y));
        }

        /// <summary>
        /// Flips y by the parent's height, so with a parent 768 high, y = 100 becomes 668. The
        /// position is written while the anchor is TopLeft, and the previous anchor value is
        /// assigned back afterwards.
        /// </summary>
        private void SetPosUsingPhotoshopCoord(Vector2 pos)
        {
            // Preserve origin anchor of original sprite
            AULayer.Anchor temp = layer.anchor;

            layer.anchor = AULayer.Anchor.TopLeft;
            layer.position = new Vector2(pos.x, layer.parent.size.y - pos.y);

            // Reapply original anchor value
            layer.anchor = temp;
        }

        /// <summary>
        /// Unlike StopImageAnim, this zeroes the timer and clears the should-update flag at once.
        /// The transform branch later in the same Update then sees the image track as finished when
        /// deciding whether to notify listeners.
        /// </summary>
        private void AutoStopImageAnimation()
        {
            _isPlayingImageAnim = false;

            _previousImageAnimIndex = _curImageAnimIndex;
            _curImageAnimIndex = -1;

            _imageAnimTimer = 0;
            _shouldUpdateImageAnim = _isPlayingImageAnim;
        }

        /// <summary>
        /// Transform counterpart of AutoStopImageAnimation. Clearing the flag here lets the end
        /// checks in Update treat this track as done within the same frame.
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
