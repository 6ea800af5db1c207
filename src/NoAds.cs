/*
 * Fixed real-money purchasable whose static ItemId matches its id; all instances share one Price
 * built with the RealMoney constructor.
 */
namespace MELDENEX
{
	public class NoAds : IPurchasable
	{
		static readonly Price s_price = new Price ("com.caltavik.extremegear.noads");
		public static string ItemId
		{
			get { return "no_ads"; }
		}

		public string displayName
		{
			get { return "No Ads + 5000 credits"; }
		}

		public string id
		{
			get { return "no_ads"; }
		}

		public string category
		{
			get { return null; }
		}

		public Price[] prices
		{
			// A new array on each call, but it always wraps the same shared Price.
			get { return new[] {s_price}; }
		}

		public bool lifetime
		{
			get { return true; }
		}

		public Price[] upgrades
		{
			get { return null; }
		}
	}
}
