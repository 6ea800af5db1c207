// Stand-in for TextMesh Pro (TMPro.TextMeshProUGUI): a UI graphic holding its text; the TMPro enums live in src/TMPro/Enums.cs.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public partial class TextMeshProUGUI : MaskableGraphic
	{
		[SerializeField] private string m_text = "";

		public string text { get { return m_text; } set { m_text = value ?? ""; } }
	}
}
