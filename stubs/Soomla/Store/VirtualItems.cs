// Stand-in for Soomla Store's virtual items: currencies, goods, upgrades and currency packs with balances kept in KeyValueStorage.
using System;
using System.Collections.Generic;

namespace Soomla.Store
{
	public abstract class VirtualItem
	{
		public readonly string ID;
		public readonly string Name;
		public readonly string Description;

		protected VirtualItem(string name, string description, string itemId)
		{
			Name = name;
			Description = description;
			ID = itemId;
		}

		public string ItemId { get { return ID; } }

		protected virtual int MaxBalance { get { return int.MaxValue; } }

		public virtual int GetBalance()
		{
			int balance;
			int.TryParse(KeyValueStorage.GetValue("soomla.balance." + ID), out balance);
			return balance;
		}

		// A negative amount takes; the balance stays between 0 and MaxBalance.
		public virtual int Give(int amount)
		{
			int old = GetBalance();
			int balance = (int)Math.Clamp((long)old + amount, 0, MaxBalance);
			KeyValueStorage.SetValue("soomla.balance." + ID, balance.ToString());
			BalanceChanged(balance, balance - old);
			return balance;
		}

		public int Take(int amount)
		{
			return Give(-amount);
		}

		protected abstract void BalanceChanged(int balance, int added);
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId)
		{
		}

		protected override void BalanceChanged(int balance, int added)
		{
			if (StoreEvents.OnCurrencyBalanceChanged != null)
				StoreEvents.OnCurrencyBalanceChanged(this, balance, added);
		}
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		public readonly PurchaseType[] PurchaseTypes;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType[] purchaseTypes) : base(name, description, itemId)
		{
			PurchaseTypes = purchaseTypes;
		}

		public PurchaseWithMarket MarketPurchaseType
		{
			get { return (PurchaseWithMarket)Array.Find(PurchaseTypes, p => p is PurchaseWithMarket); }
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType[] purchaseTypes) : base(name, description, itemId, purchaseTypes)
		{
		}

		protected override void BalanceChanged(int balance, int added)
		{
			if (StoreEvents.OnGoodBalanceChanged != null)
				StoreEvents.OnGoodBalanceChanged(this, balance, added);
		}
	}

	public class SingleUseVG : VirtualGood
	{
		public SingleUseVG(string name, string description, string itemId, PurchaseType[] purchaseTypes) : base(name, description, itemId, purchaseTypes)
		{
		}
	}

	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseType[] purchaseTypes) : base(name, description, itemId, purchaseTypes)
		{
		}

		protected override int MaxBalance { get { return 1; } }
	}

	// One level of a good's upgrade chain; giving it makes it the good's current upgrade, taking it falls back to the previous one.
	public class UpgradeVG : LifetimeVG
	{
		public readonly string GoodItemId;
		public readonly string NextItemId;
		public readonly string PrevItemId;

		public UpgradeVG(string goodItemId, string nextItemId, string prevItemId, string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, new[] { purchaseType })
		{
			GoodItemId = goodItemId;
			NextItemId = nextItemId;
			PrevItemId = prevItemId;
		}

		public override int Give(int amount)
		{
			int balance = base.Give(amount);
			var good = (VirtualGood)StoreInfo.GetItemByItemId(GoodItemId);
			if (amount > 0)
				StoreInventory.AssignUpgrade(good, this);
			else if (amount < 0 && StoreInventory.CurrentUpgrade(GoodItemId) == this)
				StoreInventory.AssignUpgrade(good, PrevItemId == null ? null : (UpgradeVG)StoreInfo.GetItemByItemId(PrevItemId));
			return balance;
		}
	}

	// Has no balance of its own: giving a pack gives its amount of its currency.
	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		public readonly int CurrencyAmount;
		public readonly string CurrencyItemId;

		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType[] purchaseTypes)
			: base(name, description, itemId, purchaseTypes)
		{
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}

		public override int GetBalance()
		{
			return 0;
		}

		public override int Give(int amount)
		{
			return StoreInfo.GetItemByItemId(CurrencyItemId).Give(amount * CurrencyAmount);
		}

		protected override void BalanceChanged(int balance, int added)
		{
		}
	}

	public class VirtualCategory
	{
		public readonly string Name;
		public readonly List<string> GoodItemIds;

		public VirtualCategory(string name, List<string> goodItemIds)
		{
			Name = name;
			GoodItemIds = goodItemIds;
		}
	}
}
