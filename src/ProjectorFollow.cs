using UnityEngine;

namespace MELDENEX
{
	/// <summary>
	/// Keeps a pooled shadow projector above its target, looking down and turned with the target's heading.
	/// </summary>
	public class ProjectorFollow : MonoBehaviour
	{
		public Transform m_target;
		public float m_height = 5f;

		void LateUpdate()
		{
			if (m_target == null)
				return;
			transform.position = m_target.position + Vector3.up * m_height;
			transform.rotation = Quaternion.Euler(90f, m_target.eulerAngles.y, 0f);
		}

		/// <summary>
		/// Back in the pool it follows nothing.
		/// </summary>
		void OnRelease()
		{
			m_target = null;
		}
	}
}
