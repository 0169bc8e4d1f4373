using System;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Writes an audio clip as a 16-bit PCM WAV file; the recordings of the personalization pages are
	/// kept this way in the user data folder.
	/// </summary>
	public static class SavWav
	{
		/// <summary>
		/// Creates the file's folder when missing. False (and a warning) when there is no clip or the
		/// file can't be written.
		/// </summary>
		public static bool Save(string filepath, AudioClip clip)
		{
			if (clip == null) {
				Debug.LogWarning("SavWav: no clip to save to " + filepath);
				return false;
			}
			float[] samples = new float[clip.samples * clip.channels];
			clip.GetData(samples, 0);
			try {
				Directory.CreateDirectory(Path.GetDirectoryName(filepath));
				using (BinaryWriter writer = new BinaryWriter(File.Create(filepath))) {
					int data_size = samples.Length * 2;
					writer.Write(new char[] { 'R', 'I', 'F', 'F' });
					writer.Write(36 + data_size);
					writer.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
					writer.Write(16);
					writer.Write((short)1);
					writer.Write((short)clip.channels);
					writer.Write(clip.frequency);
					writer.Write(clip.frequency * clip.channels * 2);
					writer.Write((short)(clip.channels * 2));
					writer.Write((short)16);
					writer.Write(new char[] { 'd', 'a', 't', 'a' });
					writer.Write(data_size);
					foreach (float sample in samples) {
						writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
					}
				}
			} catch (Exception e) {
				Debug.LogWarning("SavWav: could not save " + filepath + ": " + e.Message);
				return false;
			}
			return true;
		}
	}
}
