// Stand-in for the vehicle-physics asset (CarControl and its modified values): drives the rigidbody kinematically from the pedals and steering it is given.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A setting others scale by keyed factors (catch-up, slipstream, damage): m_initialValue times every factor set.
/// </summary>
[Serializable]
public class ModifiedValue
{
	public float m_initialValue;
	[NonSerialized] Dictionary<object, float> m_modifiers = new Dictionary<object, float>();

	public ModifiedValue() { }
	public ModifiedValue(float initialValue) { m_initialValue = initialValue; }

	public float value
	{
		get
		{
			float v = m_initialValue;
			foreach (float factor in m_modifiers.Values)
				v *= factor;
			return v;
		}
	}

	public void SetModifier(object key, float factor) { m_modifiers[key] = factor; }
	public void RemoveModifier(object key) { m_modifiers.Remove(key); }
}

/// <summary>
/// No forces: each FixedUpdate sets the rigidbody's velocity along the car's forward from the motor and brakes,
/// bounded by maxSpeed, and its yaw rate from the steering (a bicycle of the car's wheelbase, within the sideways grip). The motor,
/// brake-balance, friction and anti-roll settings are kept but not simulated.
/// </summary>
public class CarControl : MonoBehaviour
{
	public CarWheel WheelFL, WheelFR, WheelRL, WheelRR;
	public CarAntiRollBar AntiRollFront, AntiRollRear;
	public Transform CenterOfMass;

	public float steerMax = 30f;        // front wheel angle at full lock, degrees
	public float autoSteerLevel;        // how much the lock shrinks toward top speed, 0..1
	public float motorMax = 8f;
	public bool tractionV3;
	public float motorBalance = 0.5f, motorForceFactor = 1f;
	public bool reverseRequiresStop, autoMotorMax;
	public float brakeMax = 1f, brakeForceFactor = 1f, brakeBalance = 0.5f;
	public bool autoBrakeMax;
	public CarFrictionCurve ForwardWheelFriction, SidewaysWheelFriction;
	public float frontSidewaysGrip = 1f, rearSidewaysGrip = 1f;

	public ModifiedValue maxSpeed = new ModifiedValue(40f);             // top speed, m/s
	public ModifiedValue motorPerformancePeak = new ModifiedValue(8f);  // full-throttle acceleration, m/s²

	// The driver's request for the next step (0..1, steering -1..1), and the gear: 1 forward, -1 reverse.
	[NonSerialized] public float motorInput, brakeInput, steerInput, handbrakeInput;
	[NonSerialized] public int gearInput = 1;

	internal float m_speed, m_steerAngle;
	bool m_reverseArmed = true;

	const float BrakeDeceleration = 12f, RollingDeceleration = 0.5f, SidewaysDeceleration = 15f, ReverseShare = 0.3f;

	void FixedUpdate()
	{
		var body = rigidbody;
		if (body == null || body.isKinematic)
			return;
		float dt = Time.deltaTime, motor = Mathf.Clamp01(motorInput), brake = Mathf.Clamp01(brakeInput);
		Vector3 forward = transform.forward, up = transform.up, velocity = body.velocity;
		float speed = Vector3.Dot(velocity, forward);
		Vector3 vertical = up * Vector3.Dot(velocity, up), sideways = velocity - forward * speed - vertical;

		// Brake held at a standstill engages reverse (after a release there when reverseRequiresStop); throttle leaves it.
		if (brake <= 0f)
			m_reverseArmed = Mathf.Abs(speed) < 0.1f;
		if (gearInput > 0 && brake > 0f && motor <= 0f && speed < 0.1f && (m_reverseArmed || !reverseRequiresStop))
			gearInput = -1;
		else if (gearInput < 0 && motor > 0f && speed > -0.1f)
			gearInput = 1;

		float direction = gearInput < 0 ? -1f : 1f, traction = Traction();
		float drive = (gearInput < 0 ? brake : motor) * traction, stop = gearInput < 0 ? motor : brake;
		float top = maxSpeed.value * (gearInput < 0 ? ReverseShare : 1f);
		if (drive > 0f && speed * direction < top)
			speed = direction * Mathf.Min(top, speed * direction + drive * motorPerformancePeak.value * dt);
		float slow = (stop * brakeForceFactor + Mathf.Clamp01(handbrakeInput)) * BrakeDeceleration + (drive > 0f ? 0f : RollingDeceleration);
		speed = Mathf.MoveTowards(speed, 0f, slow * dt);
		if (Mathf.Abs(speed) > top)
			speed = Mathf.MoveTowards(speed, Mathf.Sign(speed) * top, BrakeDeceleration * dt);

		// The turn is bounded by what the tyres hold sideways: a yaw rate of at most grip / speed.
		float grip = SidewaysDeceleration * (frontSidewaysGrip + rearSidewaysGrip) * 0.5f * traction;
		float yawLimit = grip / Mathf.Max(1f, Mathf.Abs(speed));
		m_steerAngle = Mathf.Clamp(steerInput, -1f, 1f) * steerMax / (1f + autoSteerLevel * Mathf.Abs(speed) / Mathf.Max(1f, maxSpeed.value));
		body.angularVelocity = up * Mathf.Clamp(speed * Mathf.Tan(m_steerAngle * Mathf.Deg2Rad) / Wheelbase(), -yawLimit, yawLimit);
		sideways = Vector3.MoveTowards(sideways, Vector3.zero, grip * dt);
		body.velocity = forward * speed + sideways + vertical;
		m_speed = speed;
	}

	// Share of grip left: a wheel whose collider is off counts nothing, a dead tyre its stiffnessFactor.
	float Traction()
	{
		float sum = 0f;
		int count = 0;
		foreach (var wheel in new[] { WheelFL, WheelFR, WheelRL, WheelRR })
		{
			if (wheel == null)
				continue;
			var collider = wheel.getWheelCollider();
			sum += collider == null || collider.enabled ? wheel.stiffnessFactor : 0f;
			count++;
		}
		return count > 0 ? sum / count : 1f;
	}

	float Wheelbase()
	{
		if (WheelFL == null || WheelRL == null)
			return 2.5f;
		float length = Mathf.Abs(transform.InverseTransformPoint(WheelFL.transform.position).z - transform.InverseTransformPoint(WheelRL.transform.position).z);
		return length > 0.1f ? length : 2.5f;
	}
}
