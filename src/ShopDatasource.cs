/*
 * Turns a list of purchasables into shop entries, one ShopGood per price, with the icon and color
 * supplied by the subclass. The enumerator and Count both skip lifetime items whose balance is
 * positive, so an item with three prices adds either three entries or none.
 */
using System.Collections;
using UnityEngine;
using MELDENEX.UI;

namespace MELDENEX
{
	public abstract class ShopDatasource<TList, T> : ScriptableObject, IEnumerable, IDatasource where TList : PurchasableList<T> where T : IPurchasable
	{
		public TList m_source;
		
		protected abstract Sprite GetIconFor( T good );
		protected abstract Color GetColorFor( T good );
		
		public IEnumerator GetEnumerator()
		{
			foreach( T p in m_source )
			{
				if( p.lifetime && VirtualEconomy.GetBalance( p ) > 0 )
				{
					continue;
				}

				int numPrices = p.prices == null ? 0 : p.prices.Length;
				for( int k=0; k<numPrices; k++ )
				{
					yield return new ShopGood( p, k, GetIconFor( p ), GetColorFor( p ) );
				}
			}
		}

		public int Count
		{
			get 
			{
				int count = 0;
				foreach( T p in m_source )
				{
					if( p.lifetime && VirtualEconomy.GetBalance( p ) > 0  )
					{
						continue;
					}

					count += p.prices == null ? 0 : p.prices.Length; 
				}

				return count;
			} 
		}
	}
}
