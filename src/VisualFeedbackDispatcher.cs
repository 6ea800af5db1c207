using System.Collections.Generic;

using MELDENEX.UI;
using UnityEngine;

using Event = MELDENEX.Event;


namespace MELDENEX
{
    /// <summary>
    ///     Receives incoming messages (not yet actually defined) and dispatches them
    ///     to each of their associated slots.
    /// </summary>
    public class VisualFeedbackDispatcher : MonoBehaviour
    {
        public enum SlotId
        {
            Generic,
            Death,
            WrongWay
        }


        /// <summary>
        ///     The 3 message slots.
        /// </summary>
        public ReplaceSlot m_generic;
        public ReplaceSlot m_death;
        public ReplaceSlot m_wrongWay;


        void Awake()
        {
            // Built in Awake so the mapping is ready before OnEnable, which Unity calls after
            // Awake on the same object.
            m_slotMapping = new Dictionary<SlotId, VisualFeedbackSlot>
            {
                { SlotId.Generic, m_generic },
                { SlotId.Death, m_death },
                { SlotId.WrongWay, m_wrongWay }
            };
        }


        void OnEnable()
        {
            m_slotMapping.ForEach(kvp => kvp.Value.OnEnable());
        }


        void OnDisable()
        {
            m_slotMapping.ForEach(kvp => kvp.Value.OnDisable());
        }


        void OnDestroy()
        {
            m_slotMapping.Clear();
            m_slotMapping = null;
        }


        void Update()
        {
            m_slotMapping.ForEach(kvp => kvp.Value.Update());
        }


        /// <summary>
        /// Throws KeyNotFoundException if a feedback reports a slot missing from the mapping.
        /// </summary>
        public void DispatchFeedback(VisualFeedback msg)
        {
            m_slotMapping[msg.slot].AddFeedback(msg);
        }


        private Dictionary<SlotId, VisualFeedbackSlot> m_slotMapping;
    }
}
