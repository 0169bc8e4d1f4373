using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// What the reader made this book theirs with, kept in the user data folder: the child's name,
	/// its recording (with the animal voices made from it) and photo, the custom readers (one folder
	/// each, page_N.wav per page) and moon whisperers (one folder each, slot_N.wav per page), and
	/// the choices of the cover's settings. The pages load their narration, name and whisper audio
	/// through it.
	/// </summary>
	public class PersonalizationData
	{
		/// <summary>
		/// The saved choices, as they stand in the preferences file.
		/// </summary>
		private class Preferences
		{
			public string child_name = string.Empty;
			public bool music_enabled = true;
			public bool voiceover_enabled = true;
			public bool whisperer_enabled = true;
			public bool whisper_shuffle_enabled = false;
			public string current_custom_reader = string.Empty;
			public string current_moon_whisperer = string.Empty;
		}

		private const string PREFERENCES_FILE_NAME = "personalization.json";
		// The voices the pages ask the name in, by the effect that makes each.
		private static readonly Dictionary<string, AUAudioEffect.AnimalSoundType> NAME_VOICES = new Dictionary<string, AUAudioEffect.AnimalSoundType> {
			{ "duck", AUAudioEffect.AnimalSoundType.Duck },
			{ "bear", AUAudioEffect.AnimalSoundType.Bear }
		};

		private static PersonalizationData m_instance;

		private Preferences m_preferences = new Preferences();

		public static PersonalizationData Instance
		{
			get {
				if (m_instance == null) {
					m_instance = new PersonalizationData();
				}
				return m_instance;
			}
		}

		public PersonalizationData()
		{
			LoadLatestData();
		}

		private string PersonalizationPath
		{
			get { return PageManager.Instance.userDataDir + "/Personalization/"; }
		}

		private string PreferencesFilepath
		{
			get { return PersonalizationPath + PREFERENCES_FILE_NAME; }
		}

		public string NameAudioFilepath
		{
			get { return PersonalizationPath + "name.wav"; }
		}

		private string NameVoiceFilepath(string voice)
		{
			return PersonalizationPath + "name_" + voice + ".wav";
		}

		public string UserImageFilepath
		{
			get { return PersonalizationPath + "user_image.png"; }
		}

		/// <summary>
		/// Folder of the custom readers, ending with a slash.
		/// </summary>
		public string CustomReaderPath
		{
			get { return PageManager.Instance.userDataDir + "/CustomReaders/"; }
		}

		/// <summary>
		/// Folder of the moon whisperers, ending with a slash.
		/// </summary>
		public string MoonWhisperersPath
		{
			get { return PageManager.Instance.userDataDir + "/MoonWhisperers/"; }
		}

		public string ChildName { get { return m_preferences.child_name; } }
		public bool IsMusicEnabled { get { return m_preferences.music_enabled; } }
		public bool IsVoiceoverEnabled { get { return m_preferences.voiceover_enabled; } }
		public bool IsWhispererEnabled { get { return m_preferences.whisperer_enabled; } }
		public bool IsWhisperShuffleOn { get { return m_preferences.whisper_shuffle_enabled; } }
		public string CurrentCustomReader { get { return m_preferences.current_custom_reader; } }
		public string CurrentMoonWhisperer { get { return m_preferences.current_moon_whisperer; } }

		public bool IsNameSet()
		{
			return !string.IsNullOrEmpty(m_preferences.child_name);
		}

		public bool IsNameAudioSet()
		{
			return File.Exists(NameAudioFilepath);
		}

		public bool IsUserImageSet()
		{
			return File.Exists(UserImageFilepath);
		}

		/// <summary>
		/// Reads the saved choices back (the defaults when nothing was saved yet).
		/// </summary>
		public void LoadLatestData()
		{
			Directory.CreateDirectory(PersonalizationPath);
			m_preferences = File.Exists(PreferencesFilepath)
				? JsonMapper.ToObject<Preferences>(File.ReadAllText(PreferencesFilepath))
				: new Preferences();
		}

		private void SavePreferences()
		{
			Directory.CreateDirectory(PersonalizationPath);
			File.WriteAllText(PreferencesFilepath, JsonMapper.ToJson(m_preferences));
		}

		public void SaveChildName(string child_name)
		{
			m_preferences.child_name = child_name;
			SavePreferences();
		}

		public void SaveCurrentCustomReader(string reader_name)
		{
			m_preferences.current_custom_reader = reader_name;
			SavePreferences();
		}

		public void SaveCurrentMoonWhisperer(string whisperer_name)
		{
			m_preferences.current_moon_whisperer = whisperer_name;
			SavePreferences();
		}

		/// <summary>
		/// Saves one of the cover's switches by its key: "music_enabled", "voiceover_enabled",
		/// "whisperer_enabled" or "whisper_shuffle_enabled".
		/// </summary>
		public void SavePersonalizationPreference(string key, bool value)
		{
			switch (key) {
				case "music_enabled": m_preferences.music_enabled = value; break;
				case "voiceover_enabled": m_preferences.voiceover_enabled = value; break;
				case "whisperer_enabled": m_preferences.whisperer_enabled = value; break;
				case "whisper_shuffle_enabled": m_preferences.whisper_shuffle_enabled = value; break;
				default: Debug.LogWarning("Unknown personalization preference: " + key); return;
			}
			SavePreferences();
		}

		public List<string> GetReadersList()
		{
			return FolderNames(CustomReaderPath);
		}

		public List<string> GetWhisperersList()
		{
			return FolderNames(MoonWhisperersPath);
		}

		private static List<string> FolderNames(string path)
		{
			List<string> names = new List<string>();
			if (Directory.Exists(path)) {
				foreach (string dir in Directory.GetDirectories(path)) {
					names.Add(Path.GetFileName(dir));
				}
			}
			names.Sort(StringComparer.Ordinal);
			return names;
		}

		/// <summary>
		/// The current custom reader's recording of this page, null when there is none.
		/// </summary>
		public string GetCustomReaderAudio(int page_index)
		{
			string path = CustomReaderPath + CurrentCustomReader + "/page_" + page_index + ".wav";
			return CurrentCustomReader != string.Empty && File.Exists(path) ? path : null;
		}

		/// <summary>
		/// The whisper of this page: the current moon whisperer's, or with shuffle on any
		/// whisperer's that has one. Null when there is none.
		/// </summary>
		public string GetMoonWhispererAudio(int page_index)
		{
			List<string> paths = new List<string>();
			List<string> whisperers = IsWhisperShuffleOn ? GetWhisperersList() : new List<string> { CurrentMoonWhisperer };
			foreach (string whisperer in whisperers) {
				string path = MoonWhisperersPath + whisperer + "/slot_" + page_index + ".wav";
				if (whisperer != string.Empty && File.Exists(path)) paths.Add(path);
			}
			return paths.Count == 0 ? null : paths[UnityEngine.Random.Range(0, paths.Count)];
		}

		/// <summary>
		/// With the voiceover on and a recording of the page by the current custom reader, the
		/// recording goes into the source; otherwise the source keeps the book's narration. The
		/// callback is told (as the return value) whether the custom recording is used.
		/// </summary>
		public bool LoadReaderAudio(int page_index, AudioSource source, Action<bool> callback)
		{
			string path = IsVoiceoverEnabled ? GetCustomReaderAudio(page_index) : null;
			if (path != null) {
				source.clip = LoadWav(path);
			}
			callback(path != null);
			return path != null;
		}

		/// <summary>
		/// The child's name, as recorded or in one of the voices SaveAudioEffects made ("duck",
		/// "bear"); the source is left as it is when that file is missing.
		/// </summary>
		public void LoadNameAudio(AudioSource source, string voice = null)
		{
			string path = voice == null ? NameAudioFilepath : NameVoiceFilepath(voice);
			if (File.Exists(path)) {
				source.clip = LoadWav(path);
			}
		}

		/// <summary>
		/// With the whispers on, the page's whisper goes into the source.
		/// </summary>
		public void LoadWhispererAudio(int page_index, AudioSource source)
		{
			string path = IsWhispererEnabled ? GetMoonWhispererAudio(page_index) : null;
			if (path != null) {
				source.clip = LoadWav(path);
			}
		}

		/// <summary>
		/// Makes the name's voices out of a new recording of the name.
		/// </summary>
		public void SaveAudioEffects(AudioClip name_clip)
		{
			foreach (KeyValuePair<string, AUAudioEffect.AnimalSoundType> voice in NAME_VOICES) {
				AUAudioEffect.ApplyPredefinedAudioEffect(name_clip, NameVoiceFilepath(voice.Key), voice.Value);
			}
		}

		/// <summary>
		/// Calls back with the image's texture, or null when it could not be read.
		/// </summary>
		public IEnumerator loadImageWithCallback(string path, Action<UnityEngine.Object> callback)
		{
			WWW www = new WWW("file://" + path);
			yield return www;
			callback(www.error == null ? www.texture : null);
		}

		/// <summary>
		/// Reads a 16-bit PCM WAV file, as SavWav writes them, into a clip.
		/// </summary>
		private static AudioClip LoadWav(string path)
		{
			byte[] bytes = File.ReadAllBytes(path);
			int channels = 1, rate = 44100;
			for (int i = 12; i + 8 <= bytes.Length; i += 8 + BitConverter.ToInt32(bytes, i + 4)) {
				string id = Encoding.ASCII.GetString(bytes, i, 4);
				if (id == "fmt ") {
					channels = BitConverter.ToInt16(bytes, i + 10);
					rate = BitConverter.ToInt32(bytes, i + 12);
				} else if (id == "data") {
					int count = Math.Min(BitConverter.ToInt32(bytes, i + 4), bytes.Length - i - 8) / 2;
					float[] samples = new float[count];
					for (int s = 0; s < count; s++) {
						samples[s] = BitConverter.ToInt16(bytes, i + 8 + s * 2) / (float)short.MaxValue;
					}
					AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), count / channels, channels, rate, false, false);
					clip.SetData(samples, 0);
					return clip;
				}
			}
			Debug.LogWarning("No audio data in " + path);
			return null;
		}
	}
}
