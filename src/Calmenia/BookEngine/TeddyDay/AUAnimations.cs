/*
 * Plays frame animations on the sprite and layer of the same object. Image animations pick an
 * atlas image per frame, and transform animations set position, rotation and scale per frame. One
 * image track and one transform track run independently, each with a float timer that Update
 * advances by frameRate times the frame time; the whole part of the timer is the frame shown. The
 * Play methods only check their arguments and set track state, and LateUpdate copies each playing
 * flag into an update flag, so a started track first advances on the next frame. A track in Once
 * mode stops itself after enough passes over its end frame, and listeners get OnAnimationEnded
 * when the other track has no update pending.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyDay {
    [RequireComponent(typeof(AULayer))]
    [RequireComponent(typeof(AUSprite))]
    [AddComponentMenu("Calmenia/AU Animations")]
    public class AUAnimations : AUListenableMonoBehaviour<AUAnimationsListener> {
        [System.Serializable]
        public class AUFrameAnim {
            [SerializeField] private string _animName = string.Empty;
            /// <summary>
            /// Not read during playback, since Update compares against the component's own
            /// _numOfLoops; the default index setters copy this value into that field outside play
            /// mode.
            /// </summary>
            [SerializeField] private int _numOfLoops = 1;

            public string animName {
                get { return _animName; }
                set { _animName = value; }
            }

            public int numOfLoops {
                get { return _numOfLoops; }
                set { _numOfLoops = value; }
            }

            public virtual int frameCount {
                get { return 0; }
                set { }
            }
        }

        [System.Serializable]
        public class AUImageAnim : AUFrameAnim {
            /// <summary>
            /// Frame i shows atlas index _imageAtlasIndexes[i] through the sprite, in play order.
            /// </summary>
            [SerializeField] private List<int> _imageAtlasIndexes = new List<int>();

            public override int frameCount {
                get { return _imageAtlasIndexes.Count; }
            }

            //Get an atlas index at a certain frame
            //Input an out-of-range index to return -1
            public int GetAtlasIndexAt(int frameIndex) {
                if (frameIndex < 0 || frameIndex >= frameCount) {
                    Debug.LogError("Try to get an image name with an out-of-range index.");
                    return -1;
                }

                return _imageAtlasIndexes[frameIndex];
            }
        }

        [System.Serializable]
        public class AUTransformAnim : AUFrameAnim {
            [System.Serializable]
            public class AUTransformFrame {
                [SerializeField] private float _x;
                [SerializeField] private float _y;
                [SerializeField] private float _rotation;//Euler Angles
                [SerializeField] private float _scaleX;
                [SerializeField] private float _scaleY;

                public AUTransformFrame(float x, float y, float rotation, float scaleX, float scaleY) {
                    _x = x;
                    _y = y;
                    _rotation = rotation;
                    _scaleX = scaleX;
                    _scaleY = scaleY;
                }

                public float x {
                    get { return _x; }
                }

                public float y {
                    get { return _y; }
                }

                public float rotation {
                    get { return _rotation; }
                }

                public float scaleX {
                    get { return _scaleX; }
                }

                public float scaleY {
                    get { return _scaleY; }
                }
            }

            /// <summary>
            /// When on, Interpolation blends the two frames around a fractional timer; when off,
            /// each frame is held until the timer reaches the next one.
            /// </summary>
            [SerializeField] private bool _interpolationEnabled;
            [SerializeField] private List<AUTransformFrame> _transformFrames = new List<AUTransformFrame>();

            public override int frameCount {
                get { return _transformFrames.Count; }
            }

            public bool interpolationEnabled {
                get { return _interpolationEnabled; }
                set { _interpolationEnabled = value; }
            }

            //Get a transform frame at a certain frame
            //Input an out-of-range index to return a null frame
            public AUTransformFrame GetTransformFrameAt(int frameIndex) {
                if (frameIndex < 0 || frameIndex >= frameCount) {
                    Debug.LogError("Try to get a transform frame with an out-of-range index.");
                    return null;
                }

                return _transformFrames[frameIndex];
            }
        }

        public enum AnimationType {
            Once,
            Loop
        }

        /// <summary>
        /// Frames per second. Each Update adds frameRate * Time.deltaTime to both timers, so at 24
        /// with a 1/60 s frame a timer grows by 0.4.
        /// </summary>
        [SerializeField] private float _frameRate = 24.0f;
        [SerializeField] private bool _playDefaultAtBegin = true;

        /// <summary>
        /// Passes over the end frame that a Once animation plays before it stops. Both tracks share
        /// it, so an image and a transform animation started together stop after the same count.
        /// Loop mode never reads it.
        /// </summary>
        [SerializeField] private int _numOfLoops = 1;

        [SerializeField] private List<AUImageAnim> _imageAnims = new List<AUImageAnim>();
        [SerializeField] private List<AUTransformAnim> _transformAnims = new List<AUTransformAnim>();

        //The index of the default image(or transform) animation in the list
        //Set it to -1 if no default animation
        [SerializeField] private int _defaultImageAnimIndex = -1;
        [SerializeField] private int _defaultTransformAnimIndex = -1;

        /// <summary>
        /// Play mode of each track, set by the last Play call; only Once lets a track stop itself.
        /// </summary>
        private AnimationType _imageAnimType;
        private AnimationType _transformAnimType;

        /// <summary>
        /// List index of the animation each track is playing, or -1 when it is stopped; the
        /// current* properties read the lists with it.
        /// </summary>
        private int _curImageAnimIndex = -1;
        private int _curTransformAnimIndex = -1;

        /// <summary>
        /// Takes the current index whenever a track stops, by hand or on its own. The Play methods
        /// compare against it to decide whether a start frame of -1 resumes the kept timer.
        /// </summary>
        private int _previousImageAnimIndex = -1;
        private int _previousTransformAnimIndex = -1;

        /// <summary>
        /// Fractional frame position of each track. The whole part picks the frame and the fraction
        /// drives interpolation. The manual stops keep the timer, and the auto stops reset it to 0.
        /// </summary>
        private float _imageAnimTimer = 0.0f;
        private float _transformAnimTimer = 0.0f;

        /// <summary>
        /// Last frame of the range being played: the endFrame argument, or frameCount - 1 when that
        /// argument was -1. Crossing it counts one pass.
        /// </summary>
        private int _imageAnimEndFrame = 0;
        private int _transformAnimEndFrame = 0;

        /// <summary>
        /// Passes over the end frame since the last Play call, which resets it to 0.
        /// </summary>
        private int _imageAnimLoopCount = 0;
        private int _transformAnimLoopCount = 0;

        //States
        private bool _isPlayingImageAnim = false;
        private bool _isPlayingTransformAnim = false;
        /// <summary>
        /// Update reads these flags, and LateUpdate copies them from the playing flags, so a track
        /// started during a frame first advances in the next frame's Update.
        /// </summary>
        private bool _shouldUpdateImageAnim = false;
        private bool _shouldUpdateTransformAnim = false;

        private AULayer _layer;
        private AUSprite _sprite;

        public float frameRate {
            get { return _frameRate; }
            set { _frameRate = value; }
        }

        public bool playDefaultAtBegin {
            get { return _playDefaultAtBegin; }
            set { _playDefaultAtBegin = value; }
        }

        public int numOfLoops {
            get { return _numOfLoops; }
            set { _numOfLoops = value; }
        }

        public int imageAnimCount {
            get { return _imageAnims.Count; }
        }

        public int transformAnimCount {
            get { return _transformAnims.Count; }
        }

        public int defaultImageAnimIndex {
            get { return _defaultImageAnimIndex; }
            set {
                if (value >= -1 && value < _imageAnims.Count) {
                    _defaultImageAnimIndex = value;
                    // Outside play mode, choosing a default also copies that animation's loop
                    // count into _numOfLoops. Both default setters write the same field, so the
                    // one set last wins.
                    if (!Application.isPlaying && value != -1) {
                        _numOfLoops = _imageAnims[_defaultImageAnimIndex].numOfLoops;
                    }
                } else {
                    Debug.LogError("Set default animation with an out-of-range index");
                }
            }
        }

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

        //Get the previous image animation played, return null if there is no one
        public AUImageAnim previousImageAnim {
            get {
                if (_previousImageAnimIndex != -1) {
                    return _imageAnims[_previousImageAnimIndex];
                } else {
                    return null;
                }
            }
        }

        //Get the current playing image animation, return null if there is no one
        public AUImageAnim currentImageAnim {
            get {
                if (_curImageAnimIndex != -1) {
                    return _imageAnims[_curImageAnimIndex];
                } else {
                    return null;
                }
            }
        }

        //Get the previous transform animation played, return null if there is no one
        public AUTransformAnim previousTransformAnim {
            get {
                if (_previousTransformAnimIndex != -1) {
                    return _transformAnims[_previousTransformAnimIndex];
                } else {
                    return null;
                }
            }
        }

        //Get the current playing transform animation, return null if there is no one
        public AUTransformAnim currentTransformAnim {
            get {
                if (_curTransformAnimIndex != -1) {
                    return _transformAnims[_curTransformAnimIndex];
                } else {
                    return null;
                }
            }
        }

        //Get the current image animation frame index
        public int currentImageAnimFrameIndex {
            get {
                if (_isPlayingImageAnim) {
                    // Whole part of the timer; a timer of 3.7 reports frame 3.
                    return (int)_imageAnimTimer;
                }

                return -1;
            }
        }

        //Get the current transform animation frame index
        public int currentTransformAnimFrameIndex {
            get {
                if (_isPlayingTransformAnim) {
                    return (int)_transformAnimTimer;
                }

                return -1;
            }
        }

        //Is there any animations playing?
        public bool isPlayingAnim {
            get { return _isPlayingImageAnim || _isPlayingTransformAnim; }
        }

        //Is image animation playing?
        public bool isPlayingImageAnim {
            get { return _isPlayingImageAnim; }
        }

        //Is transform animation playing?
        public bool isPlayingTransformAnim {
            get { return _isPlayingTransformAnim; }
        }

        private AULayer layer {
            get {
                if (_layer != null) {
                    return _layer;
                }
                // Looked up on first use and cached; the class attribute declares AULayer required
                // on this object.
                return _layer = GetComponent<AULayer>();
            }
        }

        private AUSprite sprite {
            get {
                if (_sprite != null) {
                    return _sprite;
                }
                return _sprite = GetComponent<AUSprite>();
            }
        }

        //Play default animations
        public void PlayDefault(AnimationType type) {
            PlayDefault(type, -1, -1);
        }

        public void PlayDefault(AnimationType type, int startFrame) {
            PlayDefault(type, startFrame, -1);
        }

        /// <summary>
        /// Starts both defaults with the same type and frame range. Each track checks startFrame
        /// and endFrame against its own frame count, so a range too long for one track is rejected
        /// with an error there while the other track still starts.
        /// </summary>
        public void PlayDefault(AnimationType type, int startFrame, int endFrame) {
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

        //Play a specific animation by name
        public void PlayAnimByName(string animName) {
            PlayAnimByName(animName, AnimationType.Once, -1, -1);
        }

        //Play a specific animation by name
        public void PlayAnimByName(string animName, AnimationType type, int startFrame, int endFrame) {
            //Find the image animation first
            int imageAnimIndex = GetImageAnimIndexByName(animName);
            // Image animations are searched first, so when both lists hold the name, only the
            // image animation plays.
            if (imageAnimIndex != -1) {
                PlayImageAnimAt(imageAnimIndex, type, startFrame, endFrame);
                return;
            }

            //Find the transform animation
            int transformAnimIndex = GetTransformAnimIndexByName(animName);
            if (transformAnimIndex != -1) {
                PlayTransformAnimAt(transformAnimIndex, type, startFrame, endFrame);
                return;
            }

            Debug.LogError("There is no animation named " + animName + " on " + name);
        }

        //Play a specific image animation in list
        public void PlayImageAnimAt(int animIndex) {
            PlayImageAnimAt(animIndex, AnimationType.Once, -1, -1);
        }

        //Play a specific image animation in list
        public void PlayImageAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame) {
            if (animIndex < 0 || animIndex >= _imageAnims.Count) {
                Debug.LogError("Try to play an animation with an out-of-range index");
                return;
            }

            if (_imageAnims[animIndex].frameCount == 0) {
                Debug.LogError("Image animation " + _imageAnims[animIndex].animName + " has no frame");
                return;
            }

            // -1 is accepted for both frame arguments. For startFrame it means resume or start at
            // 0, and for endFrame it means the last frame.
            if (startFrame < -1 || startFrame >= _imageAnims[animIndex].frameCount) {
                Debug.LogError("Try to play an animation with an out-of-range start frame");
                return;
            }

            if (endFrame < -1 || endFrame >= _imageAnims[animIndex].frameCount) {
                Debug.LogError("Try to play an animation with an out-of-range end frame");
                return;
            }

            // A start frame of -1 keeps the timer only when replaying the animation stopped last
            // and no other animation is current; any other case starts at 0. After StopImageAnim
            // on animation 2 at timer 5.3, PlayImageAnimAt(2) resumes at 5.3, while
            // PlayImageAnimAt(1) starts at 0.
            if (startFrame != -1) {
                _imageAnimTimer = (float)startFrame;
            } else if (animIndex != _previousImageAnimIndex || (_curImageAnimIndex != -1 && _curImageAnimIndex != animIndex)) {
                _imageAnimTimer = 0.0f;
            }

            if (endFrame == -1) {
                _imageAnimEndFrame = _imageAnims[animIndex].frameCount - 1;
            } else {
                _imageAnimEndFrame = endFrame;
            }

            // Switching animations while one plays leaves the previous index unchanged, because
            // only the stop paths set it. The update flag is left for LateUpdate to raise.
            _curImageAnimIndex = animIndex;

            _imageAnimType = type;
            _imageAnimLoopCount = 0;
            _isPlayingImageAnim = true;
        }

        //Play a specific transform animation in list
        public void PlayTransformAnimAt(int animIndex) {
            PlayTransformAnimAt(animIndex, AnimationType.Once, -1, -1);
        }

        //Play a specific transform animation in list
        public void PlayTransformAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame) {
            // Same checks and resume rule as PlayImageAnimAt, applied to the transform track's own
            // fields.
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

            if (startFrame != -1) {
                _transformAnimTimer = (float)startFrame;
            } else if (animIndex != _previousTransformAnimIndex || (_curTransformAnimIndex != -1 && _curTransformAnimIndex != animIndex)) {
                _transformAnimTimer = 0.0f;
            }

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

        //Stop all animations
        public void StopAllAnims() {
            StopImageAnim();
            StopTransformAnim();
        }

        //Stop image animation
        public void StopImageAnim() {
            // Unlike the automatic stop, this keeps the timer so that a later play of the same
            // animation can resume from it. The update flag is cleared at once.
            _isPlayingImageAnim = false;
            _shouldUpdateImageAnim = false;

            _previousImageAnimIndex = _curImageAnimIndex;
            _curImageAnimIndex = -1;
        }

        //Stop transform animation
        public void StopTransformAnim() {
            // Like StopImageAnim: the timer is kept so a later play of the same animation can
            // resume, and the update flag drops at once.
            _isPlayingTransformAnim = false;
            _shouldUpdateTransformAnim = false;

            _previousTransformAnimIndex = _curTransformAnimIndex;
            _curTransformAnimIndex = -1;
        }

        //Get an image animation by index
        public AUImageAnim GetImageAnimAt(int animIndex) {
            if (animIndex < 0 || animIndex >= _imageAnims.Count) {
                Debug.LogError("Try to get an animation with an out-of-range index");
                return null;
            }

            return _imageAnims[animIndex];
        }

        //Get a transform animation by index
        public AUTransformAnim GetTransformAnimAt(int animIndex) {
            if (animIndex < 0 || animIndex >= _transformAnims.Count) {
                Debug.LogError("Try to get an animation with an out-of-range index");
                return null;
            }

            return _transformAnims[animIndex];
        }

        //Get an image animation index by name, return -1 if no such one
        private int GetImageAnimIndexByName(string animName) {
            // Linear search with exact, case-sensitive equality; when names repeat, the lowest
            // index wins.
            for (int i = 0; i < _imageAnims.Count; ++i) {
                if (_imageAnims[i].animName == animName) {
                    return i;
                }
            }

            return -1;
        }

        //Get a transform animation index by name, return -1 if no such one
        private int GetTransformAnimIndexByName(string animName) {
            for (int i = 0; i < _transformAnims.Count; ++i) {
                if (_transformAnims[i].animName == animName) {
                    return i;
                }
            }

            return -1;
        }

        #region MonoBehaviours' Methods

        void Start() {
            // Defaults started here always loop, whatever their numOfLoops. The update flags are
            // still false in this frame's Update, so the defaults first advance on the next frame.
            if (playDefaultAtBegin) {
                if (_defaultImageAnimIndex != -1 || _defaultTransformAnimIndex != -1) {
                    PlayDefault(AnimationType.Loop);
                }
            }
        }

        void Update() {
            //Image animation
            if (_shouldUpdateImageAnim) {
                // Records whether the timer already sat at or past the end frame before this step,
                // so that staying beyond it is not counted again. Example: frameCount 4, endFrame
                // 3, timer 2.5 and a step of 1.0 give 3.5, which crosses the end frame and counts
                // one pass.
                bool lastFrameGTEndFrame = _imageAnimTimer >= _imageAnimEndFrame;

                _imageAnimTimer += frameRate * Time.deltaTime;
                if (!lastFrameGTEndFrame && _imageAnimTimer >= _imageAnimEndFrame) {
                    _imageAnimLoopCount += 1;
                }

                // Wraps the timer into [0, frameCount) and counts another pass whenever the
                // wrapped value is again at or past the end frame, which covers steps longer than
                // the whole animation. Example: frameCount 4, endFrame 1, timer 3.5 plus 1.0 gives
                // 4.5, which wraps to 0.5 and counts nothing; the next step to 1.5 counts.
                while (_imageAnimTimer >= currentImageAnim.frameCount) {
                    _imageAnimTimer -= currentImageAnim.frameCount;
                    if (_imageAnimTimer >= _imageAnimEndFrame) {
                        _imageAnimLoopCount += 1;
                    }
                }

                // In Once mode, the track shows its end frame and stops after enough passes, and
                // otherwise shows the frame under the timer. Loop mode shows the frame and never
                // stops; its pass count still grows but is never read.
                if (_imageAnimType == AnimationType.Once) {
                    if (_imageAnimLoopCount >= _numOfLoops) {
                        SetImageAtFrame(_imageAnimEndFrame);

                        // The auto stop clears the update flag at once, so the transform branch
                        // below sees this track as finished when it decides whether to notify.
                        AutoStopImageAnimation();

                        //SHOULD Notify a 'OnAnimationEnded'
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

            //Transform animation
            if (_shouldUpdateTransformAnim) {
                // Same timing and pass counting as the image track, applied through Interpolation
                // instead of an atlas image.
                bool lastFrameGTEndFrame = _transformAnimTimer >= _transformAnimEndFrame;

                _transformAnimTimer += frameRate * Time.deltaTime;
                if (!lastFrameGTEndFrame && _transformAnimTimer >= _transformAnimEndFrame) {
                    _transformAnimLoopCount += 1;
                }

                while (_transformAnimTimer >= currentTransformAnim.frameCount) {
                    _transformAnimTimer -= currentTransformAnim.frameCount;
                    if (_transformAnimTimer >= _transformAnimEndFrame) {
                        _transformAnimLoopCount += 1;
                    }
                }

                if (_transformAnimType == AnimationType.Once) {
                    if (_transformAnimLoopCount >= _numOfLoops) {
                        Interpolation(_transformAnimEndFrame);

                        AutoStopTransformAnimation();

                        //SHOULD Notify a 'OnAnimationEnded'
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

        //Don't apply the animation until LateUpdate
        //The sake of this sub-routine is to create a buffer for the stop condition checking
        void LateUpdate() {
            // Runs after every Update, so a track started or restarted during this frame begins
            // advancing only in the next frame's Update.
            _shouldUpdateImageAnim = _isPlayingImageAnim;
            _shouldUpdateTransformAnim = _isPlayingTransformAnim;
        }
        #endregion

        #region Utility Methods

        private void SetImageAtFrame(float frameIndex) {
            // Truncates the timer, so 2.9 shows frame 2. If the sprite rejects the atlas index,
            // the track stops and its timer resets as in an auto stop, but no listener is told and
            // the update flag waits for LateUpdate.
            int atlasIndex = currentImageAnim.GetAtlasIndexAt((int)frameIndex);

            if (!sprite.SetImageAtAtlasIndex(atlasIndex)) {
                Debug.LogError("Image animation stopped because data was corrupted. Please refresh animation data.");

                _isPlayingImageAnim = false;
                _previousImageAnimIndex = _curImageAnimIndex;
                _curImageAnimIndex = -1;

                _imageAnimTimer = 0.0f;
            }
        }

        private void Interpolation(float frameIndex) {
            float x, y, rotation, scaleX, scaleY;

            // Floor and ceiling pick the two neighbouring frames. At a whole-number timer both are
            // the same frame and the blend weight is 0.
            int frameIndex1 = Mathf.FloorToInt(frameIndex);
            int frameIndex2 = Mathf.CeilToInt(frameIndex);

            // Without interpolation, or when the timer lies past the last frame (ceiling equal to
            // frameCount), the floor frame is held, so the last frame never blends back into frame
            // 0.
            if (!currentTransformAnim.interpolationEnabled || frameIndex2 == currentTransformAnim.frameCount) {
                AUTransformAnim.AUTransformFrame tfFrame = currentTransformAnim.GetTransformFrameAt(frameIndex1);
                x = tfFrame.x;
                y = tfFrame.y;
                rotation = tfFrame.rotation;
                scaleX = tfFrame.scaleX;
                scaleY = tfFrame.scaleY;
            } else {
                // Linear blend by the fractional part: timer 2.25 gives 0.75 of frame 2 plus 0.25
                // of frame 3. Rotation is blended as a plain number, with no wrap at 360.
                float lerpT = frameIndex - frameIndex1;

                AUTransformAnim.AUTransformFrame tfFrame1 = currentTransformAnim.GetTransformFrameAt(frameIndex1);
                AUTransformAnim.AUTransformFrame tfFrame2 = currentTransformAnim.GetTransformFrameAt(frameIndex2);

                x = tfFrame1.x * (1.0f - lerpT) + tfFrame2.x * lerpT;
                y = tfFrame1.y * (1.0f - lerpT) + tfFrame2.y * lerpT;
                rotation = tfFrame1.rotation * (1.0f - lerpT) + tfFrame2.rotation * lerpT;
                scaleX = tfFrame1.scaleX * (1.0f - lerpT) + tfFrame2.scaleX * lerpT;
                scaleY = tfFrame1.scaleY * (1.0f - lerpT) + tfFrame2.scaleY * lerpT;
            }

            layer.rotation = -rotation;
            layer.scale = new Vector2(scaleX, scaleY);
            SetPosUsingPhotoshopCoord(new Vector2(x, y));
        }

        //Doing this time to time because the anchor always be TopLeft in Photoshop
        private void SetPosUsingPhotoshopCoord(Vector2 pos) {
            // The anchor is switched to TopLeft only while the position is written, and the
            // previous anchor is put back afterwards. y is flipped against the parent's height, so
            // y 100 in a parent 768 high becomes 668.
            AULayer.Anchor tempAnchor = layer.anchor;
            layer.anchor = AULayer.Anchor.TopLeft;
            layer.position = new Vector2(pos.x, layer.parent.size.y - pos.y);
            layer.anchor = tempAnchor;
        }

        //Stop image animation because animation has played once
        private void AutoStopImageAnimation() {
            // Unlike StopImageAnim, this resets the timer, so the next play starts at frame 0. It
            // also drops the update flag at once, so the transform branch of the same Update sees
            // this track as finished.
            _isPlayingImageAnim = false;

            _previousImageAnimIndex = _curImageAnimIndex;
            _curImageAnimIndex = -1;

            _imageAnimTimer = 0.0f;
            _shouldUpdateImageAnim = _isPlayingImageAnim;
        }

        //Stop transform animation because animation has played once
        private void AutoStopTransformAnimation() {
            // Mirror of AutoStopImageAnimation for the transform track. The image branch has
            // already run in this Update, so the early flag change matters only to later readers.
            _isPlayingTransformAnim = false;

            _previousTransformAnimIndex = _curTransformAnimIndex;
            _curTransformAnimIndex = -1;

            _transformAnimTimer = 0.0f;
            _shouldUpdateTransformAnim = _isPlayingTransformAnim;
        }
        #endregion
    }
}
