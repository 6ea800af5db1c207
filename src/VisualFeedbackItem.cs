using UnityEngine;
using UnityEngine.UI;

using MELDENEX.UI;

namespace MELDENEX
{
    /// <summary>
    ///     This is to support image feedback. But who knows, in the future there might be support for
    ///     undetermined collection items (for now, VisualFeedbacks)
    /// </summary>
    public class VisualFeedbackItem : CollectionItem
    {
        public Text m_text;
        public Image m_image;


        void Update()
        {
            // Assumes the collection item is always a VisualFeedback; any other item throws on the
            // cast.
            var visualItem = (VisualFeedback) item;
            Graphic graphic = null;

            switch (visualItem.displayType)
            {
                case VisualFeedback.DisplayType.Text:
                    m_text.text = visualItem.text;
                    m_text.enabled = true;
                    // The image is optional for text notices and the text optional for image
                    // notices; the used one must be assigned.
                    if (m_image != null)
                        m_image.enabled = false;
                    graphic = m_text;
                    break;

                case VisualFeedback.DisplayType.Image:
                    if (m_text != null)
                        m_text.enabled = false;
                    m_image.sprite = visualItem.sprite;
                    m_image.enabled = true;
                    graphic = m_image;
                    break;
            }

            visualItem.Update(graphic);
        }
    }
}
