/*
 * Shop datasource for currency packs that shows every pack with the same configured icon and name
 * color.
 */
using UnityEngine;

namespace MELDENEX
{
	public class CurrencyPackDatasource : ShopDatasource<CurrencyPacks, CurrencyPack>
	{
		public Sprite m_currencyIcon;
		public Color  m_nameColor;

		protected override Sprite GetIconFor(CurrencyPack good)
		{
			return m_currencyIcon;
		}

		protected override Color GetColorFor(CurrencyPack good)
		{
			return m_nameColor;
		}
	}
}
