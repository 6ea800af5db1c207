// Stand-in for Soomla's SoomlaStore, IStoreAssets and StoreInfo: the catalogue built from the game's store assets.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public static class SoomlaStore
	{
		/// <summary>
		/// Only loads the catalogue into StoreInfo; Soomla's Initialize also sets up the platform
		/// store and its billing service.
		/// </summary>
		public static void Initialize(IStoreAssets storeAssets)
		{
			StoreInfo.Load(storeAssets);
		}
	}

	public static class StoreInfo
	{
		static readonly Dictionary<string, VirtualItem> s_items = new Dictionary<string, VirtualItem>();
		internal static VirtualCategory[] Categories = new VirtualCategory[0];

		static StoreInfo()
		{
			EngineHost.Resetting += () =>
			{
				s_items.Clear();
				Categories = new VirtualCategory[0];
			};
		}

		internal static IEnumerable<VirtualItem> Items { get { return s_items.Values; } }

		public static VirtualItem GetItemByItemId(string itemId)
		{
			VirtualItem item;
			if (itemId != null && s_items.TryGetValue(itemId, out item))
				return item;
			throw new VirtualItemNotFoundException(itemId);
		}

		internal static void Load(IStoreAssets assets)
		{
			s_items.Clear();
			foreach (var currency in assets.GetCurrencies())
				s_items[currency.ItemId] = currency;
			var purchasables = new List<PurchasableVirtualItem>(assets.GetGoods());
			purchasables.AddRange(assets.GetCurrencyPacks());
			foreach (var item in purchasables)
			{
				s_items[item.ItemId] = item;
				foreach (var purchaseType in item.PurchaseTypes)
				{
					if (purchaseType != null)
						purchaseType.AssociatedItem = item;
				}
			}
			Categories = assets.GetCategories();
		}
	}

	public class VirtualItemNotFoundException : Exception
	{
		public VirtualItemNotFoundException(string itemId) : base("Virtual item not found: " + itemId)
		{
		}
	}

	public class InsufficientFundsException : Exception
	{
		public InsufficientFundsException(string itemId) : base("Not enough " + itemId + " to buy")
		{
		}
	}
}
