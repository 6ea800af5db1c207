using UnityEngine;

namespace MELDENEX
{
	public static class MathfX
	{
		/// <summary>
		/// The same angle in degrees within [-180, 180).
		/// </summary>
		public static float NormalizeAngle180(float angle)
		{
			return Mathf.Repeat(angle + 180f, 360f) - 180f;
		}

		/// <summary>
		/// Brings the angle within one turn of zero, then clamps it.
		/// </summary>
		public static float ClampAngle(float angle, float min, float max)
		{
			if (angle < -360f)
				angle += 360f;
			if (angle > 360f)
				angle -= 360f;
			return Mathf.Clamp(angle, min, max);
		}

		public static Vector3 Min(Vector3[] values)
		{
			var result = values[0];
			foreach (var v in values)
				result = Vector3.Min(result, v);
			return result;
		}

		public static Vector3 Max(Vector3[] values)
		{
			var result = values[0];
			foreach (var v in values)
				result = Vector3.Max(result, v);
			return result;
		}

		public static UIVertex Lerp(UIVertex a, UIVertex b, float t)
		{
			var result = a;
			result.position = Vector3.Lerp(a.position, b.position, t);
			result.color = Color32.Lerp(a.color, b.color, t);
			result.uv0 = Vector2.Lerp(a.uv0, b.uv0, t);
			return result;
		}

		/// <summary>
		/// Whether segment a0-a1 crosses segment b0-b1; hit is where their lines meet.
		/// </summary>
		public static bool Intersects(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, out Vector2 hit)
		{
			var r = a1 - a0;
			var s = b1 - b0;
			float denominator = r.x * s.y - r.y * s.x;
			hit = Vector2.zero;
			if (Mathf.Approximately(denominator, 0f))
				return false;
			var d = b0 - a0;
			float t = (d.x * s.y - d.y * s.x) / denominator;
			float u = (d.x * r.y - d.y * r.x) / denominator;
			hit = a0 + r * t;
			return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
		}
	}
}
