// Stand-in for the Unity engine (UnityEngine.GeometryUtility): frustum planes and box-against-planes test.
namespace UnityEngine
{
	public static partial class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Matrix4x4 worldToCamera = Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
			return CalculateFrustumPlanes(Matrix4x4.Perspective(camera.fieldOfView, camera.aspect, camera.nearClipPlane, camera.farClipPlane) * worldToCamera);
		}
		// Planes of a world-to-clip matrix, normals pointing inwards: left, right, bottom, top, near, far.
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Matrix4x4 m = worldToProjectionMatrix;
			Vector4 w = m.GetRow(3);
			Vector4[] rows = { w + m.GetRow(0), w - m.GetRow(0), w + m.GetRow(1), w - m.GetRow(1), w + m.GetRow(2), w - m.GetRow(2) };
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				float len = ((Vector3)rows[i]).magnitude;
				planes[i] = new Plane((Vector3)rows[i], rows[i].w / len);
			}
			return planes;
		}
		// True unless the box lies wholly behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				if (p.GetDistanceToPoint(c) + Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z < 0f)
					return false;
			}
			return true;
		}
	}
}
