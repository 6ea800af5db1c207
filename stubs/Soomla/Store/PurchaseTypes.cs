// Stand-in for Soomla Store's purchase types: payment with virtual items, and a market (billing) stand-in that answers unpaid.
using System.Globalization;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace Soomla.Store
{
	public abstract class PurchaseType
	{
		public PurchasableVirtualItem AssociatedItem;

		public abstract void Buy(string payload);
		public abstract bool CanAfford();
		public abstract string GetPrice();

		public virtual JSONObject toJSONObject()
		{
			return new JSONObject(JSONObject.Type.OBJECT);
		}
	}

	public class PurchaseWithVirtualItem : PurchaseType
	{
		public readonly string TargetItemId;
		public readonly int Amount;

		public PurchaseWithVirtualItem(string targetItemId, int amount)
		{
			TargetItemId = targetItemId;
			Amount = amount;
		}

		// Soomla's order: started, balance checked, price taken, item given, purchased on a later frame.
		public override void Buy(string payload)
		{
			var item = AssociatedItem;
			var currency = StoreInfo.GetItemByItemId(TargetItemId);
			if (StoreEvents.OnItemPurchaseStarted != null)
				StoreEvents.OnItemPurchaseStarted(item);
			if (currency.GetBalance() < Amount)
				throw new InsufficientFundsException(TargetItemId);
			currency.Take(Amount);
			item.Give(1);
			StoreEvents.Instance.RunLater(() => StoreEvents.ItemPurchased(item, payload));
		}

		public override bool CanAfford()
		{
			return StoreInfo.GetItemByItemId(TargetItemId).GetBalance() >= Amount;
		}

		public override string GetPrice()
		{
			return TargetItemId + ": " + Amount;
		}
	}

	// Billing stand-in: there is no payment service, so every market purchase ends cancelled and gives nothing.
	public class PurchaseWithMarket : PurchaseType
	{
		// For tests only: when a test sets it, market purchases are paid. Game code never sets it. Cleared on EngineHost.Reset.
		internal static bool TestPaying;

		public MarketItem MarketItem;

		static PurchaseWithMarket()
		{
			UnityEngine.EngineHost.Resetting += () => TestPaying = false;
		}

		public PurchaseWithMarket(string productId, double price)
		{
			MarketItem = new MarketItem(productId, price);
		}

		public override void Buy(string payload)
		{
			var item = AssociatedItem;
			if (!TestPaying)
			{
				StoreEvents.Instance.RunLater(() =>
				{
					if (StoreEvents.OnMarketPurchaseCancelled != null)
						StoreEvents.OnMarketPurchaseCancelled(item);
				});
				return;
			}
			item.Give(1);
			StoreEvents.Instance.RunLater(() => StoreEvents.ItemPurchased(item, payload));
		}

		public override bool CanAfford()
		{
			return true;
		}

		public override string GetPrice()
		{
			return MarketItem.Price.ToString(CultureInfo.InvariantCulture);
		}
	}

	public class MarketItem
	{
		public readonly string ProductId;
		public readonly double Price;
		// Only a market refresh fills it; there is none here, so callers keep their default price.
		public string MarketPriceAndCurrency;

		public MarketItem(string productId, double price)
		{
			ProductId = productId;
			Price = price;
		}
	}
}
