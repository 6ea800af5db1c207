/*
 * Renders an input-method choice every frame: its sprite and upper-cased label, in full white when
 * selected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MELDENEX;
using MELDENEX.UI;

namespace MELDENEX
{
	public class InputMethodDefItem : CollectionItem
	{
		public Image m_image;
		public Text m_label;
		
		private void Update ()
		{
			InputMethodDef def = (InputMethodDef)item;
			m_image.sprite = def.m_sprite;
			m_label.text = def.m_label.ToUpper();
			// Unselected entries are dimmed to 60% grey with full alpha.
			m_image.color = selected ? Color.white : new Color(0.6f, 0.6f, 0.6f, 1f);
			m_label.color = selected ? Color.white : new Color(0.6f, 0.6f, 0.6f, 1f);
		}		
	}
}
