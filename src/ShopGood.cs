/*
 * Immutable shop entry: one purchasable, the index of one of its prices, and the icon and color to
 * show it with.
 */
using UnityEngine;

namespace MELDENEX
{
	public class ShopGood
	{
		public ShopGood( IPurchasable purchasable, int priceIndex, Sprite icon, Color color )
		{
			m_purchasable = purchasable;
			m_priceIndex = priceIndex;
			m_icon = icon;
			m_color = color;
		}

		public readonly IPurchasable m_purchasable;
		public readonly int m_priceIndex;
		public readonly Sprite m_icon;
		public readonly Color m_color;
	}
}
