// Part of the stand-in of the Unity engine: Time, advanced by a fixed step per frame (Host.FrameSeconds).
namespace UnityEngine
{
	public static class Time
	{
		static float s_deltaTime, s_unscaledDeltaTime, s_realtime;
		internal static bool s_inFixedUpdate;

		public static float deltaTime { get { return s_inFixedUpdate ? fixedDeltaTime : s_deltaTime; } }
		public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
		public static float time { get; private set; }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static float timeSinceLevelLoad { get; internal set; }
		/// <summary>Unscaled time summed over the frames run, so runs are repeatable.</summary>
		public static float realtimeSinceStartup { get { return s_realtime; } }

		internal static void Advance(float step)
		{
			frameCount++;
			s_unscaledDeltaTime = step;
			s_realtime += step;
			s_deltaTime = step * timeScale;
			time += s_deltaTime;
			timeSinceLevelLoad += s_deltaTime;
		}

		internal static void ResetAll()
		{
			s_deltaTime = s_unscaledDeltaTime = s_realtime = 0f;
			time = fixedTime = timeSinceLevelLoad = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
