using UnityEngine;

namespace MELDENEX {
	/// <summary>
	/// Orbits the camera around a target while the action button is held
	/// </summary>
	[AddComponentMenu("MELDENEX/Camera-Control/Mouse Orbit")]
	public class OrbitCamera : MonoBehaviour {
		public Transform m_target;
		
		public float m_distance = 10.0f;
		
		public float m_xSpeed = 250.0f;
		public float m_ySpeed = 120.0f;

		public float m_yMinLimit = -20f;
		public float m_yMaxLimit = 80f;

		public float m_zoomFactor = 1.0f;

		private float m_x = 0.0f;
		private float m_y = 0.0f;
		
		private Transform m_transform;
		
		void Awake () {
			m_transform = transform;
		}
		
		// Use this for initialization
		void Start () {
			var angles = m_transform.eulerAngles;
			m_x = angles.y;
			m_y = angles.x;
			
			Quaternion rotation = Quaternion.Euler(m_y, m_x, 0);

			// Places the camera m_distance behind the target along the current rotation.
			Vector3 position = rotation * (Vector3.forward * -m_distance) + m_target.position;
			
			m_transform.position = position;
			m_transform.rotation = rotation;
		}

		/// <summary>
		/// LateUpdate so the target has finished moving this frame before the camera follows.
		/// </summary>
		void LateUpdate () {
			if (Input.GetButton("Action 2")) {
				// Mouse deltas are scaled by a fixed 0.02 rather than frame time.
				m_x += Input.GetAxis("Horizontal 2") * m_xSpeed * 0.02f;
				m_y -= Input.GetAxis("Vertical 2") * m_ySpeed * 0.02f;

				// Only pitch is clamped; yaw grows without bound.
				m_y = MathfX.ClampAngle(m_y, m_yMinLimit, m_yMaxLimit);
			}
			float zoom = Input.GetAxis("Editor Zoom");
			// Zoom is applied every frame without the button; zooming in stops at the target, so
			// the camera never passes through to the other side.
			m_distance = Mathf.Max(m_distance + zoom * m_zoomFactor, 0f);

			Quaternion rotation = Quaternion.Euler(m_y, m_x, 0);
			
			Vector3 position = rotation * (Vector3.forward * -m_distance) + m_target.position;
			
			m_transform.position = position;
			m_transform.rotation = rotation;
		}
	}
}
