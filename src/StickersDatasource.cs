/*
 * Customization datasource serving the stickers of the configured sticker packs.
 */
using UnityEngine;

namespace MELDENEX
{
	public class StickersDatasource : CustomizationDatasource<StickersPacks, StickersPack, Stickers>
	{
	}
}
