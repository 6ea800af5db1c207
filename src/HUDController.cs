/*
 * Drives the local player's HUD: score, position, laps or timer, a debug speed readout, per-part
 * car damage, a pulsing engine warning, a wrong-way sign and a respawn button that appears when
 * the car is stuck. Start waits for the game and the local player info, and Update does nothing
 * until they exist. Each frame UpdateCarStatus finds the car's CarDamage and caches its parts. The
 * damage visuals repaint only when a packed status changes and fade four seconds later. RaceUpdate
 * or ArenaUpdate then fills the text for the current game type, and option events toggle which
 * pieces are shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace MELDENEX {

    public class HUDController : MonoBehaviour {

        public Text     m_score;
        public Text     m_position;
        public Text     m_lapsOrTimer;
        public Text     m_speed;

        public Image    m_body;
        public Image    m_boot;
        public Image    m_bumperBack;
        public Image    m_bumperFront;
        public Image    m_frontGrill;
        public Image    m_hood;
        public Image    m_wheelBackLeft;
        public Image    m_wheelBackRight;
        public Image    m_wheelFrontLeft;
        public Image    m_wheelFrontRight;
        public Image    m_wingBackLeft;
        public Image    m_wingBackRight;
        public Image    m_wingFrontLeft;
        public Image    m_wingFrontRight;
        public Image    m_engine;
        public Image    m_transmission;
        public Image    m_suspension;

        public Image    m_damageWarning;

        public Animator m_countdownAnim;

        /// <summary>
        /// Indexed by PartStatus, from 0 for an intact part to 4 for a wrecked one.
        /// </summary>
        public Color[]  m_damageColors = new Color[] {
            Color.white,
            Color.green,
            Color.yellow,
            new Color(1f, 0.53125f, 0f),
            Color.red
        };

        public GameObject m_wrongWay;

        public Button   m_respawnButton;
        public float    m_maxRespawnSpeed;
        public float    m_timeStuckToRespawn;


        PlayerInfo      m_playerInfo;
        PlayerInfo[]    m_classification;

        /// <summary>
        /// Kept in the same order as m_parts in UpdateCarStatus; index i of one pairs with index i
        /// of the other, so both lists must change together.
        /// </summary>
        Image[]         m_damageIndicators;

        CarDamage       m_damage;
        CarDamage.Life[] m_parts;
        /// <summary>
        /// Holds three bits per part, packed by UpdateCarStatusVisuals. A packed value is never
        /// negative, so -1 forces the first repaint. The 0xFF byte statuses do the same, since
        /// PartStatus only yields 0 to 4.
        /// </summary>
        long            m_damageStatus = -1;
        byte            m_engineStatus = 0xFF;
        byte            m_transmissionStatus = 0xFF;
        byte            m_suspensionStatus = 0xFF;
        float           m_statusDisplayTime;
        float           m_engineDisplayTime,
            m_transmissionDisplayTime,
            m_suspensionDisplayTime;

        float           m_timeStuck;

        IDisposable[]   m_events;

        void Awake() {

            m_damageIndicators = new Image[] {
                m_body,
                m_boot,
                m_bumperBack,
                m_bumperFront,
                m_frontGrill,
                m_hood,
                m_wheelBackLeft,
                m_wheelBackRight,
                m_wheelFrontLeft,
                m_wheelFrontRight,
                m_wingBackLeft,
                m_wingBackRight,
                m_wingFrontLeft,
                m_wingFrontRight,
            };

            m_speed.gameObject.SetActive(Debug.isDebugBuild);

            // The subscriptions are kept so OnDestroy can dispose them.
            m_events = new IDisposable[] {
                Event.Get<int>(GameType.MessageType.Countdown).Subscribe(Countdown),
                Event.Get<bool>("HUDDamage").Subscribe(HUDDamageOptionChanged),
                Event.Get<bool>("HUDScore").Subscribe(m_score.gameObject.SetActive),
                Event.Get<bool>("HUDPosition").Subscribe(m_position.gameObject.SetActive),
                Event.Get<bool>("HUDTime").Subscribe(m_lapsOrTimer.gameObject.SetActive),
            };
        }

        void OnDestroy() {
            Array.ForEach(m_events, d => d.Dispose());
        }

        /// <summary>
        /// Polls each frame for up to 5 seconds for a current game and its local player info; if
        /// they don't appear, the HUD deactivates itself.
        /// </summary>
        IEnumerator Start() {
            float start = Time.time;
            while (m_playerInfo == null && Time.time - start < 5f) {
                if (GameType.current == null) {
                    yield return null;
                } else {
                    m_playerInfo = GameType.current.GetLocalPlayerInfo();
                    if (m_playerInfo == null) {
                        yield return null;
                    }
                }
            }
            if (m_playerInfo == null) {
                gameObject.SetActive(false);
            }

            m_score.gameObject.SetActive(Options.HUDScore);
            m_position.gameObject.SetActive(Options.HUDPosition);
            m_lapsOrTimer.gameObject.SetActive(Options.HUDTime);
        }

        void Update() {

            if (m_playerInfo == null) {
                return;
            }

            // Runs first so the car and its parts are found before any visual reads them.
            UpdateCarStatus();
            UpdateWarningVisual();
            if (m_damage != null && Options.HUDDamage) {
                UpdateCarStatusVisuals();
            }

            UpdateStuck();

            if (Options.HUDPosition) {
                // Filled only while the position display is on, which is also the only time
                // RaceUpdate and ArenaUpdate read it.
                GameType.current.GetClassification(ref m_classification);
            }

            if (GameType.current is RaceGame) {
                RaceUpdate();
            } else if (GameType.current is ArenaGame) {
                ArenaUpdate();
            }
        }

        void UpdateCarStatus() {
            // With no car yet, the cached statuses return to their sentinels so everything
            // repaints once a car is found; the lookup is retried every frame.
            if (m_damage == null) {
                m_parts = null;
                m_damageStatus = -1;
                m_engineStatus = 0xFF;
                m_transmissionStatus = 0xFF;
                m_suspensionStatus = 0xFF;
                var car = GameType.current.GetCar(m_playerInfo.m_Id);
                m_damage = car == null ? null : car.GetComponent<CarDamage>();

                EnableCarPartsIndicators(m_damage != null && Options.HUDDamage);
            }

            if (m_parts == null && m_damage != null) {
                m_parts = new CarDamage.Life[] {
                    m_damage.m_body,
                    m_damage.m_boot,
                    m_damage.m_rearBumper,
                    m_damage.m_frontBumper,
                    m_damage.m_frontPanel,
                    m_damage.m_hood,
                    m_damage.m_rearLeftWheel,
                    m_damage.m_rearRightWheel,
                    m_damage.m_frontLeftWheel,
                    m_damage.m_frontRightWheel,
                    m_damage.m_rearLeftWing,
                    m_damage.m_rearRightWing,
                    m_damage.m_frontLeftWing,
                    m_damage.m_frontRightWing,
                };
            }

            if (m_damage != null) {
                // The forward part of the velocity in m/s times 3.6 gives km/h and is negative
                // when reversing: 10 m/s forward shows 36 km/h.
                m_speed.text = string.Format("{0:F0} km/h", Vector3.Dot(m_damage.rigidbody.velocity, m_damage.transform.forward) * 3.6f);
            }
        }
        
        void UpdateWarningVisual() {
            Color warningColor = Color.white;
            if (m_damage != null) {
                byte status = (byte)PartStatus(m_damage.m_engine.percentage);
                // The alpha runs from 0 to 1 and back, status times per second: status 0 keeps it
                // at 0, and status 4 pulses four times a second.
                warningColor.a = -Mathf.Cos(Time.time * status * Mathf.PI * 2) * 0.5f + 0.5f;
            } else {
                warningColor.a = 0;
            }
            m_damageWarning.color = warningColor;
        }

        void UpdateCarStatusVisuals() {
            // Part i fills bits 3i to 3i+2; for example, part 1 at status 3 adds 3 << 3 = 24.
            // Fourteen parts use 42 bits.
            long newStatus = 0;
            for (int i = 0; i < m_parts.Length; ++i) {
                newStatus |= (long)PartStatus(m_parts[i].percentage) << (3*i);
            }

            byte engineStatus = (byte)PartStatus(m_damage.m_engine.percentage);
            byte transmissionStatus = (byte)PartStatus(m_damage.m_transmission.percentage);
            // Suspension shows the weakest of the four corners.
            byte suspensionStatus = (byte)PartStatus(
                Mathf.Min(m_damage.m_rearLeftSuspension.percentage, m_damage.m_rearRightSuspension.percentage,
                m_damage.m_frontLeftSuspension.percentage, m_damage.m_frontRightSuspension.percentage));

            if (newStatus != m_damageStatus) {
                m_damageStatus = newStatus;
                m_statusDisplayTime = Time.time;
                for (int i = 0; i < m_damageIndicators.Length; ++i) {
                    long status = (m_damageStatus >> (3*i)) & 0x7;
                    m_damageIndicators[i].color = m_damageColors[status];
                }
            }

            CheckUpdateIndicator(m_engine, ref m_engineStatus, engineStatus, ref m_engineDisplayTime);
            CheckUpdateIndicator(m_transmission, ref m_transmissionStatus, transmissionStatus, ref m_transmissionDisplayTime);
            CheckUpdateIndicator(m_suspension, ref m_suspensionStatus, suspensionStatus, ref m_suspensionDisplayTime);

            // Four seconds after the last change, the part indicators lose one unit of alpha per
            // second. The first indicator's alpha stands in for all of them, since they are
            // repainted and faded together.
            if (Time.time - m_statusDisplayTime > 4) {
                if (m_damageIndicators[0].color.a > 0) {
                    foreach (var indicator in m_damageIndicators) {
                        Color c = indicator.color;
                        c.a -= Time.deltaTime;
                        indicator.color = c;
                    }
                }
            }
            FadeIndicator(m_engine, m_engineDisplayTime);
            FadeIndicator(m_transmission, m_transmissionDisplayTime);
            FadeIndicator(m_suspension, m_suspensionDisplayTime);
        }

        void UpdateStuck() {
            // No car, a dead car or a negative game startTime resets the stuck timer.
            if (m_damage == null || m_damage.dead || GameType.current.startTime < 0) {
                m_timeStuck = 0;
            } else if (m_damage.rigidbody.velocity.sqrMagnitude * (3.6f * 3.6f) < m_maxRespawnSpeed * m_maxRespawnSpeed) {
                m_timeStuck += Time.deltaTime;
            } else {
                m_timeStuck = 0;
            }
            m_respawnButton.gameObject.SetActive(m_timeStuck > m_timeStuckToRespawn);
            Color c = m_respawnButton.targetGraphic.color;
            // The button graphic swings between transparent and opaque over a period of about 6.3
            // seconds.
            c.a = (Mathf.Sin(Time.time) + 1) * 0.5f;
            m_respawnButton.targetGraphic.color = c;
        }

        public void Respawn() {
            GameType.current.SoftRespawn(GameType.current.GetLocalPlayerInfo().m_Id);
        }

        void EnableCarPartsIndicators(bool enable) {
            foreach (var indicator in m_damageIndicators) {
                indicator.gameObject.SetActive(enable);
            }
            m_engine.gameObject.SetActive(enable);
            m_transmission.gameObject.SetActive(enable);
            m_suspension.gameObject.SetActive(enable);
        }

        /// <summary>
        /// Maps life, where 1 is intact, to 0..4: 1 gives 0, 0.5 gives 2.5 truncated to 2, and 0
        /// gives 5 clamped to 4.
        /// </summary>
        static int PartStatus(float life) {
            return (int)Mathf.Clamp((1 - life) * 5, 0, 4);
        }

        /// <summary>
        /// Repaints only on a change and stamps the time from which FadeIndicator counts its four
        /// seconds.
        /// </summary>
        void CheckUpdateIndicator(Image indicator, ref byte status, byte newStatus, ref float time) {
            if (status == newStatus) {
                return;
            }
            status = newStatus;
            indicator.color = m_damageColors[status];
            time = Time.time;
        }

        /// <summary>
        /// Does nothing for four seconds after a change, and nothing once the image is already
        /// transparent.
        /// </summary>
        static void FadeIndicator(Image indicator, float time) {
            if (Time.time - time < 4 || indicator.color.a < float.Epsilon) {
                return;
            }
            var c = indicator.color;
            c.a -= Time.deltaTime;
            indicator.color = c;
        }

        void RaceUpdate() {

            if (Options.HUDPosition) {
                // Position is the local player's 1-based index. The count stops at the first
                // forfeited entry, or covers all players if none forfeited; for example, [A,
                // local, C forfeited, D] shows 2/2.
                int position = m_classification.IndexOfFirst(i => i == m_playerInfo) + 1;
                int firstForfeitIndex = m_classification.IndexOfFirst(i => i.m_forfeited);
                int playerCount = firstForfeitIndex == -1
                    ? GameType.current.allPlayerInfo.Count
                    : firstForfeitIndex;
                m_position.text = string.Format("{0}/{1}", position, playerCount);
            }

            if (Options.HUDTime) {
                // Completed laps plus one shows the lap in progress.
                m_lapsOrTimer.text = string.Format("{0}/{1}",
                    ((PlayerRaceInfo)m_playerInfo).m_completedLaps + 1,
                    ((RaceGame)GameType.current).numLaps);
            }

            if (Options.HUDScore) {
                PlayerRaceInfo raceInfo = (PlayerRaceInfo)m_playerInfo;
                float time = 0;
                // A finished race shows its fixed time, a started one the running time, and
                // otherwise zero; 75.5 seconds shows 01:15.50.
                if (raceInfo.m_finishTime > 0) {
                    time = raceInfo.m_finishTime - raceInfo.m_startTime;
                } else if (raceInfo.m_startTime > 0) {
                    time = Time.time - raceInfo.m_startTime;
                }
                int minutes = Mathf.FloorToInt(time / 60);
                float seconds = time % 60;
                m_score.text = string.Format("{0:00}:{1:00.00}", minutes, seconds);
            }

            // The sign appears after more than one second of wrong-way time.
            bool showWrongWay = m_damage != null && ProRacingAI.GetProRacingAI(m_damage.rigidbody).timeWrongWay > 1;
            m_wrongWay.SetActive(showWrongWay);
        }

        void ArenaUpdate() {

            // The score text is updated whatever the score option is set to; the option only shows
            // or hides it.
            m_score.text = m_playerInfo.m_score + " PTS";

            if (Options.HUDPosition) {
                int position = m_classification.IndexOfFirst(i => i == m_playerInfo) + 1;
                int playerCount = GameType.current.allPlayerInfo.Count;
                m_position.text = string.Format("{0}/{1}", position, playerCount);
            }

            if (Options.HUDTime) {
                ArenaGame game = (ArenaGame)GameType.current;
                // Before the start the full limit shows; after it, the time left is clamped at
                // zero, and 95 seconds shows 01:35.
                float timeLeft = game.startTime > 0
                    ? Mathf.Max(0, game.timeLimit - (Time.time - game.startTime))
                    : game.timeLimit;
                int minutes = Mathf.FloorToInt(timeLeft / 60);
                int seconds = Mathf.FloorToInt(timeLeft % 60);
                m_lapsOrTimer.text = string.Format("{0:00}:{1:00}", minutes, seconds);
            }
        }

        void Countdown(int countdown) {
            // Only the value 3 fires the countdown animation trigger.
            if (countdown == 3) {
                m_countdownAnim.SetTrigger("Count");
            }
        }

        void HUDDamageOptionChanged(bool on) {
            // The indicators stay hidden while no car damage is known, even with the option on.
            EnableCarPartsIndicators(on && m_damage != null);
        }
    }
}
