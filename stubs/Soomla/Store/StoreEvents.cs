// Stand-in for Soomla's StoreEvents: the store's static events and the singleton that raises events on a later frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Soomla.Store
{
	public class StoreEvents : MonoBehaviour
	{
		/// <summary>
		/// These start null, unlike Soomla's, which start as empty delegates; each method here that
		/// raises one checks for null first.
		/// </summary>
		public static Action<PurchasableVirtualItem> OnItemPurchaseStarted;
		public static Action<PurchasableVirtualItem, string> OnItemPurchased;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
		public static Action<int> OnUnexpectedStoreError;
		public static Action<VirtualGood, UpgradeVG> OnGoodUpgrade;
		public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
		public static Action<VirtualGood, int, int> OnGoodBalanceChanged;
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished;

		static StoreEvents s_instance;

		static StoreEvents()
		{
			EngineHost.Resetting += () =>
			{
				s_instance = null;
				OnItemPurchaseStarted = null;
				OnItemPurchased = null;
				OnMarketPurchaseCancelled = null;
				OnUnexpectedStoreError = null;
				OnGoodUpgrade = null;
				OnCurrencyBalanceChanged = null;
				OnGoodBalanceChanged = null;
				OnMarketItemsRefreshFinished = null;
			};
		}

		public static StoreEvents Instance
		{
			get
			{
				if (s_instance == null)
				{
					var go = new GameObject("StoreEvents");
					DontDestroyOnLoad(go);
					s_instance = go.AddComponent<StoreEvents>();
				}
				return s_instance;
			}
		}

		// The JSON carries "itemId" of the purchasable.
		public void onItemPurchaseStarted(string message, bool alsoPush)
		{
			if (OnItemPurchaseStarted != null)
				OnItemPurchaseStarted(Item(message));
		}

		// The JSON carries "itemId" and "payload".
		public void onItemPurchased(string message, bool alsoPush)
		{
			ItemPurchased(Item(message), Field(message, "payload"));
		}

		public void RunLater(Action action)
		{
			StartCoroutine(NextFrame(action));
		}

		static IEnumerator NextFrame(Action action)
		{
			yield return null;
			action();
		}

		internal static void ItemPurchased(PurchasableVirtualItem item, string payload)
		{
			if (OnItemPurchased != null)
				OnItemPurchased(item, payload);
		}

		static PurchasableVirtualItem Item(string json)
		{
			return (PurchasableVirtualItem)StoreInfo.GetItemByItemId(Field(json, "itemId"));
		}

		static string Field(string json, string name)
		{
			using (var doc = JsonDocument.Parse(json))
			{
				JsonElement value;
				return doc.RootElement.TryGetProperty(name, out value) ? value.GetString() : null;
			}
		}
	}
}
