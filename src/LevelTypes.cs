/*
 * Describes a purchasable, level-gated arena level, and a database of them that also serves as a
 * UI datasource.
 */
using System;
using UnityEngine;
using MELDENEX;

namespace MELDENEX
{
	[Serializable]
	public class LevelDefinition : ILevelLocked, IPurchasable
	{
		public const string CATEGORY = "level";
		
		public string m_name;
		public string m_sceneName;
		public Sprite m_menuSprite;
		public Sprite m_menuSpriteSelected;
		public int m_levelRequired;
		public Price[] m_prices;
		
		public string displayName {
			get 
			{
				return m_name;
			}
		}
		public string id {
			get 
			{
				// The store id is built from the scene name, e.g. scene "Desert" gives
				// "level.desert".
				return "level." + m_sceneName.ToLower();
			}
		}
		public string category {
			get 
			{
				return CATEGORY;
			}
		}
		public Price[] prices {
			get 
			{
				return m_prices;
			}
		}
		/// <summary>
		/// Level purchases are permanent and offer no upgrades.
		/// </summary>
		public bool lifetime {
			get 
			{
				return true;
			}
		}
		public Price[] upgrades {
			get 
			{
				return null;
			}
		}

		#region ILevelLocked implementation

		public int levelRequired 
		{
			get 
			{
				return m_levelRequired;
			}
		}

		#endregion
	}
	public class LevelDatabase : PurchasableList<LevelDefinition>, MELDENEX.UI.IDatasource
	{
		public int Count 
		{
			get 
			{
				// Count is taken from m_items, the array held by the base list.
				return m_items.Length;
			}
		}
	}
}
