// Stand-in for the vehicle-physics asset (CarVisuals, CarSound): turns the wheel meshes and keeps the engine sound going.
using UnityEngine;

/// <summary>
/// Steers the front wheel pivots by CarControl's wheel angle and rolls the wheel meshes by the distance covered.
/// </summary>
public class CarVisuals : MonoBehaviour
{
	public bool disableWheelVisuals;
	public Collider[] ignoredColliders;
	public Transform PivotFL, PivotFR, PivotRL, PivotRR;
	public Transform MeshFL, MeshFR, MeshRL, MeshRR;

	float m_roll;

	void LateUpdate()
	{
		var control = GetComponent<CarControl>();
		if (disableWheelVisuals || control == null)
			return;
		var wheel = control.WheelFL != null ? control.WheelFL.getWheelCollider() : null;
		float radius = wheel != null && wheel.radius > 0f ? wheel.radius : 0.35f;
		m_roll = (m_roll + control.m_speed * Time.deltaTime / radius * Mathf.Rad2Deg) % 360f;
		foreach (var pivot in new[] { PivotFL, PivotFR })
			if (pivot != null)
				pivot.localRotation = Quaternion.Euler(0f, control.m_steerAngle, 0f);
		foreach (var mesh in new[] { MeshFL, MeshFR, MeshRL, MeshRR })
			if (mesh != null)
				mesh.localRotation = Quaternion.Euler(m_roll, 0f, 0f);
	}
}

/// <summary>
/// Holds the engine's audio source and loops its clip from the start.
/// </summary>
public class CarSound : MonoBehaviour
{
	public AudioSource EngineAudio;

	void Start()
	{
		if (EngineAudio != null && EngineAudio.clip != null)
		{
			EngineAudio.loop = true;
			EngineAudio.Play();
		}
	}
}
