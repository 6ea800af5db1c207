/*
 * Makes a ScrollRect move by whole pages along one axis, with one page equal to the viewport minus
 * layout padding. Every Update recomputes the sizes, clamps the current page and sets the previous
 * and next buttons' interactable state. Unless a drag is in progress, it then eases the scroll
 * position toward the page. Dragging moves the position directly, and on release the total drag
 * distance becomes a page change. The buttons only change m_page and leave the movement to Update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MELDENEX
{
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollRectSnap : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public RectTransform.Axis m_direction;
		public Button m_previous;
		public Button m_next;

		public float m_animationSpeed = 2.0f;
		
		private ScrollRect m_scrollRect;
		private LayoutGroup m_contentLayout;

		private int m_page;
		private int m_numPages;
		private float m_pageSize;
		private float m_contentSize;
		/// <summary>
		/// Equals content size minus viewport size, because m_pageSize already has the padding
		/// removed.
		/// </summary>
		private float m_scrollableRange;
		private float m_padding;

		private bool m_dragging;
		private float m_dragDelta;

		private float normalizedPosition
		{
			set
			{
				switch(m_direction)
				{
					case RectTransform.Axis.Horizontal:
						m_scrollRect.horizontalNormalizedPosition = value;
						break;

					case RectTransform.Axis.Vertical:
						m_scrollRect.verticalNormalizedPosition = value;
						break;
				}
			}

			get
			{
				switch(m_direction)
				{
					case RectTransform.Axis.Horizontal:
						return m_scrollRect.horizontalNormalizedPosition;

					case RectTransform.Axis.Vertical:
						return m_scrollRect.verticalNormalizedPosition;

					default:
						return 0.0f;
				}
			}
		}

		private void Awake()
		{
			m_scrollRect = GetComponent<ScrollRect>();
			m_contentLayout = m_scrollRect.content.GetComponent<LayoutGroup>();			
		}

		private void Start()
		{
			if(m_previous != null)
				m_previous.onClick.AddListener(Previous);
			if(m_next != null)
				m_next.onClick.AddListener(Next);
		}

		private void Previous()
		{
			m_page--;
			
			m_previous.interactable = (m_page > 0);
			m_next.interactable = true;
		}

		private void Next()
		{
			m_page++;
			
			m_previous.interactable = true;
			m_next.interactable = (m_page < (m_numPages - 1));
		}

		/// <summary>
		/// Example: a 400-wide viewport with no padding and 1200-wide content gives 3 pages and a
		/// range of 800. Page 1 then targets 400 / 800 = 0.5, and page 2 targets 1.0. Easing by
		/// unscaled delta keeps the snap moving while time is paused.
		/// </summary>
		private void Update()
		{
			UpdateDimensions();

			m_page = Mathf.Clamp(m_page, 0, m_numPages - 1);			
			
			if(m_previous != null)
				m_previous.interactable = (m_page > 0);
			if(m_next != null)
				m_next.interactable = (m_page < (m_numPages - 1));

			// Avoid fighting with ScrollRect while we're dragging
			if (m_dragging)
				return;

			// Animate to target page
			normalizedPosition = Mathf.Lerp(normalizedPosition, m_page * m_pageSize / m_scrollableRange, Time.unscaledDeltaTime * m_animationSpeed);
		}

		private void UpdateDimensions()
		{
			switch(m_direction)
			{
				case RectTransform.Axis.Horizontal:
					m_pageSize = ((RectTransform)m_scrollRect.transform).rect.width;
					m_contentSize = m_scrollRect.content.rect.width;
						
					if(m_contentLayout != null)
						m_padding = m_contentLayout.padding.horizontal;
					break;

				case RectTransform.Axis.Vertical:
					m_pageSize = ((RectTransform)m_scrollRect.transform).rect.height;
					m_contentSize = m_scrollRect.content.rect.height;
						
					if(m_contentLayout != null)
						m_padding = m_contentLayout.padding.vertical;
					break;
			}	

			m_pageSize -= m_padding;	
			// Partial pages round up, so 1000 of content over 400 per page gives 3 pages.
			m_numPages = Mathf.CeilToInt(m_contentSize / m_pageSize);
			m_scrollableRange = m_contentSize - m_pageSize - m_padding;
		}

		#region IBeginDragHandler implementation
		public void OnBeginDrag(PointerEventData eventData)
		{
			m_dragging = true;
			m_dragDelta = 0.0f;
		}
		#endregion

		#region IDragHandler implementation
		public void OnDrag(PointerEventData eventData)
		{
			float delta = 0.0f;
			switch(m_direction)
			{
				case RectTransform.Axis.Horizontal:
					delta = eventData.delta.x;
					break;

				case RectTransform.Axis.Vertical:
					delta = eventData.delta.y;
					break;
			}

			// Track how much we've dragged so far
			m_dragDelta += delta;

			// A positive pointer delta lowers the normalized position, converting screen distance
			// into the 0 to 1 range through the scrollable range.
			normalizedPosition -= delta / m_scrollableRange;
		}
		#endregion

		#region IEndDragHandler implementation
		public void OnEndDrag (PointerEventData eventData)
		{
			m_dragging = false;
			
			// Update the page according to how much dragging we detected
			m_page -= Mathf.FloorToInt(Mathf.Abs(m_dragDelta/m_pageSize)) * (int)Mathf.Sign(m_dragDelta);
			if(Mathf.Abs(m_dragDelta)%m_pageSize > m_pageSize * 0.25f)
				m_page -= (int)Mathf.Sign(m_dragDelta);
			
			m_page = Mathf.Clamp(m_page, 0, m_numPages - 1);
		}
		#endregion
	}
}
