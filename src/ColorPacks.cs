/*
 * Defines color customization packs, each color paired with an int order, offered through the
 * generic CustomizationPacks logic.
 */
using UnityEngine;

namespace MELDENEX
{
	[System.Serializable]
	public class ColorWithOrder
	{
		public Color m_color;
		public int m_order;
	}
	
	[System.Serializable]
	public class ColorPack : CustomizationPack<ColorWithOrder> {}
	
	public class ColorPacks : CustomizationPacks<ColorPack, ColorWithOrder> {}
}
