/*
 * Builds a credits roll from serialized entries and scrolls it upward in an endless loop. Start
 * turns each entry into a child of the scroll content: an image, a two-column text row, a single
 * line or an empty spacer. It then hides every graphic. The first Update moves the content below
 * the view and shows the graphics again. After that, each frame scrolls it up and wraps it back
 * once it has passed above the view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
    [RequireComponent(typeof(ScrollRect))]
    public class Credits : MonoBehaviour
    {
        [Serializable]
        public class Entry
        {
            public string m_left;
            public string m_right;
            public Sprite m_image;
        }

        public Entry[] m_entries;
        public Font    m_textFont;
        public int     m_fontSize;
        public RectOffset m_fadeSize;
        public float   m_scrollSpeed;

        private ScrollRect    m_scrollRect;
        private RectTransform m_content;
        private bool          m_inited;

        void Awake()
        {
            m_scrollRect   = GetComponent<ScrollRect>();
            m_content      = m_scrollRect.content;
        }

        void Start()
        {
            Array.ForEach(m_entries, AddEntry);
            // Graphics stay hidden until Update has placed the content at its start position, so
            // it is never seen at its default scroll position.
            Array.ForEach(GetComponentsInChildren<Graphic>(), (g) => g.enabled = false);
        }
        
        /// <summary>
        /// An image takes precedence, so any texts on an entry that has an image are ignored.
        /// </summary>
        private void AddEntry(Entry e)
        {
            if (e.m_image)
            {
                var go   = new GameObject("Credits image", typeof(RectTransform),
                                   typeof(Image), typeof(LayoutElement), typeof(AlphaFalloffFromMask));
                go.transform.SetParent(m_content, false);
                var img  = go.GetComponent<Image>();
                img.sprite = e.m_image;
                img.preserveAspect = true; 
                img.SetNativeSize();
                var le   = go.GetComponent<LayoutElement>();
                Vector2 viewSize   = ((RectTransform)transform).rect.size;
                Vector2 spriteSize = e.m_image.rect.size;
                // The image gets half the view width and keeps the sprite's aspect ratio; an
                // 800-wide view and a 200x100 sprite give 400x200.
                le.preferredWidth  = viewSize.x * .5f;
                le.preferredHeight = viewSize.x * .5f * spriteSize.y / spriteSize.x;
                go.GetComponent<AlphaFalloffFromMask>().effectSize = m_fadeSize;
            }
            else if (!string.IsNullOrEmpty(e.m_left) && !string.IsNullOrEmpty(e.m_right))
            {
                var go = new GameObject("Credits texts", typeof(RectTransform), typeof(LayoutElement));
                go.transform.SetParent(m_content, false);
                // Rows are 1.5 font sizes tall, and the two texts are anchored over the left and
                // right halves of the row.
                go.GetComponent<LayoutElement>().preferredHeight = 1.5f * m_fontSize;
                AddTextEntry(e.m_left, go.transform, "Left", 0.5f);
                AddTextEntry(e.m_right, go.transform, "Right", 0.5f, 0.5f);
            }
            else if (!string.IsNullOrEmpty(e.m_left) || !string.IsNullOrEmpty(e.m_right))
            {
                // Only one side is set here.
                string txt = string.IsNullOrEmpty(e.m_left) ? e.m_right : e.m_left;
                AddTextEntry(txt, m_content, "Credits text");
            }
            else
            {
                var go = new GameObject("Space", typeof(RectTransform), typeof(LayoutElement));
                go.transform.SetParent(m_content, false);
                go.GetComponent<LayoutElement>().preferredHeight = 1.5f * m_fontSize;
            }
        }

        private void AddTextEntry(string text, Transform parent, string goName, float anchorSize = 1f, float anchorOffset = 0f)
        {
            var go  = new GameObject(goName, 
                typeof(RectTransform), typeof(Text), typeof(LayoutElement), typeof(AlphaFalloffFromMask));
            go.transform.SetParent(parent, false);
            var tx  = go.GetComponent<Text>();
            tx.text = text;
            tx.font = m_textFont;
            tx.fontSize = m_fontSize;
            tx.alignment = TextAnchor.MiddleCenter;
            RectTransform rt = tx.rectTransform;
            // The horizontal anchors span anchorOffset to anchorOffset + anchorSize of the parent,
            // and the vertical anchors span its full height; the defaults cover the whole width.
            rt.anchorMin = new Vector2(anchorOffset, 0);
            rt.anchorMax = new Vector2(anchorSize + anchorOffset, 1);
            go.GetComponent<LayoutElement>().preferredHeight = 1.5f * m_fontSize;
            go.GetComponent<AlphaFalloffFromMask>().effectSize = m_fadeSize;
        }

        void Update()
        {
            Rect view  = ((RectTransform)transform).rect;
            float viewHeight = view.height;
            // viewRatio is one view height in normalized scroll units: a 400-high view with
            // 2400-high content gives 400 / 2000 = 0.2.
            float viewRatio = viewHeight / (m_content.rect.height - viewHeight);

            if(!m_inited)
            {
                // A position of 1 plus 1.1 view heights puts the top of the content a bit more
                // than one view below the top of the view, so the roll starts off-screen.
                m_scrollRect.verticalNormalizedPosition = 1f + viewRatio * 1.1f;
                Array.ForEach(GetComponentsInChildren<Graphic>(), (g) => g.enabled = true);
                m_inited = true;
            }

            m_scrollRect.verticalNormalizedPosition -= Time.deltaTime * m_scrollSpeed;

            // Once the content has moved 1.1 view heights past its bottom end, it lies fully above
            // the view and jumps back to the start.
            if(m_scrollRect.verticalNormalizedPosition < -viewRatio * 1.1f)
            {
                m_scrollRect.verticalNormalizedPosition = 1f + viewRatio * 1.1f;
            }
        }
    }
}
