/*
 * The non-generic base lets any purchasable list be held as one ScriptableObject type and
 * enumerated; the generic version enumerates m_items unless a subclass overrides it.
 */
using System.Collections;
using UnityEngine;

namespace MELDENEX
{
	public abstract class PurchasableList : ScriptableObject, IEnumerable
	{
		public abstract IEnumerator GetEnumerator ();
	}

	public class PurchasableList<T> : PurchasableList where T : IPurchasable
	{
		public T[] m_items;

		public override IEnumerator GetEnumerator ()
		{
			return m_items.GetEnumerator ();
		}
	}
}
