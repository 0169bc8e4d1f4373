/*
 * Plays a video file onto a textured quad, driving a VideoPlayerHelper through a per-frame state
 * machine in Update. Load records the file and builds the texture, material and mesh on first use.
 * It also tears down any previous player session and resets the stage flags. Play only sets flags;
 * Update then initialises and loads the player, binds the native texture, optionally fits the mesh
 * to the video's aspect ratio, then pumps frames and restarts playback when needed. A keyframe
 * texture can stand in before the first clip plays, and a second texture keeps the previous clip's
 * picture on screen for a short window after a reload. Completion reaches listeners through
 * VideoSpriteDidFinishPlaying, and an exception in Update reloads and replays the same file.
 */
using UnityEngine;
using System;

namespace Calmenia.BookEngine.Head2Toes
{
    [ExecuteInEditMode]
    [RequireComponent ( typeof( AULayer ) )]
    [RequireComponent ( typeof( MeshRenderer ) )]
    [RequireComponent ( typeof( MeshFilter ) )]
    [AddComponentMenu ("Calmenia/AU Video Sprite")]
    public class AUVideoSprite : AUListenableMonoBehaviour<AUVideoSpriteListener>, AUSceneListener
    {
        /// <summary>
        /// Length of the window after each Load during which the picture held in _texture2 stays on
        /// screen while the new clip is held at its start, counted in Update calls after the clip
        /// is prepared.
        /// </summary>
        private const int _VIDEO_LOAD_DELAY = 25;
        public AUVideoSprite() {}

        /// <summary>
        /// Texture the player decodes into, bound by its native ID once the clip is prepared;
        /// SwapTextures exchanges it with _texture2.
        /// </summary>
        private Texture2D _texture;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;
        private AULayer _layer;
        private string _filename;
        private bool _isPlaying;
        private IntPtr _videoSpriteObject;
        /// <summary>
        /// True once Load has created _videoPlayer; Update does nothing until then, and OnDestroy
        /// clears it.
        /// </summary>
        private bool _hasObject;
        private VideoPlayerHelper _videoPlayer;
        private VideoPlayerHelper.MediaType _mediaType;
        /// <summary>
        /// Update's stages: _isVideoInited is set after Init and Load succeed, and _isVideoPrepared
        /// after the player reports a loaded state. Load and OnApplicationPause clear both to
        /// restart the sequence.
        /// </summary>
        private bool _isVideoInited;
        private bool _isVideoPrepared;
        /// <summary>
        /// Position saved when the app is paused; SeekTo re-applies it once the clip is prepared
        /// again, but only if it is above zero and the clip plays on a texture.
        /// </summary>
        private float _videoSeekPosition;
        private bool _isPlayableOnTexture;
        private bool _isPlayLoop;
        private int _meshWidth;
        private int _meshHeight;
        /// <summary>
        /// Second texture, created on the second Load; during the swap window it shows the picture
        /// the previous clip left in it.
        /// </summary>
        private Texture2D _texture2;
        /// <summary>
        /// Gate for restarting playback in Update; it is set in Awake and by
        /// OnSceneTransitionEnded.
        /// </summary>
        private bool _isFinishTransition;
        /// <summary>
        /// Number of Load calls, including retries from Update's catch; the keyframe is shown only
        /// while this is at most 1.
        /// </summary>
        private int _videoLoadCount;
        /// <summary>
        /// Last state handled; each frame compares against it so that only transitions reach
        /// HandleStateChange.
        /// </summary>
        private VideoPlayerHelper.MediaState _currentState = VideoPlayerHelper.MediaState.NOT_READY;
        
        /// <summary>
        /// Still image shown, flipped vertically, before the first loaded clip plays; with none
        /// set, Awake hides the renderer.
        /// </summary>
        [SerializeField]
        private UnityEngine.Texture _keyframeTexture	= null;
        public UnityEngine.Texture KeyframeTexture
        {
            get
            {
                return _keyframeTexture;
            }
            set
            {
                _keyframeTexture = value;
            }
        }

        public bool IsPlaying
        {
            get 
            {
                return _isPlaying;
            }
        }

        public string videoFileName
        {
            get
            {
                return _filename;
            }
        }

        /// <summary>
        /// Swap-window counter: Load sets it to 1, and Update shows _texture2 while incrementing it
        /// from 1 through 25. Once it passes 25 it stops changing and the live texture is shown.
        /// </summary>
        private int _swapTextureCounter = 0;

        private void SwapTextures()
        {
                // The textures swap only when the previous clip has run past the load delay; a
                // reload inside that window keeps the current pair. Each video sprite keeps its
                // own counter.
                if(_swapTextureCounter > _VIDEO_LOAD_DELAY)
                {
                    Texture2D swapTexture = _texture;
                    _texture  = _texture2;
                    _texture2 = swapTexture;
                }
            // Example: a clip that ran long enough leaves the counter at 26, so the next Load
            // swaps; Load then sets the counter back to 1 after this reset.
            _swapTextureCounter = 0;
        }

        /// <summary>
        /// Transitions count as finished from the start, so playback can begin right away. Without
        /// a keyframe, the renderer stays hidden until video frames arrive.
        /// </summary>
        private void Awake() {
            _isFinishTransition = true;
            _videoLoadCount = 0;
            if(_keyframeTexture == null)
            {
                this.GetComponent<Renderer>().enabled = false;
            }
        }

        /// <summary>
        /// With stretch true, the mesh keeps the given size. With false, Update refits the mesh
        /// once to the video's aspect ratio after preparation. playAudio is passed on to the
        /// player's Load.
        /// </summary>
        public void Load(string filename, int width, int height, bool stretch, bool playAudio) {
            _meshUpdated = stretch;
            _playAudio = playAudio;

            Load(filename, width, height);
        }

        /// <summary>
        /// Stop and Pause need this to have run first, since _videoPlayer is created here.
        /// </summary>
        public void Load(string filename, int width, int height) {

            this._filename = filename;

			// First call: a 1x1 placeholder texture that the player fills, a fresh material, and a
			// quad of width by height. Later calls rebuild only the mesh, and only when the size
			// differs.
			if(!_texture) {
	    		_texture = new Texture2D(1, 1 , TextureFormat.RGB565, false);
                _texture.filterMode = FilterMode.Bilinear;
                _texture.wrapMode = TextureWrapMode.Clamp;
				DestroyCurrentMaterial();
				CreateMaterial(_texture);
				DestroyCurrentMesh();
				CreateMesh(new Vector2(width, height));
                _meshWidth  = width;
                _meshHeight = height;
			}
            else if(_meshWidth != width || _meshHeight != height)
            {
                DestroyCurrentMesh();
                CreateMesh(new Vector2(width, height));

                _meshWidth  = width;
                _meshHeight = height;
            }


            // The first Load creates the player; later Loads pause, deinitialise and unload the
            // current clip, and SwapTextures moves its picture into _texture2.
            if(!_hasObject)
            {
                _videoPlayer = new VideoPlayerHelper();
                _hasObject = true;
            }
            else
            {
               if(!_texture2){
                    _texture2 = new Texture2D(0, 0 , TextureFormat.RGB565, false);
                    _texture2.filterMode = FilterMode.Bilinear;
                    _texture2.wrapMode = TextureWrapMode.Clamp;
               }
               _videoPlayer.OnPause();
               _videoPlayer.Deinit();
               SwapTextures();
               _videoPlayer.Unload();
            }

            // Resets the stages so the next Update runs Init and Load on the player again and the
            // swap window starts at 1. HandleStateChange with NOT_READY has no effect, since it
            // reacts only to REACHED_END.
            _videoPlayer.SetFilename(filename);
            HandleStateChange(VideoPlayerHelper.MediaState.NOT_READY);
            _currentState   = VideoPlayerHelper.MediaState.NOT_READY;
            _isVideoInited  = false;
            _isVideoPrepared = false;
            _swapTextureCounter = 1;
            _videoLoadCount ++;
        }

        /// <summary>
        /// Only sets flags. Update starts the player once the clip is paused, ready, stopped or
        /// finished and the scene transition has ended. loop is read by HandleStateChange at
        /// REACHED_END.
        /// </summary>
        public void Play(bool loop) {
            _isPlaying = true;
            _isPlayLoop = loop;
        }

        /// <summary>
        /// "Stopped" is ignored by VideoSpriteDidFinishPlaying, so listeners are not told of a
        /// stop.
        /// </summary>
        public void Stop() {
            _isPlaying = false;
            _videoPlayer.Stop();
            VideoSpriteDidFinishPlaying("Stopped");
        }

        /// <summary>
        /// Clearing _isPlaying keeps Update from resuming the paused clip.
        /// </summary>
        public void Pause() {
            _isPlaying = false;
            _videoPlayer.Pause();
        }

        /// <summary>
        /// Only "Completed" acts: it clears _isPlaying and calls OnVideoSpriteCompleted on each
        /// listener with the current filename. "Loop", "Stopped", "Switched" and any other message
        /// do nothing.
        /// </summary>
        public void VideoSpriteDidFinishPlaying(string msg)
        {
            if(msg == "Loop")
            {
            }
            else if(msg == "Stopped")
            {
            }
            else if(msg == "Completed")
            {
                _isPlaying = false;
                foreach(AUVideoSpriteListener listener in listeners) {
                    listener.OnVideoSpriteCompleted(this, _filename);
                }
            }
            else if(msg == "Switched")
            {
            }
        }

        /// <summary>
        /// Allows Update to restart playback again.
        /// </summary>
        public void OnSceneTransitionEnded(AUScene scene)
        {
            Debug.Log("call OnSceneTransitionEnded");
            _isFinishTransition = true;
        }

        public void OnSceneWillChange(AUScene scene)
        {

        }

        
        /// <summary>
        /// Each frame runs one stage: initialise and load the player, then wait for preparation,
        /// then pump frames. After the stage come the shared restart and keyframe checks.
        /// </summary>
        private void Update() {
            try{
                // Nothing happens before the first Load.
                if(!_hasObject) { return; }

                // Read once here, this state drives the restart and keyframe checks at the end,
                // even when a stage reads a newer state.
                VideoPlayerHelper.MediaState state = _videoPlayer.GetStatus();
                if(!_isVideoInited)
                {
                    if(!_videoPlayer.Init())
                    {
                        Debug.Log("Could not initialize video player");
                        // The component is disabled before the throw; the catch block enables it
                        // again and retries Load and Play.
                        enabled = false;
                        throw new Exception(string.Format("Could not initialize video player"));
                    }

                    // Uses the stored media type and the audio flag from the five-argument Load.
                    if (!_videoPlayer.Load(_filename, _mediaType, false, 0, _playAudio))
                    {
                        Debug.Log("Could not load video '" + _filename + "' for media type " + _mediaType + " in initialization");
                        enabled = false;
                        throw new Exception(string.Format("Could not load video '\"{0}\"' for media type \"{1}\" in initialization", _filename, _mediaType));
                    }
                    _isVideoInited = true;
                }
                else if(!_isVideoPrepared)
                {
                    // A player error while preparing goes to the catch, which reloads the clip.
                    if(state == VideoPlayerHelper.MediaState.ERROR)
                    {
                        Debug.Log("Could not load video '" + _filename + "' for media type " + _mediaType + " in preparation");
                        enabled = false;
                        throw new Exception(string.Format("Could not load video '\"{0}\"' for media type \"{1}\" in preparation", _filename, _mediaType));
                    }

                    // Values below NOT_READY in the MediaState enum count as prepared; otherwise
                    // this stage repeats on the next frame.
                    if(state < VideoPlayerHelper.MediaState.NOT_READY)
                    {
                        _isPlayableOnTexture = _videoPlayer.IsPlayableOnTexture();
                        if(_isPlayableOnTexture)
                        {
                            // The player gets the native ID of _texture and decodes into it;
                            // Update later assigns that texture to the material.
                            Int32 glTextureID = _texture.GetNativeTextureID();
                            _videoPlayer.SetVideoTextureID(glTextureID);

                            if(_videoSeekPosition > 0.0f)
                            {
                                _videoPlayer.SeekTo(_videoSeekPosition);
                            }
                        }
                        else
                        {
                            // Without texture playback, the state is recorded now, and later
                            // frames take the last branch, which only tracks state changes.
                            state                           = _videoPlayer.GetStatus();
                            _currentState                   = state;
                        }
                        _isVideoPrepared                = true;

					// Runs once after a Load with stretch false. The video is scaled to fill the
					// mesh along one axis and centred along the other, and the previous offset is
					// removed first so repeated fits do not add up. Example: mesh 1024x768, video
					// 1920x1080: 1.875 > 1.406, so height becomes 1080*1024/1920 = 576 and width
					// 1024, and the sprite moves up by (768-576)/2 = 96.
					if (!_meshUpdated) {
						_meshUpdated = true;
						float videoWidth = (float)_videoPlayer.GetVideoWidth ();
						float videoHeight = (float)_videoPlayer.GetVideoHeight ();
						this.transform.localPosition -= _centringOffset;
						if (videoWidth / _meshWidth > videoHeight / _meshHeight) {               
							videoHeight *= (float)_meshWidth / videoWidth;
							videoWidth =(float) _meshWidth;          
							_centringOffset = new Vector3(0f, ((float)_meshHeight - videoHeight) / 2, 0f);
							this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y + ((float)_meshHeight - videoHeight) / 2, this.transform.localPosition.z);
						} else {
							videoWidth = videoWidth * (float)_meshHeight / videoHeight;
							videoHeight = (float)_meshHeight;
							_centringOffset = new Vector3(((float)_meshWidth - videoWidth) / 2, 0f, 0f);
							this.transform.localPosition = new Vector3(this.transform.localPosition.x +((float)_meshWidth - videoWidth) / 2, this.transform.localPosition.y, this.transform.localPosition.z);
						}          
						// _meshWidth and _meshHeight keep the requested size, so a later Load with
						// that size keeps this fitted mesh, and a later fit measures against the
						// requested size.
						CreateMesh (new Vector2 (videoWidth, videoHeight));
					}
                    }


                }
                else if (_isPlayableOnTexture)
                {
                    // Texture playback: UpdateVideoData advances the frame and returns the new
                    // state, which is handled only when it changed.
                    VideoPlayerHelper.MediaState newState = _videoPlayer.UpdateVideoData();

                    // GL.InvalidateState makes Unity re-send its render state on the next draw,
                    // covering changes made by the player's native frame update.
                    GL.InvalidateState();

                    if(newState != _currentState)
                    {
                        HandleStateChange(newState);
                        _currentState = newState;
                    }

                    // While the counter is 1 to 25, the previous picture in _texture2 is shown if
                    // one exists, and the new clip is held at position 0. From 26 on, _texture is
                    // shown as soon as the player is playing or paused, and a renderer hidden by
                    // Awake is enabled.
                    if(_swapTextureCounter >= 1 && _swapTextureCounter <= _VIDEO_LOAD_DELAY)
                    {
                        if(_texture2 != null)
                       {
                            GetComponent<Renderer>().material.mainTexture = _texture2;
                            GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, 1);
                            GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, 0);
                       }
                        _videoPlayer.SeekTo(0);
                        _swapTextureCounter ++;
                    }
                    else
                    {
                        VideoPlayerHelper.MediaState st = _videoPlayer.GetStatus();
                        if(st == VideoPlayerHelper.MediaState.PLAYING || st == VideoPlayerHelper.MediaState.PAUSED)
                        {
                            GetComponent<Renderer>().material.mainTexture = _texture;
                            GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, 1);
                            GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, 0);
                            if(!GetComponent<Renderer>().enabled)
                            {
                                GetComponent<Renderer>().enabled = true;
                            }
                        }
                    }
                }
                else
                {
                    // Without texture playback, only state changes are forwarded.
                    if(state != _currentState)
                    {
                        HandleStateChange(state);
                        _currentState = state;
                    }
                }

                // With Play requested and the transition ended, a finished clip restarts at 0, and
                // a paused, ready or stopped one resumes from its current position. Play is called
                // again on each frame the state stays in this set.
                if(state == VideoPlayerHelper.MediaState.PAUSED || state == VideoPlayerHelper.MediaState.READY || state == VideoPlayerHelper.MediaState.STOPPED || state == VideoPlayerHelper.MediaState.REACHED_END)
                {
                    if(_isPlaying && _isFinishTransition)
                    {
                        if(state == VideoPlayerHelper.MediaState.REACHED_END)
                        {
                            _videoPlayer.Play(false, 0);
                        }
                        else
                        {
                            _videoPlayer.Play(false, _videoPlayer.GetCurrentPosition());
                        }
                    }
                }
                
                if(state != VideoPlayerHelper.MediaState.PLAYING && state != VideoPlayerHelper.MediaState.PAUSED && _videoLoadCount <= 1 && _keyframeTexture != null)
                {
                    GetComponent<Renderer>().enabled = true;
                    GetComponent<Renderer>().material.mainTexture = _keyframeTexture;
                    GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, -1f);
                    GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, 1f);
                }
            }
            catch(Exception e)
            {
                // On any failure: reset the state, re-enable the component that was disabled
                // before the throw, reload the same file at the stored mesh size, and replay with
                // the stored loop flag. The reload raises _videoLoadCount, so the keyframe is no
                // longer shown.
                Debug.LogError("AUVideoSprite Error: " + e.ToString());

                _currentState = VideoPlayerHelper.MediaState.NOT_READY;
                enabled = true;
                Load(_filename, _meshWidth, _meshHeight);
                
                Play(_isPlayLoop);
            }
        }
        
        /// <summary>
        /// Acts only once initialisation has completed. On pause, it saves the position,
        /// deinitialises the player and clears the stage flags. On resume nothing runs here; Update
        /// re-initialises, reloads and seeks back to the saved position.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if(!_isVideoInited) { return; }
            
            if(pause)
            {
                _videoPlayer.OnPause();
                
                Single currentPos = _videoPlayer.GetCurrentPosition();
                
                _videoSeekPosition = currentPos;
                
                _videoPlayer.Deinit();
                
                _isVideoInited = false;
                _isVideoPrepared = false;
                _currentState = VideoPlayerHelper.MediaState.NOT_READY;
            }
        }

        /// <summary>
        /// Only REACHED_END acts. With looping, the player restarts at 0 and reports "Loop";
        /// otherwise "Completed" clears _isPlaying and notifies listeners.
        /// </summary>
        private void HandleStateChange(VideoPlayerHelper.MediaState newState)
        {
            if(newState == VideoPlayerHelper.MediaState.REACHED_END)
            {
                if(_isPlayLoop)
                {
                    _videoPlayer.Play(false, 0);
                    VideoSpriteDidFinishPlaying("Loop");
                }
                else
                {
                    VideoSpriteDidFinishPlaying("Completed");
                }
            }
        }

        /// <summary>
        /// Cached component lookups; Unity's object truth test also re-fetches after the cached
        /// component is destroyed.
        /// </summary>
        private AULayer layer
        {
            get {
                if(_layer) { return _layer; }
                else
                {
                    return _layer = GetComponent<AULayer>();
                }
            }
        }

        private MeshFilter meshFilter
        {
            get {
                if(_meshFilter) { return _meshFilter; }
                else
                {
                    return _meshFilter = GetComponent<MeshFilter>();
                }
            }
        }

        private MeshRenderer meshRenderer
        {
            get {
                if(_meshRenderer) { return _meshRenderer; }
                else
                {
                    return _meshRenderer = GetComponent<MeshRenderer>();
                }
            }
        }

        /// <summary>
        /// Mesh to be used with the standard Unity shader. Contains vertices, uvs, and normals.
        /// </summary>

        private Mesh mesh
        {
            // In play mode, MeshFilter.mesh gives this renderer's own mesh, and a mesh with no
            // vertices is reported as null so callers treat it as absent. In edit mode the shared
            // mesh is used.
            get {
                if(Application.isPlaying)
                {
                    if(meshFilter.mesh.vertices.Length > 0)
                    {
                        return meshFilter.mesh;
                    }
                    else { return null; }
                }
                else
                {
                    return meshFilter.sharedMesh;
                }
            }
            set {
                if(Application.isPlaying)
                {
                    meshFilter.mesh = value;
                }
                else
                {
                    meshFilter.sharedMesh = value;
                }
            }
        }

        /// <summary>
        /// Standard unity material for the attached MeshRenderer
        /// </summary>

        private Material material
        {
            // Play mode uses the renderer's own material instance, edit mode the shared one;
            // DestroyCurrentMaterial destroys only in play mode, so the shared material is kept.
            get {
                if(Application.isPlaying)
                {
                    return meshRenderer.material;
                }
                else
                {
                    return meshRenderer.sharedMaterial;
                }
            }
            set {
                if(Application.isPlaying)
                {
                    meshRenderer.material = value;
                }
                else
                {
                    meshRenderer.sharedMaterial = value;
                }
            }
        }

        /// <summary>
        /// Releases the mesh, the material and both textures and deinitialises the player; clearing
        /// _hasObject stops Update's work.
        /// </summary>
        void OnDestroy()
        {
            Debug.Log("call AUVideoSprite::onDestroy()");
            DestroyCurrentMesh();
            DestroyCurrentMaterial();
            _hasObject = false;
            
            Destroy(_texture);
            Destroy(_texture2);
            if(_videoPlayer != null)
            {
                _videoPlayer.Deinit();
            }
        }

        /// <summary>
        /// Sizes the quad to the pixel size of the material's main texture; nothing happens without
        /// a material.
        /// </summary>
        private void CreateMissingMesh()
        {
            if(material)
            {
                Vector2 textureSize = new Vector2((float)material.mainTexture.width, (float)material.mainTexture.height);
                CreateMesh(textureSize);
            }
        }

        /// <summary>
        /// Change the UV mapping based on a source rect.
        /// </summary>

        private void UpdateUVs (float xStart, float yStart, float xEnd, float yEnd, int orientation)
        {
            // Coordinates are clamped to 0..1 before use.
            xStart = Mathf.Clamp01(xStart);
            xEnd = Mathf.Clamp01(xEnd);

            yStart = Mathf.Clamp01(yStart);
            yEnd = Mathf.Clamp01(yEnd);
            
            Vector2[] uvs = new Vector2[4];

            // Vertex order is top-left, top-right, bottom-left, bottom-right, as built by
            // CreateMesh. Orientation 0 maps the texture upright, and 1 turns it half a turn, so
            // the top-left vertex gets the texture's bottom-right. 2 and 3 are the two quarter
            // turns, and any other value leaves all four UVs at (0,0).
            switch (orientation)
            {
            case 0:
                uvs[0] = new Vector2(xStart, yEnd);
                uvs[1] = new Vector2(xEnd, yEnd);
                uvs[2] = new Vector2(xStart, yStart);
                uvs[3] = new Vector2(xEnd, yStart);
                break;
            case 1:
                uvs[0] = new Vector2(xEnd, yStart);
                uvs[1] = new Vector2(xStart, yStart);
                uvs[2] = new Vector2(xEnd, yEnd);
                uvs[3] = new Vector2(xStart, yEnd);
                break;
            case 2:
                uvs[0] = new Vector2(xEnd, yEnd);
                uvs[1] = new Vector2(xEnd, yStart);
                uvs[2] = new Vector2(xStart, yEnd);
                uvs[3] = new Vector2(xStart, yStart);
                break;
            case 3:
                uvs[0] = new Vector2(xStart, yStart);
                uvs[1] = new Vector2(xStart, yEnd);
                uvs[2] = new Vector2(xEnd, yStart);
                uvs[3] = new Vector2(xEnd, yEnd);
                break;
            }

            // A missing or empty mesh is logged, not thrown.
            if(mesh)
            {
                mesh.uv = uvs;
            }
            else
            {
                Debug.LogError("Can not update UVs because there is no mesh");
            }
        }

        /// <summary>
        /// Update the mesh vertices based on the new size.
        /// </summary>
        private void UpdateVertices (Vector2 newSize)
        {
            // Uses the same corner layout as CreateMesh but writes into the existing mesh, then
            // recomputes its bounds and tells the layer; nothing happens without a mesh.
            Vector3[] verts = new Vector3[4];

            AULayer.Anchor anchor = layer.anchor;
            switch (anchor)
            {
            case AULayer.Anchor.Center:
                verts[0] = new Vector3(-newSize.x / 2, newSize.y / 2, 0f);
                verts[1] = new Vector3(newSize.x / 2, newSize.y / 2, 0f);
                verts[2] = new Vector3(-newSize.x / 2, -newSize.y / 2, 0f);
                verts[3] = new Vector3(newSize.x / 2, -newSize.y / 2, 0f);
                break;
            case AULayer.Anchor.BottomLeft:
                verts[0] = new Vector3(0, newSize.y, 0f);
                verts[1] = new Vector3(newSize.x, newSize.y, 0f);
                verts[2] = new Vector3(0, 0, 0f);
                verts[3] = new Vector3(newSize.x, 0, 0f);
                break;
            case AULayer.Anchor.TopLeft:
                verts[0] = new Vector3(0, 0, 0f);
                verts[1] = new Vector3(newSize.x, 0, 0f);
                verts[2] = new Vector3(0, -newSize.y, 0f);
                verts[3] = new Vector3(newSize.x, -newSize.y, 0f);
                break;
            }
            
            if(mesh)
            {
                mesh.vertices = verts;
                mesh.RecalculateBounds();
                layer.OnVerticesUpdate();
            }
        }

        /// <summary>
        /// Create a new mesh with initial values starting with the provided values and using current settings.
        /// </summary>

        private void CreateMesh (Vector2 textureSize)
        {
            // Start with the defaults
            Vector3[] verts = new Vector3[4];
            
            // Corners follow the layer's anchor. Example for 200x100: Center gives (-100,50) to
            // (100,-50), BottomLeft gives (0,100) to (200,0), and TopLeft gives (0,0) to
            // (200,-100), hanging below the origin. Any other anchor leaves all corners at the
            // origin.
            AULayer.Anchor anchor = layer.anchor;
            switch (anchor)
            {
            case AULayer.Anchor.Center:
                verts[0] = new Vector3(-textureSize.x / 2, textureSize.y / 2, 0f);
                verts[1] = new Vector3(textureSize.x / 2, textureSize.y / 2, 0f);
                verts[2] = new Vector3(-textureSize.x / 2, -textureSize.y / 2, 0f);
                verts[3] = new Vector3(textureSize.x / 2, -textureSize.y / 2, 0f);
                break;
            case AULayer.Anchor.BottomLeft:
                verts[0] = new Vector3(0, textureSize.y, 0f);
                verts[1] = new Vector3(textureSize.x, textureSize.y, 0f);
                verts[2] = new Vector3(0, 0, 0f);
                verts[3] = new Vector3(textureSize.x, 0, 0f);
                break;
            case AULayer.Anchor.TopLeft:
                verts[0] = new Vector3(0, 0, 0f);
                verts[1] = new Vector3(textureSize.x, 0, 0f);
                verts[2] = new Vector3(0, -textureSize.y, 0f);
                verts[3] = new Vector3(textureSize.x, -textureSize.y, 0f);
                break;
            }
            
            // Triangles for the mesh
            int[] tris = new int[] { 0, 1, 2, 2, 1, 3 };
            
            // Normals all facing away from the screen (towards the default camera) for all 4.
            Vector3[] norms = new Vector3[]
            {
                new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f),
                new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f) 
            };
            
            Color[] cols = new Color[]          
                { 
                Color.white, Color.white,
                Color.white, Color.white
                };

            // Vertex colours are white, with alpha taken from the layer's world opacity when the
            // mesh is built.
            cols[0].a = cols[1].a = cols[2].a = cols[3].a = layer.worldOpacity;

            Mesh theMesh = new Mesh();
            theMesh.vertices = verts;
            
            theMesh.triangles = tris;
            theMesh.normals = norms;
            theMesh.colors = cols;
            
            // Destroy the current mesh
            DestroyCurrentMesh();
            
            // The new mesh replaces the one destroyed just above, and its UVs default to the full
            // texture, upright.
            mesh = theMesh;
            UpdateUVs(0f, 0f, 1f, 1f, 0);
        }

        /// <summary>
        /// Create a new material
        /// </summary>
        private void CreateMaterial (Texture tex)
        {
            // The shader is looked up by name. tex supplies only the material's name, since Update
            // assigns the main texture each frame. With a keyframe set, the renderer is enabled
            // here.
            Material mat = new Material(Shader.Find("AUProjectManager/VideoSpriteRGB Blended"));

                      
            if(KeyframeTexture != null)
            {
                GetComponent<Renderer>().enabled = true;
            }

            mat.name = tex.name;
            
            mat.color = Color.white;

            DestroyCurrentMaterial();
            material = mat;
        }
        
        private void DestroyCurrentMesh()
        {
            if(mesh)
            {
                // DestroyImmediate frees the old mesh at once, in edit mode as well as play mode.
                DestroyImmediate(mesh);
            }
        }

        private void DestroyCurrentMaterial()
        {
            if(Application.isPlaying && material)
            {
                DestroyImmediate(material);
            }
        }
        
        /// <summary>
        /// Zero until the first Load creates the player.
        /// </summary>
        public int VideoWidth
        {
            get
            {
                return (_videoPlayer == null) ? 0 : _videoPlayer.GetVideoWidth();
            }
        }
        
        public int VideoHeight
        {
            get
            {
                return (_videoPlayer == null) ? 0 : _videoPlayer.GetVideoHeight();
            }
        }
        
        /// <summary>
        /// False means the next preparation in Update refits the mesh to the video; only the
        /// five-argument Load with stretch false sets it false.
        /// </summary>
        bool _meshUpdated = true;
        Vector3 _centringOffset = Vector3.zero; // offset added by the last aspect fit
        /// <summary>
        /// Passed to the player's Load; only the five-argument Load changes it.
        /// </summary>
        bool _playAudio = true;
    }
}
