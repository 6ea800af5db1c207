using MELDENEX;
using UnityEngine;

namespace MELDENEX {
    /// <summary>
    /// Polyline of points sampled by fraction of its total length; needs at least one point, and
    /// two for sampling.
    /// </summary>
    public class Vector3Path {

        readonly Vector3[] m_points;

        public float Length { get; private set; }

        public Vector3Path(Vector3[] points) {
            m_points = points;

            // calc length
            Length = 0;
            // Length is the sum of segment distances, e.g. points (0,0,0),(3,0,0),(3,4,0) give 3 +
            // 4 = 7.
            var p = points[0];
            for (int i = 1; i < points.Length; i++) {
                Length += Vector3.Distance(p, points[i]);
                p = points[i];
            }
        }

        /// <summary>
        // Get info about the path at some offset along 0-1.
        // The sampling start at the first point, 0.5 will result in a point at half this path
        // 1 is the last point.
        /// </summary>
        /// <param name="t">offset [0, 1]</param>
        /// <param name="position">position</param>
        /// <param name="fwd">forward vector</param>
        /// <param name="left">left vector</param>
        public void SamplePoint(float t, out Vector3 position, out Vector3 fwd, out Vector3 left) {

            float sampleLength = t * Length;
            Vector3 p0 = m_points[0], p1;
            float sampledLength = 0.0f, d = 0;
            int i = 1;
            // Walks whole segments while their end stays before the target length; d keeps the
            // length of the segment the loop stops on.
            for (; i < m_points.Length && sampledLength + (d = Vector3.Distance(p0, m_points[i])) < sampleLength; sampledLength += d) {
                p0 = m_points[i];
                ++i;
            }

            // At t = 1 or above the loop can run past the last point, so this index can fall off
            // the end of the array.
            p1 = m_points[i];

            // Interpolates within the found segment, e.g. Length 7, t = 0.5 gives 3.5, so 0.5 into
            // the second segment (3,0.5,0).
            position = Vector3.Lerp(p0, p1, (sampleLength - sampledLength) / Vector3.Distance(p0, p1));
            fwd = (p1 - p0).normalized;
            // Left is taken in the horizontal plane against world up; a vertical segment gives a
            // zero vector.
            left = Vector3.Cross(fwd, Vector3.up).normalized;
        }
    }
}
