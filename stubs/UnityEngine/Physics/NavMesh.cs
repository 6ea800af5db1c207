// Stand-in for the Unity engine (UnityEngine.NavMeshAgent, NavMeshObstacle): data holders, nothing is moved.
namespace UnityEngine
{
	public partial class NavMeshAgent : Behaviour
	{
		Vector3? m_destination;

		public Vector3 destination { get { return m_destination ?? transform.position; } set { m_destination = value; } }
		// No navigation mesh: the path is the straight line, whose next corner is the destination.
		public Vector3 steeringTarget { get { return destination; } }
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
	}

	public partial class NavMeshObstacle : Behaviour
	{
	}
}
