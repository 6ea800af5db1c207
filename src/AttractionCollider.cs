/*
 * Pulls rigidbodies inside a trigger toward this object, with force strength read from a curve by
 * distance between pivots. A set of bodies already pushed this physics step keeps each body to one
 * push per step, even when several of its colliders overlap the trigger.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MELDENEX
{
	public class AttractionCollider : MonoBehaviour 
	{
        public AnimationCurve m_forceOverDistance;
        public ForceMode m_forceMode;

        private HashSet<Rigidbody> m_frameAffectedBodies;

        private void Start()
        {
            m_frameAffectedBodies = new HashSet<Rigidbody>();
        }

        private void OnTriggerStay(Collider other)
        {
            if (!enabled) return;
			if (other.attachedRigidbody == null || m_frameAffectedBodies.Contains(other.attachedRigidbody)) return;

			Rigidbody body = other.attachedRigidbody;
			Vector3   dir  = transform.position - body.transform.position;

			float dist = dir.magnitude;
			dir.Normalize();
			body.AddForce(dir * m_forceOverDistance.Evaluate(dist) * Time.deltaTime, m_forceMode);

            m_frameAffectedBodies.Add(body);
        }

        private void FixedUpdate()
        {
            // Emptied every physics step so each body can be pushed again.
            m_frameAffectedBodies.Clear();
        }
	}
}
