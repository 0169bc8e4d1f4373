using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Plays a video file on its layer's quad through the video player plugin, once or in a loop,
	/// and tells its listeners when a clip played once reaches its end. The plugin draws the frames
	/// into the sprite's texture; the renderer shows from the first frame played.
	/// </summary>
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[AddComponentMenu("Calmenia/AU Video Sprite")]
	public class AUVideoSprite : AUListenableMonoBehaviour<AUVideoSpriteListener>
	{
		private Texture2D _texture;
		private VideoPlayerHelper _videoPlayer;
		private string _filename;
		private bool _isPlaying;
		private bool _isPlayLoop;
		private bool _isVideoInited;
		private bool _isVideoPrepared;
		private int _meshWidth;
		private int _meshHeight;
		private VideoPlayerHelper.MediaState _currentState = VideoPlayerHelper.MediaState.NOT_READY;

		public bool IsPlaying
		{
			get { return _isPlaying; }
		}

		void Awake()
		{
			GetComponent<Renderer>().enabled = false;
		}

		/// <summary>
		/// Replaces the clip; it waits for Play. The first load builds the texture, the material and
		/// a quad of the given size; a later load rebuilds the quad only for a new size. Update then
		/// initialises and prepares the player.
		/// </summary>
		public void Load(string filename, int width, int height)
		{
			_filename = filename;
			if (!_texture) {
				_texture = new Texture2D(1, 1, TextureFormat.RGB565, false);
				_texture.filterMode = FilterMode.Bilinear;
				_texture.wrapMode = TextureWrapMode.Clamp;
				CreateMaterial(_texture);
				CreateMesh(width, height);
			} else if (_meshWidth != width || _meshHeight != height) {
				CreateMesh(width, height);
			}

			if (_videoPlayer == null) {
				_videoPlayer = new VideoPlayerHelper();
			} else {
				// The old clip stops writing into the texture before it is unloaded.
				_videoPlayer.OnPause();
				_videoPlayer.Deinit();
				_videoPlayer.Unload();
			}
			_videoPlayer.SetFilename(filename);
			_currentState = VideoPlayerHelper.MediaState.NOT_READY;
			_isVideoInited = false;
			_isVideoPrepared = false;
		}

		/// <summary>
		/// Only sets flags; Update starts the clip once the player is ready.
		/// </summary>
		public void Play(bool loop)
		{
			_isPlaying = true;
			_isPlayLoop = loop;
		}

		/// <summary>
		/// Needs a prior Load, which creates the player.
		/// </summary>
		public void Stop()
		{
			_isPlaying = false;
			_videoPlayer.Stop();
		}

		public void Pause()
		{
			_isPlaying = false;
			_videoPlayer.Pause();
		}

		void Update()
		{
			if (_videoPlayer == null) return;

			VideoPlayerHelper.MediaState state = _videoPlayer.GetStatus();
			if (!_isVideoInited) {
				if (!_videoPlayer.Init() || !_videoPlayer.Load(_filename, VideoPlayerHelper.MediaType.MEDIA_TYPE_VIDEO, false, 0, true)) {
					Debug.LogError("AUVideoSprite Error: could not load video '" + _filename + "'");
					enabled = false;
					return;
				}
				_isVideoInited = true;
			} else if (!_isVideoPrepared) {
				if (state == VideoPlayerHelper.MediaState.ERROR) {
					Debug.LogError("AUVideoSprite Error: could not prepare video '" + _filename + "'");
					enabled = false;
					return;
				}
				// States ordered below NOT_READY mean the player has finished preparing: it draws
				// into the sprite's texture from now on.
				if (state < VideoPlayerHelper.MediaState.NOT_READY) {
					_videoPlayer.SetVideoTextureID(_texture.GetNativeTextureID());
					_isVideoPrepared = true;
				}
			} else {
				VideoPlayerHelper.MediaState newState = _videoPlayer.UpdateVideoData();
				// The plugin draws outside Unity, so Unity's cached GL state is reset.
				GL.InvalidateState();
				if (newState != _currentState) {
					HandleStateChange(newState);
					_currentState = newState;
				}
				VideoPlayerHelper.MediaState st = _videoPlayer.GetStatus();
				if (st == VideoPlayerHelper.MediaState.PLAYING || st == VideoPlayerHelper.MediaState.PAUSED) {
					GetComponent<Renderer>().material.mainTexture = _texture;
					GetComponent<Renderer>().enabled = true;
				}
			}

			// Play asked for and the player idle: a clip at its end starts again from 0, otherwise
			// it resumes where it is.
			if (_isPlaying && (state == VideoPlayerHelper.MediaState.PAUSED || state == VideoPlayerHelper.MediaState.READY ||
			                   state == VideoPlayerHelper.MediaState.STOPPED || state == VideoPlayerHelper.MediaState.REACHED_END)) {
				_videoPlayer.Play(false, state == VideoPlayerHelper.MediaState.REACHED_END ? 0 : _videoPlayer.GetCurrentPosition());
			}
		}

		/// <summary>
		/// Only the end matters: a loop starts again from 0, a clip played once tells the
		/// listeners.
		/// </summary>
		private void HandleStateChange(VideoPlayerHelper.MediaState newState)
		{
			if (newState != VideoPlayerHelper.MediaState.REACHED_END) return;
			if (_isPlayLoop) {
				_videoPlayer.Play(false, 0);
				return;
			}
			_isPlaying = false;
			foreach (AUVideoSpriteListener listener in listeners) {
				listener.OnVideoSpriteCompleted(this, _filename);
			}
		}

		/// <summary>
		/// A quad of the given size at the layer's anchor showing the whole texture; the vertex
		/// alpha is the layer's world opacity at the time.
		/// </summary>
		private void CreateMesh(int width, int height)
		{
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			Vector3 forward = new Vector3(0f, 0f, -1f);
			Color c = Color.white;
			c.a = GetComponent<AULayer>().worldOpacity;
			Mesh mesh = new Mesh();
			mesh.vertices = AUSprite.Vertices(GetComponent<AULayer>().anchor, new Vector2(width, height));
			mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
			mesh.normals = new[] { forward, forward, forward, forward };
			mesh.colors = new[] { c, c, c, c };
			mesh.uv = new[] { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 0f), new Vector2(1f, 0f) };
			if (meshFilter.sharedMesh) DestroyImmediate(meshFilter.sharedMesh);
			meshFilter.mesh = mesh;
			_meshWidth = width;
			_meshHeight = height;
		}

		private void CreateMaterial(Texture tex)
		{
			Material mat = new Material(Shader.Find("AUProjectManager/VideoSpriteRGB Blended"));
			mat.name = tex.name;
			mat.color = Color.white;
			GetComponent<Renderer>().material = mat;
		}

		void OnDestroy()
		{
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			if (meshFilter && meshFilter.sharedMesh) DestroyImmediate(meshFilter.sharedMesh);
			Destroy(_texture);
			if (_videoPlayer != null) _videoPlayer.Deinit();
		}
	}
}
