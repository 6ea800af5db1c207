// Host side of the engine stand-in (not Unity's API): the input that UnityEngine.Input reads.
namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static void SetAxis(string axisName, float value) { Input.s_axes[axisName] = value; }

		public static void SetButton(string buttonName, bool pressed)
		{
			if (pressed)
				Input.s_buttons.Add(buttonName);
			else
				Input.s_buttons.Remove(buttonName);
		}

		// Releasing a held key makes Input.GetKeyUp true during the next frame.
		public static void SetKey(KeyCode key, bool pressed) { Input.SetKey(key, pressed); }

		public static void SetTouches(params Touch[] touches) { Input.s_touches = (Touch[])touches.Clone(); }

		public static void SetAcceleration(Vector3 acceleration) { Input.s_acceleration = acceleration; }
	}
}
