/*
 * Plays a video file onto a quad mesh through a VideoPlayerHelper and advances it one step per
 * frame in Update. Load builds the texture, material and mesh, creates or resets the player and
 * clears the init and prepare flags. Update then initialises and loads the player, prepares it
 * (optionally refitting the mesh to the video's aspect ratio) and copies frames into the texture.
 * It also starts playback whenever Play was requested and the scene transition has ended. On a
 * reload, a second texture stays on screen for a short window while the new video seeks to zero,
 * and listeners are told when a non-looping video completes.
 */
using UnityEngine;
using System;
using Calmenia.BookEngine.Born;

namespace Calmenia.BookEngine.Born {
	/// <summary>
	/// Needs AULayer, MeshRenderer and MeshFilter on the same object and runs in edit mode too,
	/// which is why the mesh and material properties switch to shared assets outside play mode.
	/// </summary>
	[AddComponentMenu("Calmenia/AU Video Sprite")]
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	[ExecuteInEditMode]
	public class AUVideoSprite : AUListenableMonoBehaviour<AUVideoSpriteListener>, AUSceneListener {
		
		/// <summary>
		/// Number of Update frames after each Load during which _texture2 is shown and the player
		/// is held at position zero.
		/// </summary>
		private const int _VIDEO_LOAD_DELAY = 20;
		/// <summary>
		/// Still image shown while the first loaded video is neither playing nor paused.
		/// </summary>
		[SerializeField]	
		private	Texture _keyframeTexture;
		public Texture KeyframeTexture{
			get {
				return this._keyframeTexture;
			}

			set {
				this._keyframeTexture = value;
			}
		}

		/// <summary>
		/// Texture whose native ID is handed to the player, so decoded frames land directly in it.
		/// </summary>
		private Texture2D _texture;
	
		/// <summary>
		/// False means the mesh must still be refitted to the video's aspect once the video is
		/// prepared; Load's stretch argument sets it, so stretch=true keeps the requested size.
		/// </summary>
		private bool _meshUpdated = true;
		private Vector3 _centringOffset = Vector3.zero; // offset added by the last aspect fit
		private MeshFilter _meshFilter;
		private MeshRenderer _meshRenderer;
		private AULayer _layer;
		private string _filename;
		private bool _playAudio = true;
		private bool _isPlaying;
		
		private IntPtr _videoSpriteObject;
		/// <summary>
		/// Set once the player exists; Update does nothing until then, and OnDestroy clears it.
		/// </summary>
		private bool _hasObject = false;
		private VideoPlayerHelper _videoPlayer = null;
		private VideoPlayerHelper.MediaType _mediaType = VideoPlayerHelper.MediaType.MEDIA_TYPE_VIDEO;
		private bool _isVideoInited = false;
		private bool _isVideoPrepared = false;
		/// <summary>
		/// Playback position saved on application pause and sought to when the video is prepared
		/// again.
		/// </summary>
		private float _videoSeekPosition = 0.0f;
		private bool _isPlayableOnTexture = false;
		private bool _isPlayLoop = false;
		private VideoPlayerHelper.MediaState _currentState = VideoPlayerHelper.MediaState.NOT_READY;
		private int _meshWidth = 0;
		private int _meshHeight = 0;
		/// <summary>
		/// Holds the previous video's frame so it can be shown while a newly loaded video starts.
		/// </summary>
		private Texture2D _texture2 = null;
		/// <summary>
		/// Each instance has its own counter. Load sets it to 1, Update counts it
		/// up to _VIDEO_LOAD_DELAY, and SwapTextures reads it.
		/// </summary>
		private int _swapTextureCounter = 0;
		/// <summary>
		/// Update only starts playback while this is true; Awake and OnSceneTransitionEnded set it.
		/// </summary>
		private bool _isFinishTransition = false;
		/// <summary>
		/// Counts Load calls; the keyframe texture is used only while this is at most 1.
		/// </summary>
		private int _videoLoadCount = 0;
		
		public AUVideoSprite() {
		}
		
		public bool IsPlaying {
			get { return _isPlaying; }
		}
		
		public string videoFileName
		{
			get { return _filename; }
		}
	
		/// <summary>
		/// Called during a reload. Swaps only if the previous load's window has fully run: the
		/// counter starts at 1 and Update raises it to 21 after 20 frames, so 21 swaps and the last
		/// shown video texture becomes _texture2. A reload that comes sooner leaves _texture2 as it
		/// was. The counter is reset either way.
		/// </summary>
		void SwapTextures(){
			if(_swapTextureCounter > _VIDEO_LOAD_DELAY){
				var swapTexture = _texture;
				_texture = _texture2;
				_texture2 = swapTexture;
			}
			_swapTextureCounter = 0;
		}

		/// <summary>
		/// Playback is not held back by a scene transition unless something clears the flag; the
		/// renderer stays hidden until video frames or a keyframe are available.
		/// </summary>
		void Awake() { 
			_isFinishTransition = true;
			_videoLoadCount  = 0;

			if(_keyframeTexture == null){
				meshRenderer.enabled = false;
			}
		}

		public void Load(string filename, int width, int height, bool stretch, bool playAudio) {
			_meshUpdated = stretch;
			_playAudio = playAudio;
			Load(filename, width, height);
		}

		/// <summary>
		/// The first call creates a 1x1 texture, material and mesh; later calls rebuild the mesh
		/// only if the size changed. "false == _texture" uses Unity's object test, so a destroyed
		/// texture also counts as missing.
		/// </summary>
		public void Load(string filename, int width, int height) {
			_filename = filename;

			if( false == _texture) {
				_texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
				_texture.filterMode = FilterMode.Bilinear;
				_texture.wrapMode = TextureWrapMode.Clamp;
				DestroyCurrentMaterial();
				CreateMaterial(_texture);
				DestroyCurrentMesh();
				CreateMesh(new Vector2(width, height));
				_meshWidth = width;
				_meshHeight = height;
			} else {
				if(_meshWidth != width || _meshHeight != height) {
					DestroyCurrentMesh();
					CreateMesh(new Vector2(width, height));
					_meshWidth = width;
					_meshHeight = height;
				}
			}

			// The player is created once; later loads pause, deinitialise and unload it, swapping
			// textures in between, and then reuse it.
			if( false == _hasObject ) {				
				_videoPlayer = new VideoPlayerHelper();
				_hasObject = true;
			} else {
				// _texture2 is only created on the second and later loads.
				if(_texture2 == false) {
					_texture2 = new Texture2D(0,0, TextureFormat.RGBA32, false);
					_texture2.filterMode = FilterMode.Bilinear;
					_texture2.wrapMode = TextureWrapMode.Clamp;
				}
				_videoPlayer.OnPause();
				_videoPlayer.Deinit();
				SwapTextures();
				_videoPlayer.Unload();
			}

			_videoPlayer.SetFilename(filename);
			HandleStateChange(VideoPlayerHelper.MediaState.NOT_READY);
			_currentState = VideoPlayerHelper.MediaState.NOT_READY;
			// Clearing both flags makes Update run init, load and prepare again from scratch.
			_isVideoInited = false;
			_isVideoPrepared = false;
			// Opens the delay window that Update counts from 1 up to _VIDEO_LOAD_DELAY.
			_swapTextureCounter = 1;
			_videoLoadCount++;
		}

		/// <summary>
		/// Only records the request; Update calls the player's Play once the state and transition
		/// flag allow it.
		/// </summary>
		public void Play(bool loop) {
			_isPlaying = true;
			_isPlayLoop = loop;
		}

		/// <summary>
		/// The "Stopped" message reaches no listener, so Stop gives no completion callback.
		/// </summary>
		public void Stop() {
			_isPlaying = false;
			_videoPlayer.Stop();
			VideoSpriteDidFinishPlaying("Stopped");
		}

		public void Pause() {
			_isPlaying = false;
			_videoPlayer.Pause();
		}

		/// <summary>
		/// Only "Completed" changes anything: it clears _isPlaying and notifies each listener; the
		/// other messages have no effect.
		/// </summary>
		public void VideoSpriteDidFinishPlaying(string msg) {
			if(msg == "Loop") {
			}
			else if(msg == "Stopped") {
			}
			else if(msg == "Completed") {
				_isPlaying = false;
				foreach (AUVideoSpriteListener listener in listeners) {
					listener.OnVideoSpriteCompleted(this, _filename);
				}
			}
			else if(msg == "Switched") {
			}
		}
		#region AUSceneListener implementation
		public void OnSceneTransitionEnded(AUScene scene)
		{
			Debug.Log("call OnSceneTransitionEnded");
			_isFinishTransition = true;
		}

		public void OnSceneWillChange(AUScene scene)
		{
		}
		#endregion

		void Update() {
			try {
				if( false == _hasObject ) {
					return;
				}
		
				VideoPlayerHelper.MediaState videoState = _videoPlayer.GetStatus();
		
				// First phase after a Load or a resume: Init and Load the player. A failure
				// disables the component and throws, and the catch below re-enables it and
				// reloads.
				if( false == _isVideoInited ) {
					if( false == _videoPlayer.Init()) {
						Debug.Log("Could not initialize video player");
						enabled = false;
						throw( new Exception(string.Format("Could not initialize video player")) );
					}
					if( false == _videoPlayer.Load(_filename, _mediaType, false, 0.0f, _playAudio)) {
						Debug.Log("Could not load video '" + _filename + "' for media type " + _mediaType + " in initialization");
						enabled = false;
						throw( new Exception(string.Format("Could not load video '\"{0}\"' for media type \"{1}\" in initialization", _filename, _mediaType)) );
					}
					_isVideoInited = true;
				} else if( false == _isVideoPrepared ) {
					if(videoState == VideoPlayerHelper.MediaState.ERROR) {
						Debug.Log("Could not load video '" + _filename + "' for media type " + _mediaType + " in preparation");
						enabled = false;
						throw( new Exception(string.Format("Could not load video '\"{0}\"' for media type \"{1}\" in preparation", _filename, _mediaType)) );
					}
					// Depends on the order of MediaState values: states ordered below NOT_READY
					// are taken to mean the video is loaded.
					if(videoState < VideoPlayerHelper.MediaState.NOT_READY) {
						_isPlayableOnTexture = _videoPlayer.IsPlayableOnTexture();
						if(_isPlayableOnTexture) {
							int videoTextureID = _texture.GetNativeTextureID();
							_videoPlayer.SetVideoTextureID(videoTextureID);
							// A positive position exists only after an application pause, so
							// playback resumes where it stopped.
							if(_videoSeekPosition > 0) {
								_videoPlayer.SeekTo(_videoSeekPosition);
							}
						} else {
							// read the current video state after loading the video file since
							// video state might have changed while loading (e.g. if file was not
							// found). If the video is playable on texture, the state must not be
							// read here (the video might not be loaded yet).
							videoState = _videoPlayer.GetStatus();
							_currentState = videoState;
						}
						_isVideoPrepared = true;
						// Fits the video inside the mesh box and centres it. Example: mesh
						// 400x300, video 1920x1080; 4.8 > 3.6, so height becomes 1080*400/1920 =
						// 225, width 400, and the object moves up by (300-225)/2 = 37.5.
						if(false == _meshUpdated) {
							_meshUpdated = true;
							float width = (float)_videoPlayer.GetVideoWidth();
							float height = (float)_videoPlayer.GetVideoHeight();
							
							// Undoes the previous fit's shift so repeated fits do not accumulate
							// offsets.
							transform.localPosition -= _centringOffset;
							if(width/_meshWidth > height/_meshHeight) {
								height = height*_meshWidth/width;
								width = _meshWidth;
								_centringOffset = new Vector3(0f, (_meshHeight - height)/2, 0f);
								transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + (_meshHeight - height)/2, transform.localPosition.z);
							} else {
								width = width*_meshHeight/height;
								height = _meshHeight;
								_centringOffset = new Vector3((_meshWidth - width)/2, 0f, 0f);
								transform.localPosition = new Vector3(transform.localPosition.x + (_meshWidth - width)/2, transform.localPosition.y, transform.localPosition.z);
							}

							CreateMesh(new Vector2(width, height));
						}
					}
				} else if(_isPlayableOnTexture) {
					// UpdateVideoData refreshes the texture and returns the new state;
					// GL.InvalidateState resets Unity's cached render state after the player has
					// rendered on its own.
					VideoPlayerHelper.MediaState newState = _videoPlayer.UpdateVideoData();
					GL.InvalidateState();
					 
					if(newState != _currentState) {
						HandleStateChange(newState);
						_currentState = newState;
					}
					
					// During the delay window after a load, shows the previous video's texture
					// with plain UVs and keeps seeking to zero, so the new video starts from the
					// beginning once the window ends.
					if(_swapTextureCounter >= 1 && _swapTextureCounter <= _VIDEO_LOAD_DELAY) {
						if(_texture2 != null) {
							meshRenderer.material.mainTexture = _texture2;
							meshRenderer.material.mainTextureScale = new Vector2(1.0f, 1.0f);
							meshRenderer.material.mainTextureOffset = new Vector2(0.0f, 0.0f);
						}
						_videoPlayer.SeekTo(0);
						_swapTextureCounter++;
					} else {
						// After the window, switches to the live texture only once the player is
						// playing or paused, and shows the renderer if the keyframe had not.
						VideoPlayerHelper.MediaState __mediaState = _videoPlayer.GetStatus();
						if(__mediaState == VideoPlayerHelper.MediaState.PLAYING ||
							__mediaState == VideoPlayerHelper.MediaState.PAUSED) {
							meshRenderer.material.mainTexture = _texture;
							meshRenderer.material.mainTextureScale = new Vector2(1.0f, 1.0f);
							meshRenderer.material.mainTextureOffset = new Vector2(0.0f, 0.0f);
							if(!meshRenderer.enabled) {
								meshRenderer.enabled = true;
							}
						}
					}
				} else if(videoState != _currentState) {
					HandleStateChange(videoState);
					_currentState = videoState;
				}
				
				// Runs every frame while playback is wanted: after the end it restarts at zero,
				// otherwise it resumes at the current position. Looping is not passed to the
				// player; HandleStateChange replays on REACHED_END.
				if (videoState == VideoPlayerHelper.MediaState.PAUSED
				    || videoState == VideoPlayerHelper.MediaState.READY
				    || videoState == VideoPlayerHelper.MediaState.STOPPED
				    || videoState == VideoPlayerHelper.MediaState.REACHED_END) {
					if (_isPlaying && _isFinishTransition) {

						if (videoState == VideoPlayerHelper.MediaState.REACHED_END) {

							_videoPlayer.Play(false, 0.0f);
						} else {
							_videoPlayer.Play(false,
							                  _videoPlayer.GetCurrentPosition ());
						}
					
					}
				}

				// The keyframe shows only before a second load; UV scale -1 with offset 1 flips it
				// vertically.
				if(videoState != VideoPlayerHelper.MediaState.PLAYING
				   && videoState != VideoPlayerHelper.MediaState.PAUSED 
				   && ( _videoLoadCount <= 1)
				   && _keyframeTexture != null){

					meshRenderer.enabled = true;
					meshRenderer.material.mainTexture = _keyframeTexture ;
					meshRenderer.material.mainTextureScale = 
						new Vector2 (1.0f, -1.0f);
					meshRenderer.material.mainTextureOffset = 
						new Vector2 (0.0f, 1.0f);
				}

			} catch(Exception e) {
				Debug.LogError("AUVideoSprite Error: " + e.ToString());
				_currentState = VideoPlayerHelper.MediaState.NOT_READY;
				enabled = true;
				Load(_filename, _meshWidth, _meshHeight);
				Play(_isPlayLoop);
			}
		}
		
		/// <summary>
		/// On pause, saves the position and tears the player down; on resume the cleared init flag
		/// makes Update initialise again and the prepare step seeks to the saved position.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			if( false == _isVideoInited ) {
				return;
			}
			if( pause ) {
				_videoPlayer.OnPause();
				
				// store position to restart at right position when resuming
				_videoSeekPosition = _videoPlayer.GetCurrentPosition();
				
				_videoPlayer.Deinit();
				_isVideoInited = false;
				_isVideoPrepared = false;
				_currentState = VideoPlayerHelper.MediaState.NOT_READY;
			} else {
				// service is resumed in Update()
			}
		}
		
		/// <summary>
		/// Only REACHED_END is acted on: looping replays from zero, otherwise listeners get the
		/// completion.
		/// </summary>
		private void HandleStateChange(VideoPlayerHelper.MediaState newState) {
			if(newState == VideoPlayerHelper.MediaState.REACHED_END) {
				if(_isPlayLoop) {
					_videoPlayer.Play(false, 0.0f);
					VideoSpriteDidFinishPlaying("Loop");
				} else {
					VideoSpriteDidFinishPlaying("Completed");
				}
			}
		}
		
		/// <summary>
		/// Cached component lookups; Unity's object test also refetches a cached component that was
		/// destroyed.
		/// </summary>
		private AULayer layer
		{
			get
			{
				if( _layer )
					return _layer;
	
				return _layer = GetComponent<AULayer>();
			}
		}
	
		private MeshFilter meshFilter
		{
			get
			{
				if( _meshFilter )
					return _meshFilter;
	
				return _meshFilter = GetComponent<MeshFilter>();
			}
		}
	
		private MeshRenderer meshRenderer
		{
			get
			{
				if( _meshRenderer )
					return _meshRenderer;
	
				return _meshRenderer = GetComponent<MeshRenderer>();
			}
		}
	
		/// <summary>
		/// Edit mode uses the shared mesh; in play mode the per-instance mesh is used and returned
		/// as null when it has no vertices, so callers skip an empty mesh.
		/// </summary>
		private Mesh mesh
		{
			get
			{
				if( false == Application.isPlaying )
				{
					return meshFilter.sharedMesh;
				}
				else
				{
					if( meshFilter.mesh.vertices.Length > 0 )
					{
						return meshFilter.mesh;
					}
					return null;
				}
			}
			set
			{
				if( false == Application.isPlaying )
				{
					meshFilter.sharedMesh = value;
					return;
				}
				meshFilter.mesh = value;
			}
		}
	
		/// <summary>
		/// Edit mode reads and writes the shared material, play mode the renderer's own instance.
		/// </summary>
		private Material material
		{
			get
			{
				if( false == Application.isPlaying )
				{
					return meshRenderer.sharedMaterial;
				}
				else
				{
					return meshRenderer.material;
				}
			}
			set
			{
				if( false == Application.isPlaying )
				{
					meshRenderer.sharedMaterial = value;
					return;
				}
				meshRenderer.material = value;
			}
		}
		
		void OnDestroy() {
			Debug.Log("call AUVideoSprite::onDestroy()");
			DestroyCurrentMesh();
			DestroyCurrentMaterial();
			_hasObject = false;
			UnityEngine.MonoBehaviour.Destroy(_texture);
			UnityEngine.MonoBehaviour.Destroy(_texture2);
			if (_videoPlayer != null)
				_videoPlayer.Deinit();
		}
	
		/// <summary>
		/// Sizes the mesh to the material's main texture size in pixels.
		/// </summary>
		void CreateMissingMesh()
		{
			if( material )
			{
				Vector2 textureSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
				CreateMesh(textureSize);
			}
		}
		
		/// <summary>
		/// Each case fills the corners in vertex order left top, right top, left bottom, right
		/// bottom. Case 0 maps them straight with v rising upward; an ori outside 0 to 3 leaves
		/// every UV at zero.
		/// </summary>
		void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, int ori) {
			xStart = Mathf.Clamp01 (xStart);
			xEnd = Mathf.Clamp01 (xEnd);
			yStart = Mathf.Clamp01 (yStart);
			yEnd = Mathf.Clamp01 (yEnd);
			Vector2[] uvs = new Vector2[4];
			switch(ori) {
			case 0 : //normal
				uvs[0] = new Vector2(xStart, yEnd);
				uvs[1] = new Vector2(xEnd, yEnd);
				uvs[2] = new Vector2(xStart, yStart);
				uvs[3] = new Vector2(xEnd, yStart);
				break;
					
			case 1 : //H
				uvs[0] = new Vector2(xEnd, yStart);
				uvs[1] = new Vector2(xStart, yStart);
				uvs[2] = new Vector2(xEnd, yEnd);
				uvs[3] = new Vector2(xStart, yEnd);
				break;
					
			case 2 : //180
				uvs[0] = new Vector2(xEnd, yEnd);
				uvs[1] = new Vector2(xEnd, yStart);
				uvs[2] = new Vector2(xStart, yEnd);
				uvs[3] = new Vector2(xStart, yStart);
				break;
					
			case 3 : //V
				uvs[0] = new Vector2(xStart, yStart);
				uvs[1] = new Vector2(xStart, yEnd);
				uvs[2] = new Vector2(xEnd, yStart);
				uvs[3] = new Vector2(xEnd, yEnd);
				break;
			}
			
			if(mesh) {
				mesh.uv = uvs;
			} else {
				Debug.LogError("Can not update UVs because there is no mesh");
			}
		}
		
		/// <summary>
		/// Same corner layout as CreateMesh but rewrites the existing mesh and tells the layer; an
		/// anchor other than the three handled leaves all vertices at the origin.
		/// </summary>
		void UpdateVertices(Vector2 newSize) {
			Vector3[] vertices = new Vector3[4];
			AULayer.Anchor currentAnchor = layer.anchor;
			switch(currentAnchor) {
			case AULayer.Anchor.Center:
				vertices[0] = new Vector3(-newSize.x/2, newSize.y/2, 0.0f);	// Left Top
				vertices[1] = new Vector3(newSize.x/2, newSize.y/2, 0.0f);	// Right Top
				vertices[2] = new Vector3(-newSize.x/2, -newSize.y/2, 0.0f);	// Left Bottom
				vertices[3] = new Vector3(newSize.x/2, -newSize.y/2, 0.0f);	// Right Bottom
				break;

			case AULayer.Anchor.BottomLeft:
				vertices[0] = new Vector3(0.0f, newSize.y, 0.0f);	// Left Top
				vertices[1] = new Vector3(newSize.x, newSize.y, 0.0f);	// Right Top
				vertices[2] = new Vector3(0.0f, 0.0f, 0.0f);	// Left Bottom
				vertices[3] = new Vector3(newSize.x, 0.0f, 0.0f ); // Right Bottom
				break;

			case AULayer.Anchor.TopLeft:
				vertices[0] = new Vector3(0.0f, 0.0f, 0.0f);	// Left Top
				vertices[1] = new Vector3(newSize.x, 0.0f, 0.0f);	// Right Top
				vertices[2] = new Vector3(0.0f, -newSize.y, 0.0f);	// Left Bottom
				vertices[3] = new Vector3(newSize.x, -newSize.y, 0.0f); // Right Bottom
				break;
			}
			
			if(mesh) {
				mesh.vertices = vertices; // not using sharedMesh because if there are multiple instances of the sprite need to
				mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
			}
		}
	
		/// <summary>
		/// Builds the quad with its corners placed by the layer anchor, replaces the current mesh
		/// and maps the full texture onto it.
		/// </summary>
		void CreateMesh(Vector2 textureSize) {
			Vector3[] vertices = new Vector3[4];
			AULayer.Anchor currentAnchor = layer.anchor;
			switch(currentAnchor) {
			case AULayer.Anchor.Center:
				vertices[0] = new Vector3(-textureSize.x/2, textureSize.y/2, 0.0f ); // Left Top
				vertices[1] = new Vector3(textureSize.x/2, textureSize.y/2, 0.0f ); // Right Top
				vertices[2] = new Vector3(-textureSize.x/2, -textureSize.y/2, 0.0f ); // Left Bottom
				vertices[3] = new Vector3(textureSize.x/2, -textureSize.y/2, 0.0f ); // Right Bottom
				break;
			
			case AULayer.Anchor.BottomLeft:
				vertices[0] = new Vector3(0, textureSize.y, 0.0f ); // Left Top
				vertices[1] = new Vector3(textureSize.x, textureSize.y, 0.0f ); // Right Top
				vertices[2] = new Vector3(0, 0, 0.0f ); // Left Bottom
				vertices[3] = new Vector3(textureSize.x, 0, 0.0f ); // Right Bottom
				break;

			case AULayer.Anchor.TopLeft:
				vertices[0] = new Vector3(0.0f, 0.0f, 0.0f); // Left Top
				vertices[1] = new Vector3(textureSize.x, 0.0f, 0.0f); // Right Top
				vertices[2] = new Vector3(0.0f, -textureSize.y, 0.0f); // Left Bottom
				vertices[3] = new Vector3(textureSize.x, -textureSize.y, 0.0f ); // Right Bottom
				break;
			}
						
			// Two triangles, 0-1-2 and 2-1-3, share the right-top to left-bottom diagonal.
			int[] triangles = new int[] { 0, 1, 2, 2, 1, 3 };
			Vector3[] normals = new Vector3[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
			Color[] colors = new Color[4];
			Color color = Color.white;
			// Vertex alpha carries the layer's world opacity, so the mesh must be rebuilt for it
			// to take a new opacity.
			color.a = layer.worldOpacity;
			colors[0] = color;
			colors[1] = color;
			colors[2] = color;
			colors[3] = color;


			Mesh currentMesh = new Mesh();
			currentMesh.vertices = vertices;
			currentMesh.triangles = triangles;
			currentMesh.normals = normals;
			currentMesh.colors = colors;
			// Must run before the assignment, since afterwards the mesh getter would return the
			// new mesh.
			DestroyCurrentMesh();
			mesh = currentMesh;
			UpdateUVs(0,0,1,1, 0);
		}
		
		void CreateMaterial(Texture tex) {
			// Loads the shader by name; the renderer is shown straight away when a keyframe
			// exists.
			Material material = new Material(Shader.Find("BrimeNia/VideoSpriteRGB Blended"));

			if(KeyframeTexture != null){
				meshRenderer.enabled = true;
			}


			material.name = tex.name;
			material.color = Color.white;
			DestroyCurrentMaterial();
			this.material = material;
		}
	
		void DestroyCurrentMesh()
		{
			if( mesh )
				DestroyImmediate(mesh);
		}
		
		/// <summary>
		/// Destroys only in play mode, where the material is a per-renderer instance; in edit mode
		/// the shared asset is left alone.
		/// </summary>
		void DestroyCurrentMaterial()
		{
			if( Application.isPlaying && material )
			{
				DestroyImmediate(material);
			}
		}

		/// <summary>
		/// Reports 0 before the first Load creates the player.
		/// </summary>
		public int VideoWidth {
			get {
				if (_videoPlayer == null)
					return 0;
				return _videoPlayer.GetVideoWidth();
			}
		}

		public int VideoHeight {
			get {
				if (_videoPlayer == null)
					return 0;
				return _videoPlayer.GetVideoHeight();
			}
		}
	}
}
