/*
 * Plays two independent frame tracks on one sprite layer: an image track that swaps the sprite to
 * atlas indexes, and a transform track that sets the layer's position, rotation and scale from
 * keyframes. Play calls validate the index and frame range, then set that track's timer, range and
 * playing flag. LateUpdate copies each playing flag into an update flag. Update then advances each
 * updating track by frameRate times the frame time, wraps it inside its start..end range and
 * counts passes. In Once mode it stops the track after the configured number of passes, and
 * listeners get OnAnimationEnded when the other track is not also updating.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
    using System.Collections.Generic;

    using UnityEngine;

    [AddComponentMenu("Calmenia/AU Animations")]
    [RequireComponent(typeof(AUSprite))]
    [RequireComponent(typeof(AULayer))]
    public class AUAnimations : AUListenableMonoBehaviour<AUAnimationsListener>
    {
        /// <summary>
        /// Once stops a track after numOfLoops passes through its end frame and leaves the end
        /// frame shown; Loop keeps wrapping and never raises the end event.
        /// </summary>
        public enum AnimationType
        {
            Once,
            Loop
        }

        private AnimationType _imageAnimType;
        private AnimationType _transformAnimType;
        /// <summary>
        /// Fractional frame position of the image track; its integer part is the frame shown, and
        /// the wrap in Update keeps it below end frame + 1.
        /// </summary>
        private float _imageAnimTimer;
        private float _transformAnimTimer;
        private int _imageAnimEndFrame;
        /// <summary>
        /// Kept after a stop, so replaying the same animation without a start frame reuses this
        /// range start instead of 0.
        /// </summary>
        private int _imageAnimStartFrame;
        private int _transformAnimStartFrame;
        private int _transformAnimEndFrame;
        /// <summary>
        /// Counts passes through the end frame; each play call resets it to 0, and Once mode
        /// compares it with _numOfLoops.
        /// </summary>
        private int _imageAnimLoopCount;
        private int _transformAnimLoopCount;
        private bool _isPlayingImageAnim;
        private bool _isPlayingTransformAnim;
        /// <summary>
        /// Set from the playing flag in LateUpdate, so a track started during a frame first
        /// advances on the next Update; the auto-stop methods clear it at once so the other track's
        /// end check in the same Update sees it.
        /// </summary>
        private bool _shouldUpdateImageAnim;
        private bool _shouldUpdateTransformAnim;
        private AULayer _layer;
        private AUSprite _sprite;

        [SerializeField]
        private float _frameRate = 24.0f;
        [SerializeField]
        private bool _playDefaultAtBegin = true;
        [SerializeField]
        private int _numOfLoops = 1;
        [SerializeField]
        private List<AUImageAnim> _imageAnims = new List<AUImageAnim>();
        [SerializeField]
        private List<AUTransformAnim> _transformAnims = new List<AUTransformAnim>();
        /// <summary>
        /// -1 means this track has no default animation.
        /// </summary>
        [SerializeField]
        private int _defaultImageAnimIndex = -1;
        [SerializeField]
        private int _defaultTransformAnimIndex = -1;
        /// <summary>
        /// -1 while the track is stopped; the current and previous properties map -1 to null.
        /// </summary>
        private int _curImageAnimIndex = -1;
        private int _curTransformAnimIndex = -1;
        /// <summary>
        /// Remembers the last stopped animation so replaying it can reuse its start frame.
        /// </summary>
        private int _previousImageAnimIndex = -1;
        private int _previousTransformAnimIndex = -1;

        #region Properties

        public float frameRate
        {
            get { return this._frameRate; }
            set { this._frameRate = value; }
        }

        public bool playDefaultAtBegin
        {
            get { return this._playDefaultAtBegin; }
            set { this._playDefaultAtBegin = value; }
        }

        public int numOfLoops
        {
            get { return this._numOfLoops; }
            set { this._numOfLoops = value; }
        }

        public int imageAnimCount
        {
            get { return this._imageAnims.Count; }
        }

        public int transformAnimCount
        {
            get { return this._transformAnims.Count; }
        }

        public int defaultImageAnimIndex
        {
            get { return this._defaultImageAnimIndex; }
            set
            {
                // Accepts -1 (no default) through Count - 1; anything else is logged and ignored.
                // Outside play mode a real index also overwrites the shared loop target with that
                // animation's own loop count.
                if (value >= -1 && value < this._imageAnims.Count)
                {
                    this._defaultImageAnimIndex = value;

                    // Edit mode
                    if (!Application.isPlaying && value != -1)
                    {
                        this._numOfLoops = this._imageAnims[this._defaultImageAnimIndex].numOfLoops;
                    }
                }
                else
                {
                    Debug.LogError("Set default animation with an out-of-range index");
                }
            }
        }

        public int defaultTransformAnimIndex
        {
            get { return this._defaultTransformAnimIndex; }
            set
            {
                // Same range rule and edit-mode loop copy as the image default setter, against the
                // transform list.
                if (value >= -1 && value < this._transformAnims.Count)
                {
                    this._defaultTransformAnimIndex = value;

                    // Edit mode
                    if (!Application.isPlaying && value != -1)
                    {
                        this._numOfLoops = this._transformAnims[this._defaultTransformAnimIndex].numOfLoops;
                    }
                }
                else
                {
                    Debug.LogError("Set default animation with an out-of-range index");
                }
            }
        }

        public AUImageAnim previousImageAnim
        {
            get { return this._previousImageAnimIndex != -1 ? this._imageAnims[this._previousImageAnimIndex] : null; }
        }

        public AUImageAnim currentImageAnim
        {
            get { return this._curImageAnimIndex != -1 ? this._imageAnims[this._curImageAnimIndex] : null; }
        }

        public AUTransformAnim previousTransformAnim
        {
            get { return this._previousTransformAnimIndex != -1 ? this._transformAnims[this._previousTransformAnimIndex] : null; }
        }

        public AUTransformAnim currentTransformAnim
        {
            get { return this._curTransformAnimIndex != -1 ? this._transformAnims[this._curTransformAnimIndex] : null; }
        }

        /// <summary>
        /// Truncated timer, counted from the animation's first frame rather than the range start: a
        /// timer of 7.8 reports frame 7. It is -1 whenever the image track is not playing.
        /// </summary>
        public int currentImageAnimFrameIndex
        {
            get { return this._isPlayingImageAnim ? (int)this._imageAnimTimer : -1; }
        }

        public int currentTransformAnimFrameIndex
        {
            get { return this._isPlayingTransformAnim ? (int)this._transformAnimTimer : -1; }
        }

        public bool isPlayingAnim
        {
            get { return (this._isPlayingImageAnim || this._isPlayingTransformAnim); }
        }

        public bool isPlayingImageAnim
        {
            get { return this._isPlayingImageAnim; }
        }

        public bool isPlayingTransformAnim
        {
            get { return this._isPlayingTransformAnim; }
        }

        private AULayer layer
        {
            get
            {
                // Unity's boolean check also treats a destroyed component as missing, which
                // triggers a fresh lookup on the same object.
                if (this._layer) return this._layer;
                return this._layer = GetComponent<AULayer>();
            }
        }

        private AUSprite sprite
        {
            get
            {
                if (this._sprite) return this._sprite;
                return this._sprite = GetComponent<AUSprite>();
            }
        }

        #endregion

        #region Public methods

        public void PlayDefault()
        {
            PlayDefault(AnimationType.Once);
        }

        public void PlayDefault(AnimationType type)
        {
            PlayDefault(type, -1, -1);
        }

        public void PlayDefault(AnimationType type, int startFrame)
        {
            PlayDefault(type, startFrame, -1);
        }

        /// <summary>
        /// Starts each track that has a default, passing the same start and end frames to both.
        /// Each track checks them against its own frame count, so a value that is valid for one
        /// track can be rejected for the other while the first still plays.
        /// </summary>
        public void PlayDefault(AnimationType type, int startFrame, int endFrame)
        {
            if (this._defaultImageAnimIndex == -1 && this._defaultTransformAnimIndex == -1)
            {
                Debug.LogWarning("There is no default animation to play on " + this.name);
                return;
            }
            if (this._defaultImageAnimIndex != -1)
            {
                PlayImageAnimAt(this._defaultImageAnimIndex, type, startFrame, endFrame);
            }
            if (this._defaultTransformAnimIndex != -1)
            {
                PlayTransformAnimAt(this._defaultTransformAnimIndex, type, startFrame, endFrame);
            }
        }

        public void PlayAnimByName(string animName)
        {
            PlayAnimByName(animName, AnimationType.Once, -1, -1);
        }

        /// <summary>
        /// Image animations are searched first and the first match plays. A name found there never
        /// reaches the transform list, so only one track starts even if both lists hold the name.
        /// </summary>
        public void PlayAnimByName(string animName, AnimationType type, int startFrame, int endFrame)
        {
            int imgAnimIndex, transAnimIndex;
            imgAnimIndex = GetImageAnimIndexByName(animName);
            if (imgAnimIndex != -1)
            {
                PlayImageAnimAt(imgAnimIndex, type, startFrame, endFrame);
                return;
            }
            transAnimIndex = GetTransformAnimIndexByName(animName);
            if (transAnimIndex != -1)
            {
                PlayTransformAnimAt(transAnimIndex, type, startFrame, endFrame);
                return;
            }
            Debug.LogError("There is no animation named " + animName + " on " + this.name);
        }

        public void PlayImageAnimAt(int animIndex)
        {
            PlayImageAnimAt(animIndex, AnimationType.Once, -1, -1);
        }

        /// <summary>
        /// Passing -1 for startFrame means the last start frame when replaying the same animation,
        /// else 0; -1 for endFrame means the animation's last frame. Every check runs before any
        /// field changes, so a rejected call leaves the running track untouched.
        /// </summary>
        public void PlayImageAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame)
        {
            if (animIndex < 0 || animIndex >= this._imageAnims.Count)
            {
                Debug.LogError("Try to play an animation with an out-of-range index");
                return;
            }
            if (this._imageAnims[animIndex].frameCount == 0)
            {
                Debug.LogError("Image animation " + this._imageAnims[animIndex].animName + " has no frame");
                return;
            }
            if (startFrame < -1 || startFrame >= this._imageAnims[animIndex].frameCount)
            {
                Debug.LogError("Try to play an animation with an out-of-range start frame");
                return;
            }
            if (endFrame < -1 || endFrame >= this._imageAnims[animIndex].frameCount)
            {
                Debug.LogError("Try to play an animation with an out-of-range end frame");
                return;
            }
            // The last animation is the current one, or the stopped one if none is playing. After
            // playing index 2 from frame 4 and stopping it, playing index 2 with startFrame -1
            // starts again at 4, while index 3 starts at 0.
            int lastImageAnimIndex = this._curImageAnimIndex != -1 ? this._curImageAnimIndex : this._previousImageAnimIndex;
            int effectiveStartFrame = startFrame != -1 ? startFrame : (animIndex == lastImageAnimIndex ? this._imageAnimStartFrame : 0);
            // Checked against the effective start so that a reused start frame is validated too: a
            // reused start of 4 with endFrame 2 is rejected.
            if (endFrame != -1 && effectiveStartFrame > endFrame)
            {
                Debug.LogError("Try to play an animation with a start frame after its end frame");
                return;
            }

            // Start frame
            if (startFrame != -1)
            {
                this._imageAnimStartFrame = startFrame;
            }
            else if (animIndex != lastImageAnimIndex)
            {
                this._imageAnimStartFrame = 0;
            }
            // The timer restarts at the start frame even when this same animation is already
            // playing.
            this._imageAnimTimer = this._imageAnimStartFrame;

            // End frame
            if (endFrame == -1)
            {
                this._imageAnimEndFrame = this._imageAnims[animIndex].frameCount - 1;
            }
            else
            {
                this._imageAnimEndFrame = endFrame;
            }

            this._curImageAnimIndex = animIndex;
            this._imageAnimType = type;
            // Resetting the count gives a replay made mid-animation a full set of loops again.
            this._imageAnimLoopCount = 0;
            this._isPlayingImageAnim = true;
        }

        public void PlayTransformAnimAt(int animIndex)
        {
            PlayTransformAnimAt(animIndex, AnimationType.Once, -1, -1);
        }

        /// <summary>
        /// Same validation and default-frame rules as PlayImageAnimAt, applied to the transform
        /// track's own fields, so the two tracks keep separate start frames and histories.
        /// </summary>
        public void PlayTransformAnimAt(int animIndex, AnimationType type, int startFrame, int endFrame)
        {
            if (animIndex < 0 || animIndex >= this._transformAnims.Count)
            {
                Debug.LogError("Try to play an animation with an out-of-range index");
                return;
            }
            if (this._transformAnims[animIndex].frameCount == 0)
            {
                Debug.LogError("Transform animation " + this._transformAnims[animIndex].animName + " has no frame");
                return;
            }
            if (startFrame < -1 || startFrame >= this._transformAnims[animIndex].frameCount)
            {
                Debug.LogError("Try to play an animation with an out-of-range start frame");
                return;
            }
            if (endFrame < -1 || endFrame >= this._transformAnims[animIndex].frameCount)
            {
                Debug.LogError("Try to play an animation with an out-of-range end frame");
                return;
            }
            int lastTransformAnimIndex = this._curTransformAnimIndex != -1 ? this._curTransformAnimIndex : this._previousTransformAnimIndex;
            int effectiveStartFrame = startFrame != -1 ? startFrame : (animIndex == lastTransformAnimIndex ? this._transformAnimStartFrame : 0);
            if (endFrame != -1 && effectiveStartFrame > endFrame)
            {
                Debug.LogError("Try to play an animation with a start frame after its end frame");
                return;
            }

            // Start frame
            if (startFrame != -1)
            {
                this._transformAnimStartFrame = startFrame;
            }
            else if (animIndex != lastTransformAnimIndex)
            {
                this._transformAnimStartFrame = 0;
            }
            this._transformAnimTimer = this._transformAnimStartFrame;

            // End frame
            if (endFrame == -1)
            {
                this._transformAnimEndFrame = this._transformAnims[animIndex].frameCount - 1;
            }
            else
            {
                this._transformAnimEndFrame = endFrame;
            }

            this._curTransformAnimIndex = animIndex;
            this._transformAnimType = type;
            this._transformAnimLoopCount = 0;
            this._isPlayingTransformAnim = true;
        }

        public void StopAllAnims()
        {
            StopImageAnim();
            StopTransformAnim();
        }

        /// <summary>
        /// Unlike the auto-stop, this leaves the timer and update flag alone; Update skips the
        /// track anyway because currentImageAnim becomes null. Calling it twice also clears the
        /// previous index, since the second call copies -1 into it.
        /// </summary>
        public void StopImageAnim()
        {
            this._isPlayingImageAnim = false;
            this._previousImageAnimIndex = this._curImageAnimIndex;
            this._curImageAnimIndex = -1;
        }

        public void StopTransformAnim()
        {
            this._isPlayingTransformAnim = false;
            this._previousTransformAnimIndex = this._curTransformAnimIndex;
            this._curTransformAnimIndex = -1;
        }

        /// <summary>
        /// Logs and returns null for an out-of-range index instead of throwing, so callers must
        /// check the result.
        /// </summary>
        public AUImageAnim GetImageAnimAt(int animIndex)
        {
            if (animIndex < 0 || animIndex >= this._imageAnims.Count)
            {
                Debug.LogError("Try to get an animation with an out-of-range index");
                return null;
            }
            return this._imageAnims[animIndex];
        }

        public AUTransformAnim GetTransformAnimAt(int animIndex)
        {
            if (animIndex < 0 || animIndex >= this._transformAnims.Count)
            {
                Debug.LogError("Try to get an animation with an out-of-range index");
                return null;
            }
            return this._transformAnims[animIndex];
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Linear search with ordinal, case-sensitive string equality; the first match wins and -1
        /// means not found.
        /// </summary>
        private int GetImageAnimIndexByName(string animName)
        {
            for (int i = 0; i < this._imageAnims.Count; i++)
            {
                if (this._imageAnims[i].animName == animName)
                {
                    return i;
                }
            }
            return -1;
        }

        private int GetTransformAnimIndexByName(string animName)
        {
            for (int i = 0; i < this._transformAnims.Count; i++)
            {
                if (this._transformAnims[i].animName == animName)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region Unity methods

        #region Mono methods

        /// <summary>
        /// Defaults started here always use Loop, whatever numOfLoops holds, and only when at least
        /// one default index is set.
        /// </summary>
        private void Start()
        {
            if (this.playDefaultAtBegin)
            {
                if (this._defaultImageAnimIndex != -1 || this._defaultTransformAnimIndex != -1)
                {
                    PlayDefault(AnimationType.Loop);
                }
            }
        }

        /// <summary>
        /// Each track runs the same steps: advance the timer, count a pass when it crosses the end
        /// frame, and wrap it back by the range length. It then shows the frame, or in Once mode
        /// after enough passes shows the end frame and stops.
        /// </summary>
        private void Update()
        {
			// Image Animation
            if (this._shouldUpdateImageAnim && this.currentImageAnim != null)
            {
                // Captured before advancing so that a pass is counted only on the step that
                // crosses the end frame, not on every Update while the timer sits at or past it.
                bool wasBeforeEndFrame = (this._imageAnimTimer < this._imageAnimEndFrame);

                // Update animation's timer
                this._imageAnimTimer += frameRate * Time.deltaTime;
                // Nếu ban đầu thời gian hiện tại của animation chưa đến frame cuối
                // hoặc bằng frame cuối
                // và sau đó số lượng thời gian đã trôi vượt quá frame cuối thì tính là loop
                if (wasBeforeEndFrame && this._imageAnimTimer >= this._imageAnimEndFrame)
                {
                    // Increase the loop count
                    this._imageAnimLoopCount++;
                }

                // Get num of frame of current animation
                int imgAnimFrameCount = _imageAnimEndFrame - _imageAnimStartFrame + 1;

                // Bò về phía đầu cho đủ số lượng frame mà animation có
                while (this._imageAnimTimer >= this._imageAnimEndFrame + 1)
                {
                    // Trace with start 0, end 9 and timer 8.5. A 2.4 step gives 10.9 (count 1),
                    // and the wrap gives 0.9, which adds no count. A 25 step gives 33.5 (count 1),
                    // which wraps to 23.5, 13.5 and 3.5; the first two land at or past 9, so the
                    // total is 3.
                    this._imageAnimTimer -= imgAnimFrameCount;
                    // Make sure end frame does not repeat naturally
                    if (this._imageAnimTimer >= this._imageAnimEndFrame)
                    {
                        // Increase the loop count
                        this._imageAnimLoopCount++;
                    }
                }

                // A target of 2 stops the track on the second crossing of the end frame. A loop
                // target of 0 or less stops it on its first Update.
                if (this._imageAnimType == AnimationType.Once)
                {
                    if (this._imageAnimLoopCount >= this._numOfLoops)
                    {
                        SetImageAtFrame(this._imageAnimEndFrame);
                        AutoStopImageAnimation();

                        // When both Once tracks finish in the same Update, this check suppresses
                        // the image event. The transform branch below then raises the single
                        // event, because the auto-stop has already cleared the image update flag.
                        if (!_shouldUpdateTransformAnim)
                        {
                            foreach (AUAnimationsListener lsn in listeners)
                            {
                                lsn.OnAnimationEnded(this);
                            }
                        }
                    }
                    else
                    {
                        // The fractional timer is truncated inside SetImageAtFrame to pick the
                        // frame.
                        SetImageAtFrame(this._imageAnimTimer);
                    }
                }
                else if (this._imageAnimType == AnimationType.Loop)
                {
                    // Loop mode ignores the pass count, which keeps growing, and shows the wrapped
                    // frame on every Update.
                    SetImageAtFrame(this._imageAnimTimer);
                }
            }

			// Transform animation
            if (this._shouldUpdateTransformAnim && this.currentTransformAnim != null)
            {
                // Same pass counting and wrapping as the image track, using the transform range
                // and timer.
                bool wasBeforeEndFrame = (this._transformAnimTimer < this._transformAnimEndFrame);

                this._transformAnimTimer += frameRate * Time.deltaTime;
                if (wasBeforeEndFrame && this._transformAnimTimer >= this._transformAnimEndFrame)
                {
                    this._transformAnimLoopCount++;
                }

                int transAnimFrameCount = _transformAnimEndFrame - _transformAnimStartFrame + 1;
                while (this._transformAnimTimer >= this._transformAnimEndFrame + 1)
                {
                    this._transformAnimTimer -= transAnimFrameCount;

                    if (this._transformAnimTimer >= this._transformAnimEndFrame)
                    {
                        this._transformAnimLoopCount++;
                    }
                }

                if (this._transformAnimType == AnimationType.Once)
                {
                    if (this._transformAnimLoopCount >= this._numOfLoops)
                    {
                        // Applies the end keyframe exactly before stopping, so no fractional pose
                        // is left on the layer.
                        Interpolation(this._transformAnimEndFrame);
                        AutoStopTransformAnimation();

                        // Mirror of the image-side check: the end event waits until the image
                        // track is no longer updating.
                        if (!_shouldUpdateImageAnim)
                        {
                            foreach (AUAnimationsListener lsn in listeners)
                            {
                                lsn.OnAnimationEnded(this);
                            }
                        }
                    }
                    else
                    {
                        Interpolation(this._transformAnimTimer);
                    }
                }
                else if (this._transformAnimType == AnimationType.Loop)
                {
                    Interpolation(this._transformAnimTimer);
                }
            }
        }

        /// <summary>
        /// Because the flags are copied here, after every Update call, a track started or stopped
        /// during this frame changes what Update does only from the next frame.
        /// </summary>
        private void LateUpdate()
        {
            this._shouldUpdateImageAnim = this._isPlayingImageAnim;
            this._shouldUpdateTransformAnim = this._isPlayingTransformAnim;
        }

        /// <summary>
        /// Maps the truncated frame to an atlas index through the current image animation. If the
        /// sprite rejects that index, the image track stops in place with the same changes as the
        /// auto-stop, except the update flag, which LateUpdate clears.
        /// </summary>
        private void SetImageAtFrame(float frameIndex)
        {
            int atlasIdx = this.currentImageAnim.GetAtlasIndexAt((int)frameIndex);
            if (!this.sprite.SetImageAtAtlasIndex(atlasIdx))
            {
                Debug.LogError("Image animation stopped because data was corrupted. Please refresh animation data.");
                this._isPlayingImageAnim = false;
                this._previousImageAnimIndex = this._curImageAnimIndex;
                this._curImageAnimIndex = -1;
                this._imageAnimTimer = 0;
            }
        }

        /// <summary>
        /// Builds a pose from the keyframes around the fractional frame. With interpolation on and
        /// a following keyframe present, each value is blended linearly; otherwise the floor
        /// keyframe is used as it is.
        /// </summary>
        private void Interpolation(float frameIndex)
        {
            float x, y, rotation, scaleX, scaleY;
            float prevFrame;
            float nextFrame;

            prevFrame = Mathf.FloorToInt(frameIndex);
            nextFrame = Mathf.CeilToInt(frameIndex);

            // The check is against the frame count: with 10 keyframes and a timer of 9.4, ceil
            // gives 10, so keyframe 9 is used unblended. At a whole-number index, floor and ceil
            // match and the blend reduces to that keyframe.
            if (this.currentTransformAnim.interpolationEnabled && nextFrame < this.currentTransformAnim.frameCount)
            {
                // Example: frameIndex 3.25 weights keyframe 3 by 0.75 and keyframe 4 by 0.25, so x
                // values 10 and 30 give 15.
                float dt = frameIndex - prevFrame;

                AUTransformAnim.AUTransformFrame prevTransformFrame = this.currentTransformAnim.GetTransformFrameAt((int)prevFrame);
                AUTransformAnim.AUTransformFrame nextTransformFrame = this.currentTransformAnim.GetTransformFrameAt((int)nextFrame);
                x = prevTransformFrame.x * (1.0f - dt) + nextTransformFrame.x * dt;
                y = prevTransformFrame.y * (1.0f - dt) + nextTransformFrame.y * dt;
                rotation = prevTransformFrame.rotation * (1.0f - dt) + nextTransformFrame.rotation * dt;
                scaleX = prevTransformFrame.scaleX * (1.0f - dt) + nextTransformFrame.scaleX * dt;
                scaleY = prevTransformFrame.scaleY * (1.0f - dt) + nextTransformFrame.scaleY * dt;
            }
            else
            {
                var trfFrame = this.currentTransformAnim.GetTransformFrameAt((int)prevFrame);
                x = trfFrame.x;
                y = trfFrame.y;
                rotation = trfFrame.rotation;
                scaleX = trfFrame.scaleX;
                scaleY = trfFrame.scaleY;
            }

            // The layer receives the negated keyframe rotation, so 30 becomes -30.
            this.layer.rotation = -rotation;
            this.layer.scale = new Vector2(scaleX, scaleY);
            SetPosUsingPhotoshopCoord(new Vector2(x, y));
        }

        /// <summary>
        /// Treats the position as measured down from the parent's top edge. The anchor is switched
        /// to TopLeft for the assignment, y is flipped against the parent's height, and then the
        /// old anchor is restored. With a parent 768 high, keyframe (50, 100) becomes layer
        /// position (50, 668), so the layer must have a parent.
        /// </summary>
        private void SetPosUsingPhotoshopCoord(Vector2 pos)
        {
            AULayer.Anchor oldAnchor = this.layer.anchor;
            this.layer.anchor = AULayer.Anchor.TopLeft;
            this.layer.position = new Vector2(pos.x, this.layer.parent.size.y - pos.y);
            this.layer.anchor = oldAnchor;
        }

        #endregion

        /// <summary>
        /// Makes the StopImageAnim changes, plus resetting the timer to 0 and clearing the update
        /// flag immediately so the transform branch in the same Update sees the image track as
        /// finished.
        /// </summary>
        private void AutoStopImageAnimation()
        {
            this._isPlayingImageAnim = false;
            this._previousImageAnimIndex = this._curImageAnimIndex;
            this._curImageAnimIndex = -1;
            this._imageAnimTimer = 0;
            this._shouldUpdateImageAnim = this._isPlayingImageAnim;
        }

        /// <summary>
        /// Transform-track mirror of AutoStopImageAnimation, clearing its update flag for the image
        /// branch of the next Update.
        /// </summary>
        private void AutoStopTransformAnimation()
        {
            this._isPlayingTransformAnim = false;
            this._previousTransformAnimIndex = this._curTransformAnimIndex;
            this._curTransformAnimIndex = -1;
            this._transformAnimTimer = 0;
            this._shouldUpdateTransformAnim = this._isPlayingTransformAnim;
        }

        #endregion

        #region Subclasses

        /// <summary>
        /// Serialized base for named animations. frameCount is 0 here and its setter discards
        /// values, so subclasses report the count from their own frame lists.
        /// </summary>
        [System.Serializable]
        public class AUFrameAnim
        {
            #region Fields

            [SerializeField]
            private string _animName = string.Empty;
            /// <summary>
            /// The component's default-index setters copy this into its shared loop target outside
            /// play mode.
            /// </summary>
            [SerializeField]
            private int _numOfLoops = 1;

            #endregion

            #region Properties

            public string animName
            {
                get { return this._animName; }
                set { this._animName = value; }
            }

            public int numOfLoops
            {
                get { return this._numOfLoops; }
                set { this._numOfLoops = value; }
            }

            public virtual int frameCount { get { return 0; } set { } }

            #endregion
        }

        /// <summary>
        /// Each frame is an index into the sprite's atlas, so frameCount is the list length.
        /// </summary>
        [System.Serializable]
        public class AUImageAnim : AUFrameAnim
        {
            #region Fields

            [SerializeField]
            private List<int> _imageAtlasIndexes = new List<int>();

            #endregion

            #region Properties

            public override int frameCount
            {
                get { return this._imageAtlasIndexes.Count; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Logs and returns -1 for an out-of-range frame instead of throwing.
            /// </summary>
            public int GetAtlasIndexAt(int frameIndex)
            {
                if (frameIndex < 0 || frameIndex >= this.frameCount)
                {
                    Debug.LogError("Try to get an image name with an out-of-range index.");
                    return -1;
                }
                return this._imageAtlasIndexes[frameIndex];
            }

            #endregion
        }

        /// <summary>
        /// Holds one keyframe per frame; interpolationEnabled makes the player blend neighbouring
        /// keyframes for fractional frames.
        /// </summary>
        [System.Serializable]
        public class AUTransformAnim : AUFrameAnim
        {
            #region Fields

            [SerializeField]
            private bool _interpolationEnabled = false;
            [SerializeField]
            private List<AUTransformFrame> _transformFrames = new List<AUTransformFrame>();

            #endregion

            #region Properties

            public override int frameCount
            {
                get { return this._transformFrames.Count; }
            }

            public bool interpolationEnabled
            {
                get { return this._interpolationEnabled; }
                set { this._interpolationEnabled = value; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Logs and returns null for an out-of-range frame instead of throwing.
            /// </summary>
            public AUTransformFrame GetTransformFrameAt(int frameIndex)
            {
                if (frameIndex < 0 || frameIndex >= this.frameCount)
                {
                    Debug.LogError("Try to get a transform frame with an out-of-range index.");
                    return null;
                }
                return this._transformFrames[frameIndex];
            }

            #endregion

            #region Subclasses

            /// <summary>
            /// Keyframe whose values come only from the constructor or deserialization and are
            /// exposed read-only. Its y is measured downward and is flipped when the player applies
            /// the position.
            /// </summary>
            [System.Serializable]
            public class AUTransformFrame
            {
                #region Fields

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

                #region Constructors

                public AUTransformFrame(float x, float y, float rotation, float scaleX, float scaleY)
                {
                    this._x = x;
                    this._y = y;
                    this._rotation = rotation;
                    this._scaleX = scaleX;
                    this._scaleY = scaleY;
                }

                #endregion

                #region Properties

                public float x
                {
                    get { return this._x; }
                }

                public float y
                {
                    get { return this._y; }
                }

                public float rotation
                {
                    get { return this._rotation; }
                }

                public float scaleX
                {
                    get { return this._scaleX; }
                }

                public float scaleY
                {
                    get { return this._scaleY; }
                }

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
