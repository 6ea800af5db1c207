// Stand-in for the Unity engine (UnityEngine.Application): level loads through the host's scene builders, data path, Quit/OpenURL recorded.
using System;
using System.IO;

namespace UnityEngine
{
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public sealed partial class Application
	{
		internal static int s_loadedLevel;
		internal static string s_loadedLevelName = "";
		internal static string s_persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityEngine-standin");

		public static int loadedLevel { get { return s_loadedLevel; } }
		public static string loadedLevelName { get { return s_loadedLevelName; } }
		public static string persistentDataPath { get { return s_persistentDataPath; } }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		// The load happens at the end of the frame (see EngineHost.Step).
		public static void LoadLevel(int index)
		{
			Scene.s_pendingLevel = Scene.s_levels.Find(l => l.index == index) ?? new Scene.Level { index = index, name = "" };
		}

		public static void LoadLevel(string name)
		{
			Scene.s_pendingLevel = Scene.s_levels.Find(l => l.name == name) ?? new Scene.Level { index = -1, name = name };
		}

		public static void Quit() { EngineHost.QuitRequested = true; }
		public static void OpenURL(string url) { EngineHost.LastOpenedURL = url; }
	}
}
