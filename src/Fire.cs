/*
 * Applies fire to cars whose colliders enter this trigger by forwarding each entry and exit to a
 * FireDamage on the car's rigidbody, adding that component when it is missing. The list of
 * colliders inside is kept up to date while the component is disabled, so enabling replays entries
 * for everything already inside and disabling replays exits. This keeps FireDamage's per-part
 * collider counts balanced.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace MELDENEX
{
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
            if (other.attachedRigidbody.tag != "Car") return;

            // Reactivating the fire object raises the enter again for a collider still inside, which
            // OnEnable has already applied the fire to.
            if (m_colliders.Contains(other)) return;
            m_colliders.Add(other);

            // The collider is tracked even when disabled, so OnEnable can apply the fire later.
            if (!enabled) return;

            Enter(other);
        }

        private void Enter(Collider other)
        {
            FireDamage fireDamage = other.attachedRigidbody.GetComponent<FireDamage>();
            if (fireDamage == null) fireDamage = other.attachedRigidbody.gameObject.AddComponent<FireDamage>();
            fireDamage.FireEnter(other, m_fireDamage, m_burningDamage);
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.attachedRigidbody == null) return;
            if (other.attachedRigidbody.tag != "Car") return;

            // Only colliders that were tracked produce an exit, so each exit pairs with an earlier
            // enter.
            if (!m_colliders.Remove(other)) return;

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
