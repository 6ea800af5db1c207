/*
 * Exposes the items of every pack in a pack collection, each paired with its pack's purchasable,
 * and picks random or matching items from them. GetRandomItem and Find both walk the same
 * enumerator.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MELDENEX
{
	public class CustomizationElementWrapper<T>
	{
		public readonly T m_item;
		public readonly IPurchasable m_purchasable;
		public CustomizationElementWrapper(T item, IPurchasable purchasable)
		{
			m_item = item; m_purchasable = purchasable;
		}
	}

	public class CustomizationDatasource<TPacks, TPack, T> : ScriptableObject, MELDENEX.UI.IDatasource
		where TPacks : CustomizationPacks<TPack, T> 
		where TPack : CustomizationPack<T>
	{
		public TPacks m_source;

		public IEnumerator GetEnumerator()
		{
			var packs = m_source.m_packs;
			var purchs= m_source.GetPacksAsPurchasables();
			for(int i = 0; i < packs.Length; i++)
			{
				foreach (var e in packs[i].m_items)
					yield return new CustomizationElementWrapper<T>(e, purchs[i]);
			}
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

		public T GetRandomItem()
		{
			int r = UnityEngine.Random.Range(0, Count);
			var e = GetEnumerator();
			// The loop advances r + 1 times, so r = 2 ends on the third item.
			for(; e.MoveNext() && r > 0; --r);
			return ((CustomizationElementWrapper<T>)e.Current).m_item;
		}

		public T GetRandomUnlockedItem()
		{
			var packs = m_source.m_packs;
			var purchs= m_source.GetPacksAsPurchasables();
			
			var list = new System.Collections.Generic.List<T>();

			// Only packs with a positive balance contribute; when there are none, default(T) is
			// returned.
			for(int i = 0; i < packs.Length; i++)
				if(VirtualEconomy.GetBalance(purchs[i]) > 0)
					list.AddRange(packs[i].m_items);

			if(list.Count == 0)
				return default(T);

			return list[UnityEngine.Random.Range(0, list.Count)];
		}

		/// <summary>
		/// Returns the first matching item in pack order, or default(T) if no item matches.
		/// </summary>
		public T Find(Func<T, bool> predicate)
		{
			var e = GetEnumerator();
			while(e.MoveNext())
			{
				T cur = ((CustomizationElementWrapper<T>)e.Current).m_item;
				if(predicate(cur))
					return cur;
			}
			return default(T);
		}
	}
}
