using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace MELDENEX
{
    /// <summary>
    /// Trigger zone that hands cars to their FireDamage component and tracks which colliders are
    /// inside so disabling or enabling the fire removes or reapplies them.
    /// </summary>
    public class Fire : MonoBehaviour
    {
        public float m_fireDamage;
        public float m_burningDamage;

        private List<Collider> m_colliders = new List<Collider>();

        private void OnEnable()
        {
            m_colliders.ForEach(Enter);
        }

        private void OnDisable()
        {
            m_colliders.ForEach(Exit);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody == null) return;
            // Only colliders whose rigidbody is tagged "Car" are tracked.
            if (other.attachedRigidbody.tag != "Car") return;

            // Enter and exit both toggle membership, so the list stays consistent even when events
            // arrive out of the expected order.
            if (!m_colliders.Contains(other))
            {
                m_colliders.Add(other);
            }
            else
            {
                m_colliders.Remove(other);
            }

            // Membership is still updated while disabled so OnEnable can apply fire to whatever is
            // inside at that moment.
            if (!enabled) return;

            Enter(other);
        }

        private void Enter(Collider other)
        {
            // Created on first contact; the car must also carry PlayerCarController,
            // CarCollisionController and CarDamage, which its Awake reads.
            FireDamage fireDamage = other.attachedRigidbody.GetComponent<FireDamage>() ?? other.attachedRigidbody.gameObject.AddComponent<FireDamage>();
            fireDamage.FireEnter(other, m_fireDamage, m_burningDamage);
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.attachedRigidbody == null) return;
            if (other.attachedRigidbody.tag != "Car") return;

            if (!m_colliders.Contains(other))
            {
                m_colliders.Add(other);
            }
            else
            {
                m_colliders.Remove(other);
            }

            if (!enabled) return;

            Exit(other);
        }

        private void Exit(Collider other)
        {
            FireDamage fireDamage = other.attachedRigidbody.GetComponent<FireDamage>();
            if (fireDamage != null)
            {
                fireDamage.FireExit(other);
            }
        }
    }
}
