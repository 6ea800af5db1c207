/*
 * Defines the slot contract that the dispatcher drives (enable, disable, add, per-frame update)
 * and the slots that show one notice at a time. SingleSlot holds the displayed feedback and binds
 * it to either its Text or its Image component. Each frame it passes that graphic to the
 * feedback's own Update. On expiry it disposes the feedback and fades the graphic's alpha before
 * hiding it. ReplaceSlot adds a one-element reserve so a lower-priority notice can wait behind a
 * higher one. Subclasses call DisplayFeedback to show a notice and rely on Update to retire it.
 */
using System;

using UnityEngine;
using UnityEngine.UI;


namespace MELDENEX
{
    public abstract class VisualFeedbackSlot
    {
        public abstract void OnEnable();

        public abstract void OnDisable();

        public abstract void AddFeedback(VisualFeedback msg);

        public abstract void Update();
    }


    public abstract class SingleSlot : VisualFeedbackSlot
    {
        #region VisualFeedbackSlot Implementation

        public override void OnEnable()
        {
            ClearFeedback();
        }


        public override void OnDisable()
        {
            ClearFeedback();
        }


        public override void Update()
        {
            if (m_graphic != null && m_fadeOut)
            {
                var color = m_graphic.color;
                // Alpha drops by Time.deltaTime each frame, so a fade from full white lasts about
                // one second.
                color.a = color.a - Time.deltaTime;
                m_graphic.color = color;

                // float.Epsilon is the smallest positive float, so this fires once alpha reaches
                // zero or below.
                if (color.a < float.Epsilon)
                {
                    m_graphic.enabled = false;
                    m_graphic = null;
                    m_fadeOut = false;
                }
            }

            if (displayed == null) return;

            // The expired notice is disposed, but m_graphic stays set so the fade above can run on
            // it in later frames.
            if (displayed.expired)
            {
                displayed.Dispose();
                displayed = null;

                m_fadeOut = true;
                return;
            }

            // A live notice gets the active graphic every frame to animate or style it.
            displayed.Update(m_graphic);
        }

        #endregion


        /// <summary>
        /// Enables only the component that matches the display type: the Text case needs m_text and
        /// the Image case needs m_image. This does not dispose any previously displayed notice, so
        /// callers must dispose or keep it first.
        /// </summary>
        protected void DisplayFeedback(VisualFeedback msg)
        {
            switch (msg.displayType)
            {
                case VisualFeedback.DisplayType.Text:
                    m_text.text = msg.text;
                    m_text.enabled = true;
                    if (m_image != null)
                        m_image.enabled = false;
                    m_graphic = m_text;
                    break;

                case VisualFeedback.DisplayType.Image:
                    if (m_text != null)
                        m_text.enabled = false;
                    m_image.sprite = msg.sprite;
                    m_image.enabled = true;
                    m_graphic = m_image;
                    break;
            }

            displayed = msg;

            // Resetting to opaque white undoes a partial fade and cancels any fade still in
            // progress.
            m_graphic.color = Color.white;
            m_fadeOut = false;
        }


        private void ClearFeedback()
        {
            // Used on both enable and disable, so a slot starts and ends hidden and owning no
            // notice.
            if (displayed != null) displayed.Dispose();

            displayed = null;

            if (m_text != null)
                m_text.enabled = false;

            if (m_image != null)
                m_image.enabled = false;

            m_graphic = null;
            m_fadeOut = false;
        }


        protected VisualFeedback displayed { get; private set; }

        private Graphic m_graphic;
        private bool m_fadeOut;

        public Text m_text;
        public Image m_image;
    }


    [Serializable]
    public class ReplaceSlot : SingleSlot
    {
        /// <summary>
        /// Equal priority replaces the current notice, which is disposed.
        /// </summary>
        public override void AddFeedback(VisualFeedback msg)
        {
            // If there's nothing being displayed, just display the message.
            if (displayed == null)
            {
                DisplayFeedback(msg);
            }
            else
            {
                // If the current displayed message has higher priority than the new one
                // do not replace the currently displayed message immediately!

                // low < normal < high
                if (msg.priority > displayed.priority)
                {
                    // Only one deferred notice is kept, so the interrupted notice takes the
                    // reserve and any earlier occupant is disposed.
                    if (m_lowPriorityFeedback != null)
                        m_lowPriorityFeedback.Dispose();
                    m_lowPriorityFeedback = displayed;
                    DisplayFeedback(msg);
                }
                else if (msg.priority == displayed.priority)
                {
                    displayed.Dispose();
                    DisplayFeedback(msg);
                }
                else
                {
                    // The newest lower-priority arrival takes the reserve. Example: showing High
                    // with Normal reserved, adding Low disposes Normal and reserves Low.
                    if (m_lowPriorityFeedback != null)
                        m_lowPriorityFeedback.Dispose();
                    m_lowPriorityFeedback = msg;
                }
            }
        }


        /// <summary>
        /// A deferred notice is dropped with the shown one, so none comes back after a toggle.
        /// </summary>
        public override void OnDisable()
        {
            // The base clears and disposes the shown notice, and the reserve is dropped after it.
            base.OnDisable();

            if (m_lowPriorityFeedback != null)
                m_lowPriorityFeedback.Dispose();
            m_lowPriorityFeedback = null;
        }


        public override void Update()
        {
            base.Update();

            // Once the slot is empty, the reserve is shown in the same frame or disposed, and it
            // is cleared either way.
            if (displayed == null && m_lowPriorityFeedback != null)
            {
                // We don't want to recycle an already expired feedback!
                if (m_lowPriorityFeedback.expired)
                    m_lowPriorityFeedback.Dispose();
                else
                    DisplayFeedback(m_lowPriorityFeedback);

                m_lowPriorityFeedback = null;
            }
        }


        private VisualFeedback m_lowPriorityFeedback; // yes, it's only 1 element.
    }
}
