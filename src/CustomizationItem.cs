/*
 * Drives purchasable customization cells. CustomizationItem<T> unwraps a
 * CustomizationElementWrapper<T> and locks the cell while the owned balance of its purchasable is
 * below one. It opens a buy popup on request and unlocks when the store reports that item bought.
 * ColorItem adds a colour swatch, staggers alternate rows and re-evaluates its lock overlays when
 * the colour datasource reports a re-sort.
 */
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;
using MELDENEX.UI;

namespace MELDENEX
{
	public class ColorItem : CustomizationItem<Color> 
	{
		public Vector2 m_offset = new Vector2 ();
		public int m_offsetIndex = 0;
		public GameObject m_selectedOverlay;
		public GameObject m_lockFirstOfRow;
		public GameObject m_lockLastOfRow;
		
		private Shadow m_outline;
		
		protected override void Awake ()
		{		
			base.Awake();
			
			m_outline = targetGraphic.GetComponent<Shadow>();
		}
		
		protected override void Start ()
		{
			base.Start();
			
			((ColorDatasource)collection.datasource).OnColorsSorted += ColorsSorted;
			
			// Cells form rows of m_offsetIndex, and odd rows are shifted by m_offset. For example,
			// with 5 per row, sibling 7 is in row 1 and moves.
			if ((transform.GetSiblingIndex() / m_offsetIndex) % 2 == 1)
			{
				Vector2 min = targetGraphic.rectTransform.offsetMin;
				Vector2 max = targetGraphic.rectTransform.offsetMax;
				
				min += m_offset;
				max += m_offset;
				
				targetGraphic.rectTransform.offsetMin = min;
				targetGraphic.rectTransform.offsetMax = max;
			}
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy();
			
			((ColorDatasource)collection.datasource).OnColorsSorted -= ColorsSorted;
		}
		
		protected override void Update ()
		{
			base.Update();
			
			CustomizationElementWrapper<Color> wrapper = (CustomizationElementWrapper<Color>)item;
			targetGraphic.color = wrapper.m_item;
			m_selectedOverlay.SetActive(selected);
			m_outline.effectColor = selected ? Color.black : Color.white;
		}
		
		protected override void SetLockActive (bool active)
		{
			// Lock overlays show only at row ends: with 5 per row, index 5 gets the first-of-row
			// lock and index 9 the last-of-row one.
			m_lockFirstOfRow.SetActive(active && transform.GetSiblingIndex() % m_offsetIndex == 0);
			m_lockLastOfRow.SetActive(active &&  transform.GetSiblingIndex() % m_offsetIndex == m_offsetIndex - 1);
		}
		
		/// <summary>
		/// A re-sort can move this cell to another sibling index, so the row-end overlays are
		/// recomputed from the current balance.
		/// </summary>
		private void ColorsSorted ()
		{
			CustomizationElementWrapper<Color> wrapper = (CustomizationElementWrapper<Color>)item;
			int balance = VirtualEconomy.GetBalance(wrapper.m_purchasable);
			
			SetLockActive(balance <= 0);
		}
	}
	public class CustomizationItem<T> : CollectionItem 
	{
		private Button m_lock;
		
		protected override void Awake ()
		{
			base.Awake();
			
			m_lock = GetComponentInChildren<Button>();
			// The purchase event is static, so the handler is removed again in OnDestroy.
			StoreEvents.OnItemPurchased += ItemPurchased;
		}
		
		protected override void Start ()
		{
			base.Start();
			
			CustomizationElementWrapper<T> wrapper = (CustomizationElementWrapper<T>)item;
			bool locked = VirtualEconomy.GetBalance(wrapper.m_purchasable) < 1;
			interactable = !locked;
			
			SetLockActive(locked);
		}
		
		protected override void OnDestroy ()
		{
			base.OnDestroy();
			StoreEvents.OnItemPurchased -= ItemPurchased;
		}
		
		protected virtual void Update ()
		{
			CustomizationElementWrapper<T> wrapper = (CustomizationElementWrapper<T>)item;
			// Re-read every frame, so a balance change from any source enables or disables the
			// cell.
			interactable = VirtualEconomy.GetBalance(wrapper.m_purchasable) > 0;
		}
		
		public void StartPurchase ()
		{
			CustomizationElementWrapper<T> wrapper = (CustomizationElementWrapper<T>)item;
			BuyPopup.ShowBuyPopup(wrapper.m_purchasable);
		}
		
		private void ItemPurchased (PurchasableVirtualItem pvi, string payload)
		{
			if (pvi.ItemId == ((CustomizationElementWrapper<T>)item).m_purchasable.id)
			{
				interactable = true;
				SetLockActive(false);
			}
		}
		
		protected virtual void SetLockActive (bool active)
		{
			m_lock.gameObject.SetActive(active);
		}
	}
}
