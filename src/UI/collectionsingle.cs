/*
 * A Collection forced to single selection with no empty selection, shown as a pager inside a
 * parent ScrollRect, where each entry maps to a normalized scroll position along one axis.
 * Previous and next buttons step the selection, wrapping when m_loop is set. Dragging scrolls the
 * content and selects the entry nearest the scroll position. Each selection change sets a target
 * position that Update eases toward, or that is applied at once when animation is off; m_dragging
 * suspends both while a drag is in progress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MELDENEX.UI
{
	public class CollectionSingle : Collection, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		public Button m_previous;
		public Button m_next;
		/// <summary>
		/// Lets Previous and Next wrap between the first and last entries, and keeps both buttons
		/// interactable.
		/// </summary>
		public bool m_loop;
		public bool m_animate = true;
		/// <summary>
		/// Lerp factor per second: at 60 frames per second, 10 covers about a sixth of the
		/// remaining gap each frame.
		/// </summary>
		public float m_speed = 10.0f;
		
		public RectTransform.Axis m_direction;

		private bool m_dragging;
		private ScrollRect m_scrollRect;
		private float m_wantedPosition;
		
		public override SelectionMode selectionMode
		{
			get { return base.selectionMode; }
			// Ignores the assigned value so the mode always stays Single.
			set { base.selectionMode = SelectionMode.Single; }
		}
		
		public override bool allowNoSelection
		{
			get { return base.allowNoSelection; }
			// Ignores the assigned value so an empty selection stays disallowed.
			set { base.allowNoSelection = false; }
		}

		private float scrollRectNormalizedPosition
		{
			set
			{
				switch (m_direction)
				{
				case RectTransform.Axis.Horizontal: m_scrollRect.horizontalNormalizedPosition = value; break;
				case RectTransform.Axis.Vertical:   m_scrollRect.verticalNormalizedPosition  = value; break;
				default:							throw new NotSupportedException();
				}
			}
			get
			{
				switch (m_direction)
				{
				case RectTransform.Axis.Horizontal: return m_scrollRect.horizontalNormalizedPosition;
				case RectTransform.Axis.Vertical:   return m_scrollRect.verticalNormalizedPosition;
				default:							throw new NotSupportedException();
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// The base setters leave index 0 selected when nothing is selected, without firing
			// events. GetComponentInParent also checks this object.
			selectionMode    = SelectionMode.Single;
			allowNoSelection = false;
			if (m_previous != null)
				m_previous.onClick.AddListener(Previous);
			if (m_next != null)
				m_next.onClick.AddListener(Next);
			m_scrollRect = GetComponentInParent<ScrollRect>();
		}
		
		protected override void Start()
		{
			base.Start();
			// Fires once so the buttons and the target position match the selection made in Awake.
			OnSelectionUpdate();
		}

		protected override void Update()
		{
			base.Update();
			if (!m_animate || m_dragging || Mathf.Abs(scrollRectNormalizedPosition - m_wantedPosition) < float.Epsilon)
				return;
			// Unscaled time keeps the scroll speed independent of game speed, even while paused.
			scrollRectNormalizedPosition = Mathf.Lerp(scrollRectNormalizedPosition, m_wantedPosition, Time.unscaledDeltaTime * m_speed);
		}
		
		private void Previous()
		{
			// Goes through OnItemPressed, so preventSelectionChange blocks the buttons; at the
			// first entry without looping it does nothing.
			if (selectedIndex == 0) { if (m_loop) OnItemPressed(count - 1); }
			else { OnItemPressed(selectedIndex - 1); }
		}
		
		private void Next()
		{
			if (selectedIndex == (count - 1)) { if (m_loop) OnItemPressed(0); }
			else { OnItemPressed(selectedIndex + 1); }
		}
		
		protected override void OnSelectionUpdate()
		{
			base.OnSelectionUpdate();
			// Maps index to a 0..1 scroll position: with 5 entries, index 2 gives 2/4 = 0.5. A
			// single entry sits at 0.
			m_wantedPosition = count > 1 ? selectedIndex / (float)(count - 1) : 0.0f;
			// While dragging, the content stays under the pointer; it is placed on release.
			if (!m_animate && !m_dragging)
				scrollRectNormalizedPosition = m_wantedPosition;
			if (m_previous != null)
				m_previous.interactable = (m_loop || selectedIndex > 0);
			if (m_next != null)
				m_next.interactable = (m_loop || selectedIndex < (count - 1));
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			m_dragging = true;
		}
		
		public void OnDrag(PointerEventData eventData)
		{
			float eventDelta = 0.0f, transformSize = 0.0f, contentSize = 0.0f;
			switch (m_direction)
			{
			case RectTransform.Axis.Horizontal:
				eventDelta		= eventData.delta.x;
				transformSize	= ((RectTransform)m_scrollRect.transform).rect.width;
				contentSize		= m_scrollRect.content.rect.width;
				break;
			case RectTransform.Axis.Vertical:
				eventDelta		= eventData.delta.y;
				transformSize	= ((RectTransform)m_scrollRect.transform).rect.height;
				contentSize		= m_scrollRect.content.rect.height;
				break;
			}
			// A drag of one pixel moves the normalized position by 1/(content size minus viewport
			// size), so the content follows the pointer; content that fits the viewport (a single
			// entry) has nothing to scroll.
			if (contentSize > transformSize)
				scrollRectNormalizedPosition -= eventDelta / (contentSize - transformSize);
			// Rounds the scroll position to the nearest entry: with 5 entries, 0.6 gives 2.4 and
			// selects 2. The selectedIndex setter fires events on every drag event and ignores
			// preventSelectionChange.
			selectedIndex = Mathf.RoundToInt(Mathf.Clamp(scrollRectNormalizedPosition * (count - 1), 0.0f, count - 1));
		}
		
		public void OnEndDrag(PointerEventData eventData)
		{
			m_dragging = false;
			// With animation on, Update resumes easing toward the selected entry once m_dragging
			// is cleared.
			if (!m_animate)
				scrollRectNormalizedPosition = m_wantedPosition;
		}
	}
}
