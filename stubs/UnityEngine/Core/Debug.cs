// Stand-in for the Unity engine (UnityEngine.Debug, Gizmos): logs to the console and to EngineHost.Logged; drawing is a no-op.
using System;

namespace UnityEngine
{
	public sealed partial class Debug
	{
		// A release player: not a debug build.
		public static bool isDebugBuild { get { return false; } }

		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogException(Exception exception) { Write("Exception", exception); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }

		static void Write(string kind, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			if (kind == "Log")
				Console.WriteLine(text);
			else
				Console.Error.WriteLine(kind + ": " + text);
			EngineHost.RaiseLogged(kind, text);
		}
	}

	public sealed partial class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
