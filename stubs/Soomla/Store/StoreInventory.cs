// Stand-in for Soomla's StoreInventory: balances, purchases by purchase-type index, and upgrade chains.
namespace Soomla.Store
{
	public static class StoreInventory
	{
		const string UpgradeKey = "soomla.upgrade.";

		public static int GetItemBalance(string itemId)
		{
			return StoreInfo.GetItemByItemId(itemId).GetBalance();
		}

		public static void GiveItem(string itemId, int amount)
		{
			StoreInfo.GetItemByItemId(itemId).Give(amount);
		}

		public static void TakeItem(string itemId, int amount)
		{
			StoreInfo.GetItemByItemId(itemId).Take(amount);
		}

		public static bool CanAfford(string itemId)
		{
			return CanAfford(itemId, 0);
		}

		public static bool CanAfford(string itemId, int purchaseTypeIndex)
		{
			return Purchasable(itemId).PurchaseTypes[purchaseTypeIndex].CanAfford();
		}

		public static void BuyItem(string itemId, int purchaseTypeIndex, string payload)
		{
			Purchasable(itemId).PurchaseTypes[purchaseTypeIndex].Buy(payload);
		}

		// Buys the next upgrade of the good, or its first one when none is owned; nothing past the last.
		public static void UpgradeGood(string goodItemId)
		{
			StoreInfo.GetItemByItemId(goodItemId);
			var current = CurrentUpgrade(goodItemId);
			string next = current != null ? current.NextItemId : null;
			if (current == null)
			{
				foreach (var item in StoreInfo.Items)
				{
					var upgrade = item as UpgradeVG;
					if (upgrade != null && upgrade.GoodItemId == goodItemId && upgrade.PrevItemId == null)
						next = upgrade.ItemId;
				}
			}
			if (next != null)
				BuyItem(next, 0, string.Empty);
		}

		// 1 for the first upgrade of the chain, 0 when the good has none.
		public static int GetGoodUpgradeLevel(string goodItemId)
		{
			StoreInfo.GetItemByItemId(goodItemId);
			int level = 0;
			for (var u = CurrentUpgrade(goodItemId); u != null; u = u.PrevItemId == null ? null : (UpgradeVG)StoreInfo.GetItemByItemId(u.PrevItemId))
				level++;
			return level;
		}

		internal static UpgradeVG CurrentUpgrade(string goodItemId)
		{
			string id = KeyValueStorage.GetValue(UpgradeKey + goodItemId);
			return string.IsNullOrEmpty(id) ? null : (UpgradeVG)StoreInfo.GetItemByItemId(id);
		}

		internal static void AssignUpgrade(VirtualGood good, UpgradeVG upgrade)
		{
			KeyValueStorage.SetValue(UpgradeKey + good.ItemId, upgrade == null ? string.Empty : upgrade.ItemId);
			if (StoreEvents.OnGoodUpgrade != null)
				StoreEvents.OnGoodUpgrade(good, upgrade);
		}

		static PurchasableVirtualItem Purchasable(string itemId)
		{
			return (PurchasableVirtualItem)StoreInfo.GetItemByItemId(itemId);
		}
	}
}
