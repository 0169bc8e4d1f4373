using UnityEngine;
using System;


namespace Calmenia.BookEngine.CrazyHairDay
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	[AddComponentMenu("Calmenia/AU Video Sprite")]
	public class AUVideoSprite : AUListenableMonoBehaviour<AUVideoSpriteListener>, AUSceneListener {
		/// <summary>
		/// Number of frames after a reload during which the old frame is shown while the player is
		/// repeatedly seeked to 0.
		/// </summary>
		private const int _VIDEO_LOAD_DELAY = 20;
		private Texture2D _texture;									//streaming texture handle
		MeshFilter		_meshFilter			= null;					//for uv calculation
		MeshRenderer	_meshRenderer		= null;					//for uv calculation
		MeshFilter meshFilter {
			get {
				if (_meshFilter)
					return _meshFilter;
				return _meshFilter = GetComponent<MeshFilter>();
			}
		}
		MeshRenderer meshRenderer {
			get {
				if (_meshRenderer)
					return _meshRenderer;
				return _meshRenderer = GetComponent<MeshRenderer>();
			}
		}
		AULayer			_layer				= null;					//for vertice calculation
		AULayer layer {
			get {
				if (_layer)
					return _layer;

				return _layer = GetComponent<AULayer>();
			}
		}
		private string		_filename			= null;					//movie file name
		private bool		_isPlaying			= false;				//Is movie playing
		[SerializeField] private UnityEngine.Texture _keyframeTexture = null;
		public UnityEngine.Texture KeyframeTexture {
			get {
				return _keyframeTexture;
			}
			set {
				_keyframeTexture = value;
			}
		}
		IntPtr _videoSpriteObject;										// pointer to native object
		bool _hasObject = false;										// has native object
		VideoPlayerHelper _videoPlayer;									// VideoPlayerHelper object
		VideoPlayerHelper.MediaType _mediaType;							// media type
		bool _isVideoInited = false;									// flag indicating video is initialized
		bool _isVideoPrepared = false;									// flag indicating video is prepared
		float _videoSeekPosition = 0;									// video seek position
		bool _isPlayableOnTexture = false;								// flag indicating if playable on texture
		VideoPlayerHelper.MediaState _currentState 
									 = VideoPlayerHelper.MediaState.NOT_READY;
		bool _isPlayLoop;												// flag indicating if looping
		int _meshWidth;
		int _meshHeight;
		bool _meshUpdated = true;
		Vector3 _centringOffset = Vector3.zero;							// offset added by the last aspect fit
		public bool IsPlaying {
			get {
				return _isPlaying;
			}
		}
		public string videoFileName {
			get {
				return _filename;
			}
		}
		//Texture 2
		Texture2D _texture2;
		bool _isFinishTransition;									// flag is scene is transition finished
		bool _playAudio = true;
		/// <summary>
		/// This counter belongs to each video sprite. Load sets it to 1, and the
		/// Update window counts it up to 21.
		/// </summary>
		int _swapTextureCounter = 0;							// count for RenderEvent to force swap after change
		private int _videoLoadCount;			
		
		private void SwapTextures() {
			// Swaps only if the previous load's window has run out, that is, the counter went past
			// 20. A reload inside that window keeps the current pair as it is.
			if (_swapTextureCounter > _VIDEO_LOAD_DELAY) {
				//Swap Texture
				Texture2D temp = _texture;
				_texture = _texture2;
				_texture2 = temp;
			}
			_swapTextureCounter = 0;
		}
		
		
		void Awake() {
			_isFinishTransition = true;
			_videoLoadCount = 0;
			// With no still frame to show, the quad stays hidden until playback gives it a
			// texture.
			if (_keyframeTexture == null) {
				meshRenderer.enabled = false;
			}
		}
		
		/// <summary>
        /// Load Movie
        /// </summary>
        /// <param name="filename">File path to movie</param>
        /// <param name="width">Output Width</param>
        /// <param name="height">Output Height</param>
		public void Load(string filename, int width, int height, bool stretch, bool playAudio) {
			// Passing stretch as false makes the first prepared frame refit the mesh to the
			// video's aspect ratio.
			_meshUpdated = stretch;
			_playAudio = playAudio;
			Load(filename, width, height);
		}
		
		public void Load(string filename, int width, int height) {
			_filename = filename;

			// The first load builds the texture, material and mesh. Later loads rebuild only the
			// mesh, and only when the size changed.
			if (!_texture) {
				_texture = new Texture2D(0, 0, TextureFormat.RGB565, false);
				_texture.filterMode = FilterMode.Bilinear;
				_texture.wrapMode = TextureWrapMode.Clamp;
				
				DestroyCurrentMaterial();
	            CreateMaterial(_texture);
				
				DestroyCurrentMesh();
				CreateMesh(new Vector2(width, height));
				_meshWidth = width;
				_meshHeight = height;
			} else if (_meshWidth != width || _meshHeight != height) {
				DestroyCurrentMesh();
				CreateMesh(new Vector2(width, height));
				_meshWidth = width;
				_meshHeight = height;
			}
			

			// The first call only creates the player. Later calls tear down the running video
			// first, and init and load happen again in Update.
			if (!_hasObject) {
				_videoPlayer = new VideoPlayerHelper();
				_hasObject = true;
			} else {
				//Create 2nd texture
				if (!_texture2) {
					_texture2 = new Texture2D(0, 0, TextureFormat.RGB565, false);
					_texture2.filterMode = FilterMode.Bilinear;
					_texture2.wrapMode = TextureWrapMode.Clamp;
				} 
				
				_videoPlayer.OnPause();
				_videoPlayer.Deinit();
				
				//Force swap textures
				SwapTextures();	
				
				//Clear Video Texture otherwise it will display old texture
				_videoPlayer.Unload();
			
			}
			_videoPlayer.SetFilename(filename);
			// A NOT_READY state change here does not reach the loop or completion handling.
			HandleStateChange(VideoPlayerHelper.MediaState.NOT_READY);
			_currentState = VideoPlayerHelper.MediaState.NOT_READY;
			_isVideoInited = false;
			_isVideoPrepared = false;
			// Opens the frame window in which the previous texture is shown and the new video is
			// seeked to 0.
			_swapTextureCounter = 1;
			// Once this passes 1, the still frame is no longer shown.
			_videoLoadCount++;
		}
		
		/// <summary>
		/// Plays this instance.
		/// </summary>
        /// <param name="loop">If set to <c>true</c> loop.</param>
		public void Play(bool loop) {
			_isPlaying = true;
			_isPlayLoop = loop;
		}
		
		/// <summary>
		/// Stop this instance.
		/// </summary>
		public void Stop() {
			_isPlaying = false;
			_videoPlayer.Stop();
			//Stop always calls event
			VideoSpriteDidFinishPlaying("Stopped");
		}
		
		/// <summary>
		/// Pause this instance.
		/// </summary>
		public void Pause() {
			_isPlaying = false;
			_videoPlayer.Pause();
		}
		
		/// <summary>
		/// Only "Completed" clears playing and notifies listeners. The other messages have no
		/// effect.
		/// </summary>
		public void VideoSpriteDidFinishPlaying (string msg) {
			if (msg == "Loop") {
				//Loop do nothing
			} else if (msg == "Stopped") {
			} else if (msg == "Completed") {
				_isPlaying = false;
				foreach (var l in listeners) {
					l.OnVideoSpriteCompleted(this, _filename);
				}
			} else if (msg == "Switched") {
				//Do nothing
			}
		}
		
		/// <summary>
		/// AUScene scene transition ended.
		/// </summary>
		/// <param name="scene">Scene.</param>
		public void OnSceneTransitionEnded(AUScene scene) {
			Debug.Log("call OnSceneTransitionEnded");
			// Playback waits for this flag. Awake already sets it, so the wait only applies after
			// it is cleared elsewhere.
			_isFinishTransition = true;
		}
		
		/// <summary>
		/// AUScene scene ready to change.
		/// </summary>
		/// <param name="scene">Scene.</param>
		public void OnSceneReadyForChange(AUScene scene) {
		}
		
		/// <summary>
		/// AUScene scene had change.
		/// </summary>
		/// <param name="scene">Scene.</param>
		public void OnSceneWillChange(AUScene scene) {
		}
		
		/// <summary>
		/// Runs in stages over several frames: init and load, then prepare, then per-frame texture
		/// updates. Each failure throws into the catch below, which reloads.
		/// </summary>
		void Update() {
			try {
				if (!_hasObject) {
				    return;
				}
				VideoPlayerHelper.MediaState newState = _videoPlayer.GetStatus();
				if (!_isVideoInited) {
					if (!_videoPlayer.Init()) {
						Debug.Log("Could not initialize video player");
						enabled = false;
						// Disabling stops further Updates until the catch enables the component
						// again, reloads and requests play.
						throw new System.Exception(string.Format("Could not initialize video player"));
					}
					if (!_videoPlayer.Load(_filename, _mediaType, false, 0.0f, _playAudio)) {
						Debug.Log("Could not load video '" + _filename +
							"' for media type " + _mediaType + " in initialization");
						enabled = false;
						throw new System.Exception(string.Format("Could not load video '\"{0}\"' for media type \"{1}\" in initialization", _filename, _mediaType));
					}
					_isVideoInited = true;
				} else if (!_isVideoPrepared) {
					// Are we preparing or buffering yet?
					if (newState == VideoPlayerHelper.MediaState.ERROR) {
						Debug.Log("Could not load video '" + _filename +
							"' for media type " + _mediaType + " in preparation");
						enabled = false;
						throw new System.Exception(string.Format("Could not load video '\"{0}\"' for media type \"{1}\" in preparation", _filename, _mediaType));
					}
					// Treats states below ERROR as prepared or buffering. This relies on the order
					// of the MediaState values.
					if ((int) newState < (int) VideoPlayerHelper.MediaState.ERROR) {
						// Check to see if we can render the video to a
						// texture.
						_isPlayableOnTexture = _videoPlayer.IsPlayableOnTexture();
						if (_isPlayableOnTexture) {
							// Give the video ID to VideoPlayerHelper so
							// that it can acquire it when it needs it, and
							// then seek there.
							int textureID = _texture.GetNativeTextureID();
							_videoPlayer.SetVideoTextureID(textureID);
							// Resumes from the position saved when the application paused.
							if (_videoSeekPosition > 0) {
								_videoPlayer.SeekTo(_videoSeekPosition);
							}
						} else {
							// It must be a movie, so get its state for
							// playing fullscreen.
							newState = _videoPlayer.GetStatus();
							_currentState = newState;
						}
						_isVideoPrepared = true;
						
						//Stretch UV mapping if from video
						if (!_meshUpdated) {
							_meshUpdated = true;
							float videoWidth = (float)_videoPlayer.GetVideoWidth();
							float videoHeight = (float)_videoPlayer.GetVideoHeight();
							
							// Fits the video inside the mesh and centres it. With a 1920x1080
							// video on a 1024x768 mesh, 1.875 > 1.406, so the height becomes 576
							// and the quad moves up by (768-576)/2 = 96.
							transform.localPosition -= _centringOffset;
							if ((videoWidth/_meshWidth) > (videoHeight/_meshHeight)) {
								videoHeight = videoHeight*_meshWidth/videoWidth;
								videoWidth = _meshWidth;
								_centringOffset = new Vector3(0f, (_meshHeight-videoHeight)/2.0f, 0f);
								transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y+(_meshHeight-videoHeight)/2.0f, transform.localPosition.z);
							} else {
								videoWidth = videoWidth*_meshHeight/videoHeight;
								videoHeight = _meshHeight;
								_centringOffset = new Vector3((_meshWidth-videoWidth)/2.0f, 0f, 0f);
								transform.localPosition = new Vector3(transform.localPosition.x+(_meshWidth-videoWidth)/2.0f, transform.localPosition.y, transform.localPosition.z);
							}
							
							// The new mesh is created with the current layer anchor, so the
							// centring offset assumes that anchor.
							CreateMesh(new Vector2(videoWidth, videoHeight));
						}
						
					}
				} else if (_isPlayableOnTexture) {
					// update the video data
				    VideoPlayerHelper.MediaState newState1 = _videoPlayer.UpdateVideoData();
					// The native player renders outside Unity, so Unity's cached GL state is reset
					// here.
					GL.InvalidateState();
					
					if (newState1 != _currentState) {
						HandleStateChange(newState1);
						_currentState = newState1;
					}
					//Swap Texture
					if (_swapTextureCounter >= 1 && _swapTextureCounter <= _VIDEO_LOAD_DELAY) {
						
							
						//Set the previous texture
						if (_texture2 != null) {
							meshRenderer.material.mainTexture = _texture2;
							meshRenderer.material.mainTextureScale = new Vector2(1, 1);
							meshRenderer.material.mainTextureOffset = new Vector2(0, 0);
						}
						
						_videoPlayer.SeekTo(0);
						
						//Call 20 seek to force videoplayer to preload next texture
						
						_swapTextureCounter++;
					} else {
					    //switch states to load new texture if needed
					    VideoPlayerHelper.MediaState status = _videoPlayer.GetStatus();
						// The video texture is bound only while it has real frames. In other
						// states the mesh keeps its current texture.
						if (status == VideoPlayerHelper.MediaState.PLAYING || status == VideoPlayerHelper.MediaState.PAUSED) {
							
							//Render the texture
							meshRenderer.material.mainTexture = _texture;
							
							meshRenderer.material.mainTextureScale = new Vector2(1, 1);
							meshRenderer.material.mainTextureOffset = new Vector2(0, 0);
							
							if (meshRenderer.enabled == false) {
								meshRenderer.enabled = true;
							}
						}
					}
					
				} else {
					// Not playable on texture, so just respond to state changes
				    if (newState != _currentState) {
				        HandleStateChange(newState);
				        _currentState = newState;
				    }
				}
				/**
				 * Start playback when
				 *  - video player is paused, ready, stopped, not ready
				 *  - playing has been requested
				 *  - the scene transition has finished
				 */
		        if (newState == VideoPlayerHelper.MediaState.PAUSED
		            || newState == VideoPlayerHelper.MediaState.READY
		            || newState == VideoPlayerHelper.MediaState.STOPPED
		            || newState == VideoPlayerHelper.MediaState.NOT_READY) {
					
															
		            if (_isPlaying && _isFinishTransition) {
						// NOT_READY restarts from the beginning. The other states resume from the
						// current position.
						if (newState == VideoPlayerHelper.MediaState.NOT_READY) {
							_videoPlayer.Play(false, 0.0f);
						} else {
		                	_videoPlayer.Play(false, _videoPlayer.GetCurrentPosition());
						}
		            }
		        }
				// The still frame is shown only before the first video has played, not after later
				// reloads.
				if (newState != VideoPlayerHelper.MediaState.PLAYING && newState != VideoPlayerHelper.MediaState.PAUSED && _videoLoadCount <= 1) {
					if (_keyframeTexture != null) {
						meshRenderer.enabled = true;
						meshRenderer.material.mainTexture = _keyframeTexture;
						// This scale and offset flip the still frame vertically, matching the
						// orientation of the video texture.
						meshRenderer.material.mainTextureScale = new UnityEngine.Vector2(1, -1);
						meshRenderer.material.mainTextureOffset = new UnityEngine.Vector2(0, 1);
					}
				}

		    } catch (Exception e) {
				Debug.LogError("AUVideoSprite Error: " + e.ToString());
				// Recovery reloads the same file at the same mesh size and asks to play again with
				// the previous loop setting.
				_currentState = VideoPlayerHelper.MediaState.NOT_READY;
				enabled = true;
				Load(_filename, _meshWidth, _meshHeight);
				Play(_isPlayLoop);
			}
		}
		
		
		/// <summary>
		/// Saves the position and tears the player down on pause. Update then runs the init and
		/// load stage again on resume.
		/// </summary>
		void OnApplicationPause(bool pause) {
			if (!_isVideoInited) {
				return;
			}
			
	        if(pause) {
	            // need to pause/de-init
	            _videoPlayer.OnPause();
				_videoSeekPosition = _videoPlayer.GetCurrentPosition();
	            _videoPlayer.Deinit();
	            _isVideoInited = false;
				_isVideoPrepared = false;
				_currentState = VideoPlayerHelper.MediaState.NOT_READY;
			}
		}
		
		private void HandleStateChange(VideoPlayerHelper.MediaState newState) {
		      // REACHED_END counts as the end of the video. Looping restarts it from 0, otherwise
		      // completion is reported.
		      if (newState == VideoPlayerHelper.MediaState.REACHED_END) {
		          if (_isPlayLoop) {
			          _videoPlayer.Play(false, 0.0f);
					  //VIDEO CALLBACK
		              VideoSpriteDidFinishPlaying("Loop");
		              return;
		          }
		            
		          //VIDEO CALLBACK 
		          VideoSpriteDidFinishPlaying("Completed");
		      }
		  }
		
		/// <summary>
        /// Gets or sets the mesh.
        /// </summary>
        /// <value>The mesh.</value>
		private Mesh mesh {
			get {
				if (Application.isPlaying) {
					// In play mode, a mesh with no vertices counts as no mesh.
					return (Mesh.Equals(meshFilter.mesh.vertices.Length, 0)) ? null : meshFilter.mesh;
				} else {
					return meshFilter.sharedMesh;	
				}
			}set {
				if (Application.isPlaying) {
					meshFilter.mesh = value;
				} else {
					meshFilter.sharedMesh = value;
				}
			}
		}
		
		 /// <summary>
        /// Gets or sets the material.
        /// </summary>
        /// <value>The material.</value>
		private Material material {
			get {
				if (Application.isPlaying)
					return meshRenderer.material;
				else
					return meshRenderer.sharedMaterial;
			}set {
				if (Application.isPlaying)
					meshRenderer.material = value;
				else
					meshRenderer.sharedMaterial = value;
			}
		}
		
		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		void OnDestroy() {
			Debug.Log("call AUVideoSprite::onDestroy()");
			
			DestroyCurrentMesh();
        	DestroyCurrentMaterial();
			
			
			
			_hasObject = false;
			
			
			Destroy(_texture);
			Destroy(_texture2);
			if (_videoPlayer != null) {
				_videoPlayer.Deinit();
			}
		}
		
		/// <summary>
        /// Creates the missing mesh.
        /// </summary>
		private void CreateMissingMesh()
		{
			if (material) {
				Vector2 textureSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
				CreateMesh(textureSize);
			}
		}

        /// <summary>
        /// Updates the UVs.
        /// </summary>
        /// <param name="xStart">X start.</param>
		/// <param name="yStart">Y start.</param>
        /// <param name="xEnd">X end.</param>
		/// <param name="yEnd">Y end.</param>
		/// <param name="ori">oritentation (0==landscape, 1=flip horizontal, 2=flip verical, 3=portrait</param>
		private void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, int ori) {
			// Clamps each coordinate to 0..1, so UVs never reach beyond the texture.
			xStart = Mathf.Clamp01(xStart);
			xEnd = Mathf.Clamp01(xEnd);
			yStart = Mathf.Clamp01(yStart);
			yEnd = Mathf.Clamp01(yEnd);
						
			var uv = new Vector2[4];
			// An ori value outside 0 to 3 leaves all four UVs at zero.
			switch (ori) {
				case 0:
					uv[0]	= new Vector2(xStart, yEnd);
					uv[1]	= new Vector2(xEnd, yEnd);
					uv[2] 	= new Vector2(xStart, yStart);
					uv[3] 	= new Vector2(xEnd, yStart);
					break;
				case 1:
					uv[0]	= new Vector2(xEnd, yStart);
					uv[1]	= new Vector2(xStart, yStart);
					uv[2] 	= new Vector2(xEnd, yEnd);
					uv[3] 	= new Vector2(xStart, yEnd);
					break;
				case 2:
					uv[0]	= new Vector2(xEnd, yEnd);
					uv[1]	= new Vector2(xEnd, yStart);
					uv[2] 	= new Vector2(xStart, yEnd);
					uv[3] 	= new Vector2(xStart, yStart);
					break;
				case 3:
					uv[0]	= new Vector2(xStart, yStart);
					uv[1]	= new Vector2(xStart, yEnd);
					uv[2] 	= new Vector2(xEnd, yStart);
					uv[3] 	= new Vector2(xEnd, yEnd);
					break;
			}
			
			if (mesh) {
				mesh.uv = uv;
			} else {
				Debug.LogError("Can not update UVs because there is no mesh");
			}
        }
	
        /// <summary>
        /// Updates the vertices.
        /// </summary>
		/// <param name="newSize">New size.</param>
		private void UpdateVertices(Vector2 newSize) {
			var vertices	= new Vector3[4];
			AULayer.Anchor anchor = layer.anchor;
			
			// Anchors other than Center, BottomLeft and TopLeft leave every vertex at the origin.
			if(anchor == AULayer.Anchor.Center){
				vertices[0]		= new Vector3(-newSize.x/2,  newSize.y/2, 0f);
				vertices[1]		= new Vector3( newSize.x/2,  newSize.y/2, 0f);
				vertices[2]		= new Vector3(-newSize.x/2, -newSize.y/2, 0f);
				vertices[3]		= new Vector3( newSize.x/2, -newSize.y/2, 0f);
			}else if(anchor == AULayer.Anchor.BottomLeft){
				vertices[0]		= new Vector3(0f, newSize.y, 0f);
				vertices[1]		= new Vector3(newSize.x, newSize.y, 0f);
				vertices[2]		= new Vector3(0f, 0f, 0f);
				vertices[3]		= new Vector3(newSize.x, 0f, 0f);	
			} else if(anchor == AULayer.Anchor.TopLeft){
				vertices[0]		= new Vector3(0f, 0f, 0f);
				vertices[1]		= new Vector3(newSize.x, 0f, 0f);
				vertices[2]		= new Vector3(0f, -newSize.y, 0f);
				vertices[3]		= new Vector3(newSize.x, -newSize.y, 0f);
			}
			
			if (mesh) {
				mesh.vertices = vertices;
   		 		mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
        	}
			
		}
		
		/// <summary> 
        /// Creates the mesh.
        /// </summary>
		/// <param name="textureSize">Texture size.</param>
        private void CreateMesh(Vector2 textureSize) {
			Vector3[] vertices = new Vector3[4];
			AULayer.Anchor anchor = layer.anchor;
			
			if(anchor == AULayer.Anchor.Center){
				vertices[0]		= new Vector3(-textureSize.x/2,  textureSize.y/2, 0f);
				vertices[1]		= new Vector3( textureSize.x/2,  textureSize.y/2, 0f);
				vertices[2]		= new Vector3(-textureSize.x/2, -textureSize.y/2, 0f);
				vertices[3]		= new Vector3( textureSize.x/2, -textureSize.y/2, 0f);
			}else if(anchor == AULayer.Anchor.BottomLeft){
				vertices[0]		= new Vector3(0f, textureSize.y, 0f);
				vertices[1]		= new Vector3(textureSize.x, textureSize.y, 0f);
				vertices[2]		= new Vector3(0f, 0f, 0f);
				vertices[3]		= new Vector3(textureSize.x, 0f, 0f);	
			} else if(anchor == AULayer.Anchor.TopLeft){
				vertices[0]		= new Vector3(0f, 0f, 0f);
				vertices[1]		= new Vector3(textureSize.x, 0f, 0f);
				vertices[2]		= new Vector3(0f, -textureSize.y, 0f);
				vertices[3]		= new Vector3(textureSize.x, -textureSize.y, 0f);
			}
			
            // Two triangles share the edge between vertices 1 and 2. The vertex order is top-left,
            // top-right, bottom-left, bottom-right.
            var triangles	= new int[] {0, 1, 2, 2, 1, 3};
            var normals		= new Vector3[4];
            var normal		= new Vector3(0f, 0f, -1f);
				normals[0]	= normal;
				normals[1]	= normal;
				normals[2]	= normal;
				normals[3]	= normal;
            
            var colors		= new Color[4];
			Color color		= Color.white;
			// Vertex alpha takes the layer's opacity at creation time. Later opacity changes need
			// a new mesh.
			color.a = layer.worldOpacity;
            colors[0]		= color;
            colors[1]		= color;
            colors[2]		= color;
            colors[3]		= color;

            Mesh plane		= new Mesh();
            plane.vertices	= vertices;
            plane.triangles	= triangles;
            plane.normals	= normals;
            plane.colors	= colors;
			
			// Destroying the current mesh before assigning avoids keeping two meshes. In play
			// mode, the mesh getter's own access makes a per-instance copy.
			DestroyCurrentMesh();
			this.mesh = plane;
			UpdateUVs(0.0f, 0.0f, 1.0f, 1.0f, 0);
		}
		
		/// <summary>
        /// Creates the material.
        /// </summary>
        /// <param name="tex">Tex.</param>
        private void CreateMaterial(Texture tex) {
			var mat = new Material(Shader.Find("AUProjectManager/VideoSpriteRGB Blended"));
			if (KeyframeTexture != null) {
				meshRenderer.enabled = true;
			}
			mat.name =  tex.name;
			mat.color = Color.white;
			DestroyCurrentMaterial();
            this.material = mat;
		}
		
		/// <summary>
        /// Destroies the current mesh.
        /// </summary>
		private void DestroyCurrentMesh() {
			if (mesh) {
				DestroyImmediate(mesh);
			}
		}
		
		/// <summary>
        /// Destroies the current material
        /// </summary>
		private void DestroyCurrentMaterial() {
			// Materials are destroyed only in play mode, so the shared material asset is never
			// destroyed in the editor.
			if (Application.isPlaying && material) {
				 DestroyImmediate(material);
			}
		}
		
		public int VideoWidth {
			get {
				if (_videoPlayer == null) {
					return 0;
				} else {
					return _videoPlayer.GetVideoWidth();
				}
			}
		}
		
		public int VideoHeight {
			get {
				if (_videoPlayer == null) {
					return 0;
				} else {
					return _videoPlayer.GetVideoHeight();
				}
			}
		}
		
	}
}
