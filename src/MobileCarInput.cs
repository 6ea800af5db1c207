/*
 * Turns on-screen touch controls and device tilt into throttle, brake and steering values in one
 * of six control layouts. Start reads the stored input type and sensitivity from Options and
 * subscribes to their change events. Each layout change goes through ActivateInputElements, which
 * shows only that layout's widgets. UI elements set the public pressed flags, and Update ramps the
 * matching analog values toward 0 or 1. GetInput then combines those values, tilt or wheel
 * positions according to the layout.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

namespace MELDENEX {
	public class MobileCarInput : MonoBehaviour, IInput {

		public enum Type {
			AutoThrottleGyro,
			AutoThrottleSteerButtons,
			ThrottleButtonsGyro,
			TurnWheelPedals,
			SlideWheelPedals,
			SteerButtonsPedals,
		}

		public float m_gyroDeadZone;
		public SteeringWheel m_turnWheel;
		public Slider m_slideWheel;
		public GameObject m_steerButtons;
		public GameObject m_pedals;
		public GameObject m_fullScreenBrake;
		public GameObject m_sideButtonsAndCenterBrake;
		/// <summary>
		/// Seconds a held button takes to ramp from 0 to 1, and a released one to fall back; Awake
		/// stores its reciprocal, so it must be nonzero.
		/// </summary>
		public float m_fullInputTime = 1f;

		Type m_type;
		/// <summary>
		/// Reciprocal of the sensitivity option and the tilt at which steering reaches full lock:
		/// sensitivity 1.2 gives about 0.83, so higher sensitivity needs less tilt.
		/// </summary>
		float m_gyroSensi;
		float m_fullInputInv;
		float m_throttle;
		float m_brake;
		float m_left;
		float m_right;
		/// <summary>
		/// Starts empty so OnDestroy has an array to iterate even if Start never ran.
		/// </summary>
		IDisposable[] m_events = new IDisposable[0];


		public bool throttlePressed { get; set; }
		public bool brakePressed { get; set; }
		public bool leftPressed { get; set; }
		public bool rightPressed { get; set; }
		public bool slideWheelPressed { get; set; }


		void Awake() {
			m_fullInputInv = 1f / m_fullInputTime;
		}

		void Start() {
			m_events = new IDisposable[] {
				Event.Get<float>("InputSensi").Subscribe(SensitivityChanged),
				Event.Get<int>("InputType").Subscribe(TypeChanged),
			};

			m_gyroSensi = 1f / Options.InputSensitivity;
			m_type = (Type)Options.InputType;
			ActivateInputElements();
		}

		void OnDestroy() {
			Array.ForEach(m_events, d => d.Dispose());
			m_events = null;
		}

		void SensitivityChanged(float sensitivity) {
			m_gyroSensi = 1f / sensitivity;
		}

		void TypeChanged(int type) {
			m_type = (Type)type;
			ActivateInputElements();
		}

		void ActivateInputElements() {
			switch (m_type) {
				case Type.AutoThrottleGyro:
					m_steerButtons.SetActive(false);
					m_pedals.SetActive(false);
					m_turnWheel.gameObject.SetActive(false);
					m_slideWheel.gameObject.SetActive(false);
					m_fullScreenBrake.SetActive(true);
					m_sideButtonsAndCenterBrake.SetActive(false);
					break;
				case Type.AutoThrottleSteerButtons:
					m_steerButtons.SetActive(false);
					m_pedals.SetActive(false);
					m_turnWheel.gameObject.SetActive(false);
					m_slideWheel.gameObject.SetActive(false);
					m_fullScreenBrake.SetActive(false);
					m_sideButtonsAndCenterBrake.SetActive(true);
					break;
				case Type.ThrottleButtonsGyro:
					m_steerButtons.SetActive(false);
					m_pedals.SetActive(true);
					m_turnWheel.gameObject.SetActive(false);
					m_slideWheel.gameObject.SetActive(false);
					m_fullScreenBrake.SetActive(false);
					m_sideButtonsAndCenterBrake.SetActive(false);
					break;
				case Type.TurnWheelPedals:
					m_steerButtons.SetActive(false);
					m_pedals.SetActive(true);
					m_turnWheel.gameObject.SetActive(true);
					m_slideWheel.gameObject.SetActive(false);
					m_fullScreenBrake.SetActive(false);
					m_sideButtonsAndCenterBrake.SetActive(false);
					break;
				case Type.SlideWheelPedals:
					m_steerButtons.SetActive(false);
					m_pedals.SetActive(true);
					m_turnWheel.gameObject.SetActive(false);
					m_slideWheel.gameObject.SetActive(true);
					m_fullScreenBrake.SetActive(false);
					m_sideButtonsAndCenterBrake.SetActive(false);
					break;
				case Type.SteerButtonsPedals:
					m_steerButtons.SetActive(true);
					m_pedals.SetActive(true);
					m_turnWheel.gameObject.SetActive(false);
					m_slideWheel.gameObject.SetActive(false);
					m_fullScreenBrake.SetActive(false);
					m_sideButtonsAndCenterBrake.SetActive(false);
					break;
				// A stored input type outside the enum lands here, failing at Start or on the
				// change event.
				default:
					throw new NotSupportedException();
			}
		}

		void Update() {
			// Each value moves by deltaTime / m_fullInputTime per frame, clamped to 0..1: with a 1
			// s ramp at 60 fps a held button adds about 0.017 per frame.
			m_throttle = Mathf.Clamp01(m_throttle + (throttlePressed ? m_fullInputInv * Time.deltaTime : -m_fullInputInv * Time.deltaTime));
			m_brake = Mathf.Clamp01(m_brake + (brakePressed ? m_fullInputInv * Time.deltaTime : -m_fullInputInv * Time.deltaTime));
			m_left = Mathf.Clamp01(m_left + (leftPressed ? m_fullInputInv * Time.deltaTime : -m_fullInputInv * Time.deltaTime));
			m_right = Mathf.Clamp01(m_right + (rightPressed ? m_fullInputInv * Time.deltaTime : -m_fullInputInv * Time.deltaTime));

			// A released slide wheel moves back toward zero at the same rate; an overshooting
			// step, such as 0.02 minus 0.05 giving -0.03, flips the sign and snaps it to exactly
			// 0.
			if (!slideWheelPressed && Mathf.Abs(m_slideWheel.value) > float.Epsilon) {
				var oldValue = m_slideWheel.value;
				m_slideWheel.value += Time.deltaTime * m_fullInputInv * -Mathf.Sign(m_slideWheel.value);
				if (Mathf.Sign(oldValue) != Mathf.Sign(m_slideWheel.value)) {
					m_slideWheel.value = 0f;
				}
			}
		}

		public void GetInput(CommonParameters.VehicleMode carState, out float throttle, out float brake, out float steer) {
			// Auto-throttle layouts use full throttle less the brake amount while the car is in Go
			// mode, so throttle ramps down as brake ramps up; in other modes throttle is 0.
			if (m_type == Type.AutoThrottleGyro || m_type == Type.AutoThrottleSteerButtons) {
				throttle = (carState == CommonParameters.VehicleMode.Go) ? 1f - m_brake : 0f;
			} else {
				throttle = m_throttle;
			}
			brake = m_brake;

			if (m_type == Type.AutoThrottleSteerButtons || m_type == Type.SteerButtonsPedals) {
				steer = m_right - m_left;
			} else if (m_type == Type.AutoThrottleGyro || m_type == Type.ThrottleButtonsGyro) {
				var accel = Input.acceleration;
				if (Mathf.Abs(accel.x) < m_gyroDeadZone) {
					steer = 0f;
				} else {
					// Tilt beyond the dead zone scales linearly up to m_gyroSensi, clamped to
					// 0..1, and keeps its sign: dead zone 0.1, bound 0.833 and x of 0.467 give
					// 0.5.
					steer = Mathf.InverseLerp(m_gyroDeadZone, m_gyroSensi, Mathf.Abs(Input.acceleration.x)) * Mathf.Sign(Input.acceleration.x);
				}
			} else {
				// Wheel layouts sum both wheels; Update returns the slide wheel to 0 whenever it
				// isn't held.
				steer = m_turnWheel.steering + m_slideWheel.value;
			}
		}
	}
}
