using UnityEngine;

namespace MELDENEX
{
	/// <summary>
	/// Asks the camera following this car to shake when the car takes a hit, harder for faster impacts.
	/// </summary>
	public class CameraShakerOnCollision : MonoBehaviour
	{
		public enum MessageType
		{
			Shake
		}

		public class ShakeMessage
		{
			public Transform m_origin;
			public float m_amplitude;
			public float m_duration;
		}

		/// <summary>
		/// In m/s along the contact normal.
		/// </summary>
		public float m_minImpactSpeed = 4f;
		public float m_amplitudePerSpeed = 0.02f;
		public float m_maxAmplitude = 0.5f;
		public float m_duration = 0.5f;

		float m_amplitude;
		float m_end;

		/// <summary>
		/// The further contacts of one hit ask for no new shake unless they are stronger.
		/// </summary>
		void OnCollisionEnter(Collision collision)
		{
			float speed = CarCollisionController.ImpactSpeed(collision);
			float amplitude = Mathf.Min(m_maxAmplitude, speed * m_amplitudePerSpeed);
			if (speed < m_minImpactSpeed || !CarCollisionController.BodyContact(collision) || Time.time < m_end && amplitude <= m_amplitude)
				return;
			m_amplitude = amplitude;
			m_end = Time.time + m_duration;
			Event.Get<ShakeMessage>(MessageType.Shake).OnNext(new ShakeMessage { m_origin = transform, m_amplitude = amplitude, m_duration = m_duration });
		}
	}
}
