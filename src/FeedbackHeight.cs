/*
 * Tracks the cars announced through the instantiate and destroy events, keyed by sender id. It
 * dispatches a visual feedback in each frame in which the local player's car is below this
 * object's height. The feedback constructor is looked up from m_feedbackClass in Awake, where the
 * event subscriptions are also made; OnDestroy disposes them. In the editor, gizmos draw the
 * height as two long crossing lines.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MELDENEX {
    public class FeedbackHeight : MonoBehaviour {
        public string m_feedbackClass;

        private VisualFeedbackDispatcher      m_dispatcher;
        /// <summary>
        /// Update skips entries whose transform has since been destroyed.
        /// </summary>
        private Dictionary<int, Transform>    m_cars;
        private IDisposable[]                 m_events;
        private ConstructorInfo               m_feedbackCtor;

        private void Awake ()
        {
            m_feedbackCtor = VisualFeedback.LookupFeedbackConstructor (m_feedbackClass);
            m_dispatcher = FindObjectOfType<VisualFeedbackDispatcher>();
            m_cars = new Dictionary<int, Transform>();
            m_events = new IDisposable[] {
                Event.Get<PlayerCarController.Message> (PlayerCarController.MessageType.Instantiate).Subscribe (CarInstantiated),
                Event.Get<PlayerCarController.Message> (PlayerCarController.MessageType.Destroy).Subscribe (CarDestroyed),
            };
        }

        private void OnDestroy ()
        {
            // Disposing the subscriptions first stops the handlers from reaching m_cars after it
            // is set to null below.
            Array.ForEach (m_events, (IDisposable d) => { d.Dispose(); });
            m_events = null;

            m_cars.Clear();
            m_cars = null;
        }

        /// <summary>
        /// Dictionary.Add throws if the same sender id is announced twice without a destroy in
        /// between.
        /// </summary>
        private void CarInstantiated (PlayerCarController.Message ev) { m_cars.Add (ev.m_senderID, ev.m_car.transform); }
        private void CarDestroyed    (PlayerCarController.Message ev) { m_cars.Remove (ev.m_senderID); }

        private void Update ()
        {
            foreach (KeyValuePair<int, Transform> car in m_cars) {
                if (car.Value == null) {
                    continue;
                }

                // Fires on every frame the car stays below, not once per crossing. For example, a
                // car held at y 4 under a height of 5 gets one feedback per frame.
                if (car.Value.position.y < transform.position.y && car.Key == GameType.current.GetLocalPlayerInfo ().m_Id) {
                    m_dispatcher.DispatchFeedback ((VisualFeedback)m_feedbackCtor.Invoke (new object[0]));
                }
            }
        }

        private void OnDrawGizmos ()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine (new Vector3 (-10000, transform.position.y, 0), new Vector3 (10000, transform.position.y, 0));
            Gizmos.DrawLine (new Vector3 (0, transform.position.y, -10000), new Vector3 (0, transform.position.y,  10000));
        }
    }
}
