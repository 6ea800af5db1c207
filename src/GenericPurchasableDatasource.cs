/*
 * Shop datasource for generic purchasables that takes each item's icon and color from the item
 * itself.
 */
using UnityEngine;

namespace MELDENEX
{
	public class GenericPurchasableDatasource : ShopDatasource<GenericPurchasableList, GenericPurchasable>
	{
		protected override Sprite GetIconFor(GenericPurchasable good)
		{
			return good.m_icon;
		}

		protected override Color GetColorFor(GenericPurchasable good)
		{
			return good.m_color;
		}
	}
}
