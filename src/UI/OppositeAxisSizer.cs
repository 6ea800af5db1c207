/*
 * A layout self-controller that sets one side of its RectTransform from the other side times
 * m_ratio. The Mode picks which side drives which, and each layout callback acts only in its own
 * mode.
 */
namespace MELDENEX.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	[AddComponentMenu("Layout/Opposite Axis Sizer")]
	public class OppositeAxisSizer : UIBehaviour, ILayoutSelfController
	{
		public enum Mode
		{
			WidthAffectsHeight,
			HeightAffectsWidth,
		}
		public Mode m_mode;
		public float m_ratio;


		public void SetLayoutHorizontal()
		{
			if( m_mode == Mode.HeightAffectsWidth)
			{
				// modify self width
				RectTransform t = GetComponent<RectTransform>( );
				// Width becomes height times ratio. For example, a height of 50 with a ratio of 2
				// gives a width of 100, and the y size is kept.
				t.sizeDelta = new Vector2( t.rect.height * m_ratio, t.sizeDelta.y);
			}
		}

		public void SetLayoutVertical()
		{
			if( m_mode == Mode.WidthAffectsHeight)
			{
				// modify self height
				RectTransform t = GetComponent<RectTransform>( );
				t.sizeDelta = new Vector2( t.sizeDelta.x, t.rect.width * m_ratio);
			}
		}
	}
}
