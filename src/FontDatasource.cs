/*
 * Customization datasource serving the fonts of the configured font packs.
 */
using UnityEngine;

namespace MELDENEX
{
	public class FontDatasource : CustomizationDatasource<FontPacks, FontPack, MELDENEX.SkinFont>
	{
	}
}
