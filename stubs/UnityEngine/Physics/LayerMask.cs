// Stand-in for the Unity engine (UnityEngine.LayerMask): the project's layer names are a fixed table.
using System;

namespace UnityEngine
{
	public partial struct LayerMask
	{
		// Unity's built-in layers, then the project's own from layer 8; unknown names give -1.
		static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Car", "Ghost" };

		int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_names, layerName); }
	}
}
