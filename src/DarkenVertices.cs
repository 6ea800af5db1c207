/*
 * Halves the red, green and blue of selected vertex positions in each group of four UI mesh
 * vertices, leaving alpha unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
    [AddComponentMenu("UI/Effects/Darken Vertices")]
    public class DarkenVertices : BaseVertexEffect
    {
        public bool m_zero;
        public bool m_one;
        public bool m_two;
        public bool m_three;

        public override   void ModifyVertices(List<UIVertex> verts)
        {
            for(int i = 0; i < verts.Count; i++)
            {
                // i % 4 picks the position within each group of four, and each flag enables one
                // position. Byte division truncates, so 255 becomes 127.
                if(i % 4 == 0 && m_zero || i % 4 == 1 && m_one ||
                   i % 4 == 2 && m_two || i % 4 == 3 && m_three)
                {
                    var vt = verts[i]; Color32 c = vt.color; 
                    c.r /= 2; c.g /= 2; c.b /= 2; vt.color = c; verts[i] = vt;
                }
            }
        }
    }
}
