using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Plays a video file on its layer through the video player plugin, once or in a loop, and
	/// tells its listeners when a clip played once reaches its end. Drawing the frames is the
	/// renderer's part.
	/// </summary>
	public class AUVideoSprite : AUListenableMonoBehaviour<AUVideoSpriteListener>
	{
		private VideoPlayerHelper _videoPlayer = new VideoPlayerHelper();
		private string _filename;
		private bool _isPlaying;
		private bool _isPlayLoop;

		public bool IsPlaying
		{
			get { return _isPlaying; }
		}

		/// <summary>
		/// Replaces the clip; it waits for Play.
		/// </summary>
		public void Load(string filename, int width, int height)
		{
			_filename = filename;
			_isPlaying = false;
			_videoPlayer.Unload();
			_videoPlayer.Load(filename, VideoPlayerHelper.MediaType.MEDIA_TYPE_VIDEO, false, 0f, true);
		}

		public void Play(bool loop)
		{
			_isPlaying = true;
			_isPlayLoop = loop;
			_videoPlayer.Play(false, _videoPlayer.GetCurrentPosition());
		}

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
			if (!_isPlaying || _videoPlayer.UpdateVideoData() != VideoPlayerHelper.MediaState.REACHED_END) return;
			if (_isPlayLoop) {
				_videoPlayer.Play(false, 0f);
				return;
			}
			_isPlaying = false;
			foreach (AUVideoSpriteListener listener in listeners) {
				listener.OnVideoSpriteCompleted(this, _filename);
			}
		}
	}
}
