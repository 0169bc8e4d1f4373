/*
 * An OnGUI panel records up to five seconds of microphone audio at 44100 Hz and lets the user pick
 * one of ten named effects and tune frequency change, silence threshold, pitch shift and repeat
 * count. Process writes these values into AUAudioEffect's static properties, then asks
 * AUAudioEffect to render the recording into test_out.wav under the persistent data path. A
 * coroutine loads that file back through WWW and plays it once at the world origin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
	[RequireComponent(typeof(AudioSource))]
	public class AudioEffect: MonoBehaviour
	{
		private float m_pitch_shift;
		private float m_silence_threshold = 0.1f;
		private float m_frequence_percentage;
		/// <summary>
		/// Stored as a float because the scrollbar returns floats; OnGUI truncates it to whole
		/// numbers.
		/// </summary>
		private float m_repeat_num = 1;
		AudioClip m_audio_clip;
		int m_sample_effect_index;
		string[] m_effect_names;
		private string m_selected_sample_effect_name;
		Dictionary<string, AUAudioSampleEffect> m_sample_effects = new Dictionary<string, AUAudioSampleEffect>();
		
		/// <summary>
		/// Yields until the WWW load finishes, then plays the clip as a one-shot at the origin. On
		/// a load error nothing plays.
		/// </summary>
		private IEnumerator WaitForRequest(WWW www)
		{
		    yield return www;

		    // check for errors
		    if (www.error == null)
		    {
		        AudioClip file_clip =  www.GetAudioClip(false, false);
				AudioSource.PlayClipAtPoint(file_clip, new Vector3(0, 0, 0));
			}
		}
		
		void AddSampleEffect(AUAudioSampleEffect select_effect)
		{
			AUAudioEffect.AddSampleEffect(select_effect);
	
		}
		
		void ClearSampleEffect()
		{
			AUAudioEffect.ClearSampleEffect();
		}
		
		void  ApplyAudioEffect()
		{
			string output_filename = "test_out";
			string path = Application.persistentDataPath + "/" + output_filename + ".wav";
			
			AUAudioEffect.PitchShift = m_pitch_shift;
			AUAudioEffect.SilenceThreshold = m_silence_threshold;
			AUAudioEffect.RepeatNumber = (int)m_repeat_num;
			AUAudioEffect.FrequencePercentage = m_frequence_percentage;
						
			// Index 9 is the last grid entry, "helium", which has its own call. Indices 0 to 8 are
			// cast straight to AnimalSoundType, so the order of m_effect_names decides which value
			// each button passes.
			if (m_sample_effect_index == 9) {
				AUAudioEffect.ApplyHeliumAudioEffect(m_audio_clip, path);	
			}
			else {
				AUAudioEffect.ApplyPredefinedAudioEffect(m_audio_clip,path,(AUAudioEffect.AnimalSoundType) m_sample_effect_index);
			}
						
			
			WWW www = new WWW("file://" + path);
	    	StartCoroutine(WaitForRequest(www));
		}
		
		void  Start()
		{
			// Ten names fill a single row because the SelectionGrid uses ten columns.
			m_effect_names = new string[10];
			m_effect_names[0] = "Crow";
			m_effect_names[1] = "Frog";
			m_effect_names[2] = "Goose";
			m_effect_names[3] = "Bird";
			m_effect_names[4] = "Babyduck";
			m_effect_names[5] = "Duck";
			m_effect_names[6] = "Dolphin";
			m_effect_names[7] = "Owl";
			m_effect_names[8] = "Bear";
			m_effect_names[9] = "helium";
			m_sample_effect_index =	0;   
		}
		
		void  Update ()
		{
		}
		
		
		
		void  OnGUI()
		{
				
			GUI.Label(new Rect(10, 0, 100, 50), "Sample Effect:");
			m_sample_effect_index = GUI.SelectionGrid(new Rect(100, 0, 900, 60),m_sample_effect_index, m_effect_names, 10);
			
			GUI.Label(new Rect(10,60,100,30),"Freq change:");
			// Unity's HorizontalScrollbar tops out at right minus thumb size. Here the thumb is 51
			// on -95..400, so the value runs from -95 to 349; the later bars give 0..0.27, 0..18
			// and 0..9.
			m_frequence_percentage = GUI.HorizontalScrollbar(new Rect(110,65,800,30),m_frequence_percentage, 51, -95.0f ,400 );
			GUI.Label(new Rect(920,60,100,30),m_frequence_percentage.ToString());
			
			
			GUI.Label(new Rect(10,90,100,30),"Silence Thresh:");
			m_silence_threshold = GUI.HorizontalScrollbar ( new Rect(110,95,800,30), m_silence_threshold, 0.03f, 0.0f, 0.3f);
			GUI.Label(new Rect(920,90,100,30),m_silence_threshold.ToString());
			
			GUI.Label(new Rect(10,120,100,30),"Pitch shift:");
			m_pitch_shift = GUI.HorizontalScrollbar (new Rect(110,125,800,30) , m_pitch_shift, 2, 0, 20.0f);
			GUI.Label(new Rect(920,120,100,30),m_pitch_shift.ToString());
			
			GUI.Label(new Rect(10,150,100,30),"Repeat Number:");
			m_repeat_num = GUI.HorizontalScrollbar (new Rect(110,155,800,30) , m_repeat_num, 1, 0, 10);
			m_repeat_num = (int)m_repeat_num;
			GUI.Label(new Rect(920,150,100,30),m_repeat_num.ToString());
			
			// The else-if chain handles at most one button per frame. Record starts a non-looping
			// 5 s clip on the default device (null).
			if (GUI.Button(new Rect(10,550,140,40),"Record")) {
				m_audio_clip = Microphone.Start(null, false, 5, 44100);
			}
			else if (GUI.Button(new Rect(160,550,140,40),"Play")) {
				// Ends recording first, so the clip holds whatever was captured up to now.
				Microphone.End(null);
				AudioSource.PlayClipAtPoint(m_audio_clip,new Vector3(0,0,0));
			}
			else if (GUI.Button(new Rect(610,550, 140,40), "Process")) {
				ApplyAudioEffect();
			}
			else if (GUI.Button(new Rect(760,550, 140,40), "Check")) {
				// Check replays the last output without processing again.
				string output_filename = "test_out";
				string path = Application.persistentDataPath + "/" + output_filename + ".wav";
				WWW www = new WWW("file://" + path);
		    	StartCoroutine(WaitForRequest(www));
			}
		}
		
	}
}
