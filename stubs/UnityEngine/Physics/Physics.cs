// Stand-in for the Unity engine (UnityEngine.Physics): queries test the colliders' world bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static partial class Physics
	{
		static Vector3 s_gravity;
		static readonly int[] s_ignoredLayers = new int[32];

		static Physics()
		{
			EngineHost.Resetting += Clear;
			Clear();
		}

		static void Clear()
		{
			s_gravity = new Vector3(0f, -9.81f, 0f);
			Array.Clear(s_ignoredLayers, 0, 32);
			s_contacts.Clear();
			// The project's layer matrix: ghost cars pass through cars (Ghost.cs).
			IgnoreLayerCollision(LayerMask.NameToLayer("Ghost"), LayerMask.NameToLayer("Car"));
		}

		public static Vector3 gravity { get { return s_gravity; } set { s_gravity = value; } }

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore)
			{
				s_ignoredLayers[layer1] |= 1 << layer2;
				s_ignoredLayers[layer2] |= 1 << layer1;
			}
			else
			{
				s_ignoredLayers[layer1] &= ~(1 << layer2);
				s_ignoredLayers[layer2] &= ~(1 << layer1);
			}
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			RaycastHit hit;
			return Cast(origin, 0f, direction, distance, layerMask, null, out hit);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(origin, 0f, direction, distance, layerMask, null, out hitInfo);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(origin, radius, direction, distance, layerMask, null, out hitInfo);
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			return Colliders(layerMask).Any(c => c.bounds.SqrDistance(position) <= radius * radius);
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layermask)
		{
			return Colliders(layermask).Any(c => SegmentSqrDistance(c.bounds, start, end) <= radius * radius);
		}

		// Enabled colliders of active objects on the given layers (wheels are rays, not shapes).
		static IEnumerable<Collider> Colliders(int layerMask)
		{
			return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && !(c is WheelCollider) && (layerMask & 1 << c.gameObject.layer) != 0);
		}

		// Nearest box the ray (swept by radius) enters within distance. Boxes holding the origin are not hit,
		// except for a wheel's ray, which skips triggers and its own body instead.
		internal static bool Cast(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask, WheelCollider wheel, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			Ray ray = new Ray(origin, direction);
			foreach (Collider c in Colliders(layerMask))
			{
				if (wheel != null && (c.isTrigger || c.attachedRigidbody != null && c.attachedRigidbody == wheel.attachedRigidbody))
					continue;
				Bounds box = c.bounds;
				box.Expand(radius * 2f);
				float t;
				if (!box.IntersectRay(ray, out t) || t < 0f && wheel == null)
					continue;
				t = Mathf.Max(t, 0f);
				if (t > distance || found && t >= hitInfo.distance)
					continue;
				found = true;
				hitInfo = new RaycastHit { point = c.bounds.ClosestPoint(ray.GetPoint(t)), distance = t, collider = c };
			}
			return found;
		}

		// The distance from a box to a segment is convex along the segment: ternary search.
		static float SegmentSqrDistance(Bounds box, Vector3 start, Vector3 end)
		{
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 40; i++)
			{
				float a = lo + (hi - lo) / 3f, b = hi - (hi - lo) / 3f;
				if (box.SqrDistance(Vector3.Lerp(start, end, a)) <= box.SqrDistance(Vector3.Lerp(start, end, b)))
					hi = b;
				else
					lo = a;
			}
			return box.SqrDistance(Vector3.Lerp(start, end, lo));
		}
	}
}
