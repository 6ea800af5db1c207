/*
 * Gives each child MeshRenderer the level's cubemap as its _Cube texture through a property block,
 * and does nothing without a LevelCubemap.
 */
using UnityEngine;

namespace MELDENEX
{
	public class CubemapSetter : MonoBehaviour
	{
		void Start()
		{
			var cube = FindObjectOfType<LevelCubemap>();

			if (cube == null)
				return;

			var properties = new MaterialPropertyBlock();

			foreach (var renderer in GetComponentsInChildren<MeshRenderer>())
			{
				renderer.GetPropertyBlock(properties);
				properties.SetTexture("_Cube", cube.wrapped);
				renderer.SetPropertyBlock(properties);
			}
		}
	}
}
