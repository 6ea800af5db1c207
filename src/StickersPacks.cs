/*
 * Binds Stickers items to the generic customization pack and pack-list types.
 */
using UnityEngine;

namespace MELDENEX
{
	[System.Serializable]
	public class StickersPack : CustomizationPack<Stickers> {}
	
	public class StickersPacks : CustomizationPacks<StickersPack, Stickers> {}
}
