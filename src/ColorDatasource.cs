/*
 * Serves the colors of all configured packs as one sorted array of color and purchasable wrappers.
 * The array is built on first enumeration and rebuilt whenever one of these packs is bought.
 * OnEnable and OnDisable attach and detach the purchase handler, and listeners get OnColorsSorted
 * after each rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX
{
	public class ColorDatasource : ScriptableObject, MELDENEX.UI.IDatasource
	{
		public ColorPacks m_source;

		/// <summary>
		/// Starts with an empty handler so it can be raised without a null check.
		/// </summary>
		public event Action OnColorsSorted = () => {};

		void OnEnable()
		{
			Soomla.Store.StoreEvents.OnItemPurchased += ItemPurchased;
		}

		void OnDisable()
		{
			Soomla.Store.StoreEvents.OnItemPurchased -= ItemPurchased;
		}

		/// <summary>
		/// Index i of the packs array lines up with index i of the purchasables array, so every
		/// color is tagged with the purchasable of its own pack.
		/// </summary>
		private void SortColors()
		{
			var packs  = m_source.m_packs;
			var purchs = m_source.GetPacksAsPurchasables();
			var elems  = new List<Element>(Count);

			for(int i=0; i < packs.Length; i++)
				elems.AddRange(Array.ConvertAll(packs[i].m_items, c => new Element(c.m_color, c.m_order, purchs[i])));

			elems.Sort(new ElementComparer());
			m_sorted = elems.ConvertAll(e => new CustomizationElementWrapper<Color>(e.m_color, e.m_purchasable)).ToArray();

			OnColorsSorted();
		}

		private CustomizationElementWrapper<Color>[] m_sorted;

		/// <summary>
		/// Sorting waits until the first enumeration; later calls reuse m_sorted until a purchase
		/// rebuilds it.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			if(m_sorted == null)
				SortColors();
			return m_sorted.GetEnumerator();
		}

		public int Count
		{
			get
			{
				int cnt = 0;
				foreach(var p in m_source.m_packs)
					cnt += p.m_items.Length;
				return cnt;
			}
		}

		public Color GetRandomUnlockedItem()
		{
			var packs  = m_source.m_packs;
			var purchs = m_source.GetPacksAsPurchasables();
			var colors = new List<Color>();

			for(int i=0; i < packs.Length; i++)
				if(VirtualEconomy.GetBalance(purchs[i]) > 0)
					colors.AddRange(Array.ConvertAll(packs[i].m_items, c => c.m_color));
			
			return colors[UnityEngine.Random.Range(0, colors.Count)];
		}

		private class Element
		{
			public readonly Color m_color;
			public readonly int   m_order;
			public readonly IPurchasable m_purchasable;
			public Element(Color c, int order, IPurchasable p)
			{
				m_color = c; m_order = order; m_purchasable = p;
			}
		}

		private class ElementComparer : IComparer<Element>
		{
			/// <summary>
			/// Colors from packs with a positive balance come before those with zero balance. Owned
			/// colors are ordered by m_order, and unowned ones by pack id, so colors of one locked
			/// pack stay together; owned orders 3 and 1 sort as 1, 3.
			/// </summary>
			public int Compare(Element x, Element y)
			{
				if(VirtualEconomy.GetBalance(x.m_purchasable) > 0 && 
				   VirtualEconomy.GetBalance(y.m_purchasable) > 0)
					return Comparer<int>.Default.Compare(x.m_order, y.m_order);
				else if (VirtualEconomy.GetBalance(x.m_purchasable) == 0 && 
				         VirtualEconomy.GetBalance(y.m_purchasable) == 0)
					return Comparer<string>.Default.Compare(x.m_purchasable.id, y.m_purchasable.id);
				else if (VirtualEconomy.GetBalance(x.m_purchasable) > 0)
					return -1;
				else if (VirtualEconomy.GetBalance(y.m_purchasable) > 0)
					return 1;
				else
					return 0;
			}
		}

		private void ItemPurchased(Soomla.Store.PurchasableVirtualItem pvi, string payload)
		{
			// Only purchases of one of this source's own packs trigger a re-sort.
			if(Array.Exists(m_source.GetPacksAsPurchasables(), p => p.id == pvi.ItemId))
				SortColors();
		}
	}
}
