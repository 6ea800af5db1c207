using UnityEngine;

namespace MELDENEX
{
	public static class GameObjectExtensions
	{
		public static void SetHierarchyLayer(this GameObject gameObject, int layer)
		{
			gameObject.layer = layer;
			foreach (Transform child in gameObject.transform)
				child.gameObject.SetHierarchyLayer(layer);
		}

		/// <summary>
		/// Bounds of every mesh in the hierarchy, in the object's local space; empty at the origin
		/// when there is no mesh.
		/// </summary>
		public static Bounds GetMeshBounds(this GameObject gameObject, bool includeInactive)
		{
			var root = gameObject.transform;
			var bounds = new Bounds();
			bool first = true;
			foreach (var filter in gameObject.GetComponentsInChildren<MeshFilter>(includeInactive))
			{
				if (filter.sharedMesh == null)
					continue;
				var meshBounds = filter.sharedMesh.bounds;
				for (int i = 0; i < 8; i++)
				{
					var corner = meshBounds.center + Vector3.Scale(meshBounds.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
					var local = root.InverseTransformPoint(filter.transform.TransformPoint(corner));
					if (first)
						bounds = new Bounds(local, Vector3.zero);
					else
						bounds.Encapsulate(local);
					first = false;
				}
			}
			return bounds;
		}
	}
}
