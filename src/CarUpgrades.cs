/*
 * Asset holding an upgrade's name and id; its own IPurchasable members return null or false, while
 * CarUpgradesDatabase combines m_name and m_id with each car into CarUpgradesSpecific.
 */
using UnityEngine;

namespace MELDENEX
{
	public class CarUpgrades : ScriptableObject, IPurchasable
	{
		public string m_name;
		public string m_id;

		public string displayName
		{
			get
			{
			return null;
			}
		}

		public string id
		{
			get
			{
			return null;
			}
		}

		public string category
		{
			get
			{
			return null;
			}
		}

		public Price[] prices
		{
			get
			{
			return null;
			}
		}

		public bool lifetime
		{
			get
			{
			return false;
			}
		}

		public Price[] upgrades
		{
			get
			{
			return null;
			}
		}

	}
}
