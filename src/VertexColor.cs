/*
 * Tints UI vertices by multiplying each one's colour with an entry of m_colors, taken in turn by
 * index.
 */
namespace MELDENEX
{
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.UI;

	[AddComponentMenu("UI/Effects/Vertex Color")]
	public class VertexColor : BaseVertexEffect
	{
		public Color[] m_colors;
		public bool m_useGraphicColor = true;

		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive( ) || m_colors == null || m_colors.Length == 0 )
			{
				return;
			}

			for( int i = 0; i < verts.Count; ++i)
			{
				var v = verts[i];

				// With m_useGraphicColor off, the existing vertex colour is replaced, not blended.
				Color c = m_useGraphicColor ? (Color)v.color : Color.white;

				// Colours repeat by vertex index. For example, 2 colours alternate across vertices
				// 0, 1, 2, 3 as 0, 1, 0, 1.
				c *= m_colors[ i % m_colors.Length ];

				v.color = c;

				verts[ i ] = v;
			}
		}
	}
}
