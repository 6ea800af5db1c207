/*
 * Plain value data for one line segment: its two endpoints and its color.
 */
using UnityEngine;

namespace MELDENEX.CPP
{
    public struct DebugDrawLineCall
    {
        public Vector3 from, to;
        public Color color;
    }
}
