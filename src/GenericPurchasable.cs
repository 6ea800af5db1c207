/*
 * General purchasable asset whose fields back the IPurchasable members directly, plus a list type
 * for groups of them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
	[System.Serializable]
	public class GenericPurchasable : ScriptableObject, IPurchasable
	{
		public string m_name;
		public Sprite m_icon;
		public string m_category;
		public string m_id;
		public Price[] m_prices;
		public bool m_lifetime;
		public Color m_color = Color.white;
		public Price[] m_upgrades;

		public string displayName
		{
			get
			{
				return m_name;
			}
		}

		public string id
		{
			get
			{
				// The full id joins category and id with a dot, as in
				// customization.skinfont.pack0.
				return m_category + "." + m_id;
			}
		}

		public string category
		{
			get
			{
				return m_category;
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
			get
			{
				return m_lifetime;
			}
		}

		public Price[] upgrades
		{
			get
			{
				return m_upgrades;
			}
		}
	}

	/// <summary>
	/// Concrete list type for GenericPurchasable assets, enumerating m_items.
	/// </summary>
	public class GenericPurchasableList : PurchasableList<GenericPurchasable> {}
}
