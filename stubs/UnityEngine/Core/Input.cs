// Stand-in for the Unity engine (UnityEngine.Input, Touch, TouchPhase, KeyCode): reads what the host set through EngineHost.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public partial struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static partial class Input
	{
		internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		internal static readonly HashSet<string> s_buttons = new HashSet<string>();
		internal static Touch[] s_touches = new Touch[0];
		internal static Vector3 s_acceleration;
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_pendingUp = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_up = new HashSet<KeyCode>();

		static Input() { EngineHost.Resetting += Clear; }

		static void Clear()
		{
			s_axes.Clear();
			s_buttons.Clear();
			s_touches = new Touch[0];
			s_acceleration = Vector3.zero;
			s_keys.Clear();
			s_pendingUp.Clear();
			s_up.Clear();
		}

		// Axes nobody set read 0 (Unity would complain of an axis missing from its input settings).
		public static float GetAxis(string axisName)
		{
			float value;
			return s_axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static bool GetButton(string buttonName) { return s_buttons.Contains(buttonName); }

		// True during the one frame after the host released the key.
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }

		public static int touchCount { get { return s_touches.Length; } }

		public static Touch GetTouch(int index) { return s_touches[index]; }

		public static Vector3 acceleration { get { return s_acceleration; } }

		internal static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed)
				s_keys.Add(key);
			else if (s_keys.Remove(key))
				s_pendingUp.Add(key);
		}

		// The core calls this at the start of every frame: releases since the last frame become this frame's.
		internal static void BeginFrame()
		{
			s_up = new HashSet<KeyCode>(s_pendingUp);
			s_pendingUp.Clear();
		}
	}
}
