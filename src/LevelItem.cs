/*
 * Menu cell for one LevelDefinition. It shows the level sprite, switching to the selected sprite
 * when chosen. It locks the cell if the player's level is below the requirement or the level is
 * not owned. It listens for store purchases and level-ups to unlock itself in place, and opens the
 * buy popup on request.
 */
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;
using MELDENEX.UI;

namespace MELDENEX
{
	public class LevelItem : CollectionItem
	{
		public Sprite m_levelLockedSprite;
		public Sprite m_notOwnedSprite;
		public Color m_levelLockedColor;
		public Color m_notOwnedColor;
		public GameObject m_lock;
		public Image m_lockImage;
		public Text m_text;
		
		private Image m_image;
		
		protected override void Awake ()
		{
			base.Awake();
			
			m_image = GetComponent<Image>();
			
			// Both events are static and are unsubscribed in OnDestroy.
			StoreEvents.OnItemPurchased += ItemPurchased;
			PlayerLeveling.OnReachedLevel += LevelReached;
		}
		protected override void Start ()
		{
			base.Start();
			
			LevelDefinition level = (LevelDefinition)item;
			m_image.sprite = level.m_menuSprite;
			
			bool levelLocked = PlayerLeveling.level < level.levelRequired;
			bool locked = levelLocked || VirtualEconomy.GetBalance(level) < 1;
			interactable = !locked;
			
			m_lock.SetActive(locked);
			// The level requirement takes precedence in the message: at player level 3 with 5
			// required, the cell reads "LEVEL 5 REQUIRED" whether owned or not.
			m_lockImage.sprite = levelLocked ? m_levelLockedSprite : m_notOwnedSprite;
			m_text.text = levelLocked ? "LEVEL " + level.levelRequired + " REQUIRED" : "TAP TO UNLOCK";
			m_text.color = levelLocked ? m_levelLockedColor : m_notOwnedColor;
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy();
			
			StoreEvents.OnItemPurchased -= ItemPurchased;
			PlayerLeveling.OnReachedLevel -= LevelReached;
		}
		
		private void Update ()
		{
			LevelDefinition level = (LevelDefinition)item;
			m_image.sprite = selected ? level.m_menuSpriteSelected : level.m_menuSprite;
		}
		
		public void StartPurchase ()
		{
			LevelDefinition level = (LevelDefinition)item;
			BuyPopup.ShowBuyPopup(level);
		}
		
		private void ItemPurchased (PurchasableVirtualItem pvi, string payload)
		{
			if (pvi.ItemId != ((IPurchasable)item).id)
				return;
				
			interactable = true;
			m_lock.SetActive(false);
			
			LevelDefinition level = (LevelDefinition)item;
			// Logs the unlock to analytics with the purchase payload as custom dimension 1.
			AsSingleton<GoogleAnalyticsV3>.instance.LogEvent(new EventHitBuilder()
																.SetEventCategory("Level")
																.SetEventAction("Unlock")
		                                                       	.SetEventLabel(level.displayName)
		                                                        .SetCustomDimension(1, payload));
		}
		
		private void LevelReached (int newLevel)
		{
			LevelDefinition level = (LevelDefinition)item;
			// Level-ups that are still below this level's requirement change nothing.
			if (newLevel < level.levelRequired)
				return;
			
			bool locked = VirtualEconomy.GetBalance(level) < 1;
			interactable = !locked;
			m_lock.SetActive(locked);
			m_lockImage.sprite = m_notOwnedSprite;
			// Past the level gate only ownership matters, so the text is hidden when owned and
			// otherwise prompts to unlock.
			m_text.gameObject.SetActive(locked);
			m_text.text = "TAP TO UNLOCK";
			m_text.color =  m_notOwnedColor;
		}
	}
}
