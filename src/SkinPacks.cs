/*
 * Binds SkinPattern items to the generic customization pack and pack-list types.
 */
using UnityEngine;

namespace MELDENEX
{
	[System.Serializable]
	public class SkinPack : CustomizationPack<SkinPattern> {}
	
	public class SkinPacks : CustomizationPacks<SkinPack, SkinPattern> {}
}
