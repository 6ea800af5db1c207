/*
 * A UI outline effect that draws offset shadow copies of the graphic in any mix of eight
 * directions: four axis directions and four diagonals, each with its own toggle. Each enabled
 * direction calls ApplyShadow on a window of vertices. The distances come from effectDistance, and
 * the order of the directions is fixed.
 */
namespace MELDENEX
{
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.UI;

	[AddComponentMenu("UI/Effects/Improved Outline")]
	public class ImprovedOutline : Shadow
	{
		public bool m_xPos;
		public bool m_xNeg;
		public bool m_yPos;
		public bool m_yNeg;

		public bool m_xPosYPos;
		public bool m_xPosYNeg;
		public bool m_xNegYPos;
		public bool m_xNegYNeg;

		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
			{
				return;
			}

			int iStart = 0;
			int iEnd = verts.Count;

			// ApplyShadow appends vertices, so after each pass the window moves to the block just
			// added. The next direction then works on that block. For example, a quad of 4
			// vertices with m_xPos and m_yPos set uses range 0–4, which grows the list to 8. It
			// then uses range 4–8, which grows the list to 12.
			if (m_xPos)
			{
				base.ApplyShadow(verts, effectColor, iStart, iEnd, effectDistance.x, 0);
				iStart = iEnd;
				iEnd = verts.Count;
			}

			if (m_xNeg)
			{
				base.ApplyShadow(verts, effectColor, iStart, iEnd, -effectDistance.x, 0);
				iStart = iEnd;
				iEnd = verts.Count;
			}


			if (m_yPos)
			{
				base.ApplyShadow(verts, effectColor, iStart, iEnd, 0, effectDistance.y);
				iStart = iEnd;
				iEnd = verts.Count;
			}

			if (m_yNeg)
			{
				base.ApplyShadow(verts, effectColor, iStart, iEnd, 0, -effectDistance.y);
				iStart = iEnd;
				iEnd = verts.Count;
			}

			// The diagonal passes offset by both components of effectDistance at once.
			if (m_xPosYPos)
			{
				base.ApplyShadow(verts, effectColor, iStart, iEnd, effectDistance.x, effectDistance.y);
				iStart = iEnd;
				iEnd = verts.Count;
			}

			if (m_xPosYNeg)
			{
				base.ApplyShadow(verts, effectColor, iStart, iEnd, effectDistance.x, -effectDistance.y);
				iStart = iEnd;
				iEnd = verts.Count;
			}

			if (m_xNegYPos)
			{
				base.ApplyShadow(verts, effectColor, iStart, iEnd, -effectDistance.x, effectDistance.y);
				iStart = iEnd;
				iEnd = verts.Count;
			}

			if (m_xNegYNeg)
			{
				base.ApplyShadow(verts, effectColor, iStart, iEnd, -effectDistance.x, -effectDistance.y);
				iStart = iEnd;
				iEnd = verts.Count;
			}
		}
	}
}
