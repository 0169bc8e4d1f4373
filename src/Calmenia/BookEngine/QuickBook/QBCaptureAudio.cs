using System.Collections;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	/// <summary>
	/// Records one narration from the microphone, plays it back, reports its loudness for the
	/// panel's meter, and loads or saves it as a 16-bit PCM WAV file.
	/// </summary>
	public class QBCaptureAudio : MonoBehaviour
	{
		private const int MAX_RECORD_SECONDS = 120;
		private const int FREQUENCY = 44100;
		private const int VOLUME_WINDOW = 256;

		private AudioSource mAudioSource;
		private bool mIsRecording = false;
		private float[] mRecentSamples = new float[VOLUME_WINDOW];

		public QBCaptureAudio GetSelf()
		{
			return this;
		}

		public void InitAudioSource()
		{
			mAudioSource = gameObject.AddComponent<AudioSource>();
			mAudioSource.playOnAwake = false;
		}

		public void Init()
		{
			InitAudioSource();
		}

		public IEnumerator LoadAudioClip(string url)
		{
			WWW www = new WWW(url);
			yield return www;
			if (www.error == null)
			{
				mAudioSource.clip = www.GetAudioClip(false, false);
			}
			www.Dispose();
		}

		/// <summary>Without a microphone nothing is recorded and IsRecording stays false.</summary>
		public void StartAudioCapture()
		{
			mAudioSource.clip = Microphone.Start(null, false, MAX_RECORD_SECONDS, FREQUENCY);
			mIsRecording = mAudioSource.clip != null;
		}

		/// <summary>Ends the recording and keeps only the part actually recorded.</summary>
		public void StopRecording()
		{
			if (!mIsRecording)
			{
				return;
			}
			int recorded = Microphone.GetPosition(null);
			Microphone.End(null);
			mIsRecording = false;
			AudioClip full = mAudioSource.clip;
			float[] data = new float[recorded * full.channels];
			full.GetData(data, 0);
			AudioClip clip = AudioClip.Create("Recording", recorded, full.channels, full.frequency, false, false);
			clip.SetData(data, 0);
			mAudioSource.clip = clip;
		}

		public void DiscardRecording()
		{
			if (mIsRecording)
			{
				Microphone.End(null);
				mIsRecording = false;
			}
			mAudioSource.Stop();
			mAudioSource.clip = null;
		}

		public bool IsRecording()
		{
			return mIsRecording;
		}

		public bool IsPlaying()
		{
			return mAudioSource.isPlaying;
		}

		public void Play()
		{
			if (mAudioSource.clip != null)
			{
				mAudioSource.Play();
			}
		}

		public void Pause()
		{
			mAudioSource.Pause();
		}

		public float GetAudioLength()
		{
			return mAudioSource.clip != null ? mAudioSource.clip.length : 0f;
		}

		/// <summary>Takes the latest microphone samples for GetVolume.</summary>
		public void UpdateRecordedSamples()
		{
			int position = Microphone.GetPosition(null) - VOLUME_WINDOW;
			if (mIsRecording && position >= 0)
			{
				mAudioSource.clip.GetData(mRecentSamples, position);
			}
		}

		/// <summary>Peak level (0..1) of the latest samples: recorded ones while recording, else the output.</summary>
		public float GetVolume()
		{
			if (!mIsRecording)
			{
				mAudioSource.GetOutputData(mRecentSamples, 0);
			}
			float peak = 0f;
			foreach (float sample in mRecentSamples)
			{
				peak = Mathf.Max(peak, Mathf.Abs(sample));
			}
			return peak;
		}

		/// <summary>Writes the clip as a WAV file; false when there is nothing to save.</summary>
		public bool SaveAudioFile(string filepath)
		{
			AudioClip clip = mAudioSource.clip;
			if (clip == null || mIsRecording)
			{
				return false;
			}
			float[] data = new float[clip.samples * clip.channels];
			clip.GetData(data, 0);
			Directory.CreateDirectory(Path.GetDirectoryName(filepath));
			using (BinaryWriter writer = new BinaryWriter(File.Create(filepath)))
			{
				writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
				writer.Write(36 + data.Length * 2);
				writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
				writer.Write(16);
				writer.Write((short)1);
				writer.Write((short)clip.channels);
				writer.Write(clip.frequency);
				writer.Write(clip.frequency * clip.channels * 2);
				writer.Write((short)(clip.channels * 2));
				writer.Write((short)16);
				writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
				writer.Write(data.Length * 2);
				foreach (float sample in data)
				{
					writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
				}
			}
			return true;
		}
	}
}
