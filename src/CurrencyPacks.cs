/*
 * Serializable bundles of credits or gold sold as purchasables, with display name, id and category
 * derived from amount and currency.
 */
using UnityEngine;

namespace MELDENEX
{
	[System.Serializable]
	public class CurrencyPack : IPurchasable
	{
		public enum Currency
		{
			Credits,
			Gold
		}

		const string CATEGORY = "currency";

		public Currency m_currency;
		public int m_amount;
		public Price[] m_prices;

		public string displayName
		{
			get
			{
				return m_amount + " " + m_currency;
			}
		}

		public string id
		{
			get
			{
				// Lower-cased, so 500 Gold gives the id currency.500gold.
				return string.Format("{0}.{1}{2}", CATEGORY, m_amount, m_currency).ToLower();
			}
		}

		public string category
		{
			get
			{
				// Groups packs by currency only, as in currency.gold.
				return string.Format("{0}.{1}", CATEGORY, m_currency).ToLower();
			}
		}

		public Price[] prices
		{
			get
			{
				return m_prices;
			}
		}

		public bool lifetime
		{
			get { return false; }
		}

		public Price[] upgrades
		{
			get
			{
				return null;
			}
		}
	}

	public class CurrencyPacks : PurchasableList<CurrencyPack> {}
}
