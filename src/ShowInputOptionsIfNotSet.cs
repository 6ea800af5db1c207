using System;
using UnityEngine;

namespace MELDENEX
{
	/// <summary>
	/// On first run, before the player has chosen a control type, this swaps in the selection UI.
	/// </summary>
	public class ShowInputOptionsIfNotSet : MonoBehaviour
	{
		public GameObject[] m_toDisable;
		public GameObject[] m_toEnable;
		public TMPro.TextMeshProUGUI m_header;
		
		public string m_headerText;

		private void Start()
		{
			if(Options.IsInputTypeSet)
				return;

			Array.ForEach(m_toDisable, go => go.SetActive(false));
			Array.ForEach(m_toEnable, go => go.SetActive(true));
			
			m_header.text = m_headerText;
		}

		public void EnsureInputTypeIsSet()
		{
			// In case the player backs out of control selection and it's not set yet, revert to default
			Options.InputType = Options.InputType;
		}
	}
}
