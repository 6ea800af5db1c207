// Stand-in for the Unity engine (UnityEngine.Collider family, JointSpring): shapes are their world bounds.
namespace UnityEngine
{
	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// The Rigidbody on this object or the nearest parent.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
						return body;
				}
				return null;
			}
		}

		// The axis-aligned world box around the local shape placed by the transform (position, rotation, scale).
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBox();
				Vector3 c = transform.TransformPoint(local.center), extents = Vector3.zero;
				for (int i = 0; i < 3; i++)
				{
					Vector3 half = Vector3.zero;
					half[i] = local.extents[i];
					Vector3 axis = transform.TransformPoint(local.center + half) - c;
					extents += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
				}
				return new Bounds(c, extents * 2f);
			}
		}

		internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.one); }
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBox() { return new Bounds(center, size); }
	}

	// No mesh is read: the shape is the unit box at the transform.
	public partial class MeshCollider : Collider
	{
		public bool convex { get; set; }
	}

	// A wheel is a ray down its suspension; it takes no part in trigger/collision pairs or queries.
	public partial class WheelCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public float suspensionDistance { get; set; } = 0.3f;
		public float mass { get; set; } = 1f;
		public JointSpring suspensionSpring { get; set; }

		public bool isGrounded
		{
			get
			{
				RaycastHit hit;
				return Physics.Cast(transform.position, 0f, -transform.up, radius + suspensionDistance, ~0, this, out hit);
			}
		}

		internal override Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.one * (radius * 2f)); }
	}

	public partial struct JointSpring
	{
		public float spring;
		public float damper;
	}
}
