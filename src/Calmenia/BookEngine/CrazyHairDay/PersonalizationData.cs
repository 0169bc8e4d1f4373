using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/// <summary>
	/// What the reader made the book their own with, kept in the user data folder: the settings
	/// page's switches (custom voiceover, hints), the flush game's best time, the voiceover
	/// recorded per page, and the hair colours picked on page 3 for the hair game.
	/// </summary>
	public class PersonalizationData
	{
		private const string PREFERENCE_FILE_NAME = "DalviZaCrazyHairDay_personalization.json";
		private const string CUSTOM_VO_ENABLED = "custom_vo_enabled";
		private const string HINTS_ENABLED = "hints_enabled";
		private const string FLUSH_GAME_BEST_TIME = "flush_game_best_time";

		private static PersonalizationData m_instance;

		/// <summary>
		/// Seconds a page waits before its first hint.
		/// </summary>
		public float InitialHintDelay = 10.0f;

		public List<Color> hairGameColors = new List<Color>();

		/// <summary>
		/// Runs the voiceover loads; it goes with the page that asked.
		/// </summary>
		private class AudioLoader : MonoBehaviour { }
		private AudioLoader m_loader;

		public static PersonalizationData Instance
		{
			get {
				if (m_instance == null) {
					m_instance = new PersonalizationData();
				}
				return m_instance;
			}
		}

		private string PreferencePath
		{
			get { return Path.Combine(PageManager.Instance.userDataDir, PREFERENCE_FILE_NAME); }
		}

		private JsonData LoadPreferences()
		{
			return File.Exists(PreferencePath) ? JsonMapper.ToObject(File.ReadAllText(PreferencePath)) : new JsonData();
		}

		private JsonData GetPreference(string key)
		{
			JsonData prefs = LoadPreferences();
			return prefs.IsObject && ((IDictionary)prefs).Contains(key) ? prefs[key] : null;
		}

		private void SavePreference(string key, JsonData value)
		{
			JsonData prefs = LoadPreferences();
			prefs[key] = value;
			File.WriteAllText(PreferencePath, prefs.ToJson());
		}

		/// <summary>
		/// Off until the reader turns it on.
		/// </summary>
		public bool IsCustomVoiceoverEnabled
		{
			get { JsonData v = GetPreference(CUSTOM_VO_ENABLED); return v != null && (bool)v; }
		}

		/// <summary>
		/// On until the reader turns it off.
		/// </summary>
		public bool IsHintsEnabled
		{
			get { JsonData v = GetPreference(HINTS_ENABLED); return v == null || (bool)v; }
		}

		public void SavePersonalizationPreference(string key, bool value)
		{
			SavePreference(key, new JsonData(value));
		}

		/// <summary>
		/// 0 until a game has been won.
		/// </summary>
		public float FlushGameBestTime
		{
			get { JsonData v = GetPreference(FLUSH_GAME_BEST_TIME); return v == null ? 0.0f : (float)(double)v; }
		}

		public void SaveFlushGameTime(float time)
		{
			SavePreference(FLUSH_GAME_BEST_TIME, new JsonData((double)time));
		}

		private string CustomVoiceoverPath(int page_index)
		{
			return Path.Combine(PageManager.Instance.userDataDir, "custom_vo_page" + page_index + ".wav");
		}

		/// <summary>
		/// The file of the page's recorded voiceover, null if none was recorded.
		/// </summary>
		public string GetCustomVoiceoverAudio(int page_index)
		{
			string path = CustomVoiceoverPath(page_index);
			return File.Exists(path) ? path : null;
		}

		public void ClearCustomVoiceover(int page_index)
		{
			File.Delete(CustomVoiceoverPath(page_index));
		}

		/// <summary>
		/// Writes the source's clip as a 16-bit PCM WAV file.
		/// </summary>
		public void SaveCustomVoiceover(int page_index, AudioSource audio)
		{
			AudioClip clip = audio.clip;
			float[] data = new float[clip.samples * clip.channels];
			clip.GetData(data, 0);
			using (BinaryWriter writer = new BinaryWriter(File.Create(CustomVoiceoverPath(page_index)))) {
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
				foreach (float sample in data) {
					writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
				}
			}
		}

		/// <summary>
		/// Puts the page's narration into the source: the reader's own recording when custom
		/// voiceover is on and one exists, else the book's clip from the resource bundle. The
		/// callback gets whether the recording is used; so does the return value.
		/// </summary>
		public bool LoadReaderAudio(int page_index, string filename, AudioSource audio_source, Action<bool> callback)
		{
			if (m_loader == null) {
				m_loader = new GameObject("DalviZaCrazyHairDayAudioLoader").AddComponent<AudioLoader>();
			}
			string custom_path = IsCustomVoiceoverEnabled ? GetCustomVoiceoverAudio(page_index) : null;
			if (custom_path != null) {
				m_loader.StartCoroutine(LoadCustomAudio(new Uri(custom_path).AbsoluteUri, audio_source, callback));
				return true;
			}
			AUAssetLoader.LoadResources(new CoroutineManager(m_loader), PageManager.Instance.ResourceAssetBundleURL, (int)AUAssetLoader.ResourceType.Audio, filename, (UnityEngine.Object val) => {
				audio_source.clip = (AudioClip)val;
				callback(false);
			});
			return false;
		}

		private IEnumerator LoadCustomAudio(string url, AudioSource audio_source, Action<bool> callback)
		{
			WWW www = new WWW(url);
			yield return www;
			audio_source.clip = www.GetAudioClip(false);
			callback(true);
		}
	}
}
