/*
 * Tracks the health of each part of a car and turns collision damage into changes to its driving
 * and its visuals. The registered collision controller calls OnGenericCollision or OnCarCollision,
 * which route to ReceiveDamage. ReceiveDamage spreads each hit over Life entries, and inner parts
 * take a larger share once the parts shielding them weaken. It also publishes ThreeWheels and
 * LifeLow messages and sets m_lifeChanged. FixedUpdate drives engine smoke on every step, but
 * applies suspension, wheel, tire, motor, knock-out, mesh and detach effects only after
 * m_lifeChanged has been set. Start must run first, because it resets every Life and builds
 * m_allLife.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

namespace MELDENEX {
    public class CarDamage : MonoBehaviour, ICollisionHandler
    {
        /// <summary>
        /// Seconds a detached part exists before KillPart destroys it. OnDestroy kills any parts
        /// still waiting.
        /// </summary>
        public float m_detachedPartLifespan = 10.0f;
        /// <summary>
        /// Divides the car's squared speed for the smoke start speed. With 500, a speed of about
        /// 22.4 m/s gives a ratio of 1. The ratio is then clamped between m_minSmokeAlpha and
        /// m_maxSmokeAlpha.
        /// </summary>
        public float m_maxSquareVelocityForSmoke = 500.0f;
        public float m_maxSmokeAlpha = 1.0f;

        /// <summary>
        /// Keys passed to Event.Get to pick the stream each message is published on.
        /// </summary>
        public enum MessageType
        {
            ThreeWheels,
            LifeLow,
            Wrecked
        }

        /// <summary>
        /// Payload for ThreeWheels and LifeLow. The player id is read from the PlayerCarController
        /// on this same object.
        /// </summary>
        public class Message {
            public int          m_playerId;
            public GameObject   m_car;
        }

        /// <summary>
        /// Payload for Wrecked. m_wreckerId stays null when no instigator was recorded before
        /// KnockOut. The two overrides are passed through unchanged from KnockOut's arguments.
        /// </summary>
        public class WreckedMessage : Message {
            public int?             m_wreckerId;
            public GameObject       m_wreckerCar;
            public VisualFeedback   m_wreckedFeedbackOverride;
            public VisualFeedback   m_wreckerFeedbackOverride;
        }

        [System.Serializable]
        public class Life
        {
            public float m_default;
            [System.NonSerialized]
            public float m_current;

            /// <summary>
            /// A non-null filter marks the part as visually destructible. FixedUpdate clears it
            /// when the part detaches, so a detached part is never processed again.
            /// </summary>
            [System.NonSerialized]
            public MeshFilter   m_partMeshFilter;
            [System.NonSerialized]
            public bool         m_scratched = false;
            /// <summary>
            /// -1 means the part has no visual. Start sets 0 for parts with a filter, and
            /// FixedUpdate then stores the damaged-model stage currently shown.
            /// </summary>
            [System.NonSerialized]
            public int          m_gameObjectDamageState = -1;

            public Life(float defLife) {
                m_default = defLife;
            }

            public float percentage
            {
                // Clamped, so overkill reads as 0. For example, 15 of 30 gives 0.5, and -10 of 30
                // gives 0.
                get { return Mathf.Clamp01(m_current / m_default); }
            }

            public bool dead
            {
                get { return m_current <= 0.0f; }
            }

            /// <summary>
            /// Mutates lhs in place and returns the same instance. This keeps "m_engine -= x"
            /// pointing at the object that m_allLife also holds. No lower bound is applied, so
            /// m_current can go negative.
            /// </summary>
            public static Life operator -(Life lhs, float rhs) {
                lhs.m_current -= rhs;
                return lhs;
            }
        }

        public CarCollisionController   m_controller;
        public CarWheel                 m_wheelFL;
        public CarWheel                 m_wheelFR;
        public CarWheel                 m_wheelRL;
        public CarWheel                 m_wheelRR;
        public CarControl               m_control;
        public CarVisuals               m_visuals;
        public PlayerCarController      m_carController;

        public ParticleSystem           m_engineSmoke;
        public ParticleSystem           m_engineFire;
        public float                    m_minSmokeAlpha = 0.0f;

        /// <summary>
        /// m_body only triggers the 1.2x damage multiplier below 20%. The death of m_bodyLeft or
        /// m_bodyRight selects a damaged body mesh.
        /// </summary>
        public Life m_body      = new Life(200.0f);
        public Life m_bodyLeft  = new Life(50.0f);
        public Life m_bodyRight = new Life(50.0f);

        public Life m_frontBumper   = new Life(100.0f);
        public Life m_frontPanel    = new Life(50.0f);
        public Life m_hood          = new Life(30.0f);
        /// <summary>
        /// The engine alone feeds the life property, and engine death knocks the car out.
        /// </summary>
        public Life m_engine        = new Life(100.0f);
        
        public Life m_frontLeftWing         = new Life(50.0f);
        public Life m_frontLeftSuspension   = new Life(50.0f);
        public Life m_frontLeftWheel        = new Life(50.0f);
        public Life m_frontLeftTire         = new Life(30.0f);

        public Life m_frontRightWing        = new Life(50.0f);
        public Life m_frontRightSuspension  = new Life(50.0f);
        public Life m_frontRightWheel       = new Life(50.0f);
        public Life m_frontRightTire        = new Life(30.0f);

        public Life m_rearLeftWing          = new Life(50.0f);
        public Life m_rearLeftSuspension    = new Life(50.0f);
        public Life m_rearLeftWheel         = new Life(50.0f);
        public Life m_rearLeftTire          = new Life(30.0f);
        
        public Life m_rearRightWing         = new Life(50.0f);
        public Life m_rearRightSuspension   = new Life(50.0f);
        public Life m_rearRightWheel        = new Life(50.0f);
        public Life m_rearRightTire         = new Life(30.0f);
        
        public Life m_boot          = new Life(50.0f);
        public Life m_transmission  = new Life(100.0f);
        public Life m_rearBumper    = new Life(80.0f);

        /// <summary>
        /// None of these are set by this class. They must be assigned before FixedUpdate processes
        /// damage. Each entry of m_damagedModels is one damage stage, holding children named like
        /// the part meshes.
        /// </summary>
        [System.NonSerialized]
        public MeshFilter   m_bodyMeshFilter;
        [System.NonSerialized]
        public GameObject[] m_damagedModels;
        [System.NonSerialized]
        public Mesh         m_damagedBodyLeft;
        [System.NonSerialized]
        public Mesh         m_damagedBodyRight;
        [System.NonSerialized]
        public Mesh         m_damagedBodyBoth;
        [System.NonSerialized]
        public CarSetup     m_setup;

        public float life
        {
            // Reports 0 after a knock-out, even if the engine still has health.
            get { return m_knockedOut ? 0.0f : m_engine.percentage; }
        }

        public bool dead
        {
            get { return m_knockedOut; }
        }

        public GameObject lastDamager
        {
            // Returns the instigator only within one second of the last hit. Generic collisions
            // store null, which also clears it.
            get { return ((Time.time - m_lastDamageTime) < 1.0f) ? m_lastDamageInstigator : null; }
        }
        
        [System.Flags]
        private enum Side
        {
            None    = 0x0,
            Left    = 1<<0,
            Right   = 1<<1,
            Both    = Left | Right
        }

        /// <summary>
        /// The body mesh state last applied, so the mesh is swapped only when the state changes.
        /// </summary>
        private Side                            m_damagedBodyState = Side.None;
        private GameObject                      m_lastDamageInstigator;
        private float                           m_lastDamageTime;
        /// <summary>
        /// Set by ReceiveDamage and cleared at the end of FixedUpdate.
        /// </summary>
        private bool                            m_lifeChanged = false;
        private bool                            m_knockedOut = false;
        /// <summary>
        /// Detached parts whose KillPart coroutine has not finished yet.
        /// </summary>
        private List<GameObject>                m_lostParts = new List<GameObject>();
        private Life[]                          m_allLife;

        public void OnGenericCollision(CarCollisionController.GenericCollisionEvent ev, ContactPoint[] contacts)
        {
            // A null instigator overwrites any earlier car instigator.
            ReceiveDamage(ev.m_part, ev.m_damage, null);
        }

        public void OnCarCollision(CarCollisionController.CarCollisionEvent ev, ContactPoint[] contacts)
        {
            ReceiveDamage(ev.m_part, ev.m_damage, ev.m_other);
        }

        /// <summary>
        /// Snapshots life and the count of live wheels first, so the messages at the end can detect
        /// crossings. Part types the switch does not list change no health, but they still record
        /// the instigator and time and set m_lifeChanged. With ignoreWheels set, the wheel Life
        /// itself is spared, but the tire, suspension and wing still take damage.
        /// </summary>
        public void ReceiveDamage(CarCollisionController.ColliderType part, float damage, GameObject instigator, bool ignoreWheels = false)
        {
            float prevLife = life;
            int prevWheelsAlive = WheelsAlive();

            // For example, damage 10 with the body at 30 of 200 (15%) becomes 12.
            if(m_body.percentage < 0.2f)
                damage *= 1.2f;

            //body

            float percent;
            // Each case reads the shielding parts' percentages before reducing them, so shares
            // reflect health from before this hit. The outer part is always reduced last.
            switch(part)
            {
                case CarCollisionController.ColliderType.FrontBumperLeft:
                case CarCollisionController.ColliderType.FrontBumperRight:
                {
                    // Trace with damage 20, bumper at 0.7, and panel and hood full. The engine
                    // share is 0.26, so it loses 5.2. The hood share stays 0.1 because the bumper
                    // is not below 0.5, so it loses 2. The panel loses 3 and the bumper loses 15.
                    percent = 0.01f;
                    percent += m_frontBumper.percentage < 0.8f ? 0.25f : 0.0f;
                    percent += m_frontPanel.percentage  < 0.6f ? 0.35f : 0.0f;
                    percent += m_hood.percentage        < 0.8f ? 0.25f : 0.0f;
                    m_engine -= damage * percent;

                    percent = 0.1f;
                    percent += m_frontBumper.percentage < 0.5f ? 0.15f : 0.0f;
                    percent += m_frontPanel.percentage  < 0.6f ? 0.5f : 0.0f;
                    m_hood -= damage * percent;

                    percent = 0.15f + (m_frontBumper.percentage < 0.5f ? 0.35f : 0.0f);
                    m_frontPanel -= damage * percent;
                    m_frontBumper -= damage * 0.75f;
                }
                break;
                case CarCollisionController.ColliderType.FrontWingLeft:
                {
                    // Once this wing is dead, the engine share rises from 1% to 16% and the hood
                    // share from 4% to 39%.
                    percent = 0.01f + (m_frontLeftWing.dead ? 0.15f : 0.0f);
                    m_engine -= damage * percent;

                    percent = 0.04f + (m_frontLeftWing.dead ? 0.35f : 0.0f);
                    m_hood -= damage * percent;
                    
                    percent = 0.05f;
                    percent += m_frontLeftSuspension.percentage < 0.4f ? 0.30f : 0.0f;
                    percent += m_frontLeftWheel.percentage      < 0.4f ? 0.35f : 0.0f;
                    percent += m_frontLeftWing.dead                     ? 0.25f : 0.0f;
                    // The tire share runs from 5% up to 95% when the suspension, wheel and wing
                    // are all weak.
                    m_frontLeftTire -= damage * percent;

                    if(!ignoreWheels)
                    {
                        percent = 0.3f;
                        percent += m_frontLeftWing.percentage       < 0.2f ? 0.5f : 0.0f;
                        percent += m_frontLeftSuspension.percentage < 0.4f ? 0.2f : 0.0f;
                        // The share ranges from 30% to 100%. Each case damages at most one wheel,
                        // so one call removes at most one wheel.
                        m_frontLeftWheel -= damage * percent;
                    }

                    percent = 0.25f + (m_frontLeftWing.percentage < 0.3f ? 0.25f : 0.0f);
                    m_frontLeftSuspension -= damage * percent;

                    m_frontLeftWing -= damage * 0.7f;
                }
                break;
                case CarCollisionController.ColliderType.FrontWingRight:
                {
                    percent = 0.01f + (m_frontRightWing.dead ? 0.15f : 0.0f);
                    m_engine -= damage * percent;

                    percent = 0.04f + (m_frontRightWing.dead ? 0.35f : 0.0f);
                    m_hood -= damage * percent;
                    
                    percent = 0.05f;
                    percent += m_frontRightSuspension.percentage < 0.4f ? 0.30f : 0.0f;
                    percent += m_frontRightWheel.percentage      < 0.4f ? 0.35f : 0.0f;
                    percent += m_frontRightWing.dead                     ? 0.25f : 0.0f;
                    m_frontRightTire -= damage * percent;

                    if(!ignoreWheels)
                    {
                        percent = 0.3f;
                        percent += m_frontRightWing.percentage       < 0.2f ? 0.5f : 0.0f;
                        percent += m_frontRightSuspension.percentage < 0.4f ? 0.2f : 0.0f;
                        m_frontRightWheel -= damage * percent;
                    }

                    percent = 0.25f + (m_frontRightWing.percentage < 0.3f ? 0.25f : 0.0f);
                    m_frontRightSuspension -= damage * percent;

                    m_frontRightWing -= damage * 0.7f;
                }
                break;
                case CarCollisionController.ColliderType.SideLeft:
                {
                    // The side panel takes the full damage, and its death swaps the body mesh in
                    // FixedUpdate.
                    m_body          -= damage * 0.80f;
                    m_bodyLeft      -= damage;
                    m_engine        -= damage * 0.10f;
                    m_transmission  -= damage * 0.10f;
                }
                break;
                case CarCollisionController.ColliderType.SideRight:
                {
                    m_body          -= damage * 0.80f;
                    m_bodyRight     -= damage;
                    m_engine        -= damage * 0.10f;
                    m_transmission  -= damage * 0.10f;
                }
                break;
                case CarCollisionController.ColliderType.RearWingLeft:
                {
                    // Mirrors the front wing cases, but hits the transmission and boot instead of
                    // the engine and hood.
                    percent = 0.02f + (m_rearLeftWing.dead ? 0.20f : 0.0f);
                    m_transmission -= damage * percent;

                    percent = 0.03f + (m_rearLeftWing.dead ? 0.15f : 0.0f);
                    m_boot -= damage * percent;
                    
                    percent = 0.05f;
                    percent += m_rearLeftSuspension.percentage < 0.4f ? 0.30f : 0.0f;
                    percent += m_rearLeftWheel.percentage      < 0.4f ? 0.35f : 0.0f;
                    percent += m_rearLeftWing.dead                     ? 0.25f : 0.0f;
                    m_rearLeftTire -= damage * percent;

                    if(!ignoreWheels)
                    {
                        percent = 0.3f;
                        percent += m_rearLeftWing.percentage       < 0.2f ? 0.5f : 0.0f;
                        percent += m_rearLeftSuspension.percentage < 0.4f ? 0.2f : 0.0f;
                        m_rearLeftWheel -= damage * percent;
                    }

                    percent = 0.25f + (m_rearLeftWing.percentage < 0.3f ? 0.25f : 0.0f);
                    m_rearLeftSuspension -= damage * percent;

                    m_rearLeftWing -= damage * 0.7f;
                }
                break;
                case CarCollisionController.ColliderType.RearWingRight:
                {
                    percent = 0.02f + (m_rearRightWing.dead ? 0.20f : 0.0f);
                    m_transmission -= damage * percent;

                    percent = 0.03f + (m_rearRightWing.dead ? 0.15f : 0.0f);
                    m_boot -= damage * percent;
                    
                    percent = 0.05f;
                    percent += m_rearRightSuspension.percentage < 0.4f ? 0.30f : 0.0f;
                    percent += m_rearRightWheel.percentage      < 0.4f ? 0.35f : 0.0f;
                    percent += m_rearRightWing.dead                     ? 0.25f : 0.0f;
                    m_rearRightTire -= damage * percent;

                    if(!ignoreWheels)
                    {
                        percent = 0.3f;
                        percent += m_rearRightWing.percentage       < 0.2f ? 0.5f : 0.0f;
                        percent += m_rearRightSuspension.percentage < 0.4f ? 0.2f : 0.0f;
                        m_rearRightWheel -= damage * percent;
                    }

                    percent = 0.25f + (m_rearRightWing.percentage < 0.3f ? 0.25f : 0.0f);
                    m_rearRightSuspension -= damage * percent;

                    m_rearRightWing -= damage * 0.7f;
                }
                break;
                case CarCollisionController.ColliderType.RearBumperLeft:
                case CarCollisionController.ColliderType.RearBumperRight:
                {
                    // The transmission share runs from 10% to 70%, and the boot share is 5% or
                    // 40%, depending on the bumper and boot state.
                    percent = 0.1f;
                    percent += m_rearBumper.percentage < 0.75f ? 0.35f : 0.0f;
                    percent += m_boot.percentage       < 0.75f ? 0.25f : 0.0f;
                    m_transmission -= damage * percent;

                    percent = 0.05f + (m_rearBumper.percentage < 0.5f ? 0.35f : 0.0f);
                    m_boot -= damage * percent;

                    m_rearBumper -= damage * 0.85f;
                }
                break;
            }

            // These are read by lastDamager and by KnockOut.
            m_lastDamageInstigator = instigator;
            m_lastDamageTime = Time.time;
            m_lifeChanged = true;

            Message msg;

            // Fires only on the step from four live wheels to three. The PlayerCarController must
            // be on this object.
            if(prevWheelsAlive == 4 && WheelsAlive() == 3)
            {
                msg = new Message();
                msg.m_playerId  = GetComponent<PlayerCarController>().playerId;
                msg.m_car       = gameObject;
                Event.Get<Message>(MessageType.ThreeWheels).OnNext(msg);
            }

            // Fires when life crosses 0.2 from strictly above. For example, an engine going from
            // 25 to 15 out of 100 fires it, but one starting exactly at 20 does not.
            if(life < 0.2f && prevLife > 0.2f)
            {
                msg = new Message();
                msg.m_playerId  = GetComponent<PlayerCarController>().playerId;
                msg.m_car       = gameObject;
                Event.Get<Message>(MessageType.LifeLow).OnNext(msg);
            }
        }

        // Use this for initialization
        void Start ()
        {   
            // After this call, the controller's collision callbacks reach ReceiveDamage.
            m_controller.RegisterHandler(this);

            //get parts mesh filters
            m_frontLeftWheel.m_partMeshFilter   = GetWheelModelMeshFilter(m_visuals.MeshFL);
            m_frontRightWheel.m_partMeshFilter  = GetWheelModelMeshFilter(m_visuals.MeshFR);
            m_rearLeftWheel.m_partMeshFilter    = GetWheelModelMeshFilter(m_visuals.MeshRL);
            m_rearRightWheel.m_partMeshFilter   = GetWheelModelMeshFilter(m_visuals.MeshRR);

            // Holds the same Life instances as the fields; this stays valid because operator -
            // never replaces an instance.
            m_allLife = new Life[]
            {
                m_body, m_bodyLeft, m_bodyRight,

                m_frontBumper, m_frontPanel, m_hood, m_engine,

                m_frontLeftWing, m_frontLeftSuspension, m_frontLeftWheel, m_frontLeftTire,
                m_frontRightWing, m_frontRightSuspension, m_frontRightWheel, m_frontRightTire,

                m_rearLeftWing, m_rearLeftSuspension, m_rearLeftWheel, m_rearLeftTire,
                m_rearRightWing, m_rearRightSuspension, m_rearRightWheel, m_rearRightTire,

                m_boot, m_transmission, m_rearBumper
            };

            // Stage 0 matches the undamaged mesh, so no swap runs until a part has lost enough
            // health.
            foreach(Life life in m_allLife)
            {
                life.m_current = life.m_default;
                if(life.m_partMeshFilter != null)
                    life.m_gameObjectDamageState = 0;
            }
        }

        void OnDestroy()
        {
            // Coroutines stop when this component is destroyed, so any KillPart still pending
            // would never run. Instead, this calls Kill on each remaining part.
            foreach(GameObject part in m_lostParts)
            {
                part.Kill();
            }
        }

        void FixedUpdate()
        {
            //update smoke
            Color smokeCol = Color.white;
            smokeCol.a = 1.0f;
            // The grey level is the engine percentage divided by 0.8. For example, an engine at
            // 0.4 gives 0.5 grey.
            smokeCol.b = smokeCol.g = smokeCol.r = m_engine.percentage / 0.8f;

            m_engineSmoke.startColor = smokeCol;
            // The start speed runs from 2 to 22. For example, a squared speed of 250 against 500
            // gives a ratio of 0.5 and a start speed of 12.
            m_engineSmoke.startSpeed = 2.0f + 20.0f * Mathf.Clamp(rigidbody.velocity.sqrMagnitude / m_maxSquareVelocityForSmoke, m_minSmokeAlpha, m_maxSmokeAlpha);
            
            // While the engine is below 80% and the car is not knocked out, Play is called on
            // every step. For example, an engine at 0.4 gives t = 0.5, a half-lifetime of 0.3 and
            // a lifetime of 0.6.
            if(m_engine.percentage < 0.8f && !dead)
            {
                m_engineSmoke.Play();
                float halfLifetime = Mathf.Lerp(0.1f, 0.5f, Mathf.Clamp01((0.8f - m_engine.percentage) / 0.8f));
                m_engineSmoke.startLifetime = halfLifetime * 2.0f;
            }

            // Everything below runs only on the step after damage.
            if(!m_lifeChanged)
                return;

            // Each updater returns early when its collider is disabled. Suspension is updated
            // before UpdateWheel disables a dead wheel, and tires after, so a dead wheel's tire is
            // left alone.
            UpdateSuspension(m_wheelFL, m_frontLeftSuspension,  m_setup.m_frontSuspension);
            UpdateSuspension(m_wheelFR, m_frontRightSuspension, m_setup.m_frontSuspension);
            UpdateSuspension(m_wheelRL, m_rearLeftSuspension,   m_setup.m_rearSuspension);
            UpdateSuspension(m_wheelRR, m_rearRightSuspension,  m_setup.m_rearSuspension);
            UpdateWheel(m_wheelFL, m_frontLeftWheel);
            UpdateWheel(m_wheelFR, m_frontRightWheel);
            UpdateWheel(m_wheelRL, m_rearLeftWheel);
            UpdateWheel(m_wheelRR, m_rearRightWheel);
            UpdateTire(m_wheelFL, m_frontLeftTire, m_setup.m_wheels);
            UpdateTire(m_wheelFR, m_frontRightTire, m_setup.m_wheels);
            UpdateTire(m_wheelRL, m_rearLeftTire, m_setup.m_wheels);
            UpdateTire(m_wheelRR, m_rearRightTire, m_setup.m_wheels);

            // The factor is 1.0, 0.7 or 0.4. It is passed with this component to the motor
            // modifier.
            float factor = 1.0f;
            factor -= m_engine.percentage < 0.3f ? 0.30f : 0.0f;
            factor -= m_transmission.percentage < 0.25f ? 0.30f : 0.0f;
            m_control.motorPerformancePeak.SetModifier(this, factor);

            // The flag check makes KnockOut run once from here, and always with fire.
            if(m_engine.dead || (m_rearLeftWheel.dead && m_rearRightWheel.dead))
            {
                if(!m_knockedOut)
                    KnockOut();
            }

            // Rebuilt on every processed step. Entries whose filter is null are skipped, which
            // covers non-visual and already detached parts.
            Life[] destructibleLifes = Array.FindAll<Life>(m_allLife, (l) => { return (l.m_partMeshFilter != null); } );
            foreach(Life life in destructibleLifes)
            {
                if(life.dead)
                {
                    // Clearing the filter keeps the part from detaching twice.
                    DetachPart(life.m_partMeshFilter.gameObject);
                    life.m_partMeshFilter = null;
                }
                else
                {
                    // With N damaged models, the stages run from 0 to N. For example, with N = 3,
                    // a percentage of 0.6 gives 4 × 0.4 = 1.6, which is truncated to 1 and selects
                    // m_damagedModels[0]. The part is alive here, so the stage is at most N and
                    // the index at most N - 1. Because Start stores 0, index -1 is never looked up
                    // for an undamaged part.
                    int currentGoDamageState = (int)((m_damagedModels.Length + 1) * (1.0f - life.percentage));
                    if(life.m_gameObjectDamageState != currentGoDamageState)
                    {
                        // The child is matched by the part mesh's name. If no child matches, the
                        // mesh stays as it is but the stage is still recorded, so the lookup isn't
                        // retried.
                        Transform damagedVersion = m_damagedModels[currentGoDamageState-1].transform.FindChild(life.m_partMeshFilter.name);
                        if(damagedVersion != null)
                            life.m_partMeshFilter.sharedMesh = damagedVersion.GetComponent<MeshFilter>().sharedMesh;

                        life.m_gameObjectDamageState = currentGoDamageState;
                    }

                    // The threshold sits half a stage below full health. For example, N = 3 gives
                    // 1 - 1/8 = 0.875.
                    float scratchesThreshold = 1.0f - (1.0f / ((m_damagedModels.Length + 1) * 2));
                    if(!life.m_scratched && life.percentage < scratchesThreshold)
                    {
                        // Reading the existing block first keeps the renderer's other per-object
                        // properties. m_scratched makes this happen once per part.
                        MaterialPropertyBlock block = new MaterialPropertyBlock();
                        life.m_partMeshFilter.renderer.GetPropertyBlock(block);
                        block.SetFloat("_ScratchesAlpha", 1.0f);
                        life.m_partMeshFilter.renderer.SetPropertyBlock(block);
                        life.m_scratched = true;
                    }
                }
            }

            //detect body state
            Side newBodyState = Side.None;
            // Left and right combine to Both when both sides are dead.
            if(m_bodyLeft.dead)
                newBodyState |= Side.Left;
            if(m_bodyRight.dead)
                newBodyState |= Side.Right;

            //update body model
            if(newBodyState != m_damagedBodyState)
            {
                // The None state has no case, so that state assigns no mesh.
                switch(newBodyState)
                {
                    case Side.Left:     m_bodyMeshFilter.sharedMesh = m_damagedBodyLeft;    break;
                    case Side.Right:    m_bodyMeshFilter.sharedMesh = m_damagedBodyRight;   break;
                    case Side.Both:     m_bodyMeshFilter.sharedMesh = m_damagedBodyBoth;    break;
                }

                m_damagedBodyState = newBodyState;
            }

            // Cleared last, so the next step skips part processing unless new damage arrives.
            m_lifeChanged = false;
        }

        /// <summary>
        /// Counts the wheel Life entries that are not dead, giving a value from 0 to 4.
        /// </summary>
        private int WheelsAlive()
        {
            int alive = 0;
            alive += m_frontLeftWheel.dead ?      0 : 1;
            alive += m_frontRightWheel.dead ?     0 : 1;
            alive += m_rearLeftWheel.dead ?       0 : 1;
            alive += m_rearRightWheel.dead ?      0 : 1;
            return alive;
        }

        /// <summary>
        /// The base values come from setup on every call, so repeated updates never compound. The
        /// scale runs from 0.5 to 1; for example, a percentage of 0.4 gives 0.7 of the base spring
        /// and damper.
        /// </summary>
        private static void UpdateSuspension(CarWheel wheel, Life life, CarSetup.Suspension setup)
        {
            WheelCollider w = wheel.getWheelCollider();
            if(!w.enabled)
                return;

            JointSpring spring = w.suspensionSpring;
            float scale = 0.50f + (0.50f * life.percentage);
            spring.spring = setup.m_spring * scale;
            spring.damper = setup.m_damper * scale;
            w.suspensionSpring = spring;
        }

        /// <summary>
        /// Disabling the collider also stops the suspension and tire updates for this wheel, since
        /// they return early on a disabled collider.
        /// </summary>
        private static void UpdateWheel(CarWheel wheel, Life life)
        {
            WheelCollider w = wheel.getWheelCollider();
            if(!w.enabled)
                return;

            if(life.dead)
            {
                w.enabled = false; //don't drive, don't collide
            }
        }

        /// <summary>
        /// The Approximately(1.0) check makes this apply once. After the factor drops to 0.5, it is
        /// skipped.
        /// </summary>
        private static void UpdateTire(CarWheel wheel, Life life, CarSetup.Wheels setup)
        {
            WheelCollider w = wheel.getWheelCollider();
            if(!w.enabled)
                return;

            if(life.dead && Mathf.Approximately(wheel.stiffnessFactor, 1.0f))
            {
                wheel.stiffnessFactor = 0.5f;
                w.radius = setup.m_rimRadius;
            }
        }

        /// <summary>
        /// The part is unparented and given a trigger box and a rigidbody that inherits the car's
        /// velocity. It is then pushed horizontally away from the car's centre. For example, an
        /// offset of (1, 0.5, 0) gives a force of (3, 0, 0). A part directly above the centre
        /// normalizes to zero and gets no push.
        /// </summary>
        private void DetachPart(GameObject part)
        {
            m_lostParts.Add(part);

            part.transform.parent = null;

            //add collider
            BoxCollider box = part.AddComponent<BoxCollider>();
            box.isTrigger = true;

            //add rigidbody
            Rigidbody rb = part.AddComponent<Rigidbody>();
            rb.velocity = this.rigidbody.velocity;

            Vector3 force = part.transform.position - transform.position;
            force.y = 0.0f;
            force.Normalize();
            rb.AddForce(force * 3.0f);
            
            //enable collision after some time
            StartCoroutine(EnableCollision(box));

            //destroy object after some time
            StartCoroutine(KillPart(part));
        }

        /// <summary>
        /// The part stays a trigger for three physics steps before its box starts colliding.
        /// </summary>
        private IEnumerator EnableCollision(BoxCollider box)
        {
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();

            box.isTrigger = false;
        }

        /// <summary>
        /// Removing the part from the list first keeps OnDestroy from killing it a second time.
        /// </summary>
        private IEnumerator KillPart(GameObject part)
        {
            yield return new WaitForSeconds(m_detachedPartLifespan);

            m_lostParts.Remove(part);

            part.Kill();
        }

        /// <summary>
        /// Returns the first MeshFilter on w or its children. If there is none, that wheel keeps
        /// damage state -1 and never detaches.
        /// </summary>
        private static MeshFilter GetWheelModelMeshFilter(Transform w)
        {
            return w.GetComponentInChildren<MeshFilter>();
        }

        /// <summary>
        /// Sets the flag that makes life 0 and dead true, switches the AI vehicle mode off and
        /// publishes Wrecked. The wrecker is the last instigator of any age, unlike lastDamager's
        /// one-second window, and it must carry a PlayerCarController. Calling this directly
        /// bypasses FixedUpdate's once-only check, so each call publishes again. Smoke is stopped
        /// only when withFire is true, though FixedUpdate stops replaying smoke after a knock-out
        /// either way.
        /// </summary>
        public void KnockOut(bool withFire = true, VisualFeedback wreckedFeedback = null, VisualFeedback wreckerFeedback = null)
        {
            m_knockedOut = true;
            m_carController.m_proRacingAI.commonParameters.vehicleMode = CommonParameters.VehicleMode.Off;

            int id = GetComponent<PlayerCarController>().playerId;
            int? damagerId = null;
            GameObject damagerCar = null;

            if(m_lastDamageInstigator != null)
            {
                damagerId = m_lastDamageInstigator.GetComponent<PlayerCarController>().playerId;
                damagerCar = m_lastDamageInstigator;
            }

            WreckedMessage msg = new WreckedMessage();
            msg.m_playerId = id;
            msg.m_car = gameObject;
            msg.m_wreckerId = damagerId;
            msg.m_wreckerCar = damagerCar;
            msg.m_wreckedFeedbackOverride   = wreckedFeedback;
            msg.m_wreckerFeedbackOverride   = wreckerFeedback;

            Event.Get<WreckedMessage>(MessageType.Wrecked).OnNext(msg);

            if(withFire)
            {
                m_engineSmoke.Stop();
                m_engineFire.Play();
            }
        }
    }
}
