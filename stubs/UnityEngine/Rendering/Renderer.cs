// Stand-in for the Unity engine (UnityEngine.Renderer family, MeshFilter, Mesh, MaterialPropertyBlock): data holders, bounds computed from the mesh.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		MaterialPropertyBlock m_block;

		public bool enabled { get; set; } = true;
		public bool useLightProbes { get; set; }
		public Transform lightProbeAnchor { get; set; }
		// Arrays are copied in and out, as in Unity, so clones made by field copy never share edits.
		public Material[] sharedMaterials
		{
			get { return m_materials == null ? new Material[0] : (Material[])m_materials.Clone(); }
			set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_block = properties == null ? null : new MaterialPropertyBlock { m_values = properties.m_values };
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.m_values = m_block == null ? null : m_block.m_values;
		}

		// World-space box of the mesh (MeshRenderer) or an empty box at the object's position.
		public Bounds bounds
		{
			get
			{
				var filter = this is MeshRenderer ? GetComponent<MeshFilter>() : null;
				var mesh = filter != null ? filter.sharedMesh : null;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Vector3 c = mesh.bounds.center, e = mesh.bounds.extents, min = Vector3.zero, max = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					var p = transform.TransformPoint(new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z)));
					min = i == 0 ? p : new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = i == 0 ? p : new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class ParticleSystemRenderer : Renderer { }

	public partial class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];

		public void SetVertexCount(int count)
		{
			var p = new Vector3[count];
			System.Array.Copy(m_positions, p, Mathf.Min(count, m_positions.Length));
			m_positions = p;
		}

		public void SetPosition(int index, Vector3 position)
		{
			var p = (Vector3[])m_positions.Clone();
			p[index] = position;
			m_positions = p;
		}
	}

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public partial class Mesh : Object
	{
		public Bounds bounds { get; set; }
	}

	public sealed partial class MaterialPropertyBlock
	{
		// Replaced, never edited in place, so blocks and renderers can share it safely.
		internal Dictionary<string, object> m_values;

		public void SetFloat(string name, float value) { m_values = Props.With(m_values, name, value); }
		public void SetTexture(string name, Texture value) { m_values = Props.With(m_values, name, value); }
	}

	// Copy-on-write property tables, so objects cloned by field copy do not share later changes.
	internal static class Props
	{
		internal static Dictionary<string, object> With(Dictionary<string, object> d, string key, object value)
		{
			var n = d == null ? new Dictionary<string, object>() : new Dictionary<string, object>(d);
			n[key] = value;
			return n;
		}

		internal static T Get<T>(Dictionary<string, object> d, string key)
		{
			object v;
			return d != null && d.TryGetValue(key, out v) && v is T ? (T)v : default(T);
		}
	}
}
