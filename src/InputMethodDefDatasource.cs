/*
 * Holds a serialized list of input method definitions, each with an input type, sprite, label and
 * sensitivity flag, and serves them unchanged in array order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX
{
	[Serializable]
	public class InputMethodDef
	{
		public MobileCarInput.Type m_type;
		public Sprite m_sprite;
		public bool   m_enableSensitivity;
		public string m_label;
	}

	public class InputMethodDefDatasource : ScriptableObject, MELDENEX.UI.IDatasource
	{
		public InputMethodDef[] m_items;

		public IEnumerator GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		public int Count
		{
			get { return m_items.Length; }
		}
	}
}
