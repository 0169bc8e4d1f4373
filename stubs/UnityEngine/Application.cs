// Part of the stand-in of the Unity engine: Application (paths from READER_DATA_PATH, platform, levels, quit).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

	public static class Application
	{
		internal static int s_loadedLevel;
		internal static string s_loadedLevelName = "";

		/// <summary>The setting READER_DATA_PATH, else the folder "data" under the current directory (made on first use).</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("READER_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "data");
				path = Path.GetFullPath(path);
				Directory.CreateDirectory(path);
				return path;
			}
		}
		/// <summary>Where the application's own files would be: "app" under the data folder.</summary>
		public static string dataPath { get { return Path.Combine(persistentDataPath, "app"); } }
		/// <summary>The application's read-only files: "StreamingAssets" under dataPath.</summary>
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }

		public static int loadedLevel { get { return s_loadedLevel; } }
		public static string loadedLevelName { get { return s_loadedLevelName; } }
		public static int levelCount { get { return Host.LevelCount; } }

		public static void LoadLevel(int index) { Host.RequestLevel(index, false); }
		public static void LoadLevel(string name) { Host.RequestLevel(name, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return Host.RequestLevel(index, false); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return Host.RequestLevel(levelName, false); }
		public static void LoadLevelAdditive(int index) { Host.RequestLevel(index, true); }
		public static void LoadLevelAdditive(string name) { Host.RequestLevel(name, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { return Host.RequestLevel(index, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return Host.RequestLevel(levelName, true); }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		/// <summary>Ends the Player: OnApplicationQuit, then Host.Quitting (or the process ends when nobody handles it).</summary>
		public static void Quit() { Host.Quit(); }
	}
}
