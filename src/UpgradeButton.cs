/*
 * Shows a car's upgrade progress, such as "2/5" for level 2 of 5, in the upgradable colour with a
 * plus marker, or "MAX" with a disabled button at the top level. SetCar must be called first; it
 * resolves the car's upgrade set and allows upgrading only if the player owns the car. Store
 * events keep the button current: buying that car unlocks Upgrade, and an upgrade of its set
 * refreshes the label, as does re-enabling the button.
 */
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;

namespace MELDENEX
{
	[RequireComponent(typeof(Selectable))]
	public class UpgradeButton : MonoBehaviour
	{
		public TMPro.TextMeshProUGUI m_text;
		public Color m_upgradableColor;
		public Color m_maxedColor;

		public GameObject m_plus;

		public CarUpgrades m_upgrades;
		public CarUpgradesDatabase m_allUpgrades;

		private Selectable m_selectable;

		private CarDefinition m_car;
		private CarUpgradesSpecific m_specificUpgrades;
		private int m_currentLevel;
		
		private bool m_allowUpgrade;

		private void Awake()
		{
			m_selectable = GetComponent<Selectable>();
			StoreEvents.OnItemPurchased += Purchased;
			StoreEvents.OnGoodUpgrade += Upgraded;
		}

		private void OnDestroy()
		{
			StoreEvents.OnItemPurchased -= Purchased;
			StoreEvents.OnGoodUpgrade -= Upgraded;
		}

		private void OnEnable()
		{
			if(m_specificUpgrades == null)
				return;

			UpdateButton();
		}

		public void SetCar(CarDefinition car)
		{
			m_car = car;
			m_specificUpgrades = m_allUpgrades.GetUpgradesForCar(car, m_upgrades);
			// Ownership is read from the virtual economy balance, and a later purchase of this car
			// sets the flag through Purchased.
			m_allowUpgrade = VirtualEconomy.GetBalance(car) > 0;

			UpdateButton();
		}

		private void UpdateButton()
		{
			m_currentLevel = StoreInventory.GetGoodUpgradeLevel(m_specificUpgrades.id);
			int maxLevel = m_specificUpgrades.upgrades.Length;

			if(m_currentLevel < maxLevel)
			{
				// Upgrades available
				m_text.text = string.Format("{0}/{1}", m_currentLevel, maxLevel);
				m_text.color = m_upgradableColor;
				m_selectable.interactable = true;
				m_plus.SetActive(true);
			}
			else
			{
				// Max level
				m_text.text = "MAX";
				m_text.color = m_maxedColor;
				m_selectable.interactable = false;
				m_plus.SetActive(false);
			}
		}

		public void Upgrade()
		{
			if(m_allowUpgrade)
				BuyPopup.ShowBuyPopupForUpgrade(m_specificUpgrades, m_currentLevel);
		}

		private void Purchased(PurchasableVirtualItem pvi, string payload)
		{
			if(m_car != null && pvi.ItemId == m_car.id)
				m_allowUpgrade = true;
		}

		private void Upgraded(VirtualGood vg, UpgradeVG upgrade)
		{
			if(m_specificUpgrades != null &&
				vg.ItemId == m_specificUpgrades.id)
			{
				UpdateButton();
			}
		}
	}
}
