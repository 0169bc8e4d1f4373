// Part of the stand-in of the Unity engine: audio (nothing is heard; a playing source stays playing for its clip's length in game time).
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float[] m_data = new float[0];

		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
		public bool isReadyToPlay { get { return true; } }

		/// <summary>
		/// The stream argument is ignored in this stub, so every clip holds all lengthSamples ×
		/// channels values in memory, unlike Unity, where a streamed clip is filled on demand
		/// instead.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[lengthSamples * channels] };
		}

		internal override Object CloneShallow()
		{
			var copy = (AudioClip)base.CloneShallow();
			copy.m_data = (float[])m_data.Clone();
			return copy;
		}

		/// <summary>Copies the kept samples (interleaved) from the sample offset into data.</summary>
		public bool GetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels;
			int n = Math.Max(0, Math.Min(data.Length, m_data.Length - start));
			Array.Copy(m_data, Math.Min(start, m_data.Length), data, 0, n);
			Array.Clear(data, n, data.Length - n);
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels;
			int n = Math.Max(0, Math.Min(data.Length, m_data.Length - start));
			if (n > 0) Array.Copy(data, 0, m_data, start, n);
			return true;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_playing, m_paused;
		float m_start, m_pausedAt, m_oneShotEnd;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;

		float Elapsed { get { return Time.time - m_start; } }
		float ClipLength { get { return clip != null ? clip.length : 0f; } }

		public bool isPlaying
		{
			get
			{
				bool main = m_playing && !m_paused && (loop || Elapsed < ClipLength);
				return main || Time.time < m_oneShotEnd;
			}
		}

		/// <summary>The play position in seconds.</summary>
		public float time
		{
			get
			{
				if (m_paused) return m_pausedAt;
				if (!m_playing) return 0f;
				float e = Math.Max(0f, Elapsed), len = ClipLength;
				if (len <= 0f) return 0f;
				return loop ? e % len : (e < len ? e : 0f);
			}
			set
			{
				if (m_paused) m_pausedAt = value;
				m_start = Time.time - value;
			}
		}

		public void Play()
		{
			if (clip == null) return;
			if (m_paused && m_playing) m_start = Time.time - m_pausedAt;
			else m_start = Time.time;
			m_playing = true;
			m_paused = false;
		}
		/// <summary>Starts after a delay given in samples at 44.1 kHz.</summary>
		public void Play(ulong delay)
		{
			if (clip == null) return;
			m_start = Time.time + delay / 44100f;
			m_playing = true;
			m_paused = false;
		}
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			m_oneShotEnd = Math.Max(m_oneShotEnd, Time.time + clip.length);
		}
		public void Pause()
		{
			if (!m_playing || m_paused) return;
			m_pausedAt = time;
			m_paused = true;
		}
		public void Stop()
		{
			m_playing = m_paused = false;
			m_oneShotEnd = 0f;
		}

		/// <summary>Nothing is mixed: the output is silence.</summary>
		public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }

		/// <summary>As the engine does: a temporary object playing the clip, destroyed when it ends.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			if (clip == null) return;
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.Play();
			Destroy(go, clip.length);
		}
	}

	public sealed class AudioListener : Behaviour { }

	public static class AudioSettings
	{
		/// <summary>
		/// Fixed at 44100 in this stub, unlike Unity, which reports the mixer's actual output rate.
		/// </summary>
		public static int outputSampleRate { get { return 44100; } }
	}

	/// <summary>A plain microphone that records silence: one device; a recording's position advances with
	/// game time, or with the clock where a caller waits for it within one frame.</summary>
	public static class Microphone
	{
		const string Device = "Built-in Microphone";
		static AudioClip s_clip;
		static bool s_loop;
		static float s_startTime;
		static System.Diagnostics.Stopwatch s_clock = new System.Diagnostics.Stopwatch();

		/// <summary>
		/// This stub always gives this one name, unlike Unity, which lists the recording devices
		/// actually present.
		/// </summary>
		public static string[] devices { get { return new[] { Device }; } }

		/// <summary>
		/// The device name is ignored in this stub, unlike Unity, which records from the named
		/// device, or the default one for null.
		/// </summary>
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			s_clip = AudioClip.Create(Device, lengthSec * frequency, 1, frequency, false, false);
			s_loop = loop;
			s_startTime = Time.time;
			s_clock.Restart();
			return s_clip;
		}
		public static void End(string deviceName) { s_clip = null; }
		public static bool IsRecording(string deviceName) { return s_clip != null; }
		public static int GetPosition(string deviceName)
		{
			if (s_clip == null || s_clip.samples == 0) return 0;
			double seconds = Math.Max(Time.time - s_startTime, s_clock.Elapsed.TotalSeconds);
			long position = (long)(seconds * s_clip.frequency);
			return (int)(s_loop ? position % s_clip.samples : Math.Min(position, s_clip.samples));
		}
		public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = maxFreq = 0; }
	}
}
