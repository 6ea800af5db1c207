// Stand-in for the vehicle-physics asset (CarWheel, CarAntiRollBar, CarFrictionCurve): the wheel settings CarControl keeps.
using System;
using UnityEngine;

/// <summary>
/// Sits on a WheelCollider's object; stiffnessFactor is the wheel's share of grip (1 for a sound tyre).
/// </summary>
public class CarWheel : MonoBehaviour
{
	public float stiffnessFactor { get; set; } = 1f;

	public WheelCollider getWheelCollider() { return GetComponent<WheelCollider>(); }
}

/// <summary>
/// Links the two wheels of a bar; the kinematic stand-in does not roll, so its rates are only kept.
/// </summary>
public class CarAntiRollBar : MonoBehaviour
{
	public CarWheel WheelL, WheelR;
	public float AntiRoll, AntiRollBias;
}

/// <summary>
/// A tyre friction curve of a car setup; the stand-in simulates no slip, so it holds nothing.
/// </summary>
[Serializable]
public class CarFrictionCurve
{
}
