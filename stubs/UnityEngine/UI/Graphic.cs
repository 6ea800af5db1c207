// Stand-in for the Unity engine (UnityEngine.UI Graphic, MaskableGraphic, Text, Image): hold what is set on them, draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public partial class Material
	{
		internal static Material CreateGraphicDefault() { return new Material { name = "Default UI Material" }; }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract partial class Graphic : UIBehaviour
	{
		private static Material s_DefaultGraphicMaterial;
		static Graphic() { EngineHost.Resetting += () => s_DefaultGraphicMaterial = null; }

		[SerializeField] private Material m_Material;
		[SerializeField] private Color m_Color = Color.white;

		public static Material defaultGraphicMaterial { get { return s_DefaultGraphicMaterial ?? (s_DefaultGraphicMaterial = Material.CreateGraphicDefault()); } }

		public Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// Null stands for the default material, as in the player.
		public virtual Material material { get { return m_Material != null ? m_Material : defaultGraphicMaterial; } set { m_Material = value; } }

		// Nothing is drawn, so there is no mesh to rebuild.
		public virtual void SetVerticesDirty() { }
	}

	public abstract partial class MaskableGraphic : Graphic { }

	public partial class Text : MaskableGraphic
	{
		[SerializeField] private string m_Text = "";
		[SerializeField] private Font m_Font;
		[SerializeField] private int m_FontSize = 14;
		[SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] private float m_LineSpacing = 1f;
		[SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
		[SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

		// Null reads back as an empty string.
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
		public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
		public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }
	}

	public partial class Image : MaskableGraphic
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private bool m_PreserveAspect;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }

		// Sizes the rect to the sprite's pixel size, anchors joined at anchorMin.
		public virtual void SetNativeSize()
		{
			if (m_Sprite == null)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			// The sprite's rect size is used as is here. Unity's Image first divides it by the
			// image's pixels per unit, which is the sprite's pixels per unit over the canvas's
			// reference pixels per unit, so the sizes agree only when that ratio is 1.
			rectTransform.sizeDelta = m_Sprite.rect.size;
		}
	}
}
