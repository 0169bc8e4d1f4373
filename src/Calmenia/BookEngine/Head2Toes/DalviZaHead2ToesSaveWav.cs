using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	/// <summary>
	/// Writes a recorded clip as a 16-bit PCM WAV file, the form the main page reads back with WWW
	/// to play the user's song.
	/// </summary>
	public static class DalviZaHead2ToesSaveWav
	{
		/// <summary>
		/// False when the file could not be written.
		/// </summary>
		public static bool Save(string path, AudioClip clip)
		{
			float[] data = new float[clip.samples * clip.channels];
			clip.GetData(data, 0);
			try
			{
				using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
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
			}
			catch (IOException e)
			{
				Debug.Log(e.Message);
				return false;
			}
			return true;
		}
	}
}
