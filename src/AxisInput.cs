using UnityEngine;

namespace MELDENEX
{
	/// <summary>
	/// Keyboard or joystick driving through the "Vertical" (throttle forward, brake back) and
	/// "Horizontal" (steer) axes.
	/// </summary>
	public class AxisInput : IInput
	{
		public void GetInput(CommonParameters.VehicleMode carState, out float throttle, out float brake, out float steer)
		{
			float vertical = Input.GetAxis("Vertical");
			throttle = Mathf.Clamp01(vertical);
			brake = Mathf.Clamp01(-vertical);
			steer = Mathf.Clamp(Input.GetAxis("Horizontal"), -1f, 1f);
		}
	}
}
