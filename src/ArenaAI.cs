/*
 * Drives an AI-controlled car in arena mode by choosing another live car as a target and chasing
 * it. Each frame it plans a path on the navmesh and passes the agent's next steering point to
 * ProRacingAI as its external destination. The agent only plans the path, while ProRacingAI moves
 * the car. Hitting the target makes the car back away for 3 seconds and may switch its target.
 * When this car is wrecked, it stops chasing and becomes a navmesh obstacle.
 */
using UnityEngine;
using UniRx;
using System;

namespace MELDENEX
{
	public class ArenaAI : MonoBehaviour, ICollisionHandler {

		ProRacingAI m_proRacingAI;

		NavMeshAgent m_agent;
		NavMeshObstacle m_obstacle;

		CarDamage m_target;
		float m_targetCheckTime;
		float m_targetHitTime;
		float m_agentUpdateTime;

		IDisposable[] m_events = new IDisposable[ 0];
		

		void Awake( ) {
			m_proRacingAI = ProRacingAI.GetProRacingAI( rigidbody );

			m_agent = GetComponent<NavMeshAgent>( );
			m_obstacle = GetComponent<NavMeshObstacle>( );
			
			// The agent plans the path but must not move or turn the transform, because the car's
			// own driving code moves it.
			m_agent.updatePosition = false;
			m_agent.updateRotation = false;

			m_events = new IDisposable[ ] {
				Event.Get<CarDamage.WreckedMessage>( CarDamage.MessageType.Wrecked).Subscribe( OnWrecked),
			};
			// Disabling the component here means Update never runs for player or other non-AI
			// vehicles.
			enabled = m_proRacingAI.vehicleType == ProRacingAI.VehicleType.AIControlledVehicle;
		}

		void Start( ) {
			GetComponent<CarCollisionController>( ).RegisterHandler( this);
			// External mode makes ProRacingAI follow m_externalDestination, which Update sets,
			// instead of its own racing line.
			m_proRacingAI.aiMode = ProRacingAI.AIMode.External;

			m_agent.enabled = true;
		}

		void OnDestroy( ) {
			Array.ForEach( m_events, d => d.Dispose( ));
			m_events = new IDisposable[ 0];
		}

		void Update( ) {
			Vector3 target = transform.position;

			// A new target is searched for at most once every 3 seconds, counted from the last
			// search, even when that search found nothing.
			if (m_target == null || m_target.dead) {
				// find target
				if (Time.time - m_targetCheckTime > 3f) {
					PickATarget( );
				}
			}
			if (m_target != null && !m_target.dead)
			{
				target = m_target.transform.position;
			}

			// For 3 seconds after hitting the target, the destination is 3 units past this car on
			// the side away from the target, so it backs off before the next charge.
			if( Time.time - m_targetHitTime < 3f && m_target != null)
			{
				// move back
				target = transform.position + (transform.position - target).normalized * 3f;
			}

			if( Time.time - m_agentUpdateTime > 1f)
			{
				m_agent.destination = target;
			}

			m_proRacingAI.m_externalDestination = m_agent.steeringTarget;
		}

		void PickATarget( ) {
			CarDamage[] options = Array.FindAll( FindObjectsOfType<CarDamage>( ), d => d.gameObject != gameObject && !d.dead);
			if (options.Length > 0) {
				// Largest squared distance among the candidates, used as the top of the random
				// range below.
				float maxSqrDist = Mathf.Max( Array.ConvertAll( options, d => (transform.position - d.transform.position).sqrMagnitude));

				// bring them close ish
				Array.Sort( Array.ConvertAll( options, d => {
					float sqrDist = (transform.position - d.transform.position).sqrMagnitude;
					return sqrDist + (maxSqrDist - sqrDist) * UnityEngine.Random.value;
				}), options);

				m_target = options[ 0];
			}
			m_targetCheckTime = Time.time;
		}

		void OnWrecked( CarDamage.WreckedMessage msg) {
			// The wreck message is sent for every car, so only this car's own wreck is handled.
			if (msg.m_car != gameObject) {
				return;
			}

			m_agent.enabled = false;
			// The wreck becomes an obstacle that other agents path around.
			m_obstacle.enabled = true;

			enabled = false;
		}
		#region ICollisionHandler implementation

		public void OnGenericCollision (CarCollisionController.GenericCollisionEvent ev, ContactPoint[] contacts)
		{
		}

		public void OnCarCollision (CarCollisionController.CarCollisionEvent ev, ContactPoint[] contacts)
		{
			if( m_target != null && m_target.gameObject == ev.m_other)
			{
				m_targetHitTime = Time.time;

				// maybe switch target
				if( UnityEngine.Random.value < .25f) {
					PickATarget( );
				}
			}
		}
		#endregion

		void OnDrawGizmosSelected( ) {
			Gizmos.color = Color.red;
			Gizmos.DrawSphere( m_proRacingAI.m_externalDestination, 1f);

			Gizmos.color = Color.green;
			Gizmos.DrawSphere( m_agent.destination, 1f);

			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere( m_agent.steeringTarget, 1f);
		}
	}
}
