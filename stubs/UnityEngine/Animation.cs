// Part of the stand-in of the Unity engine: the legacy Animation component (plain: clips play for their length, nothing moves).
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public sealed class Animation : Behaviour
	{
		bool m_playing;
		float m_start;

		public AnimationClip clip { get; set; }
		public bool isPlaying { get { return m_playing && clip != null && Time.time - m_start < clip.length; } }

		public bool Play()
		{
			if (clip == null) return false;
			m_playing = true;
			m_start = Time.time;
			return true;
		}
		public void Stop() { m_playing = false; }
	}
}
