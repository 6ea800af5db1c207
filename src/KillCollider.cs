/*
 * A trigger volume that knocks out any live car entering it. It can add engine fire and override
 * the wreck feedback for both the wrecked car and the wrecker. If m_detachCamera is set, it also
 * detaches the camera when it was following that car.
 */
using UnityEngine;

namespace MELDENEX
{
	public class KillCollider : MonoBehaviour
	{
		public bool m_engineFire = true;
		public bool m_detachCamera;
		public bool m_overrideKilledFeedback;
		public bool m_overrideKillerFeedback;

		private CamerasWrapper m_camera;

		void Awake()
		{
			m_camera = FindObjectOfType<CamerasWrapper>();
		}

		void OnTriggerEnter(Collider other)
		{
			CarDamage playerCar = other.GetComponentInParent<CarDamage>();
			if (playerCar == null || playerCar.dead)
				return;

			playerCar.KnockOut(m_engineFire,
				m_overrideKilledFeedback ? new CarWreckedFeedbackOverride() : null,
				m_overrideKillerFeedback ? new OpponentWreckedFeedbackOverride() : null);

			if (m_detachCamera && m_camera.Target == playerCar.transform)
			{
				m_camera.Target = null;
			}
		}
	}
}
