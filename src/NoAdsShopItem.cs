/*
 * Shop entry for the no-ads item: hidden when already owned, shows the market price or the default
 * price as currency, and on purchase of that item grants m_credits credits and hides itself; the
 * handler stays subscribed while the entry is inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;

namespace MELDENEX {
	public class NoAdsShopItem : MonoBehaviour {

		public Text m_price;
		public int m_credits;

		void Awake() {
			StoreEvents.OnItemPurchased += ItemPurchased;
		}

		void Start() {
			if (VirtualEconomy.GetBalance(VirtualEconomy.s_noAds) > 0) {
				gameObject.SetActive(false);
			}
		}

		void Update() {
			var price = VirtualEconomy.s_noAds.prices[0];
			m_price.text = price.m_marketPriceAndCurrency ?? price.m_defaultMarketPrice.ToString("C");
		}

		void OnDestroy() {
			StoreEvents.OnItemPurchased -= ItemPurchased;
		}

		public void Click() {
			BuyPopup.ShowBuyPopup(VirtualEconomy.s_noAds);
		}

		void ItemPurchased(PurchasableVirtualItem pvi, string payload) {
			if (pvi.ItemId == "no_ads") {
				StoreInventory.GiveItem("credits", m_credits);
				gameObject.SetActive(false);
			}
		}
	}
}
