/*
 * Builds per-car upgrade offers: every car model is paired with every CarUpgrades asset in
 * m_items. Each pair gets a starting credits price chosen by its base level and a gold and
 * credits-factor ladder taken from the car's tier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX
{
	[Serializable]
	public class UpgradeTierLevel
	{
		public int m_gold;
		/// <summary>
		/// Multiplier on the previous level's credits price; 1.0 leaves it unchanged.
		/// </summary>
		public float m_creditsFactor = 1.0f;
	}

	[Serializable]
	public class UpgradeTier
	{
		public UpgradeTierLevel[] m_levels;
	}

	public class CarUpgradesDatabase : PurchasableList<CarUpgrades>
	{
		public CarDefinitionsDatabase m_database;

		public UpgradeTier[] m_tiers;

		public int[] m_creditsForFirstUpgradeByBaseLevel;

		public override IEnumerator GetEnumerator()
		{
			// Yields cars times upgrades items, so 3 cars and 2 upgrades give 6.
			foreach (CarDefinition car in m_database.m_models)
				foreach (CarUpgradesSpecific upgrades in GetAllUpgradesForCar(car))
					yield return upgrades;
		}

		public IEnumerable<CarUpgradesSpecific> GetAllUpgradesForCar(CarDefinition car)
		{
			foreach (CarUpgrades upgrades in m_items)
				yield return GetUpgradesForCar(car, upgrades);
		}

		public CarUpgradesSpecific GetUpgradesForCar(CarDefinition car, CarUpgrades baseUpgrades)
		{
			// baseLevel must be a valid index into m_creditsForFirstUpgradeByBaseLevel, and
			// car.m_upgradesTier must be one into m_tiers.
			int baseLevel = m_database.BaseLevelFor(car, baseUpgrades.m_id);
			int creditsPrice = m_creditsForFirstUpgradeByBaseLevel[baseLevel];
			UpgradeTier tier = m_tiers[car.m_upgradesTier];
			return new CarUpgradesSpecific(baseUpgrades, car, tier, creditsPrice);
		}
	}
}
