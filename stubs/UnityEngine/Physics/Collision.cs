// Stand-in for the Unity engine (UnityEngine.Collision, ContactPoint, RaycastHit): what the physics step and queries report.
namespace UnityEngine
{
	public partial class Collision
	{
		internal Collision(Collider collider, Vector3 relativeVelocity, ContactPoint[] contacts)
		{
			this.collider = collider;
			this.relativeVelocity = relativeVelocity;
			this.contacts = contacts;
		}

		// The other side of the contact; its rigidbody's object when it has one.
		public Collider collider { get; private set; }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
		public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
		public GameObject gameObject { get { return transform.gameObject; } }
		public ContactPoint[] contacts { get; private set; }
		// Other body's velocity minus this one's.
		public Vector3 relativeVelocity { get; private set; }
	}

	public partial struct ContactPoint
	{
		internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
		{
			this.point = point;
			this.normal = normal;
			this.thisCollider = thisCollider;
			this.otherCollider = otherCollider;
		}

		public Vector3 point { get; private set; }
		// Points from the other collider toward this one.
		public Vector3 normal { get; private set; }
		public Collider thisCollider { get; private set; }
		public Collider otherCollider { get; private set; }
	}

	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
