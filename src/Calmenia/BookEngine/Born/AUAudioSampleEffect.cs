using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// A per-sample audio effect in the plugin style its subclasses are written in: the constructor
	/// adds its sliders (read back as slider1, slider2, ... in the order added), Init runs once,
	/// Slider once per buffer, Block before each block of samples, and Sample on every stereo
	/// sample pair.
	/// </summary>
	public abstract class AUAudioSampleEffect
	{
		private List<float> m_slider_values = new List<float>();

		public abstract string Name { get; }

		/// <summary>
		/// Samples per second of the audio being processed.
		/// </summary>
		public float SampleRate = 44100f;

		public virtual void Init() { }
		public virtual void Slider() { }
		public virtual void Block(int samplesblock) { }
		public abstract void Sample(ref float spl0, ref float spl1);

		/// <summary>
		/// Adds a slider at its default value; the range and step are where a GUI would hold it.
		/// </summary>
		protected void AddSlider(float default_value, float min_value, float max_value, float step, string name)
		{
			m_slider_values.Add(default_value);
		}

		protected float slider1 { get { return m_slider_values[0]; } }
		protected float slider2 { get { return m_slider_values[1]; } }
		protected float slider3 { get { return m_slider_values[2]; } }
		protected float slider4 { get { return m_slider_values[3]; } }
		protected float slider5 { get { return m_slider_values[4]; } }
		protected float slider6 { get { return m_slider_values[5]; } }
		protected float slider7 { get { return m_slider_values[6]; } }
		protected float slider8 { get { return m_slider_values[7]; } }

		protected static float min(float a, float b) { return Mathf.Min(a, b); }
		protected static float max(float a, float b) { return Mathf.Max(a, b); }
		protected static float exp(float x) { return Mathf.Exp(x); }
		protected static float sin(float x) { return Mathf.Sin(x); }

		/// <summary>
		/// Runs the effect over interleaved samples (one or two channels) in place.
		/// </summary>
		public void Process(float[] samples, int channels, int sample_rate)
		{
			SampleRate = sample_rate;
			Init();
			Slider();
			Block(samples.Length / channels);
			for (int i = 0; i + channels <= samples.Length; i += channels) {
				float spl0 = samples[i];
				float spl1 = channels > 1 ? samples[i + 1] : samples[i];
				Sample(ref spl0, ref spl1);
				samples[i] = spl0;
				if (channels > 1) samples[i + 1] = spl1;
			}
		}
	}
}
