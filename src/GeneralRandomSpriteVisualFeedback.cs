/*
 * Gives a RandomSpriteVisualFeedback the Generic dispatcher slot and Normal priority, and marks it
 * expired two seconds after it is created; Update and Dispose do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace MELDENEX {
    public class GeneralRandomSpriteVisualFeedback<T> : RandomSpriteVisualFeedback<GeneralRandomSpriteVisualFeedback<T>> where T : GeneralRandomSpriteVisualFeedback<T> {

        /// <summary>
        /// Set by the field initializer, so the two seconds count from construction.
        /// </summary>
        readonly float m_instantiationTime = Time.time;

        public override VisualFeedbackDispatcher.SlotId slot {
            get { return VisualFeedbackDispatcher.SlotId.Generic; }
        }

        public override VisualFeedback.Priority priority {
            get { return VisualFeedback.Priority.Normal; }
        }

        public override bool expired {
            // Keep this sprite for 2 seconds
            get { return Time.time - m_instantiationTime > 2; }
        }
        public override void Dispose() {}

        public override void Update(Graphic graphic) {}
    }
}
