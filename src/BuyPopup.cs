/*
 * Shows a purchase confirmation for an IPurchasable, either choosing among its prices or for one
 * of its upgrades, and passes the player's choice to Soomla's StoreInventory. The static
 * ShowBuyPopup and ShowBuyPopupForUpgrade get the popup from PopupController and call Show or
 * ShowForUpgrade, which set m_purchasable and m_upgradeId and switch the panels. The popup is also
 * the datasource for m_prices, yielding the prices or the single upgrade entry. Store events drive
 * the rest: a started purchase swaps the panels for the spinner, completion clears the state and
 * hides the controller, and cancellation or a store error reopens the popup in price mode.
 */
using UnityEngine;
using UnityEngine.UI;

using N2;

using Soomla.Store;

namespace MELDENEX {

public class BuyPopup : Popup, System.Collections.IEnumerable, UI.IDatasource {

	public Text m_name;
	public Color m_canBuyColor;
	public Color m_cannotBuyColor;
	public GameObject m_levelLocked;
	public Text m_levelRequired;
	public GameObject m_cannotAfford;
	public GameObject m_confirm;
	public GameObject m_spinner;
	public MELDENEX.UI.Collection m_prices;
	public GameObject m_or;

	/// <summary>
	/// Null means no purchase is pending; WantsToBeShown, Count and GetEnumerator all check it.
	/// </summary>
	IPurchasable m_purchasable;
	/// <summary>
	/// -1 selects price mode; any other value indexes m_purchasable.upgrades.
	/// </summary>
	int m_upgradeId;

	/// <summary>
	/// StoreEvents is used through the type, so the handlers are removed in OnDestroy to stop the
	/// events from calling into a destroyed popup.
	/// </summary>
	void Awake() {
		StoreEvents.OnItemPurchaseStarted += PurchaseStarted;
		StoreEvents.OnItemPurchased += ItemPurchased;
		StoreEvents.OnMarketPurchaseCancelled += PurchaseCancelled;
		StoreEvents.OnUnexpectedStoreError += StoreError;
	}

	void OnDestroy() {
		StoreEvents.OnItemPurchaseStarted -= PurchaseStarted;
		StoreEvents.OnItemPurchased -= ItemPurchased;
		StoreEvents.OnMarketPurchaseCancelled -= PurchaseCancelled;
		StoreEvents.OnUnexpectedStoreError -= StoreError;
	}

	public override int priority {
		get { return -1; }
	}

	public override bool WantsToBeShown() {
		return m_purchasable != null;
	}

	public static void ShowBuyPopup(IPurchasable p) {
		ShowBuyPopup(p, -1);
	}

	public static void ShowBuyPopup(IPurchasable p, int selectedIndex) {
		var popup = PopupController.instance.ShowPopup<BuyPopup>();
		popup.Show(p, selectedIndex);
	}

	public static void ShowBuyPopupForUpgrade(IPurchasable p, int upgrade) {
		var popup = PopupController.instance.ShowPopup<BuyPopup>();
		popup.ShowForUpgrade(p, upgrade);
	}

	void Show(IPurchasable p, int selectedIndex) {
		m_purchasable = p;
		m_upgradeId = -1;

		// Locked only when the item has a level requirement above the player's current level.
		var isLocked = p is ILevelLocked && ((ILevelLocked)p).levelRequired > PlayerLeveling.level;

		m_name.text = m_purchasable.displayName.ToUpper();
		m_or.SetActive(!isLocked && m_purchasable.prices.Length > 1);
		m_levelRequired.text = "LEVEL {0} IS REQUIRED".Format(p is ILevelLocked ? ((ILevelLocked)p).levelRequired : 1);

		bool canAfford = false;
		// The first affordable price is selected, and a later affordable index equal to
		// selectedIndex replaces it. With affordable prices 1 and 2 and selectedIndex 2, i=1
		// selects 1, then i=2 selects 2; with selectedIndex -1 the selection stays 1.
		for (int i = 0; i < m_purchasable.prices.Length; i++) {
			if (StoreInventory.CanAfford(m_purchasable.id, i)) {
				if (selectedIndex == i || !canAfford) {
					m_prices.selectedIndex = i;
				}
				canAfford = true;
			}
		}

		if (!canAfford) {
			m_prices.selectedIndex = -1;
		}

		m_name.color = canAfford && !isLocked ? m_canBuyColor : m_cannotBuyColor;
		m_levelLocked.SetActive(isLocked);
		m_cannotAfford.SetActive(!canAfford && !isLocked);
		m_confirm.SetActive(canAfford && !isLocked);
		m_prices.gameObject.SetActive(!isLocked);
		m_spinner.SetActive(false);

		gameObject.SetActive(true);
	}

	void ShowForUpgrade(IPurchasable p, int upgrade) {
		m_purchasable = p;
		m_upgradeId = upgrade;

		m_name.text = m_purchasable.displayName.ToUpper();
		m_or.SetActive(false);

		// The affordability check uses a derived item id, so upgrade 0 of item "x" is checked as
		// "x.upgrade1".
		var canAfford = StoreInventory.CanAfford(m_purchasable.id + ".upgrade" + (upgrade + 1));

		m_prices.selectedIndex = 0;
		
		m_name.color = canAfford ? m_canBuyColor : m_cannotBuyColor;
		m_levelLocked.SetActive(false);
		m_cannotAfford.SetActive(!canAfford);
		m_confirm.SetActive(canAfford);
		m_prices.gameObject.SetActive(true);
		m_spinner.SetActive(false);

		gameObject.SetActive(true);
	}

	public override void OnClose() {
		base.OnClose();

		CancelPurchase();
	}

	/// <summary>
	/// Upgrade mode passes only the base id to UpgradeGood; price mode passes the selected price
	/// index and the name of its price type.
	/// </summary>
	public void ConfirmPurchase() {
		if (m_upgradeId != -1) {
			StoreInventory.UpgradeGood(m_purchasable.id);
		}
		else {
			var price = (Price)m_prices.selectedItem;

			StoreInventory.BuyItem(m_purchasable.id, m_prices.selectedIndex, price.m_type.ToString());
		}
	}

	public void CancelPurchase() {
		GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
			.SetEventCategory("Purchase")
			.SetEventAction("Cancelled")
			.SetEventLabel(m_purchasable.id)
		);
	}

	void PurchaseStarted(PurchasableVirtualItem pvi) {
		m_confirm.SetActive(false);
		m_cannotAfford.SetActive(false);
		m_levelLocked.SetActive(false);
		m_prices.gameObject.SetActive(false);
		m_or.SetActive(false);
		m_spinner.SetActive(true);
	}

	void ItemPurchased(PurchasableVirtualItem pvi, string payload) {
		// Once a completion has cleared m_purchasable, later purchase events are ignored.
		if (m_purchasable == null) {
			return;
		}

		m_purchasable = null;
		m_upgradeId = -1;

		GetComponentInParent<PopupController>().gameObject.SetActive(false);
		
		GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
			.SetEventCategory("Purchase")
			.SetEventAction("Confirmed")
			.SetEventLabel(pvi.ItemId)
		);
	}

	void PurchaseCancelled(PurchasableVirtualItem pvi) {
		// Reopens with selectedIndex -1, so an upgrade popup comes back in price mode.
		ShowBuyPopup(m_purchasable);

		GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
			.SetEventCategory("Purchase")
			.SetEventAction("Error")
			.SetEventLabel(pvi.MarketPurchaseType.MarketItem.ProductId)
		);
	}

	void StoreError(int code) {
		if (m_purchasable != null) {
			ShowBuyPopup(m_purchasable);
		}
	}

	/// <summary>
	/// Returns the same entries that Count counts: none, the single upgrade, or the price array.
	/// </summary>
	public System.Collections.IEnumerator GetEnumerator() {
		if (m_purchasable == null) {
			return new object[0].GetEnumerator();
		}
		return m_upgradeId != -1 ? new object[] { m_purchasable.upgrades[m_upgradeId] }.GetEnumerator() : m_purchasable.prices.GetEnumerator();
	}

	public int Count {
		get {
			if (m_purchasable == null) {
				return 0;
			}
			return m_upgradeId != -1 ? 1 : (m_purchasable.prices == null ? 0 : m_purchasable.prices.Length);
		}
	}

}

}
