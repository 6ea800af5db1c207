/*
 * Merges on-screen mobile controls with axis input: throttle and brake each take the larger of the
 * two sources, while steering adds them. GetInput relies on a MobileCarInput being found in the
 * scene when this object is constructed.
 */
using System;

using UnityEngine;

namespace MELDENEX
{
	public class DualInput : IInput
	{
		private MobileCarInput m_mobileInput;
		private AxisInput m_axisInput;

		public DualInput()
		{
			m_mobileInput = UnityEngine.Object.FindObjectOfType<MobileCarInput>();
			m_axisInput = new AxisInput();
		}

		public void GetInput( CommonParameters.VehicleMode carState, out float throttle, out float brake, out float steer)
		{
			float throttleMobile, brakeMobile, steerMobile;
			m_mobileInput.GetInput(carState, out throttleMobile, out brakeMobile, out steerMobile);

			float throttleAxis, brakeAxis, steerAxis;
			m_axisInput.GetInput(carState, out throttleAxis, out brakeAxis, out steerAxis);

			throttle = Mathf.Max(throttleMobile, throttleAxis);
			brake = Mathf.Max(brakeMobile, brakeAxis);
			// Steering inputs are added, then clamped to -1 to 1.
			steer = Mathf.Clamp(steerMobile + steerAxis, -1f, 1f);
		}
	}
}
