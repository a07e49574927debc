// Stand-in for Unity's Time (the engine is the game's host, not rebuilt here): simulated and deterministic, advanced by Host.FrameTime each frame.
namespace UnityEngine
{
	public sealed class Time
	{
		internal static double s_Time, s_FixedTime, s_Unscaled;
		internal static float s_DeltaTime, s_UnscaledDeltaTime;
		internal static float s_FixedDeltaTime = 0.02f, s_MaximumDeltaTime = 1f / 3f, s_TimeScale = 1f;
		internal static int s_FrameCount;
		internal static bool s_InFixed;

		Time() { }

		// Inside FixedUpdate these are the fixed-step time and step, as in the engine.
		public static float time { get { return (float)Loop.Now; } }
		public static float deltaTime { get { return s_InFixed ? s_FixedDeltaTime : s_DeltaTime; } }

		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
		public static int frameCount { get { return s_FrameCount; } }

		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = value < 0.0001f ? 0.0001f : value; }
		}

		public static float maximumDeltaTime
		{
			get { return s_MaximumDeltaTime; }
			set { s_MaximumDeltaTime = value; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void ResetAll()
		{
			s_Time = s_FixedTime = s_Unscaled = 0.0;
			s_DeltaTime = s_UnscaledDeltaTime = 0f;
			s_FixedDeltaTime = 0.02f;
			s_MaximumDeltaTime = 1f / 3f;
			s_TimeScale = 1f;
			s_FrameCount = 0;
			s_InFixed = false;
		}
	}
}
