using UnityEngine;
using UnityEngine.UI;

using Soomla.Store;

namespace MELDENEX {

/// <summary>
/// Shows one price, with a line for credits, gold or real money, and greys out prices the player
/// cannot pay.
/// </summary>
public class PriceItem : MELDENEX.UI.CollectionItem {

	public GameObject m_creditsLine;
	public Text m_credits;
	public GameObject m_goldLine;
	public Text m_gold;
	public GameObject m_moneyLine;
	public Text m_money;
	public Sprite m_normalSprite;
	public Sprite m_selectedSprite;

	Image m_image;

	object m_previousItem;

	void Awake() {
		m_image = GetComponent<Image>();
	}

	void Update() {
		m_image.sprite = selected ? m_selectedSprite : m_normalSprite;

		var price = (Price)item;

		switch (price.m_type) {
		case Price.Type.Credits:
			interactable = StoreInventory.GetItemBalance("credits") >= price.m_credits;
			break;
		case Price.Type.Gold:
			interactable = StoreInventory.GetItemBalance("gold") >= price.m_gold;
			break;
		// Both balances must cover their parts, e.g. 500 credits and 3 gold need at least that
		// much of each.
		case Price.Type.CreditsAndGold:
			interactable = StoreInventory.GetItemBalance("credits") >= price.m_credits && StoreInventory.GetItemBalance("gold") >= price.m_gold;
			break;
		case Price.Type.RealMoney:
			interactable = true; // Let's always assume we can afford real money...
			break;
		}

		// Labels are only worked out again when the bound item changes; the sprite and the
		// interactable state follow the selection and the balances every frame.
		if (item.Equals(m_previousItem)) {
			return;
		}
	
		m_creditsLine.SetActive(price.m_type == Price.Type.Credits || price.m_type == Price.Type.CreditsAndGold);
		m_credits.text = price.m_credits.ToString();

		m_goldLine.SetActive(price.m_type == Price.Type.Gold || price.m_type == Price.Type.CreditsAndGold);
		m_gold.text = price.m_gold.ToString();

		m_moneyLine.SetActive(price.m_type == Price.Type.RealMoney);
		m_money.text = price.marketPrice;

		m_previousItem = item;
	}

}

}
