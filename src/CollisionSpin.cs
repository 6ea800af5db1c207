/*
 * Detects when a car spins half or fully around shortly after hitting another car, and publishes a
 * message for each milestone. OnCollisionEnter records the other car's player id and the hit time,
 * and resets the counters. While FixedUpdate is within m_maxSpinTime of that hit, it adds each
 * step's signed yaw change to one of two per-direction totals. It fires OneEighty and ThreeSixty
 * at most once each per hit.
 */
using UnityEngine;
using System.Reactive.Subjects;

namespace MELDENEX
{
	public class CollisionSpin : MonoBehaviour
	{
		public class Message
		{
			public int m_playerId;
			public int m_otherId;
		}

		public enum MessageType
		{
			OneEighty,
			ThreeSixty
		}

		public float m_maxSpinTime = 1;

		PlayerCarController m_playerCar;

		int m_lastHitPlayerId;
		float m_lastHitTime;
		Vector3 m_previousForward;
		/// <summary>
		/// The totals are kept apart per direction and only grow, so turning back and forth does
		/// not cancel a spin out.
		/// </summary>
		float m_angleAccumP;
		float m_angleAccumN;
		bool m_180;
		bool m_360;

		void Awake()
		{
			m_playerCar = GetComponent<PlayerCarController>();
		}

		void Start()
		{
			m_previousForward = transform.forward;
		}

		void OnCollisionEnter(Collision collision)
		{
			if (collision.gameObject.tag != "Car")
				return;

			var otherCar = collision.gameObject.GetComponent<PlayerCarController>();

			m_lastHitPlayerId = otherCar.playerId;
			m_lastHitTime = Time.time;

			m_angleAccumP = 0;
			m_angleAccumN = 0;
			m_180 = false;
			m_360 = false;
		}

		void FixedUpdate()
		{
			if (Time.time - m_lastHitTime > m_maxSpinTime)
			{
				// Keeps the reference heading current outside the window, so the first step after
				// a hit measures only that step's turn.
				m_previousForward = transform.forward;
				return;
			}

			var previousForwardOnPlane = Vector3.ProjectOnPlane(m_previousForward, transform.up);
			var angle = Vector3.Angle(previousForwardOnPlane, transform.forward) * Mathf.Sign(Vector3.Dot(previousForwardOnPlane, transform.right));

			if (angle > 0)
				m_angleAccumP += angle;
			else
				m_angleAccumN -= angle;

			Message message;

			if (!m_180 && (m_angleAccumP > 180 || m_angleAccumN > 180))
			{
				m_180 = true;

				message = new Message();
				message.m_playerId = m_playerCar.playerId;
				message.m_otherId = m_lastHitPlayerId;
				Event.Get<Message>(MessageType.OneEighty).OnNext(message);
			}

			if (!m_360 && (m_angleAccumP > 360 || m_angleAccumN > 360))
			{
				m_360 = true;
				
				message = new Message();
				message.m_playerId = m_playerCar.playerId;
				message.m_otherId = m_lastHitPlayerId;
				Event.Get<Message>(MessageType.ThreeSixty).OnNext(message);
			}

			m_previousForward = transform.forward;
		}
	}
}
