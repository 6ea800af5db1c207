// Stand-in for the Unity engine (UnityEngine.Time): time advances by fixed steps of EngineHost.Step, so runs repeat exactly.
using System;

namespace UnityEngine
{
	public sealed partial class Time
	{
		internal const double FrameTime = 0.02f;
		internal static double s_time, s_fixedTime, s_realtime, s_deltaTime;
		internal static int s_frameCount;
		internal static bool s_inFixed;
		static float s_timeScale = 1f, s_fixedDeltaTime = 0.02f;

		// Inside FixedUpdate (and WaitForFixedUpdate) time and deltaTime are the fixed ones, as in Unity.
		internal static double Now { get { return s_inFixed ? s_fixedTime : s_time; } }

		public static float time { get { return (float)Now; } }
		public static float deltaTime { get { return s_inFixed ? s_fixedDeltaTime : (float)s_deltaTime; } }
		public static float unscaledDeltaTime { get { return (float)FrameTime; } }
		public static float fixedTime { get { return (float)s_fixedTime; } }
		public static float fixedDeltaTime { get { return s_fixedDeltaTime; } set { s_fixedDeltaTime = Math.Max(value, 0.0001f); } }
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = Math.Max(value, 0f); } }
		public static float realtimeSinceStartup { get { return (float)s_realtime; } }
		public static int frameCount { get { return s_frameCount; } }

		// One frame: FrameTime of real time, FrameTime * timeScale of game time.
		internal static void Advance()
		{
			s_frameCount++;
			s_realtime += FrameTime;
			s_deltaTime = FrameTime * s_timeScale;
			s_time += s_deltaTime;
		}

		// Steps the fixed clock when a whole fixed step of game time has passed (once a frame at timeScale 1).
		internal static bool NextFixedStep()
		{
			if (s_fixedTime + s_fixedDeltaTime > s_time + 1e-7)
				return false;
			s_fixedTime += s_fixedDeltaTime;
			return true;
		}

		internal static void Reset()
		{
			s_time = s_fixedTime = s_realtime = s_deltaTime = 0;
			s_frameCount = 0;
			s_inFixed = false;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
		}
	}
}
