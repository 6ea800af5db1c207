/*
 * Describes the store catalog to Soomla as IStoreAssets: three fixed currencies, the no-ads good,
 * goods and upgrade chains from m_goods, and currency packs from m_currencyPacks. Each shop price
 * becomes a Soomla purchase type, and categories group good ids by category name. While enabled,
 * it listens for market refreshes and copies market price strings back into the matching Price
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Soomla.Store;

namespace MELDENEX
{
	public class VirtualEconomy : ScriptableObject, IStoreAssets
	{
		public const string CURRENCY_CREDITS = "credits";
		public const string CURRENCY_GOLD = "gold";
		public const string CURRENCY_GAS = "gas";
		public const string NO_ADS = "no_ads";
				
		public int m_version;
		public CurrencyPacks[] m_currencyPacks;
		public PurchasableList[] m_goods;

		/// <summary>
		/// The item ids are the CURRENCY_ constants that prices and packs refer to.
		/// </summary>
		private static VirtualCurrency[] s_currencies = new[] {
			new VirtualCurrency( "Credits", "Basic money", CURRENCY_CREDITS ),
			new VirtualCurrency( "Gold", "Gold money", CURRENCY_GOLD ),
			new VirtualCurrency( "Gas", "Gas powering your car, allowing you to compete", CURRENCY_GAS ),
		};

		/// <summary>
		/// Shared by all instances; GetGoods always lists it first, and MarketRefreshed reads its
		/// first price.
		/// </summary>
		public static readonly NoAds s_noAds = new NoAds();

		/// <summary>
		/// Subscribed here and removed in OnDisable, so a disabled asset gets no refresh callbacks.
		/// </summary>
		private void OnEnable()
		{
			StoreEvents.OnMarketItemsRefreshFinished += MarketRefreshed;
		}

		private void OnDisable()
		{
			StoreEvents.OnMarketItemsRefreshFinished -= MarketRefreshed;
		}

		private static bool QualifyAsVirtualGood( IPurchasable purchasable )
		{
			// Items without upgrades and without any price, excluded from VG generation
			return ( purchasable.prices != null && purchasable.prices.Length > 0 ) || ( purchasable.upgrades != null && purchasable.upgrades.Length > 0 );
		}

		/// <summary>
		/// Lifetime goods become LifetimeVG and the others SingleUseVG; the description is always
		/// empty.
		/// </summary>
		private static VirtualGood AsVirtualGood( IPurchasable purchasable, bool lifetime )
		{
			PurchaseType[] purchaseTypes = BuildPurchaseTypes( purchasable );
			VirtualGood virtualGood;
			if( lifetime )
			{
				virtualGood = new LifetimeVG( purchasable.displayName, string.Empty, purchasable.id, purchaseTypes );
			}
			else
			{
				virtualGood = new SingleUseVG( purchasable.displayName, string.Empty, purchasable.id, purchaseTypes );
			}

			return virtualGood;
		}

		/// <summary>
		/// The pack's display name serves as both name and description; a currency other than
		/// Credits or Gold leaves the currency id empty.
		/// </summary>
		private static VirtualCurrencyPack AsVirtualCurrencyPack( CurrencyPack pack )
		{
			PurchaseType[] purchaseTypes = BuildPurchaseTypes( pack );

			string currencyItemId = string.Empty;
			switch( pack.m_currency )
			{
			case CurrencyPack.Currency.Credits: currencyItemId = CURRENCY_CREDITS; break;
			case CurrencyPack.Currency.Gold: currencyItemId = CURRENCY_GOLD; break;
			}

			return new VirtualCurrencyPack( pack.displayName, pack.displayName, pack.id, pack.m_amount, currencyItemId, purchaseTypes );
		}

		/// <summary>
		/// Entry i of the result comes from price i, so price indices and purchase types line up.
		/// </summary>
		private static PurchaseType[] BuildPurchaseTypes( IPurchasable purchasable )
		{
			if( purchasable.prices == null || purchasable.prices.Length == 0 )
			{
				return new PurchaseType[0];
			}

			PurchaseType[] purchaseTypes = new PurchaseType[purchasable.prices.Length];
			for( int i=0; i<purchasable.prices.Length; i++ )
			{
				Price price = purchasable.prices[i];
				purchaseTypes[i] = PriceToPurchasType( price );
			}

			return purchaseTypes;
		}

		/// <summary>
		/// Returns null for any price type not listed below.
		/// </summary>
		private static PurchaseType PriceToPurchasType( Price price )
		{
			PurchaseType purchasType = null;
			switch( price.m_type )
			{
			case Price.Type.Credits:
				purchasType = new PurchaseWithVirtualItem( CURRENCY_CREDITS, price.m_credits );
				break;
			case Price.Type.Gold:
				purchasType = new PurchaseWithVirtualItem( CURRENCY_GOLD, price.m_gold );
				break;
			case Price.Type.CreditsAndGold:
				// Example: m_credits 20 and m_gold 4 give a purchase that needs 20 credits and 4
				// gold together.
				purchasType = new PurchaseWithMultipleVirtualItem( new[]{ CURRENCY_CREDITS, CURRENCY_GOLD }, new[]{ price.m_credits, price.m_gold } );
				break;
			case Price.Type.RealMoney:
				purchasType = new PurchaseWithMarket( price.productId, price.m_defaultMarketPrice );
				break;
			}

			return purchasType;
		}

		/// <summary>
		/// Adds the id of each qualifying purchasable to the category with its name, creating that
		/// category the first time the name appears; a later call with the same dictionary adds to
		/// the same categories.
		/// </summary>
		private static void FillCategoriesDict( Dictionary<string, VirtualCategory> dict, PurchasableList[] lists )
		{
			foreach( var list in lists )
			{
				foreach( IPurchasable p in list )
				{
					if( !QualifyAsVirtualGood( p ) )
					{
						continue;
					}

					if( !dict.ContainsKey( p.category ) )
					{
						dict.Add( p.category, new VirtualCategory( p.category, new List<string>() ) );
					}
					dict[p.category].GoodItemIds.Add( p.id );
				}
			}
		}

		/// <summary>
		/// Items that do not qualify are never registered as goods, so they report a balance of 1,
		/// and ShopDatasource then leaves out any lifetime one among them.
		/// </summary>
		public static int GetBalance( IPurchasable purchasable )
		{
			if( !QualifyAsVirtualGood( purchasable ) )
			{
				return 1;
			}

			return StoreInventory.GetItemBalance( purchasable.id );
		}

		/// <summary>
		/// For each refreshed market item, copies its market price string into every real-money
		/// price with the same product id among the packs and goods; a match on the no-ads price
		/// skips straight to the next item.
		/// </summary>
		private void MarketRefreshed( List<MarketItem> items )
		{
			foreach( var item in items )
			{
				// Only the first no-ads price is compared.
				if( item.ProductId == s_noAds.prices[0].productId )
				{
					s_noAds.prices[0].m_marketPriceAndCurrency = item.MarketPriceAndCurrency;
					continue;
				}

				// Check with currency packs
				foreach( var cp in m_currencyPacks )
				{
					foreach( CurrencyPack c in cp )
					{
						var price = System.Array.Find( c.m_prices, p => p.m_type == Price.Type.RealMoney && p.productId == item.ProductId );
						if( price != null )
						{
							price.m_marketPriceAndCurrency = item.MarketPriceAndCurrency;
						}
					}
				}

				// And other goods
				foreach( var purchasableList in m_goods )
				{
					foreach( IPurchasable p in purchasableList )
					{
						// When a good has prices, its upgrade prices are not searched; upgrades
						// are searched only when prices is null.
						var price = System.Array.Find( p.prices ?? p.upgrades, pr => pr.m_type == Price.Type.RealMoney && pr.productId == item.ProductId );
						if( price != null )
						{
							price.m_marketPriceAndCurrency = item.MarketPriceAndCurrency;
						}
					}
				}
			}
		}

		#region IStoreAssets

		/// <summary>
		/// see parent.
		/// </summary>
		public int GetVersion()
		{
			return m_version;
		}

		/// <summary>
		/// see parent.
		/// </summary>
		public VirtualCurrency[] GetCurrencies()
		{
			return s_currencies;
		}

		/// <summary>
		/// see parent.
		/// </summary>
		public VirtualGood[] GetGoods()
		{
			// No-ads comes first; then, for each purchasable, its own good if it qualifies,
			// followed by its upgrades in order.
			var goods = new List<VirtualGood>();

			goods.Add( AsVirtualGood( s_noAds, s_noAds.lifetime ) );
			foreach( var purchasableList in m_goods )
			{
				foreach( IPurchasable purchasable in purchasableList )
				{
					if( QualifyAsVirtualGood( purchasable ) )
					{
						goods.Add( AsVirtualGood( purchasable, purchasable.lifetime ) );
					}

					if( purchasable.upgrades != null && purchasable.upgrades.Length > 0 )
					{
						for( int i=0; i<purchasable.upgrades.Length; ++i )
						{
							// Upgrade i+1 of item x gets the id x.upgrade(i+1) and is linked to
							// its neighbours; with three upgrades, x.upgrade1 has no previous and
							// next x.upgrade2, x.upgrade2 links x.upgrade1 and x.upgrade3, and
							// x.upgrade3 has no next.
							var upgrade = new UpgradeVG( purchasable.id,
														i >= purchasable.upgrades.Length - 1 ? null : ( purchasable.id + ".upgrade" ) + ( i+2 ),
														i <= 0 ? null : purchasable.id + ".upgrade" + ( i ),
														purchasable.displayName + " upgrade " + ( i+1 ),
														string.Empty,
														purchasable.id + ".upgrade" + ( i+1 ),
														PriceToPurchasType( purchasable.upgrades[i] ) );
							goods.Add( upgrade );
						}
					}
				}
			}

			return goods.ToArray();
		}

		/// <summary>
		/// see parent.
		/// </summary>
		public VirtualCurrencyPack[] GetCurrencyPacks()
		{
			// Flattens every pack list into one array, in list order.
			List<VirtualCurrencyPack> packs = new List<VirtualCurrencyPack>();
			foreach( var purchasableList in m_currencyPacks )
			{
				foreach( CurrencyPack purchasable in purchasableList )
				{
					packs.Add( AsVirtualCurrencyPack( purchasable ) );
				}
			}
			return packs.ToArray();
		}

		/// <summary>
		/// see parent.
		/// </summary>
		public VirtualCategory[] GetCategories()
		{
			// Goods and currency packs that share a category name end up in one category.
			var dict = new Dictionary<string, VirtualCategory>();
			FillCategoriesDict( dict, m_goods );
			FillCategoriesDict( dict, m_currencyPacks );

			var categories = new VirtualCategory[dict.Count];
			dict.Values.CopyTo( categories, 0 );

			return categories;
		}

		#endregion
	}
}
