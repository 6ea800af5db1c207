/*
 * Knocks out any tracked car whose position falls below this object's height, acting as a
 * horizontal kill plane. Cars are added when an instantiate event arrives and removed on destroy
 * or wreck, so a car that has been wrecked is not knocked out again. The three event subscriptions
 * are kept as disposables and released in OnDestroy. If the camera was following the knocked-out
 * car, it is detached.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

namespace MELDENEX
{
	public class KillHeight : MonoBehaviour
	{
		public bool m_engineFire = true;
		public bool m_overrideKilledFeedback;
		public bool m_overrideKillerFeedback;

		private CamerasWrapper m_camera;
		private List<CarDamage> m_cars;

		private System.IDisposable[] m_events;

		void Awake()
		{
			m_camera = FindObjectOfType<CamerasWrapper>();
			m_cars = new List<CarDamage>();

			m_events = new[]
			{
				Event.Get<PlayerCarController.Message>(PlayerCarController.MessageType.Instantiate).Subscribe(CarInstantiated),
				Event.Get<PlayerCarController.Message>(PlayerCarController.MessageType.Destroy).Subscribe(CarDestroyed),
				Event.Get<CarDamage.WreckedMessage>(CarDamage.MessageType.Wrecked).Subscribe(CarWrecked)
			};
		}

		void OnDestroy()
		{
			System.Array.ForEach(m_events, d => d.Dispose());

			m_events = null;
			m_cars.Clear();
			m_cars = null;
		}

		void CarInstantiated(PlayerCarController.Message ev)
		{
			m_cars.Add(ev.m_car.GetComponent<CarDamage>());
		}

		void CarDestroyed(PlayerCarController.Message ev)
		{
			m_cars.Remove(ev.m_car.GetComponent<CarDamage>());
		}

		void CarWrecked(CarDamage.WreckedMessage ev)
		{
			m_cars.Remove(ev.m_car.GetComponent<CarDamage>());
		}

		void Update()
		{
			// A copy of the list is iterated so that m_cars can change during the loop, for
			// example through CarWrecked.
			foreach (CarDamage eachCar in m_cars.ToArray())
			{
				Vector3 pos = eachCar.transform.position;
				if (pos.y < transform.position.y)
				{
					eachCar.KnockOut(m_engineFire,
						m_overrideKilledFeedback ? new CarWreckedFeedbackOverride() : null,
						m_overrideKillerFeedback ? new OpponentWreckedFeedbackOverride() : null);

					if (eachCar.transform == m_camera.Target)
					{
						m_camera.Target = null;
					}
				}
			}
		}

		/// <summary>
		/// Draws two red lines, each 20000 units long, that cross at world x and z zero at this
		/// object's height, to show the kill plane in the editor.
		/// </summary>
		void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(new Vector3(-10000, transform.position.y, 0), new Vector3(10000, transform.position.y, 0));
			Gizmos.DrawLine(new Vector3(0, transform.position.y, -10000), new Vector3(0, transform.position.y, 10000));
		}
	}
}
