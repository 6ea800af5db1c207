using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MELDENEX
{
	public class SteeringWheel : Selectable, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public float m_maxRotation;
		public float m_maxDistance;
		public float m_centerTime; // How much does it take for the wheel to go to center

		private float m_maxDistanceInv;
		/// <summary>
		/// Cached reciprocals; m_maxDistance and m_centerTime must be non-zero.
		/// </summary>
		private float m_centerInv;

		private bool m_dragging;
		private float m_distance; // Distance in Screen pixels, that is distance from center of wheel
		
		/// <summary>
		/// Ranges from -1 to 1 because OnDrag clamps the distance to m_maxDistance.
		/// </summary>
		public float steering { get { return m_distance * m_maxDistanceInv; } }
		
		public void OnBeginDrag(PointerEventData eventData)
		{
			m_dragging = true;
		}
		
		public void OnEndDrag(PointerEventData eventData)
		{
			m_dragging = false;
		}
		
		public void OnDrag(PointerEventData eventData)
		{
			m_distance += eventData.delta.x;
			m_distance = Mathf.Clamp(m_distance, -m_maxDistance, m_maxDistance);
		}
		
		protected override void Awake()
		{
			base.Awake();
			m_maxDistanceInv = 1.0f / m_maxDistance;
			m_centerInv = 1.0f / m_centerTime;
		}
		
		void Update()
		{
			// When the user releases the wheel it gets back to center
			if (!m_dragging && Mathf.Abs(m_distance) > float.Epsilon)
			{
				float prevDist = m_distance;
				// Moves at a constant rate, so a full deflection returns to center in m_centerTime
				// seconds.
				m_distance += Time.deltaTime * m_centerInv * -Mathf.Sign(m_distance) * m_maxDistance;
				
				// Once it crosses zero it snaps to center so it does not oscillate.
				if (Mathf.Sign(prevDist) != Mathf.Sign(m_distance))
					m_distance = 0.0f;
			}

			transform.localRotation = Quaternion.Euler(0, 0, -m_maxRotation * steering);
		}
	}
}
