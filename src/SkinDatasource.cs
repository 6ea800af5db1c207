/*
 * Customization datasource serving the skin patterns of the configured skin packs.
 */
using UnityEngine;

namespace MELDENEX
{
	public class SkinDatasource : CustomizationDatasource<SkinPacks, SkinPack, SkinPattern>
	{
	}
}
