/*
 * When a collider belonging to the local player's car enters this trigger, it builds a new visual
 * feedback and hands it to the scene's dispatcher. The feedback is built by invoking, with no
 * arguments, the constructor looked up in Awake from the class name in m_feedbackClass.
 */
using System.Reflection;
using UnityEngine;

namespace MELDENEX {
    public class FeedbackCollider : MonoBehaviour {
        public string m_feedbackClass;

        private VisualFeedbackDispatcher m_dispatcher;
        private ConstructorInfo          m_feedbackCtor;

        private void Awake ()
        {
            m_feedbackCtor = VisualFeedback.LookupFeedbackConstructor (m_feedbackClass);
            m_dispatcher = FindObjectOfType<VisualFeedbackDispatcher>();
        }

        private void OnTriggerEnter (Collider other)
        {
            PlayerCarController car = other.GetComponentInParent<PlayerCarController>();
            // Colliders with no car in their parents, and other players' cars, produce nothing.
            if (car == null || car.playerId != GameType.current.GetLocalPlayerInfo().m_Id) {
                return;
            }

            m_dispatcher.DispatchFeedback ((VisualFeedback)m_feedbackCtor.Invoke (new object[0]));
        }
    }
}
