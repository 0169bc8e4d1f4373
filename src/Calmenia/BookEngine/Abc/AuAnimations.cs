/*
 * Plays frame animations on a layer and its sprite: image animations step through sprite atlas
 * indexes, and transform animations set position, rotation and scale. Each kind has its own
 * serialized list and its own independent playback state. Play calls only validate their arguments
 * and set a timer, end frame, loop count and playing flag. LateUpdate copies the playing flags
 * into the flags that gate Update, so an animation started from rest is first advanced in the
 * Update after that LateUpdate. Update advances each timer by frameRate times elapsed seconds,
 * counts passes over the end frame, and shows the frame through SetImageAtFrame or Interpolation;
 * stop calls keep the timer so a later play can resume.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/* AUAnimations component can be used to combine image animation and transform animation on a game object.
 * 
 * There are two types of animation can be played.
 * ImageAnim show different images on a game object per frame.
 * TransformAnim move a game object to specific position, or rotate/scale a game object.
 * 
 * Each ImageAnim or TransformAnim has a total frame count.
 * Animation with greater frame count takes longer to complete.
 * 
 * A predefined AUAnimation has several image animations and several transform animations included.
 * AUAnimations component has a default animation mechenism.
 * Set DefaultImageAnimIndex and DefaultTransformAnimIndex properly, and default animation can continue playing from any state.
 * 
 * For other animations, you only can interrupt playing animation by playing another animation.
 * For example, calling PlayTransformAnimAt(2) will stop playing pervious transform animation, 
 * and start to play animation number 2.
 */
namespace Calmenia.BookEngine.Abc
{
    [AddComponentMenu("Calmenia/AU Animations")]
    [RequireComponent(typeof(AULayer))]
    [RequireComponent(typeof(AUSprite))]
    public class AUAnimations : MonoBehaviour
    {
        /// <summary>
        /// Once stops after the component-wide _numOfLoops passes over the end frame and leaves the
        /// end frame shown; Loop keeps wrapping and never stops by itself.
        /// </summary>
        public enum AnimationType
        {
            Once,
            Loop,
        }

        [Serializable]
        public class AUFrameAnim
        {
            #region Variables

            [SerializeField]
            private string _animName = string.Empty;	// Name of this animation

            /// <summary>
            /// Per-animation count; Update reads only the component-wide _numOfLoops, which the
            /// default-index setters copy from here outside play mode.
            /// </summary>
            [SerializeField]
            private int _numOfLoops = 1;	// Number of loops needed to stop this animation
            #endregion

            #region Public Property
            public string animName { get { return _animName; } set { _animName = value; } }
            public int numOfLoops { get { return _numOfLoops; } set { _numOfLoops = value; } }
            /// <summary>
            /// The base returns zero and ignores writes; subclasses report the length of their
            /// frame list.
            /// </summary>
            public virtual int frameCount { get { return 0; } set { } }
            #endregion
        }

        [Serializable]
        public class AUImageAnim : AUFrameAnim
        {
            #region Variables

            [SerializeField]
            private List<int> _imageAtlasIndexes = new List<int>();	// List of atlas indexes in this animation. The size is frame count.
            #endregion

            #region Public Property
            public override int frameCount { get { return _imageAtlasIndexes.Count; } }
            #endregion

            #region Public Functions
            /// <summary>
            /// An out-of-range frame logs an error and yields -1 instead of throwing.
            /// </summary>
            public int GetAtlasIndexAt(int frameIndex)
            {
                if (frameIndex < 0 || frameIndex >= frameCount)
                {
                    Debug.LogError("Try to get an image name with an out-of-range index.");
                    return -1;
                }

                return _imageAtlasIndexes[frameIndex];
            }
            #endregion
        }


        [Serializable]
        public class AUTransformAnim : AUFrameAnim
        {
            /// <summary>
            /// One key frame. y is measured down from the top of the parent layer and rotation is
            /// negated when applied, both in Interpolation and SetPosUsingPhotoshopCoord.
            /// </summary>
            [Serializable]
            public class AUTransformFrame
            {
                #region Variables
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

                #region Constructor
                public AUTransformFrame(float x, float y, float rotation, float scaleX, float scaleY)
                {
                    this._x = x;
                    this._y = y;
                    this._rotation = rotation;
                    this._scaleX = scaleX;
                    this._scaleY = scaleY;
                }
                #endregion

                #region Public Property
                public float x { get { return _x; } }
                public float y { get { return _y; } }
                public float rotation { get { return _rotation; } }
                public float scaleX { get { return _scaleX; } }
                public float scaleY { get { return _scaleY; } }
                #endregion
            }

            #region Variables
            /// <summary>
            /// When false, a fractional timer snaps down to the earlier frame instead of blending.
            /// </summary>
            [SerializeField]
            private bool _interpolationEnabled;	// If yes, will use linear interpolation to map the value of next frame to current frame rate	

            [SerializeField]
            private List<AUTransformFrame> _transformFrames = new List<AUTransformFrame>();	// List of transform frames in this animation.
            #endregion

            #region Public Property
            public override int frameCount { get { return _transformFrames.Count; } }

            public bool interpolationEnabled { get { return _interpolationEnabled; } set { _interpolationEnabled = value; } }
            #endregion

            #region Public Functions
            /// <summary>
            /// Out of range, this logs and returns null; Interpolation reads fields of the result
            /// directly, so it relies on in-range indexes.
            /// </summary>
            public AUTransformFrame GetTransformFrameAt(int frameIndex)
            {
                if (frameIndex < 0 || frameIndex >= frameCount)
                {
                    Debug.LogError("Try to get a transform frame with an out-of-range index.");
                    return null;
                }

                return _transformFrames[frameIndex];
            }
            #endregion
        }

        #region Variables

        /// <summary>
        /// Frames advanced per second; at 24, a 0.05 s frame moves the timer 1.2 frames.
        /// </summary>
        [SerializeField]
        private float _frameRate = 24;	// Animation frame rate. Default is 24.

        [SerializeField]
        private bool _playDefaultAtBegin = true;	// If Yes, PlayDefault when game starts.

        /// <summary>
        /// Compared with &gt;= against the loop count, so 0 or less makes a Once animation show its
        /// end frame and stop on its first Update.
        /// </summary>
        [SerializeField]
        private int _numOfLoops = 1;	// Set total number of image animation and transform animation to play before stop

        [SerializeField]
        private List<AUImageAnim> _imageAnims = new List<AUImageAnim>();	// List of image animation this component has

        [SerializeField]
        private List<AUTransformAnim> _transformAnims = new List<AUTransformAnim>();	// List of transform animation this component has

        /// <summary>
        /// -1 means no default. PlayDefault skips that kind, and SetAsFrame falls through to an
        /// index check that rejects it.
        /// </summary>
        [SerializeField]
        private int _defaultImageAnimIndex = -1;	// Index of the default image animation to play

        [SerializeField]
        private int _defaultTransformAnimIndex = -1;	// Index of the default transform animation to play

        private AnimationType _imageAnimType;	// Animation type of current image animation

        private AnimationType _transformAnimType;	// Animation type of current transform animation

        /// <summary>
        /// Fractional frame position; the integer part is the shown frame. Stop calls keep it for
        /// resuming, but automatic stops and image data failures reset it to 0.
        /// </summary>
        private float _imageAnimTimer;	// Animation timer of current or paused animation

        private float _transformAnimTimer;	// Animation timer of current or paused animation

        /// <summary>
        /// Inclusive; crossing it counts one loop. With -1 passed as the end frame, it is
        /// frameCount - 1.
        /// </summary>
        private int _imageAnimEndFrame;		// End frame of current image animation

        private int _transformAnimEndFrame;	// End frame of current transform animation

        private int _imageAnimLoopCount;	// Number of loop current image animation has finished

        private int _transformAnimLoopCount;	// Number of loop current transform animation has finished

        private int _curImageAnimIndex = -1;	// Index of current playing image animation

        private int _curTransformAnimIndex = -1;	// Index of current playing transform animation

        private bool _isPlayingImageAnim = false;	// If an image animation is playing

        private bool _isPlayingTransformAnim = false;	// If a transform animation is playing

        /// <summary>
        /// Written by every stop. A play with start frame -1 keeps the old timer only when it asks
        /// for this same index again.
        /// </summary>
        private int _previousImageAnimIndex = -1;	// Index of previous playing image animation, to be continued

        private int _previousTransformAnimIndex = -1;	// Index of previous playing transform animation, to be continued

        /// <summary>
        /// Gate for Update, refreshed from the playing flags in LateUpdate.
        /// </summary>
        private bool _shouldUpdateImageAnim;

        private bool _shouldUpdateTransformAnim;

        private AULayer _layer;

        private AUSprite _sprite;
        #endregion

        #region Public Property
        public float frameRate { get { return _frameRate; } set { _frameRate = value; } }

        public bool playDefaultAtBegin { get { return _playDefaultAtBegin; } set { _playDefaultAtBegin = value; } }

        public int numOfLoops { get { return _numOfLoops; } set { _numOfLoops = value; } }

        public int imageAnimCount { get { return _imageAnims.Count; } }

        public int transformAnimCount { get { return _transformAnims.Count; } }

        /// <summary>
        /// Accepts -1 to clear, or any list index. Outside play mode, a non-negative value also
        /// copies that animation's numOfLoops into the shared _numOfLoops, replacing whatever the
        /// transform setter copied.
        /// </summary>
        public int defaultImageAnimIndex
        {
            set
            {
                if (value >= -1 && value < _imageAnims.Count)
                {
                    _defaultImageAnimIndex = value;

                    // if not playing, use the new animation immediately
                    if (Application.isPlaying == false && value != -1)
                    {
                        _numOfLoops = _imageAnims[_defaultImageAnimIndex].numOfLoops;
                    }
                }
                else
                {
                    Debug.LogError("Set default animation with an out-of-range index");
                }
            }
            get
            {
                return _defaultImageAnimIndex;
            }
        }

        public int defaultTransformAnimIndex
        {
            set
            {
                if (value >= -1 && value < _transformAnims.Count)
                {
                    _defaultTransformAnimIndex = value;

                    // if not playing, use the new animation immediately
                    if (Application.isPlaying == false && value != -1)
                    {
                        _numOfLoops = _transformAnims[_defaultTransformAnimIndex].numOfLoops;
                    }
                }
                else
                {
                    Debug.LogError("Set default animation with an out-of-range index");
                }
            }
            get
            {
                return _defaultTransformAnimIndex;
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
        /// Truncates the timer, so 3.7 reports frame 3; -1 when not playing.
        /// </summary>
        public int currentImageAnimFrameIndex
        {
            get
            {
                if (_isPlayingImageAnim == true)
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
                if (_isPlayingTransformAnim == true)
                {
                    return (int)_transformAnimTimer;
                }

                return -1;
            }
        }

        public bool isPlayingAnim { get { return _isPlayingImageAnim || _isPlayingTransformAnim; } }

        public bool isPlayingImageAnim { get { return _isPlayingImageAnim; } }

        public bool isPlayingTransformAnim { get { return _isPlayingTransformAnim; } }

        private AULayer layer
        {
            get
            {
                if (_layer)
                {
                    return _layer;
                }

                return _layer = GetComponent<AULayer>();
            }
        }

        private AUSprite sprite
        {
            get
            {
                if (_sprite)
                {
                    return _sprite;
                }

                return _sprite = GetComponent<AUSprite>();
            }
        }

        #endregion


        #region Public Functions

        /// <summary>
        /// Plays the defaults once over each one's full frame range.
        /// </summary>
        public void PlayDefault()
        {
            PlayDefault(AnimationType.Once, -1, -1);
        }

        /// <summary>
        /// Both defaults get the same type and frame bounds, so the bounds must fit each one. A
        /// bound that is out of range for one kind only stops that kind from starting.
        /// </summary>
        public void PlayDefault(AnimationType type, int startFrame, int endFrame)
        {
            if (_defaultImageAnimIndex == -1 && _defaultTransformAnimIndex == -1)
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
        /// Image animations are searched first, so a transform animation with the same name as an
        /// image animation is never reached here.
        /// </summary>
        public void PlayAnimByName(string animName, AnimationType type, int startFrame, int endFrame)
        {
            int index = GetImageAnimIndexByName(animName);
            if (index != -1)
            {
                PlayImageAnimAt(index, type, startFrame, endFrame);
                return;
            }

            index = GetTransformAnimIndexByName(animName);
            if (index != -1)
            {
                PlayTransformAnimAt(index, type, startFrame, endFrame);
                return;
            }

            Debug.LogError("There is no animation named " + animName + " on " + name);
        }

        /// <summary>
        /// Each failed check logs and returns before any state changes, leaving a running animation
        /// untouched. A start frame of -1 means resume or start at 0; an end frame of -1 means the
        /// last frame.
        /// </summary>
        public void PlayImageAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame)
        {
            #region Error Check

            if (animIndex < 0 || animIndex >= _imageAnims.Count)
            {
                Debug.LogError("Try to play an animation with an out-of-range index");
                return;
            }
            if (_imageAnims[animIndex].frameCount == 0)
            {
                Debug.LogError("Image animation " + _imageAnims[animIndex].animName + " has no frame");
                return;
            }

            if (startFrame < -1 || startFrame >= _imageAnims[animIndex].frameCount)
            {
                Debug.LogError("Try to play an animation with an out-of-range start frame");
                return;
            }
            if (endFrame < -1 || endFrame >= _imageAnims[animIndex].frameCount)
            {
                Debug.LogError("Try to play an animation with an out-of-range end frame");
                return;
            }
            #endregion

            // Determine start frame
            if (startFrame != -1)
            {
                _imageAnimTimer = startFrame;
            }
            else if (animIndex != _previousImageAnimIndex || (_curImageAnimIndex != -1 && _curImageAnimIndex != animIndex))
            {
                // Restart at 0 when asking for an animation other than the last stopped one, or
                // when replacing a different one still playing. Otherwise the timer is kept:
                // stopping animation 2 at timer 4.6 and replaying 2 with start -1 resumes at 4.6.
                _imageAnimTimer = 0;
            }

            // Determine end frame
            if (endFrame == -1)
            {
                // e.g. a 12-frame animation ends at frame 11.
                _imageAnimEndFrame = _imageAnims[animIndex].frameCount - 1;
            }
            else
            {
                _imageAnimEndFrame = endFrame;
            }

            // Init variables
            _curImageAnimIndex = animIndex;
            _imageAnimType = type;
            // The loop count restarts on every play call, even when the timer is resumed.
            _imageAnimLoopCount = 0;

            // Start Play
            _isPlayingImageAnim = true;
        }

        public void PlayTransformAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame)
        {
            #region Error Check

            if (animIndex < 0 || animIndex >= _transformAnims.Count)
            {
                Debug.LogError("Try to play an animation with an out-of-range index");
                return;
            }
            if (_transformAnims[animIndex].frameCount == 0)
            {
                Debug.LogError("Transform animation " + _transformAnims[animIndex].animName + " has no frame");
                return;
            }

            if (startFrame < -1 || startFrame >= _transformAnims[animIndex].frameCount)
            {
                Debug.LogError("Try to play an animation with an out-of-range start frame");
                return;
            }
            if (endFrame < -1 || endFrame >= _transformAnims[animIndex].frameCount)
            {
                Debug.LogError("Try to play an animation with an out-of-range end frame");
                return;
            }
            #endregion

            // Determine start frame
            if (startFrame != -1)
            {
                _transformAnimTimer = startFrame;
            }
            else if (animIndex != _previousTransformAnimIndex || (_curTransformAnimIndex != -1 && _curTransformAnimIndex != animIndex))
            {
                // Same resume rule as for image animations.
                _transformAnimTimer = 0;
            }

            // Determine end frame
            if (endFrame == -1)
            {
                _transformAnimEndFrame = _transformAnims[animIndex].frameCount - 1;
            }
            else
            {
                _transformAnimEndFrame = endFrame;
            }

            // Init variables
            _curTransformAnimIndex = animIndex;
            _transformAnimType = type;
            _transformAnimLoopCount = 0;

            // Start Play
            _isPlayingTransformAnim = true;
        }

        public void PlayTransformAnimAt(int animIndex)
        {
            PlayTransformAnimAt(animIndex, AnimationType.Once, -1, -1);
        }

        public void StopAllAnims()
        {
            StopImageAnim();
            StopTransformAnim();
        }

        /// <summary>
        /// Keeps _imageAnimTimer so the paused position can be resumed. The sprite keeps the image
        /// it last received.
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

        /// <summary>
        /// Shows one frame index from both kinds without starting playback; -1 for either animation
        /// index means its default. A playing animation replaces this frame on its next Update.
        /// </summary>
        public void SetAsFrame(int frameIndex, int imageAnimIndex, int transformAnimIndex)
        {
            SetAsImageAnimFrame(frameIndex, imageAnimIndex);
            SetAsTransformAnimFrame(frameIndex, transformAnimIndex);
        }

        /// <summary>
        /// Set current animation states to show a specific frame of the default image anim and transform anim. 
        /// No image anim or transform anim will be played,
        /// </summary>
        public void SetAsFrame(int frameIndex)
        {
            SetAsFrame(frameIndex, -1, -1);
        }

        /// <summary>
        /// An unknown animation index returns silently. An out-of-range frame is caught only by
        /// GetAtlasIndexAt, which logs and passes -1 on to the sprite.
        /// </summary>
        public void SetAsImageAnimFrame(int frameIndex, int imageAnimIndex)
        {
            if (imageAnimIndex == -1)
            {
                imageAnimIndex = defaultImageAnimIndex;
            }

            if (imageAnimIndex < 0 || imageAnimIndex >= _imageAnims.Count)
            {
                return;
            }

            int atlasIndex = GetImageAnimAt(imageAnimIndex).GetAtlasIndexAt(frameIndex);
            if (!sprite.SetImageAtAtlasIndex(atlasIndex))
            {
                Debug.LogError("SetAsImageAnimFrame failed because data was corrupted. Please refresh animation data.");
            }
        }

        /// <summary>
        /// Unlike the image version, this also returns silently for an out-of-range frame index.
        /// </summary>
        public void SetAsTransformAnimFrame(int frameIndex, int transformAnimIndex)
        {
            if (transformAnimIndex == -1)
            {
                transformAnimIndex = defaultTransformAnimIndex;
            }

            if (transformAnimIndex < 0 || transformAnimIndex >= _transformAnims.Count
                || frameIndex < 0 || frameIndex >= _transformAnims[transformAnimIndex].frameCount)
            {
                return;
            }

            Interpolation(frameIndex, transformAnimIndex);
        }

        public AUImageAnim GetImageAnimAt(int animIndex)
        {
            if (animIndex < 0 || animIndex >= _imageAnims.Count)
            {
                Debug.LogError("Try to get an animation with an out-of-range index");
                return null;
            }
            return _imageAnims[animIndex];
        }

        public AUTransformAnim GetTransformAnimAt(int animIndex)
        {
            if (animIndex < 0 || animIndex >= _transformAnims.Count)
            {
                Debug.LogError("Try to get an animation with an out-of-range index");
                return null;
            }
            return _transformAnims[animIndex];
        }
        #endregion

        #region Inner Functions
        /// <summary>
        /// First match wins, by ordinal string equality; returns -1 when there is no match.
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

        #endregion

        #region Life Cycle
        // Use this for initialization
        void Start()
        {
            // Init animation
            if (playDefaultAtBegin == true)
            {
                // only play default animation when there is at least one animation should be played
                if (_defaultImageAnimIndex != -1 || _defaultTransformAnimIndex != -1)
                {
                    // Defaults started at load loop until stopped, unlike PlayDefault(), which
                    // plays once.
                    PlayDefault(AnimationType.Loop, -1, -1);
                }
            }
        }

        void Update()
        {
            #region Image Anim
            if (_shouldUpdateImageAnim == true && currentImageAnim != null)
            {
                // Recorded before stepping, so crossing the end frame within this step counts
                // exactly one loop.
                bool wasBeforeEndFrame = _imageAnimTimer < _imageAnimEndFrame;

                _imageAnimTimer += frameRate * Time.deltaTime;

                if (wasBeforeEndFrame == true && _imageAnimTimer >= _imageAnimEndFrame)
                {
                    ++_imageAnimLoopCount;
                }

                // dealing with timer for the new loop
                while (_imageAnimTimer >= currentImageAnim.frameCount)
                {
                    // Wrap the timer back into range. Each wrap that still lands on or past the
                    // end frame counts another loop, so long frames are not under-counted.
                    // Example: 10 frames, end frame 9, timer 8.5, step 2.4 gives 10.9, which
                    // crosses 9 (count 1) and wraps to 0.9, below 9, so it adds nothing more.
                    _imageAnimTimer -= currentImageAnim.frameCount;
                    if (_imageAnimTimer >= _imageAnimEndFrame)
                    {
                        ++_imageAnimLoopCount;
                    }
                }

                // A Once animation that reached the loop target shows its end frame exactly and
                // stops; otherwise the truncated timer picks the frame.
                if (_imageAnimType == AnimationType.Once)
                {
                    if (_imageAnimLoopCount >= _numOfLoops)
                    {
                        // This must come before AutoStopImageAnimation, because SetImageAtFrame
                        // reads currentImageAnim, which the stop clears.
                        SetImageAtFrame(_imageAnimEndFrame);

                        AutoStopImageAnimation();
                    }
                    else
                    {
                        SetImageAtFrame(_imageAnimTimer);
                    }
                }
                else if (_imageAnimType == AnimationType.Loop)
                {
                    // Loop ignores the loop count entirely.
                    SetImageAtFrame(_imageAnimTimer);
                }
            }
            #endregion

            #region Transform Anim
            if (_shouldUpdateTransformAnim == true && currentTransformAnim != null)
            {
                bool wasBeforeEndFrame = _transformAnimTimer < _transformAnimEndFrame;

                _transformAnimTimer += frameRate * Time.deltaTime;

                // Same loop accounting as the image branch.
                if (wasBeforeEndFrame == true && _transformAnimTimer >= _transformAnimEndFrame)
                {
                    _transformAnimLoopCount++;
                }

                while (_transformAnimTimer >= currentTransformAnim.frameCount)
                {
                    _transformAnimTimer -= currentTransformAnim.frameCount;
                    if (_transformAnimTimer >= _transformAnimEndFrame)
                    {
                        ++_transformAnimLoopCount;
                    }
                }

                if (_transformAnimType == AnimationType.Once)
                {
                    if (_transformAnimLoopCount >= _numOfLoops)
                    {
                        // -1 selects the current animation, so this must run before
                        // AutoStopTransformAnimation clears the index.
                        Interpolation(_transformAnimEndFrame, -1);

                        AutoStopTransformAnimation();
                    }
                    else
                    {
                        Interpolation(_transformAnimTimer, -1);
                    }
                }
                else if (_transformAnimType == AnimationType.Loop)
                {
                    Interpolation(_transformAnimTimer, -1);
                }
            }
            #endregion
        }

        void LateUpdate()
        {
            // Runs after every Update. An animation started from rest during this frame is
            // therefore first advanced next frame, and one stopped here is no longer updated.
            _shouldUpdateImageAnim = _isPlayingImageAnim;
            _shouldUpdateTransformAnim = _isPlayingTransformAnim;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Truncates the fractional frame. If the sprite rejects the atlas index, the image
        /// animation is stopped with its timer reset, as in an automatic stop.
        /// </summary>
        private void SetImageAtFrame(float frameIndex)
        {
            int atlasIndex = currentImageAnim.GetAtlasIndexAt((int)frameIndex);
            if (!sprite.SetImageAtAtlasIndex(atlasIndex))
            {
                Debug.LogError("Image animation stopped because data was corrupted. Please refresh animation data.");
                _isPlayingImageAnim = false;
                _previousImageAnimIndex = _curImageAnimIndex;
                _curImageAnimIndex = -1;
                _imageAnimTimer = 0;
            }
        }

        /// <summary>
        /// animIndex -1 means the current transform animation. frameIndex is expected in [0,
        /// frameCount), which the wrap loop in Update maintains.
        /// </summary>
        private void Interpolation(float frameIndex, int animIndex)
        {
            AUTransformAnim curAnim;
            if (animIndex == -1)
            {
                curAnim = currentTransformAnim;
            }
            else
            {
                curAnim = GetTransformAnimAt(animIndex);
            }

            float x, y, rotation, scaleX, scaleY;
            // e.g. 2.25 gives frames 2 and 3 with t = 0.25; an integer frame gives the same index
            // twice and t = 0.
            int curFrameInt = Mathf.FloorToInt(frameIndex);
            int nextFrameInt = Mathf.CeilToInt(frameIndex);

            // For this frame, use value for current frame. No interpolation
            if (curAnim.interpolationEnabled == false || nextFrameInt == curAnim.frameCount)
            {
                // Snap to the lower frame when interpolation is off, or when the last frame has no
                // next frame to blend with (9.4 in a 10-frame animation gives a ceiling of 10).
                AUTransformAnim.AUTransformFrame cf = curAnim.GetTransformFrameAt(curFrameInt);
                x = cf.x;
                y = cf.y;
                rotation = cf.rotation;
                scaleX = cf.scaleX;
                scaleY = cf.scaleY;
            }
            // For other frames, use a linea interpolation
            else
            {
                float t = frameIndex - curFrameInt;
                AUTransformAnim.AUTransformFrame cf = curAnim.GetTransformFrameAt(curFrameInt);
                AUTransformAnim.AUTransformFrame nf = curAnim.GetTransformFrameAt(nextFrameInt);

                x = (cf.x * (1 - t)) + (nf.x * t);
                y = (cf.y * (1 - t)) + (nf.y * t);
                scaleX = (cf.scaleX * (1 - t)) + (nf.scaleX * t);
                scaleY = (cf.scaleY * (1 - t)) + (nf.scaleY * t);

                float nfr = nf.rotation;
                // Shift the target by whole turns to within 180 degrees of the current rotation,
                // so the blend takes the short way: 170 to -170 becomes 170 to 190, and halfway
                // gives 180 rather than 0.
                while (nfr > cf.rotation + 180)
                {
                    nfr -= 360;
                }
                while (nfr < cf.rotation - 180)
                {
                    nfr += 360;
                }
                // The blended rotation is negated when applied to the layer, so frame values turn
                // opposite to layer.rotation.
                rotation = (cf.rotation * (1 - t)) + (nfr * t);
            }
            // Set values
            layer.rotation = -rotation;
            layer.scale = new Vector2(scaleX, scaleY);
            SetPosUsingPhotoshopCoord(new Vector2(x, y));
        }

        /// <summary>
        /// Frame y is measured down from the top of the parent. The anchor is set to TopLeft only
        /// while the position is written, then put back; a parent height of 768 and y = 100 give
        /// layer y 668.
        /// </summary>
        private void SetPosUsingPhotoshopCoord(Vector2 pos)
        {
            AULayer.Anchor oldAnchor = layer.anchor;
            layer.anchor = AULayer.Anchor.TopLeft;
            layer.position = new Vector2(pos.x, layer.parent.size.y - pos.y);
            layer.anchor = oldAnchor;
        }

        /// <summary>
        /// Unlike StopImageAnim, this resets the timer, so a later play of the same index with
        /// start frame -1 begins at frame 0.
        /// </summary>
        private void AutoStopImageAnimation()
        {
            _isPlayingImageAnim = false;
            _previousImageAnimIndex = _curImageAnimIndex;
            _curImageAnimIndex = -1;
            _imageAnimTimer = 0;
        }

        private void AutoStopTransformAnimation()
        {
            _isPlayingTransformAnim = false;
            _previousTransformAnimIndex = _curTransformAnimIndex;
            _curTransformAnimIndex = -1;
            _transformAnimTimer = 0;
        }
        #endregion
    }
}
