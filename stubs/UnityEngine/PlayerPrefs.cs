// Part of the stand-in of the Unity engine: PlayerPrefs, kept in the file PlayerPrefs.txt under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static readonly object s_lock = new object();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		// One entry per line: type letter (i, f, s), tab, key, tab, value; key and value escaped.
		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values != null) return s_values;
				s_values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return s_values;
				foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
				{
					string[] p = line.Split('\t');
					if (p.Length != 3) continue;
					string key = Unescape(p[1]), v = Unescape(p[2]);
					if (p[0] == "i") s_values[key] = int.Parse(v, CultureInfo.InvariantCulture);
					else if (p[0] == "f") s_values[key] = float.Parse(v, CultureInfo.InvariantCulture);
					else s_values[key] = v;
				}
				return s_values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Each change rewrites the whole file at once. Unity keeps changes in memory until Save is
		/// called or the application quits normally.
		/// </summary>
		static void Set(string key, object value) { lock (s_lock) { Values[key] = value; Save(); } }
		static T Get<T>(string key, T defaultValue)
		{
			lock (s_lock) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static bool HasKey(string key) { lock (s_lock) return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_lock) { Values.Remove(key); Save(); } }
		public static void DeleteAll() { lock (s_lock) { Values.Clear(); Save(); } }

		public static void Save()
		{
			lock (s_lock)
			{
				if (s_values == null) return;
				var sb = new StringBuilder();
				foreach (var kv in s_values)
				{
					string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
					string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
					sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
				}
				File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
			}
		}

		/// <summary>Drops the values held in memory (Host.Reset), so the file is read again.</summary>
		internal static void Forget() { lock (s_lock) s_values = null; }
	}
}
