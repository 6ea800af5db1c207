/*
 * Abstracts drawing a colored line between two points for a given duration.
 */
using UnityEngine;

namespace MELDENEX
{
    public interface IDrawer
    {
        void DrawLine(Vector3 from, Vector3 to, Color color, float duration);
    }
}
