/*
 * Exposes the car models of a CarDefinitionsDatabase as a purchasable list, enumerating
 * m_database.m_models instead of the inherited m_items.
 */
using System.Collections;

namespace MELDENEX
{
	public class CarDatabase : PurchasableList<CarDefinition>
	{
		public CarDefinitionsDatabase m_database;
		public override IEnumerator GetEnumerator()
		{
			return m_database.m_models.GetEnumerator();
		}
	}
}
