/*
 * Tracks which parts of a car are burning and turns that into damage and score over time.
 * FireEnter and FireExit, called by fire triggers, keep a per-part record of overlapping collider
 * counts and of enter and exit times. Update runs only while some part is recorded; it deals
 * damage about once per second per part and drops parts that have cooled off. The first recorded
 * part raises a start event and plays pooled particle effects, and emptying the record raises an
 * end event, fades the effects and disables the component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reactive.Subjects;

namespace MELDENEX
{

    public class FireDamage : MonoBehaviour
    {
        public class BurningEvent
        {
            public int m_playerId;
            public int m_pusherId;
        }

        private class Info
        {
            /// <summary>
            /// Several colliders of one or more fires can overlap the same part; the part counts as
            /// out of the fire only when this drops below one.
            /// </summary>
            public int m_colliderCount;
            public GameObject m_pusher;

            /// <summary>
            /// -1 marks unset; exit time is put back to -1 on re-entry so the part returns to full
            /// fire damage.
            /// </summary>
            public float m_fireEnterTime = -1;
            public float m_fireExitTime = -1;
            public float m_lastDamageTime = -1;

            public float timeInFire
            {
                get
                {
                    // Measured up to the exit while out of the fire, else up to now; e.g. entered
                    // at 10 and left at 13 gives 3.
                    return (m_fireExitTime > 0 ? m_fireExitTime : Time.time) - m_fireEnterTime;
                }
            }
        }

        public enum EventType
        {
            Start,
            End
        }

        public GameObject m_fxPrefab;

        [NonSerialized]
        public float m_fireDamage;
        [NonSerialized]
        public float m_burningDamage;

        private int m_playerId;
        private Dictionary<CarCollisionController.ColliderType, Info> m_burningParts = new Dictionary<CarCollisionController.ColliderType, Info>();
        private CarCollisionController m_collisionController;
        private CarDamage m_damage;
        private GameObject m_fx;
        private IEnumerator m_fxEndRoutine;

        private int playerId
        {
            get
            {
                // 0 is read as not yet fetched, so the id is looked up again from
                // PlayerCarController.
                if (m_playerId == 0)
                {
                    m_playerId = GetComponent<PlayerCarController>().playerId;
                }

                return m_playerId;
            }

            set
            {
                m_playerId = value;
            }
        }

        private void Awake()
        {
            playerId = GetComponent<PlayerCarController>().playerId;
            m_collisionController = GetComponent<CarCollisionController>();
            m_damage = GetComponent<CarDamage>();
        }

        public void FireEnter(Collider c, float fireDamage, float burningDamage)
        {
            // Keeps the highest values offered by any fire, so a weaker fire entered later does
            // not lower the damage.
            m_fireDamage = Mathf.Max(m_fireDamage, fireDamage);
            m_burningDamage = Mathf.Max(m_burningDamage, burningDamage);

            // Update only runs while enabled, so entering a fire wakes the damage loop.
            enabled = true;
            CarCollisionController.ColliderType part = m_collisionController.ResolvePart(c);
            Info info = null;

            if (m_burningParts.ContainsKey(part))
            {
                // Re-entry while the part is still cooling reuses its record, keeping the original
                // enter time and damage timer.
                info = m_burningParts[part];
            }
            else
            {
                info = new Info()
                {
                    m_fireEnterTime = Time.time,
                    m_pusher = m_damage.lastDamager
                };
                
                m_burningParts.Add(part, info);

                if (m_burningParts.Count == 1)
                {
                    OnFireStart();
                }
            }

            info.m_fireExitTime = -1;
            info.m_colliderCount++;
        }

        public void FireExit(Collider c)
        {
            CarCollisionController.ColliderType part = m_collisionController.ResolvePart(c);
            if (!m_burningParts.ContainsKey(part)) return;

            Info info = m_burningParts[part];
            info.m_colliderCount--;

            if (info.m_colliderCount < 1)
            {
                info.m_fireExitTime = Time.time;
            }
        }

        private void Update()
        {
            List<CarCollisionController.ColliderType> keysToClear = new List<CarCollisionController.ColliderType>();
            
            foreach (KeyValuePair<CarCollisionController.ColliderType, Info> kvp in m_burningParts)
            {
                Info info = kvp.Value;
                int pusherId = info.m_pusher != null ? info.m_pusher.GetComponent<PlayerCarController>().playerId : 0;
                
                // A new part takes fire damage on its first Update rather than waiting a second.
                if (info.m_lastDamageTime < 0)
                {
                    info.m_lastDamageTime = Time.time;
                    m_damage.ReceiveDamage(kvp.Key, m_fireDamage, info.m_pusher, true);

                    if (pusherId != 0)
                    {
                        GameType.current.AwardScore(pusherId, (int)m_fireDamage);
                    }
                }
                else if (Time.time - info.m_lastDamageTime >= 1)
                {
                    info.m_lastDamageTime = Time.time;
                    // Parts still in the fire take fire damage and parts that left take burning
                    // damage; the score cast truncates, so 2.7 damage scores 2.
                    float damage =  info.m_fireExitTime < 0 ? m_fireDamage : m_burningDamage;
                    m_damage.ReceiveDamage(kvp.Key, damage, info.m_pusher, true);

                    if (pusherId != 0)
                    {
                        GameType.current.AwardScore(pusherId, (int)damage);
                    }
                }

                // A part stops burning once the time since leaving exceeds twice its time in fire:
                // in at 10, out at 13, it is removed after 19.
                if (info.m_fireExitTime > 0 && Time.time - info.m_fireExitTime > 2 * info.timeInFire)
                {
                    keysToClear.Add(kvp.Key);
                }
            }

            // Removed after the loop because a Dictionary cannot change while it is being
            // enumerated.
            keysToClear.ForEach( key => m_burningParts.Remove(key) );

            if (m_burningParts.Count == 0)
            {
                OnFireEnd();
                enabled = false;
            }
        }

        private void OnFireStart()
        {
            BurningEvent playerEvent = new BurningEvent();
            playerEvent.m_playerId = playerId;
            playerEvent.m_pusherId = m_damage.lastDamager != null ? m_damage.lastDamager.GetComponent<PlayerCarController>().playerId : 0;

            Event.Get<BurningEvent>(EventType.Start).OnNext(playerEvent);

            if (m_fxPrefab != null)
            {
                // A fade still running from the last fire end is cancelled, and its effect object
                // is reused instead of going back to the pool.
                if (m_fxEndRoutine != null)
                {
                    StopCoroutine(m_fxEndRoutine);
                }

                m_fx = m_fx ?? Pool.InstantiateFromPool(m_fxPrefab, transform.position, transform.rotation);
                m_fx.transform.parent = transform;
                Array.ForEach(m_fx.GetComponentsInChildren<ParticleSystem>(), s => s.Play());   
            }
        }

        private void OnFireEnd()
        {
            BurningEvent playerEvent = new BurningEvent();
            playerEvent.m_playerId = playerId;

            Event.Get<BurningEvent>(EventType.End).OnNext(playerEvent);

            if (m_fx != null)
            {
                m_fxEndRoutine = EndFX();
                StartCoroutine(m_fxEndRoutine);
            }
        }

        private IEnumerator EndFX()
        {
            var systems = m_fx.GetComponentsInChildren<ParticleSystem>();
            Array.ForEach(systems, s => s.Stop());
      
            Predicate<ParticleSystem> isAlive = s => s.IsAlive();
            // Waits frame by frame until every particle emitted before stopping has died.
            while (Array.Exists(systems, isAlive))
            {
                yield return null;
            }

            // Kill goes through KillManager, where Pool's kill handler takes pooled objects back
            // instead of destroying them.
            m_fx.Kill();
            m_fx = null;
            m_fxEndRoutine = null;
        }
    }
}
