/*
 * Plays frame-based animations on one object in two independent channels: image animations that
 * switch the sprite to atlas images, and transform animations that set the layer's position,
 * rotation and scale. Each channel has its own timer, end frame, loop count and index. The play
 * methods check their arguments and set the playing flag. LateUpdate copies that flag into an
 * update flag, so Update only advances a channel from the frame after it was started. Update moves
 * the timer by frameRate times elapsed time, counts passes over the end frame, wraps at the frame
 * count, and in Once mode stops the channel and tells listeners once the other channel is idle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight {
[RequireComponent(typeof(AUSprite))]
[RequireComponent(typeof(AULayer))]
[AddComponentMenu("Calmenia/AU Animations")]
public class AUAnimations : AUListenableMonoBehaviour<AUAnimationsListener> {

    /// <summary>
    /// Base for both animation kinds, holding a name and a per-animation loop count. It reports
    /// zero frames and ignores any count assigned to it, while the subclasses derive frameCount
    /// from their own frame lists.
    /// </summary>
    [Serializable]
    public class AUFrameAnim {
        [SerializeField]
        private string _animName = string.Empty;
        [SerializeField]
        private int _numOfLoops = 1;

        public AUFrameAnim() {
        }

        public string animName {
            get {
                return _animName;
            }
            set {
                _animName = value;
            }
        }

        public int numOfLoops {
            get {
                return _numOfLoops;
            }
            set {
                _numOfLoops = value;
            }
        }

        public virtual int frameCount {
            get {
                return 0;
            }
            set {
            }
        }
    }

    [Serializable]
    public class AUImageAnim : AUFrameAnim {
        [SerializeField]
        private List<int> _imageAtlasIndexes = new List<int>();

        public AUImageAnim() {
        }

        public override int frameCount {
            get {
                return _imageAtlasIndexes.Count;
            }
        }

        /// <summary>
        /// Returns -1 after logging an error for an index outside 0..frameCount-1. SetImageAtFrame
        /// passes this value on to the sprite, where it can fail.
        /// </summary>
        public int GetAtlasIndexAt(int frameIndex) {
            if (frameIndex < 0 || frameIndex >= frameCount) {
                Debug.LogError("Try to get an image name with an out-of-range index.");
                return -1;
            }
            return _imageAtlasIndexes[frameIndex];
        }
    }

    [Serializable]
    public class AUTransformAnim : AUFrameAnim {
        [Serializable]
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

            public float x {
                get {
                    return _x;
                }
            }

            public float y {
                get {
                    return _y;
                }
            }

            public float rotation {
                get {
                    return _rotation;
                }
            }

            public float scaleX {
                get {
                    return _scaleX;
                }
            }

            public float scaleY {
                get {
                    return _scaleY;
                }
            }
        }

        /// <summary>
        /// When true, Interpolation blends between the two keyframes around a fractional timer
        /// instead of holding the lower keyframe.
        /// </summary>
        [SerializeField]
        private bool _interpolationEnabled;
        [SerializeField]
        private List<AUTransformFrame> _transformFrames = new List<AUTransformFrame>();

        public AUTransformAnim() {
        }

        public override int frameCount {
            get {
                return _transformFrames.Count;
            }
        }

        public bool interpolationEnabled {
            get {
                return _interpolationEnabled;
            }
            set {
                _interpolationEnabled = value;
            }
        }

        /// <summary>
        /// Returns null after logging an error when the index is out of range.
        /// </summary>
        public AUTransformFrame GetTransformFrameAt(int frameIndex) {
            if (frameIndex < 0 || frameIndex >= frameCount) {
                Debug.LogError("Try to get a transform frame with an out-of-range index.");
                return null;
            }
            return _transformFrames[frameIndex];
        }
    }

    /// <summary>
    /// Once stops a channel after the shared loop count is reached. Loop never stops by itself, and
    /// its end frame only drives the loop counter.
    /// </summary>
    public enum AnimationType {
        Once,
        Loop
    }

    /// <summary>
    /// Frames per second. At 24 and a frame time of 0.05 s, the timer advances by 1.2 frames.
    /// </summary>
    [SerializeField]
    private float _frameRate = 24.0f;
    [SerializeField]
    private bool _playDefaultAtBegin = true;
    /// <summary>
    /// One loop limit shared by both channels whenever they run in Once mode.
    /// </summary>
    [SerializeField]
    private int _numOfLoops = 1;
    [SerializeField]
    private List<AUImageAnim> _imageAnims = new List<AUImageAnim>();
    [SerializeField]
    private List<AUTransformAnim> _transformAnims = new List<AUTransformAnim>();
    /// <summary>
    /// -1 means no default for that channel.
    /// </summary>
    [SerializeField]
    private int _defaultImageAnimIndex = -1;
    [SerializeField]
    private int _defaultTransformAnimIndex = -1;

    private AnimationType _imageAnimType;
    private AnimationType _transformAnimType;
    /// <summary>
    /// Fractional frame positions. The integer part is the frame that is shown, for example 3.7
    /// shows frame 3.
    /// </summary>
    private float _imageAnimTimer;
    private float _transformAnimTimer;
    /// <summary>
    /// Inclusive last frame of the current play call.
    /// </summary>
    private int _imageAnimEndFrame;
    private int _transformAnimEndFrame;
    /// <summary>
    /// Number of times the timer reached the end frame since the last play call. Once mode compares
    /// it with _numOfLoops.
    /// </summary>
    private int _imageAnimLoopCount;
    private int _transformAnimLoopCount;
    private bool _isPlayingImageAnim;
    private bool _isPlayingTransformAnim;
    /// <summary>
    /// Copies of the playing flags taken in LateUpdate. Only these gate the work in Update.
    /// </summary>
    private bool _shouldUpdateImageAnim;
    private bool _shouldUpdateTransformAnim;
    private int _curImageAnimIndex = -1;
    private int _curTransformAnimIndex = -1;
    /// <summary>
    /// Set when a channel stops. A later play call without a start frame resumes the timer only if
    /// it names this same animation.
    /// </summary>
    private int _previousImageAnimIndex = -1;
    private int _previousTransformAnimIndex = -1;
    private AULayer _layer;
    private AUSprite _sprite;

    public float frameRate {
        get {
            return _frameRate;
        }
        set {
            _frameRate = value;
        }
    }

    public bool playDefaultAtBegin {
        get {
            return _playDefaultAtBegin;
        }
        set {
            _playDefaultAtBegin = value;
        }
    }

    public int numOfLoops {
        get {
            return _numOfLoops;
        }
        set {
            _numOfLoops = value;
        }
    }

    public int imageAnimCount {
        get {
            return _imageAnims.Count;
        }
    }

    public int transformAnimCount {
        get {
            return _transformAnims.Count;
        }
    }

    public int defaultImageAnimIndex {
        get {
            return _defaultImageAnimIndex;
        }
        set {
            // Accepts -1 through Count-1. Outside play mode it also copies the chosen animation's
            // loop count into the shared _numOfLoops. The transform setter writes the same field,
            // so whichever setter runs last wins.
            if (value >= -1 && value < _imageAnims.Count) {
                _defaultImageAnimIndex = value;
                if (!Application.isPlaying && value != -1) {
                    _numOfLoops = _imageAnims[_defaultImageAnimIndex].numOfLoops;
                }
            }
            else {
                Debug.LogError("Set default animation with an out-of-range index");
            }
        }
    }

    public int defaultTransformAnimIndex {
        get {
            return _defaultTransformAnimIndex;
        }
        set {
            if (value >= -1 && value < _transformAnims.Count) {
                _defaultTransformAnimIndex = value;
                if (!Application.isPlaying && value != -1) {
                    _numOfLoops = _transformAnims[_defaultTransformAnimIndex].numOfLoops;
                }
            }
            else {
                Debug.LogError("Set default animation with an out-of-range index");
            }
        }
    }

    public AUImageAnim previousImageAnim {
        get {
            if (_previousImageAnimIndex != -1) {
                return _imageAnims[_previousImageAnimIndex];
            }
            return null;
        }
    }

    public AUImageAnim currentImageAnim {
        get {
            if (_curImageAnimIndex != -1) {
                return _imageAnims[_curImageAnimIndex];
            }
            return null;
        }
    }

    public AUTransformAnim previousTransformAnim {
        get {
            if (_previousTransformAnimIndex != -1) {
                return _transformAnims[_previousTransformAnimIndex];
            }
            return null;
        }
    }

    public AUTransformAnim currentTransformAnim {
        get {
            if (_curTransformAnimIndex != -1) {
                return _transformAnims[_curTransformAnimIndex];
            }
            return null;
        }
    }

    /// <summary>
    /// Truncates the timer to the shown frame, or gives -1 while the channel is stopped.
    /// </summary>
    public int currentImageAnimFrameIndex {
        get {
            if (_isPlayingImageAnim) {
                return (int)_imageAnimTimer;
            }
            return -1;
        }
    }

    public int currentTransformAnimFrameIndex {
        get {
            if (_isPlayingTransformAnim) {
                return (int)_transformAnimTimer;
            }
            return -1;
        }
    }

    public bool isPlayingAnim {
        get {
            return _isPlayingImageAnim || _isPlayingTransformAnim;
        }
    }

    public bool isPlayingImageAnim { 
        get {
            return _isPlayingImageAnim;
        }
    }

    public bool isPlayingTransformAnim { 
        get {
            return _isPlayingTransformAnim;
        }
    }

    /// <summary>
    /// Looks the component up again whenever the cached reference is unset or the Unity object has
    /// been destroyed.
    /// </summary>
    private AULayer layer {
        get {
            if (_layer) {
                return _layer;
            }
            else {
                return _layer = GetComponent<AULayer>();
            }
        }
    }

    private AUSprite sprite {
        get {
            if (_sprite) {
                return _sprite;
            }
            else {
                return _sprite = GetComponent<AUSprite>();
            }
        }
    }

    public void PlayDefault(AnimationType type) {
        PlayDefault(type, -1, -1);
    }

    public void PlayDefault(AnimationType type, int startFrame) {
        PlayDefault(type, startFrame, -1);
    }

    /// <summary>
    /// Starts both default channels with the same type and frame bounds. Each channel checks the
    /// bounds against its own frame count, so a bound out of range for one channel only rejects
    /// that channel.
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

    public void PlayAnimByName(string animName) {
        PlayAnimByName(animName, AnimationType.Once, -1, -1);
    }

    /// <summary>
    /// Searches image animations first, by exact name and first match. A transform animation is
    /// only played when no image animation has that name, so at most one channel starts.
    /// </summary>
    public void PlayAnimByName(string animName, AnimationType type, int startFrame, int endFrame) {
        int imageAnimIndex = GetImageAnimIndexByName(animName);
        if (imageAnimIndex != -1) {
            PlayImageAnimAt(imageAnimIndex, type, startFrame, endFrame);
            return;
        }
        int transformAnimIndex = GetTransformAnimIndexByName(animName);
        if (transformAnimIndex != -1) {
            PlayTransformAnimAt(transformAnimIndex, type, startFrame, endFrame);
            return;
        }
        Debug.LogError("There is no animation named " + animName + " on " + name);
    }

    public void PlayImageAnimAt(int animIndex) {
        PlayImageAnimAt(animIndex, AnimationType.Once, -1, -1);
    }

    /// <summary>
    /// Each check fails with a logged error and leaves the current state unchanged. A startFrame or
    /// endFrame of -1 means no explicit bound.
    /// </summary>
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
        // With no start frame, the timer is kept only when animIndex equals the last stopped
        // animation and no other animation is current. For example, play 2, stop at 5.3, then play
        // 2 again and it resumes at 5.3.
        if (startFrame != -1) {
            _imageAnimTimer = startFrame;
        }
        else if (animIndex != _previousImageAnimIndex || (_curImageAnimIndex != -1 && _curImageAnimIndex != animIndex)) {
            _imageAnimTimer = 0.0f;
        }
        if (endFrame == -1) {
            // By default the end frame is the last frame, for example 9 for ten frames.
            _imageAnimEndFrame = _imageAnims[animIndex].frameCount - 1;
        }
        else {
            _imageAnimEndFrame = endFrame;
        }    
        // These writes take effect in Update only after the next LateUpdate latches
        // _isPlayingImageAnim.
        _curImageAnimIndex = animIndex;
        _imageAnimType = type;
        _imageAnimLoopCount = 0;
        _isPlayingImageAnim = true;
    }

    public void PlayTransformAnimAt(int animIndex) {
        PlayTransformAnimAt(animIndex, AnimationType.Once, -1, -1);
    }

    /// <summary>
    /// Mirrors PlayImageAnimAt for the transform channel, with the same checks and resume rule.
    /// </summary>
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
        if (startFrame != -1) {
            _transformAnimTimer = startFrame;
        }
        else if (animIndex != _previousTransformAnimIndex || (_curTransformAnimIndex != -1 && _curTransformAnimIndex != animIndex)) {
            _transformAnimTimer = 0.0f;
        }  
        if (endFrame == -1) {
            _transformAnimEndFrame = _transformAnims[animIndex].frameCount - 1;
        }
        else {
            _transformAnimEndFrame = endFrame;
        }    
        _curTransformAnimIndex = animIndex;
        _transformAnimType = type;
        _transformAnimLoopCount = 0;
        _isPlayingTransformAnim = true;
    }

    public void StopAllAnims() {
        StopImageAnim();
        StopTransformAnim();
    }

    /// <summary>
    /// Keeps the timer so a replay of the same index can resume. No listener is notified.
    /// </summary>
    public void StopImageAnim() {
        _isPlayingImageAnim = false;
        _previousImageAnimIndex = _curImageAnimIndex;
        _curImageAnimIndex = -1;
        _shouldUpdateImageAnim = false;
    }

    public void StopTransformAnim() {
        _isPlayingTransformAnim = false;
        _previousTransformAnimIndex = _curTransformAnimIndex;
        _curTransformAnimIndex = -1;
        _shouldUpdateTransformAnim = false;
    }

    public AUImageAnim GetImageAnimAt(int animIndex) {
        if (animIndex < 0 || animIndex >= _imageAnims.Count) {
            Debug.LogError("Try to get an animation with an out-of-range index");
            return null;
        }
        return _imageAnims[animIndex];
    }

    public AUTransformAnim GetTransformAnimAt(int animIndex) {
        if (animIndex < 0 || animIndex >= _transformAnims.Count) {
            Debug.LogError("Try to get an animation with an out-of-range index");
            return null;
        }
        return _transformAnims[animIndex];
    }

    /// <summary>
    /// Linear search returning the first index whose name matches exactly, or -1.
    /// </summary>
    private int GetImageAnimIndexByName(string animName) {
        for (int i = 0; i < _imageAnims.Count; i++) {
            if (_imageAnims[i].animName == animName) {
                return i;
            }
        }
        return -1;
    }

    private int GetTransformAnimIndexByName(string animName) {
        for (int i = 0; i < _transformAnims.Count; i++) {
            if (_transformAnims[i].animName == animName) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Default animations always start in Loop mode here, so _numOfLoops does not end them.
    /// </summary>
    private void Start() {
        if (playDefaultAtBegin == true) {
            if (_defaultImageAnimIndex != -1 || _defaultTransformAnimIndex != -1) {
                PlayDefault(AnimationType.Loop);
            }
        }
    }

    /// <summary>
    /// Image channel first, then transform. Each channel runs only if its flag was latched in the
    /// previous LateUpdate.
    /// </summary>
    private void Update() {
        if (_shouldUpdateImageAnim) {
            // update loop count
            bool wasBeforeEndFrame = _imageAnimTimer < _imageAnimEndFrame;
            _imageAnimTimer += frameRate * Time.deltaTime;
            // Counts the crossing into the end frame. With ten frames, end frame 9 and 24 fps, a
            // timer of 8.5 plus 1.2 gives 9.7 and a count of 1, and in Once mode with one loop the
            // channel stops on frame 9.
            if (wasBeforeEndFrame == true && _imageAnimTimer >= _imageAnimEndFrame) {
                ++_imageAnimLoopCount;
            }
            // Wraps the timer at the frame count and not at the end frame, so frames after the end
            // frame still play between counted passes. For example, with an end frame of 4 out of
            // 10 and two loops, frames 0 to 4, then 5 to 9, then 0 to 4 play. A large step that
            // still lands on or past the end frame after wrapping counts again.
            while (_imageAnimTimer >= currentImageAnim.frameCount) {
                _imageAnimTimer -= currentImageAnim.frameCount;
                if (_imageAnimTimer >= _imageAnimEndFrame) {
                    ++_imageAnimLoopCount;
                }
            }
            
            // update image
            if (_imageAnimType == AnimationType.Once) {
                if (_imageAnimLoopCount >= _numOfLoops) {
                    SetImageAtFrame(_imageAnimEndFrame);
                    AutoStopImageAnimation();
                    // end anim
                    if (_shouldUpdateTransformAnim == false) {
                        foreach (AUAnimationsListener i in listeners) {
                            i.OnAnimationEnded(this);
                        }
                    }
                }
                else {
                    SetImageAtFrame(_imageAnimTimer);
                }
            }
            else if (_imageAnimType == AnimationType.Loop) {
                SetImageAtFrame(_imageAnimTimer);
            }
        }
        if (_shouldUpdateTransformAnim) {
            // update loop count
            bool wasBeforeEndFrame = _transformAnimTimer < _transformAnimEndFrame;
            _transformAnimTimer += frameRate * Time.deltaTime;
            if (wasBeforeEndFrame == true && _transformAnimTimer >= _transformAnimEndFrame) {
                ++_transformAnimLoopCount;
            }
            while (_transformAnimTimer >= currentTransformAnim.frameCount) {
                _transformAnimTimer -= currentTransformAnim.frameCount;
                if (_transformAnimTimer >= _transformAnimEndFrame) {
                    ++_transformAnimLoopCount;
                }
            }
            
            // update transform
            if (_transformAnimType == AnimationType.Once) {
                // Same stopping rule as the image channel, using the same shared _numOfLoops.
                if (_transformAnimLoopCount >= _numOfLoops) {
                    Interpolation(_transformAnimEndFrame);
                    AutoStopTransformAnimation();
                    // end anim
                    if (_shouldUpdateImageAnim == false) {
                        foreach (AUAnimationsListener i in listeners) {
                            i.OnAnimationEnded(this);
                        }
                    }
                }
                else {
                    Interpolation(_transformAnimTimer);
                }
            }
            else if (_transformAnimType == AnimationType.Loop) {
                Interpolation(_transformAnimTimer);
            }
        }
    }

    /// <summary>
    /// If the sprite rejects the atlas index, the channel stops as in StopImageAnim but the timer
    /// is zeroed. The update flag is only cleared at the next LateUpdate.
    /// </summary>
    private void SetImageAtFrame(float frameIndex) {
        int atlasIndex = currentImageAnim.GetAtlasIndexAt((int)frameIndex);
        if (sprite.SetImageAtAtlasIndex(atlasIndex) == false) {
            Debug.LogError("Image animation stopped because data was corrupted. Please refresh animation data.");
            _isPlayingImageAnim = false;
            _previousImageAnimIndex = _curImageAnimIndex;
            _curImageAnimIndex = -1;
            _imageAnimTimer = 0.0f;
        }
    }

    /// <summary>
    /// The timer's floor and ceiling choose the two keyframes. For a timer of 2.25, keyframes 2 and
    /// 3 are blended with percent 0.25, so x is x2 * 0.75 + x3 * 0.25. When the ceiling equals the
    /// frame count, the last keyframe is held rather than blended toward frame 0. A whole-number
    /// timer gives equal floor and ceiling.
    /// </summary>
    private void Interpolation(float frameIndex) {
        float x;
        float y;
        float rotation;
        float scaleX;
        float scaleY;
        int curFrameIndex = Mathf.FloorToInt(frameIndex);
        int nextFrameIndex = Mathf.CeilToInt(frameIndex);
        if (currentTransformAnim.interpolationEnabled == false || nextFrameIndex == currentTransformAnim.frameCount) {
            AUTransformAnim.AUTransformFrame curFrame = currentTransformAnim.GetTransformFrameAt(curFrameIndex);
            x = curFrame.x;
            y = curFrame.y;
            rotation = curFrame.rotation;
            scaleX = curFrame.scaleX;
            scaleY = curFrame.scaleY;
        }
        else {
            float percent = frameIndex - curFrameIndex;
            AUTransformAnim.AUTransformFrame curFrame = currentTransformAnim.GetTransformFrameAt(curFrameIndex);
            AUTransformAnim.AUTransformFrame nextFrame = currentTransformAnim.GetTransformFrameAt(nextFrameIndex);
            x = curFrame.x * (1.0f - percent) + nextFrame.x * percent;
            y = curFrame.y * (1.0f - percent) + nextFrame.y * percent;
            rotation = curFrame.rotation * (1.0f - percent) + nextFrame.rotation * percent;
            scaleX = curFrame.scaleX * (1.0f - percent) + nextFrame.scaleX * percent;
            scaleY = curFrame.scaleY * (1.0f - percent) + nextFrame.scaleY * percent;
        }
        // The stored rotation is applied with the opposite sign.
        layer.rotation = -rotation;
        layer.scale = new Vector2(scaleX, scaleY);

        // pos
        SetPosUsingPhotoshopCoord(new Vector2(x, y));
    }

    /// <summary>
    /// Sets the position while the anchor is TopLeft, then restores the caller's anchor. The y
    /// value is flipped against the parent's height, so with a parent height of 768, a y of 100
    /// becomes 668.
    /// </summary>
    private void SetPosUsingPhotoshopCoord(Vector2 pos) {
        AULayer.Anchor lastAnchor = layer.anchor;
        layer.anchor = AULayer.Anchor.TopLeft;
        layer.position = new Vector2(pos.x, layer.parent.size.y - pos.y);
        layer.anchor = lastAnchor;
    }

    /// <summary>
    /// Unlike StopImageAnim this also zeroes the timer, so a finished animation restarts from
    /// frame 0; like it, the update flag is cleared at once so it is not advanced again this frame.
    /// </summary>
    private void AutoStopImageAnimation() {
        _isPlayingImageAnim = false;
        _previousImageAnimIndex = _curImageAnimIndex;
        _curImageAnimIndex = -1;
        _imageAnimTimer = 0.0f;
        _shouldUpdateImageAnim = _isPlayingImageAnim;
    }

    /// <summary>
    /// Transform counterpart of AutoStopImageAnimation. The zeroed timer makes a replay of the same
    /// animation start from frame 0.
    /// </summary>
    private void AutoStopTransformAnimation() {
        _isPlayingTransformAnim = false;
        _previousTransformAnimIndex = _curTransformAnimIndex;
        _curTransformAnimIndex = -1;
        _transformAnimTimer = 0.0f;
        _shouldUpdateTransformAnim = _isPlayingTransformAnim;
    }

    /// <summary>
    /// Latching here makes play calls made during a frame take effect in the next Update; stop
    /// calls clear the flag at once.
    /// </summary>
    private void LateUpdate() {
        _shouldUpdateImageAnim = _isPlayingImageAnim;
        _shouldUpdateTransformAnim = _isPlayingTransformAnim;
    }
}
}
