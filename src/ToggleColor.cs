/*
 * Colours a Toggle's target graphic with m_onColor while on and with the graphic's starting colour
 * while off. Awake picks the get and set delegates, reaching TextMeshPro text through its own
 * color property. Start captures the graphic's current colour as the off colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
	[RequireComponent(typeof(Toggle))]
	public class ToggleColor : MonoBehaviour
	{
		public Color m_onColor;

		private Color m_offColor;

		private System.Action<Color> SetColor;
		private System.Func<Color> GetColor;

		private void Awake()
		{
			Toggle toggle = GetComponent<Toggle>();
			toggle.onValueChanged.AddListener(Toggled);

			if(toggle.targetGraphic is TMPro.TextMeshProUGUI)
			{
				SetColor = c => (toggle.targetGraphic as TMPro.TextMeshProUGUI).color = c;
				GetColor = () => (toggle.targetGraphic as TMPro.TextMeshProUGUI).color;
			}
			else
			{
				SetColor = c => toggle.targetGraphic.color = c;
				GetColor = () => toggle.targetGraphic.color;
			}
		}

		private void Start()
		{
			m_offColor = GetColor();
			SetColor(GetComponent<Toggle>().isOn ? m_onColor : m_offColor);
		}

		private void Toggled(bool on)
		{
			SetColor(on ? m_onColor : m_offColor);
		}
	}
}
