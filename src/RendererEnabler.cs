/*
 * Turns each scene renderer on or off by whether its bounds meet the camera's view frustum, and
 * redoes the test only after the camera has moved or turned past a threshold. Init collects
 * renderers on Awake and on each level load. Update sets the dirty flag, and OnPreCull runs the
 * test and records the pose it used.
 */
using UnityEngine;

namespace MELDENEX
{
	// Enables renderers if they're in view frustum
	[RequireComponent(typeof(Camera))]
	public class RendererEnabler : MonoBehaviour
	{
		public float m_distanceThreshold;
		public float m_anglThreshold;
		
		private Renderer[] m_renderers;
		
		private bool m_dirty;
		private Vector3 m_lastPosition;
		private Quaternion m_lastRotation;
		
		public void Init()
		{
			// This assumes renderers are never added
			m_renderers = FindObjectsOfType<Renderer>();
			m_dirty = true; // To enable renderers that are inside of first camera's frustum 
		}
		
		private void Awake()
		{
            Init();
		}

		void OnLevelWasLoaded(int level)
		{
            Init();
		}
		
		void Update()
		{
			// Compared with the pose of the last test, so slow drift adds up until it crosses a
			// threshold.
			m_dirty = m_dirty || Vector3.Distance(transform.position, m_lastPosition) > m_distanceThreshold ||
					  Quaternion.Angle(transform.rotation, m_lastRotation) > m_anglThreshold;
		}
		
		void OnPreCull()
		{
			if (!m_dirty) return;
			
			Plane[] frustum = GeometryUtility.CalculateFrustumPlanes(camera);
			foreach (Renderer renderer in m_renderers)
				renderer.enabled = GeometryUtility.TestPlanesAABB(frustum, renderer.bounds);
			
			m_lastPosition = transform.position;
			m_lastRotation = transform.rotation;
			m_dirty = false;
		}
	}
}
