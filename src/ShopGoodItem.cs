/*
 * Shows a shop tile with a ShopGood's icon, name and color, and the price at its m_priceIndex,
 * showing only the currency lines that match that price's type. Clicking it opens the BuyPopup for
 * that good.
 */
using UnityEngine;
using UnityEngine.UI;

using Soomla.Store;

namespace MELDENEX {

public class ShopGoodItem : MELDENEX.UI.CollectionItem {

	public Image m_icon;
	public Text m_name;
	public GameObject m_credits;
	public Text m_creditsPrice;
	public GameObject m_gold;
	public Text m_goldPrice;
	public GameObject m_money;
	public Text m_moneyPrice;

	void Update() {
		var good = (ShopGood)item;

		m_icon.sprite = good.m_icon;
		m_name.text = good.m_purchasable.displayName.ToUpper();
		m_name.color = good.m_color;

		var price = good.m_purchasable.prices[good.m_priceIndex];

		m_credits.SetActive(price.m_type == Price.Type.Credits || price.m_type == Price.Type.CreditsAndGold);
		m_creditsPrice.text = price.m_credits.ToString();

		m_gold.SetActive(price.m_type == Price.Type.Gold || price.m_type == Price.Type.CreditsAndGold);
		m_goldPrice.text = price.m_gold.ToString();

		m_money.SetActive(price.m_type == Price.Type.RealMoney);
		m_moneyPrice.text = price.marketPrice;
	}

	protected override void OnClick() {
		base.OnClick();

		var good = (ShopGood)item;
		// Passing the price index makes BuyPopup select that price when it is affordable.
		BuyPopup.ShowBuyPopup(good.m_purchasable, good.m_priceIndex);
	}

}

}
