/*
 * Serializable settings pairing a purchasable with a duration; the subclass adds a rate.
 */
using System;
using UnityEngine;

namespace MELDENEX
{
	[Serializable]
	public class IAPBonus 
	{
		public GenericPurchasable m_purchasble;
		public int m_duration;
	}
	[Serializable]
	public class IAPRateBonus : IAPBonus 
	{
		public int m_rate;
	}
}
