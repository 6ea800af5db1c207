/*
 * Upgrade offer for one car: it prefixes the car's name and id to the upgrade's, and turns the
 * tier's levels into one price per level, exposed through upgrades.
 */
using UnityEngine;

namespace MELDENEX
{
	public class CarUpgradesSpecific : IPurchasable
	{
		readonly string m_name;
		readonly string m_id;
		readonly Price[] m_prices;

		internal CarUpgradesSpecific (CarUpgrades upgrades, CarDefinition car, UpgradeTier tier, int firstCreditsPrice)
		{
			m_name = car.displayName + " " + upgrades.m_name;
			m_id = car.id + "." + upgrades.m_id;
			m_prices = new Price[tier.m_levels.Length];
			// Each level scales the previous level's credits, not the first price: a start of 100
			// with factors 1.0, 1.5, 2.0 gives 100, 150, 300, each step floored.
			int creditsPrice = firstCreditsPrice;
			for (int i = 0; i < tier.m_levels.Length; i++)
			{
				UpgradeTierLevel level = tier.m_levels[i];
				creditsPrice = Mathf.FloorToInt(creditsPrice * level.m_creditsFactor);
				// A level with gold of zero or less becomes a credits-only price.
				m_prices[i] = new Price()
				{
					m_credits = creditsPrice,
					m_gold = level.m_gold,
					m_type = level.m_gold <= 0 ? Price.Type.Credits : Price.Type.CreditsAndGold
				};
			}
		}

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
                return m_id;
            }
		}

		public string category
		{
            get
            {
                return "car.upgrade";
            }
		}

		public Price[] prices
		{
			get
			{
			return null;
			}
		}

		public bool lifetime
		{
			get
			{
			return true;
			}
		}

		public Price[] upgrades
		{
			get
			{
			return m_prices;
			}
		}
	}
}
