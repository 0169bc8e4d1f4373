using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Splits each channel into three bands with one-pole filters. Each band mixes a dry part and a
	/// sine-saturated part by its drive %, then applies its gain in dB.
	/// </summary>
	public class ThreeBandEQ : AUAudioSampleEffect
	{		
		private float db2log;
		private float pi;
		private float halfpi;
		private float halfpiscaled;

		private float mixl;
		private float mixm;
		private float mixh;

		private float al;
		private float ah;

		private float mixl1;
		private float mixm1;
		private float mixh1;

		private float gainl;
		private float gainm;
		private float gainh;

		private float mixlg;
		private float mixmg;
		private float mixhg;

		private float mixlg1;
		private float mixmg1;
		private float mixhg1;

		private float lfl;
		private float lfh;
		private float rfh;
		private float rfl;
		
		public ThreeBandEQ() {
			// Order sets the mapping to slider1..slider8: drive/gain pairs for lo, mid and hi,
			// then the two crossover frequencies in Hz.
			AddSlider( 0.0f, 0.0f, 100.0f, 0.1f, "lo drive%" );
			AddSlider( 0.0f, -12.0f, 12.0f, 0.1f, "lo gain" );
			AddSlider( 0.0f, 0.0f, 100.0f, 0.1f, "mid drive%" );
			AddSlider( 0.0f, -12.0f, 12.0f, 0.1f, "mid gain" );
			AddSlider( 0.0f, 0.0f, 100.0f, 0.1f, "hi drive%" );
			AddSlider( 0.0f, -12.0f, 12.0f, 0.1f, "hi gain" );
			AddSlider( 240.0f, 60.0f, 680.0f, 1f, "low-mid freq" );
			AddSlider( 2400.0f, 720.0f, 12000.0f, 10f, "mid-high freq" );
		}  
		
		// Name of your plugin.
		public override string Name {
			get { return "3 Band EQ"; }
		}
		
		// Called on plugin init to initialize internal variables.
		public override void Init() {
			// ln(10)/20, so exp(dB * db2log) equals 10^(dB/20). For example, +6 dB gives about 2.0
			// and -12 dB about 0.251.
			db2log = Mathf.Log( 10.0f ) * ( 1.0f / 20.0f );
			pi = Mathf.PI;
			halfpi = pi / 2f;
			halfpiscaled = halfpi * 1.41254f;
		}
		
		// Calculates local variables from GUI input. Called once per audio buffer.
		public override void Slider() {
			mixl = slider1 / 100f;
			mixm = slider3 / 100f;
			mixh = slider5 / 100f;
			
			// Crossovers as fractions of the sample rate. At 240 Hz and 44100 Hz, al is about
			// 0.00544. ah is never below al.
			al = min( slider7, SampleRate ) / SampleRate;
			ah = max( min( slider8, SampleRate ) / SampleRate, al );
			
			// Drive 0% keeps the band fully dry (mix1 = 1). Drive 100% makes it fully saturated.
			mixl1 = 1.0f - mixl;
			mixm1 = 1.0f - mixm;
			mixh1 = 1.0f - mixh;
			
			gainl = exp( slider2 * db2log );
			gainm = exp( slider4 * db2log );
			gainh = exp( slider6 * db2log );
			
			mixlg = mixl * gainl;
			mixmg = mixm * gainm;
			mixhg = mixh * gainh;
			
			mixlg1 = mixl1 * gainl;
			mixmg1 = mixm1 * gainm;
			mixhg1 = mixh1 * gainh;
		}
		
		// This is where the audio sample is processed.
		//
		// Parameters:
		// ref float spl0 - audio sample value of left channel
		// ref float spl1 - audio sample value of right channel
		//
		// After processing the input values the processed value have to be returned
		// in the same references.
		public override void Sample( ref float spl0, ref float spl1 )
		{
			// left channel
			float left = spl0;
			// lfh/lfl (left) and rfh/rfl (right) carry filter state between calls, so each call
			// must receive the next consecutive sample.
			float temp = lfh;
			lfh = left + lfh - ah * temp;
			float high = left - lfh * ah;
			temp = lfl;
			lfl = left + lfl - al * temp;
			
			// The part named mid (low-passed at al) is weighted by the lo sliders. The remainder
			// named low is weighted by the mid sliders.
			float mid = lfl * al;
			float low = left - mid-high;
			
			// The saturated parts are summed here and added to the dry output at the end.
			float sub = mixlg * sin( mid * halfpiscaled );
			temp = mixmg * sin( low * halfpiscaled );
			sub += temp;
			temp = mixhg * sin( high * halfpiscaled );
			sub += temp;
			
			temp = mid * mixlg1;
			float outp = temp;
			temp = low * mixmg1;
			outp += temp;
			temp = high * mixhg1;
			outp += temp;
			left = outp;
			
			// right channel
			float right = spl1;
			// Same math as the left channel, with its own filter state.
			temp = rfh;
			rfh = right + rfh - ah * temp;
			high = right - rfh * ah;
			temp = rfl;
			rfl = right + rfl - al * temp;
			mid = rfl * al;
			low = right - mid-high;
			float out2 = mixlg * sin( mid * halfpiscaled );
			temp = mixmg * sin( low * halfpiscaled );
			out2 += temp;
			temp = mixhg * sin( high * halfpiscaled );
			out2 += temp;
			temp = mid * mixlg1;
			outp = temp;
			temp = low * mixmg1;
			outp += temp;
			temp = high * mixhg1;
			outp += temp;
			right = outp;
			spl0 = left + sub;
			spl1 = right + out2;
		}
	}
}
