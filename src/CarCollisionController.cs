using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELDENEX
{
	/// <summary>
	/// Turns the car's collisions into events: which part was hit, by what, and how hard. Each hit is
	/// published first (so game rules may change the shared event's damage), then handed to the
	/// registered handlers.
	/// </summary>
	public class CarCollisionController : MonoBehaviour
	{
		/// <summary>
		/// In the order of the zones of CarColliders.
		/// </summary>
		public enum ColliderType
		{
			FrontBumperLeft,
			FrontBumperRight,
			FrontWingLeft,
			FrontWingRight,
			SideLeft,
			SideRight,
			RearWingLeft,
			RearWingRight,
			RearBumperLeft,
			RearBumperRight
		}

		public enum MessageType
		{
			GenericCollision,
			CarCollision,
			CollisionBegin,
			CollisionEnd
		}

		public class GenericCollisionEvent
		{
			public GameObject m_car;
			public GameObject m_other;
			public ColliderType m_part;
			public float m_damage;
		}

		public class CarCollisionEvent
		{
			public GameObject m_car;
			public GameObject m_other;
			public ColliderType m_part;
			public ColliderType m_otherPart;
			public float m_damage;
			/// <summary>
			/// The other car's velocity relative to this one.
			/// </summary>
			public Vector3 m_velocity;
		}

		public class CollisionScopeEvent
		{
			public GameObject m_car;
			public GameObject m_other;
		}

		/// <summary>
		/// Damage per m/s of impact speed along the contact normal: a parking-speed shunt (2 m/s) does 6,
		/// a head-on at 100 km/h about 83, past the big-collision notice's 60.
		/// </summary>
		public float m_damagePerSpeed = 3f;
		/// <summary>
		/// Slower impacts (resting and scraping contacts, small pushes) do no damage, in m/s.
		/// </summary>
		public float m_minImpactSpeed = 1f;

		/// <summary>
		/// Contact with one other object, from CollisionBegin to CollisionEnd: the touching collider
		/// pairs, and the impact speed already turned into damage.
		/// </summary>
		class Touch
		{
			public int m_pairs;
			public float m_counted;
		}

		CarColliders m_colliders;
		List<ICollisionHandler> m_handlers = new List<ICollisionHandler>();
		Dictionary<GameObject, Touch> m_touching = new Dictionary<GameObject, Touch>();
		GameFx m_fx;

		public void SetColliders(CarColliders colliders)
		{
			m_colliders = colliders;
		}

		public void RegisterHandler(ICollisionHandler handler)
		{
			if (!m_handlers.Contains(handler))
				m_handlers.Add(handler);
		}

		/// <summary>
		/// The zone listing the collider; a collider no zone lists goes by where it sits on the car.
		/// </summary>
		public ColliderType ResolvePart(Collider c)
		{
			if (m_colliders != null)
			{
				var zones = new[] { m_colliders.m_frontLeft, m_colliders.m_frontRight, m_colliders.m_frontLeftWing, m_colliders.m_frontRightWing, m_colliders.m_centerLeft,
					m_colliders.m_centerRight, m_colliders.m_rearLeftWing, m_colliders.m_rearRightWing, m_colliders.m_rearLeft, m_colliders.m_rearRight };
				for (int i = 0; i < zones.Length; i++)
					if (zones[i] != null && Array.IndexOf(zones[i], c) >= 0)
						return (ColliderType)i;
			}

			var local = transform.InverseTransformPoint(c != null ? c.bounds.center : transform.position);
			float halfLength = m_colliders != null && m_colliders.m_bounds.extents.z > 0f ? m_colliders.m_bounds.extents.z : 2f;
			float z = local.z / halfLength;
			int row = z > 0.6f ? 0 : z > 0.2f ? 1 : z >= -0.2f ? 2 : z >= -0.6f ? 3 : 4;
			return (ColliderType)(row * 2 + (local.x < 0f ? 0 : 1));
		}

		/// <summary>
		/// Speed along the contact normal: a head-on hit counts whole, a scrape or a resting contact little.
		/// </summary>
		internal static float ImpactSpeed(Collision collision)
		{
			var contacts = collision.contacts;
			return contacts.Length > 0 ? Mathf.Abs(Vector3.Dot(collision.relativeVelocity, contacts[0].normal)) : collision.relativeVelocity.magnitude;
		}

		/// <summary>
		/// Wheels touch the ground by design; only the body's contacts are hits.
		/// </summary>
		internal static bool BodyContact(Collision collision)
		{
			var contacts = collision.contacts;
			return contacts.Length > 0 && !(contacts[0].thisCollider is WheelCollider) && !(contacts[0].otherCollider is WheelCollider);
		}

		void Start()
		{
			m_fx = FindObjectOfType<GameFx>();
		}

		void FixedUpdate()
		{
			// No exit comes for an object destroyed while touching.
			if (m_touching.Keys.Any(k => k == null))
				m_touching = m_touching.Where(p => p.Key != null).ToDictionary(p => p.Key, p => p.Value);
		}

		void OnCollisionEnter(Collision collision)
		{
			var other = collision.gameObject;
			Touch touch;
			if (!m_touching.TryGetValue(other, out touch))
			{
				m_touching[other] = touch = new Touch();
				Event.Get<CollisionScopeEvent>(MessageType.CollisionBegin).OnNext(new CollisionScopeEvent { m_car = gameObject, m_other = other });
			}
			touch.m_pairs++;
			if (BodyContact(collision))
				Hit(collision, touch);
		}

		void OnCollisionStay(Collision collision)
		{
			if (m_fx != null && BodyContact(collision))
				m_fx.OnCarCollisionStay(gameObject, collision);
		}

		void OnCollisionExit(Collision collision)
		{
			var other = collision.gameObject;
			Touch touch;
			if (!m_touching.TryGetValue(other, out touch) || --touch.m_pairs > 0)
				return;
			m_touching.Remove(other);
			Event.Get<CollisionScopeEvent>(MessageType.CollisionEnd).OnNext(new CollisionScopeEvent { m_car = gameObject, m_other = other });
		}

		/// <summary>
		/// While the car touches an object, only impact speed beyond what was already counted does damage:
		/// the further collider pairs of one hit add none.
		/// </summary>
		void Hit(Collision collision, Touch touch)
		{
			float speed = ImpactSpeed(collision), fresh = speed - touch.m_counted;
			if (fresh < m_minImpactSpeed)
				return;
			touch.m_counted = speed;
			if (m_fx != null)
				m_fx.OnCarCollisionEnter(gameObject, collision);

			var other = collision.gameObject;
			var contacts = collision.contacts;
			var part = ResolvePart(contacts[0].thisCollider);
			float damage = fresh * m_damagePerSpeed;
			if (other.GetComponent<PlayerCarController>() != null)
			{
				var otherController = other.GetComponent<CarCollisionController>();
				var ev = new CarCollisionEvent
				{
					m_car = gameObject,
					m_other = other,
					m_part = part,
					m_otherPart = otherController != null ? otherController.ResolvePart(contacts[0].otherCollider) : part,
					m_damage = damage,
					m_velocity = collision.relativeVelocity
				};
				Event.Get<CarCollisionEvent>(MessageType.CarCollision).OnNext(ev);
				foreach (var handler in m_handlers.ToArray())
					handler.OnCarCollision(ev, contacts);
			}
			else
			{
				var ev = new GenericCollisionEvent { m_car = gameObject, m_other = other, m_part = part, m_damage = damage };
				Event.Get<GenericCollisionEvent>(MessageType.GenericCollision).OnNext(ev);
				foreach (var handler in m_handlers.ToArray())
					handler.OnGenericCollision(ev, contacts);
			}
		}
	}
}
