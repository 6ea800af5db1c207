/*
 * Price of an item in credits, gold, both, or as a real-money store product, with a display string
 * for store prices and equality that depends on the type.
 */
using UnityEngine;

namespace MELDENEX
{
	[System.Serializable]
	public class Price
	{
		public enum Type
		{
			Credits,
			Gold,
			CreditsAndGold,
			RealMoney
		}
		
		public Type m_type;
		public int m_credits;
		public int m_gold;
		public float m_defaultMarketPrice;
		
		[SerializeField] string m_productId;
		[SerializeField] string m_productIdIOSOverride;
		[SerializeField] string m_productIdAndroidOverride;
		[SerializeField] string m_productIdWSAOverride;
		/// <summary>
		/// Not serialized; when non-empty, marketPrice shows it instead of m_defaultMarketPrice.
		/// </summary>
		[System.NonSerialized] public string m_marketPriceAndCurrency;

		public Price ()
		{}

		public Price (string productId)
		{
			m_type = Type.RealMoney;
			m_productId = productId;
		}

		public string marketPrice
		{
			get
			{
				if (!string.IsNullOrEmpty(m_marketPriceAndCurrency))
					return m_marketPriceAndCurrency;
				// Formats the fallback with the current culture's currency format.
				return m_defaultMarketPrice.ToString("C");
			}
		}

		public string productId
		{
			get
			{
				// The Android override wins when non-empty; otherwise m_productId is used.
				string productId = m_productIdAndroidOverride;
				if (!string.IsNullOrEmpty(productId))
					return productId;
				return m_productId;
			}
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Price))
				return false;
			
			Price o = (Price) obj;
			if (o.m_type != m_type)
				return false;
			
			// Only fields relevant to the type are compared, so two Credits prices of 100 are
			// equal even with different gold.
			switch (m_type)
			{
			case Type.Credits:
				return m_credits == o.m_credits;

			case Type.Gold:
				return m_gold == o.m_gold;

			case Type.CreditsAndGold:
				return m_credits == o.m_credits && m_gold == o.m_gold;

			case Type.RealMoney:
				return m_productId == o.m_productId;

			default:
				return false;
			}
		}
	}
}
