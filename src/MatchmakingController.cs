using strange.extensions.promise.api;
using strange.extensions.promise.impl;
using UnityEngine;
using UnityEngine.UI;
using MELDENEX.Multiplayer;
using MELDENEX.UI;

namespace MELDENEX
{
	public class MatchmakingOpponent : CollectionItem 
	{
		public Text m_name;
		public Text m_level;
		public Text m_car;
		public Color m_selfColor;
		public Color m_otherColor;
		
		private MatchmakingController m_controller;
		
		protected override void Start ()
		{
			base.Start();
			// Found once in Start, so the item must sit under a MatchmakingController.
			m_controller = GetComponentInParent<MatchmakingController>();
		}
		
		private void Update ()
		{
			PlayerListItem pli = (PlayerListItem)item;
			
			// A null user marks a bot, whose name and car come from the controller.
			if (pli.m_user == null) // AI
			{
				m_name.text = m_controller.GetAIName(pli.m_aiPlayer);
				m_level.text = "BOT";
				m_car.text = m_controller.GetAICarName(pli.m_aiPlayer);
			}
			else // real user
			{
				m_name.text = pli.m_user.playerName;
				m_level.text = pli.m_user.level.ToString();
				m_car.text = m_controller.GetCarName(pli.m_user.car);
			}
			
			// Self colour only when the entry is the same object as User.CurrentUser.
			m_name.color = pli.m_user == User.CurrentUser ? m_selfColor : m_otherColor;
			m_level.color = pli.m_user == User.CurrentUser ? m_selfColor : m_otherColor;
			m_car.color = pli.m_user == User.CurrentUser ? m_selfColor : m_otherColor;
		}
	}
	
	
	/// <summary>
	/// Previews a purchasable font in its own size and line spacing.
	/// </summary>
	public class PaintFontItem : CustomizationItem<SkinFont>
	{
		public Color m_normalColor = new Color(0.9f, 0.9f, 0.9f, 1f);
		public Color m_selectedColor = Color.white;
		
		private Text m_text;
		
		protected override void Awake ()
		{
			base.Awake();
			m_text = GetComponentInChildren<Text>();
		}
		
		protected override void Update ()
		{
			base.Update();
			
			CustomizationElementWrapper<SkinFont> wrapper = (CustomizationElementWrapper<SkinFont>)item;
			
			SkinFont font = wrapper.m_item;
			
			// Offsets by half the line spacing above 1, scaled by font size: yOffset 0.1, spacing
			// 1.4 and size 40 give (0.1 - 0.2) * 40 = -4.
			m_text.rectTransform.anchoredPosition = new Vector2(0, (font.m_yOffset - (font.m_lineSpacing-1f) * 0.5f ) * font.m_font.fontSize);
			m_text.font = font.m_font;
			m_text.fontSize = font.m_font.fontSize;
			m_text.lineSpacing = font.m_lineSpacing;
			m_text.color = selected ? m_selectedColor : m_normalColor;
		}
	
	}
		
}
