// Stand-in of the native video player plugin's helper. No video is decoded: a loaded clip reports a
// nominal 1024x768 frame and no length, so playing it reaches its end at the next frame update.
public class VideoPlayerHelper
{
	public enum MediaType { MEDIA_TYPE_VIDEO }

	/// <summary>The states a loaded clip can be in come before NOT_READY; callers compare with it.</summary>
	public enum MediaState { REACHED_END, PAUSED, STOPPED, PLAYING, READY, NOT_READY, ERROR }

	const int FrameWidth = 1024, FrameHeight = 768;

	string m_filename;
	MediaState m_state = MediaState.NOT_READY;
	float m_position;
	int m_textureId;

	public void SetFilename(string filename) { m_filename = filename; }

	public bool Init() { return true; }

	public bool Deinit()
	{
		m_state = MediaState.NOT_READY;
		return true;
	}

	public bool Load(string filename, MediaType requestedType, bool playOnTextureImmediately, float seekPosition, bool playAudio)
	{
		if (string.IsNullOrEmpty(filename))
		{
			m_state = MediaState.ERROR;
			return false;
		}
		m_filename = filename;
		m_position = seekPosition;
		m_state = playOnTextureImmediately ? MediaState.PLAYING : MediaState.READY;
		return true;
	}

	public bool Unload()
	{
		m_filename = null;
		m_state = MediaState.NOT_READY;
		return true;
	}

	public bool IsPlayableOnTexture() { return true; }

	public void SetVideoTextureID(int textureID) { m_textureId = textureID; }

	public MediaState GetStatus() { return m_state; }

	public int GetVideoWidth() { return m_state < MediaState.NOT_READY ? FrameWidth : 0; }

	public int GetVideoHeight() { return m_state < MediaState.NOT_READY ? FrameHeight : 0; }

	public float GetCurrentPosition() { return m_position; }

	public bool SeekTo(float position)
	{
		if (m_state >= MediaState.NOT_READY)
			return false;
		m_position = position;
		return true;
	}

	public bool Play(bool fullScreen, float seekPosition)
	{
		if (m_state >= MediaState.NOT_READY)
			return false;
		m_position = seekPosition;
		m_state = MediaState.PLAYING;
		return true;
	}

	public bool Pause()
	{
		if (m_state != MediaState.PLAYING)
			return false;
		m_state = MediaState.PAUSED;
		return true;
	}

	public bool Stop()
	{
		if (m_state >= MediaState.NOT_READY)
			return false;
		m_state = MediaState.STOPPED;
		m_position = 0f;
		return true;
	}

	/// <summary>The app is going to the background: a playing clip pauses.</summary>
	public void OnPause() { Pause(); }

	/// <summary>Per-frame update of the video texture: a playing clip, having no frames, is seen
	/// playing once and ends at the next update.</summary>
	public MediaState UpdateVideoData()
	{
		MediaState seen = m_state;
		if (m_state == MediaState.PLAYING)
			m_state = MediaState.REACHED_END;
		return seen;
	}
}
