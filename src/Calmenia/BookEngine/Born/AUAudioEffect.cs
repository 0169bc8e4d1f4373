using System;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Turns a recording into a voice effect and writes the result as a WAV file. The settings apply
	/// to every effect: leading and trailing samples quieter than SilenceThreshold are cut, the
	/// added sample effects run in order, the pitch is raised by FrequencePercentage percent and
	/// PitchShift semitones (by resampling, so the clip gets shorter as it gets higher), and the
	/// result is repeated RepeatNumber times.
	/// </summary>
	public static class AUAudioEffect
	{
		/// <summary>
		/// The predefined voices, in the order the effect pickers list them.
		/// </summary>
		public enum AnimalSoundType
		{
			Crow,
			Frog,
			Goose,
			Bird,
			Babyduck,
			Duck,
			Dolphin,
			Owl,
			Bear
		}

		// Pitch factor of each voice, by AnimalSoundType.
		private static readonly float[] ANIMAL_PITCH = { 1.3f, 0.8f, 1.2f, 1.8f, 1.6f, 1.4f, 2.0f, 0.9f, 0.7f };
		private const float HELIUM_PITCH = 1.5f;

		private static AUAudioSampleEffectChain m_sample_effects = new AUAudioSampleEffectChain();

		public static float PitchShift;
		public static float SilenceThreshold;
		public static int RepeatNumber = 1;
		public static float FrequencePercentage;

		public static void AddSampleEffect(AUAudioSampleEffect effect)
		{
			m_sample_effects.Add(effect);
		}

		public static void ClearSampleEffect()
		{
			m_sample_effects.Clear();
		}

		public static bool ApplyHeliumAudioEffect(AudioClip clip, string output_path)
		{
			return Apply(clip, output_path, HELIUM_PITCH);
		}

		public static bool ApplyPredefinedAudioEffect(AudioClip clip, string output_path, AnimalSoundType type)
		{
			return Apply(clip, output_path, ANIMAL_PITCH[(int)type]);
		}

		private static bool Apply(AudioClip clip, string output_path, float pitch)
		{
			if (clip == null) {
				Debug.LogWarning("AUAudioEffect: no clip for " + output_path);
				return false;
			}
			int channels = clip.channels;
			float[] data = new float[clip.samples * channels];
			clip.GetData(data, 0);

			// Silence at both ends, frame by frame.
			int first = 0, last = clip.samples;
			while (first < last && Loudness(data, first, channels) < SilenceThreshold) first++;
			while (last > first && Loudness(data, last - 1, channels) < SilenceThreshold) last--;
			float[] trimmed = new float[(last - first) * channels];
			Array.Copy(data, first * channels, trimmed, 0, trimmed.Length);

			foreach (AUAudioSampleEffect effect in m_sample_effects) {
				effect.Process(trimmed, channels, clip.frequency);
			}

			// Resampling with linear interpolation.
			float ratio = Mathf.Max(0.05f, pitch * (1f + FrequencePercentage / 100f) * Mathf.Pow(2f, PitchShift / 12f));
			int frames = last - first;
			int out_frames = (int)(frames / ratio);
			int repeats = Mathf.Max(1, RepeatNumber);
			float[] output = new float[out_frames * channels * repeats];
			for (int i = 0; i < out_frames; i++) {
				float pos = i * ratio;
				int i0 = Mathf.Min((int)pos, frames - 1);
				int i1 = Mathf.Min(i0 + 1, frames - 1);
				for (int c = 0; c < channels; c++) {
					float value = Mathf.Lerp(trimmed[i0 * channels + c], trimmed[i1 * channels + c], pos - (int)pos);
					for (int r = 0; r < repeats; r++) {
						output[(r * out_frames + i) * channels + c] = value;
					}
				}
			}

			AudioClip result = AudioClip.Create(clip.name, out_frames * repeats, channels, clip.frequency, false, false);
			result.SetData(output, 0);
			return SavWav.Save(output_path, result);
		}

		private static float Loudness(float[] data, int frame, int channels)
		{
			float loudness = 0f;
			for (int c = 0; c < channels; c++) {
				loudness = Mathf.Max(loudness, Mathf.Abs(data[frame * channels + c]));
			}
			return loudness;
		}
	}
}
