// Stand-in for the Unity engine (UnityEngine.UI ScrollRect, Mask, LayoutElement, LayoutGroup): positions computed, no layout pass.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public partial class ScrollRect : UIBehaviour
	{
		[SerializeField] private RectTransform m_Content;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

		// The view is this object's rect; the content's corners are brought into its local space.
		private void GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize)
		{
			RectTransform view = (RectTransform)transform;
			Rect r = view.rect;
			viewMin = r.min;
			viewSize = r.size;
			Vector3[] corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
			foreach (Vector3 c in corners)
			{
				Vector3 p = view.InverseTransformPoint(c);
				min = Vector2.Min(min, new Vector2(p.x, p.y));
				max = Vector2.Max(max, new Vector2(p.x, p.y));
			}
			contentMin = min;
			contentSize = max - min;
		}

		// 0 puts the content's min edge on the view's min edge, 1 its max edge on the view's max edge.
		private float GetNormalizedPosition(int axis)
		{
			Vector2 viewMin, viewSize, contentMin, contentSize;
			GetBounds(out viewMin, out viewSize, out contentMin, out contentSize);
			if (contentSize[axis] <= viewSize[axis])
				return viewMin[axis] > contentMin[axis] ? 1f : 0f;
			return (viewMin[axis] - contentMin[axis]) / (contentSize[axis] - viewSize[axis]);
		}

		// Moves the content; moves under 0.01 units are ignored, as in the player.
		private void SetNormalizedPosition(float value, int axis)
		{
			Vector2 viewMin, viewSize, contentMin, contentSize;
			GetBounds(out viewMin, out viewSize, out contentMin, out contentSize);
			float wantedMin = viewMin[axis] - value * (contentSize[axis] - viewSize[axis]);
			Vector3 p = m_Content.localPosition;
			float moved = p[axis] + wantedMin - contentMin[axis];
			if (Mathf.Abs(p[axis] - moved) <= 0.01f)
				return;
			p[axis] = moved;
			m_Content.localPosition = p;
		}
	}

	public partial class Mask : UIBehaviour
	{
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutSelfController : ILayoutController { }

	[RequireComponent(typeof(RectTransform))]
	public partial class LayoutElement : UIBehaviour
	{
		[SerializeField] private float m_MinWidth = -1f;
		[SerializeField] private float m_PreferredWidth = -1f;
		[SerializeField] private float m_PreferredHeight = -1f;

		/// <summary>
		/// These setters only store the value; Unity's also mark the layout for a rebuild, and this
		/// stub has no layout pass to run.
		/// </summary>
		public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract partial class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();

		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
	}
}
