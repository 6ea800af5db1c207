/*
 * Binds SkinFont items to the generic customization pack and pack-list types.
 */
using UnityEngine;

namespace MELDENEX
{
	[System.Serializable]
	public class FontPack : CustomizationPack<SkinFont> {}
	
	public class FontPacks : CustomizationPacks<FontPack, SkinFont> {}
}
