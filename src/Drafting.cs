/*
 * Gives cars that follow closely behind this car a temporary speed and acceleration boost. Init
 * sizes a box trigger behind the car, and CanDraft treats it as a trapezoid that widens away from
 * the car. A car qualifies if both cars exceed m_minSpeed, they face the same general way, and
 * enough of its front edge lies inside that shape, found by clipping. The trigger callbacks time
 * entries, and Update starts the boost after m_requiredDurationInWake. Once a car has stopped
 * qualifying for m_draftingKeepDuration, Update ramps the boost down. CanDraft results are cached
 * per physics step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX
{
	[RequireComponent(typeof(BoxCollider))]
	public class Drafting : MonoBehaviour
	{
		[Flags]
		enum OutCode
		{
			/// <summary>
			/// Inside must be 0, because CanDraft tests the combined codes against zero.
			/// </summary>
			Inside = 0,
			Left = 1 << 1,
			Right = 1 << 2,
			Bottom = 1 << 3,
			Top = 1 << 4
		}

		public Rigidbody m_rigidbody;

		public float m_baseWidthScale;

		public float m_spreadAngle;

		public float m_length;

		public float m_minSpeed;

		public float m_requiredWidthPercentage;

		public float m_requiredDurationInWake;

		public float m_draftingKeepDuration;

		public float m_accelerationIncrease;

		public float m_speedIncrease;

		public float m_increaseTime;

		public float m_restoreTime;

		int m_carLayer;

		float m_sqrMinSpeedMS;

		Dictionary<Rigidbody, float> m_wakeEnterTime;

		List<Rigidbody> m_drafting;

		Dictionary<Rigidbody, float> m_wakeExitTime;

		Dictionary<Rigidbody, bool> m_canDraftCache;

		LineRenderer m_debugWake;

		public void Init(Bounds carBounds)
		{
			// Places the trigger just behind the car: a half-length of 2 and an m_length of 6 put
			// its centre at z = -5, so it spans -2 to -8.
			var z = -(carBounds.extents.z + m_length * .5f);
			transform.localPosition = new Vector3(0, 0, z);

			// This is the extra width on each side at the far end: an m_length of 6 at 45 degrees
			// adds 6.
			var additionalWidth = m_length * Mathf.Tan(m_spreadAngle * Mathf.Deg2Rad);

			(collider as BoxCollider).size = new Vector3(carBounds.size.x * m_baseWidthScale + 2 * additionalWidth, carBounds.size.y, m_length);

			var lineRenderer = GetComponent<LineRenderer>();

			if (lineRenderer != null)
			{
				// The debug outline is a closed trapezoid in local space. Its narrow edge is at
				// +m_length/2, its wide edge is at -m_length/2, and the fifth point repeats the
				// first.
				lineRenderer.SetVertexCount(5);
				lineRenderer.SetPosition(0, new Vector3(-carBounds.extents.x * m_baseWidthScale, 0, m_length * .5f));
				lineRenderer.SetPosition(1, new Vector3(carBounds.extents.x * m_baseWidthScale, 0, m_length * .5f));
				lineRenderer.SetPosition(2, new Vector3(carBounds.extents.x * m_baseWidthScale + additionalWidth, 0, -m_length * .5f));
				lineRenderer.SetPosition(3, new Vector3(-carBounds.extents.x * m_baseWidthScale - additionalWidth, 0, -m_length * .5f));
				lineRenderer.SetPosition(4, new Vector3(-carBounds.extents.x * m_baseWidthScale, 0, m_length * .5f));
			}
		}

		void Start()
		{
			m_carLayer = LayerMask.NameToLayer("Car");

			// Converts m_minSpeed from km/h to m/s and squares it so checks can use sqrMagnitude:
			// 36 km/h gives 10 m/s, or 100.
			m_sqrMinSpeedMS = m_minSpeed / 3.6f * (m_minSpeed / 3.6f);

			m_wakeEnterTime = new Dictionary<Rigidbody, float>();
			m_drafting = new List<Rigidbody>();
			m_wakeExitTime = new Dictionary<Rigidbody, float>();
			m_canDraftCache = new Dictionary<Rigidbody, bool>();

			m_debugWake = GetComponent<LineRenderer>();
		}

		void Update()
		{
			// A car still pending after m_requiredDurationInWake starts its boost and joins
			// m_drafting. The removals happen after the loop because a dictionary cannot change
			// while it is being enumerated.
			foreach (var enterTime in m_wakeEnterTime)
			{
				if (enterTime.Value + m_requiredDurationInWake > Time.time)
					continue;

				var car = enterTime.Key.GetComponent<CarControl>();

				StartCoroutine(IncreasePerfs(car));

				m_drafting.Add(enterTime.Key);
			}

			m_drafting.ForEach(r =>
			{
				m_wakeEnterTime.Remove(r);
			});

			var removed = new List<Rigidbody>();

			// Cars that stopped qualifying at least m_draftingKeepDuration ago start ramping down
			// and leave both tables.
			foreach (var exitTime in m_wakeExitTime)
			{
				if (exitTime.Value + m_draftingKeepDuration > Time.time)
					continue;

				var car = exitTime.Key.GetComponent<CarControl>();

				StartCoroutine(DecreasePerfs(car));

				removed.Add(exitTime.Key);
			}

			foreach (var key in removed)
			{
				m_wakeExitTime.Remove(key);
				m_drafting.Remove(key);
			}

			if (m_debugWake != null)
				m_debugWake.enabled = m_rigidbody.velocity.sqrMagnitude > m_sqrMinSpeedMS;
		}

		IEnumerator IncreasePerfs(CarControl car)
		{
			var start = Time.time;
			var end = start + m_increaseTime;
			// Moves both modifiers along a smoothstep from 1 to 1 + increase over m_increaseTime:
			// an m_speedIncrease of 0.2 gives 1.1 halfway through.
			var step = 1 / m_increaseTime;

			while (Time.time < end)
			{
				var scale = Mathf.SmoothStep(0, 1, (Time.time - start) * step);

				car.maxSpeed.SetModifier(this, 1 + m_speedIncrease * scale);
				car.motorPerformancePeak.SetModifier(this, 1 + m_accelerationIncrease * scale);

				yield return null;
			}
		}

		IEnumerator DecreasePerfs(CarControl car)
		{
			var start = Time.time;
			var end = start + m_restoreTime;
			// Mirrors IncreasePerfs from the full boost down to none, then removes the modifiers
			// this component set.
			var step = 1 / m_restoreTime;

			while (Time.time < end)
			{
				var scale = Mathf.SmoothStep(1, 0, (Time.time - start) * step);

				car.maxSpeed.SetModifier(this, 1 + m_speedIncrease * scale);
				car.motorPerformancePeak.SetModifier(this, 1 + m_accelerationIncrease * scale);

				yield return null;
			}

			car.maxSpeed.RemoveModifier(this);
			car.motorPerformancePeak.RemoveModifier(this);
		}

		void FixedUpdate()
		{
			// A CanDraft result holds for one physics step, so several colliders of the same car
			// reuse one computation.
			m_canDraftCache.Clear();
		}

		void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.layer != m_carLayer)
				return;

			var carRigidbody = other.attachedRigidbody;

			if (!CanDraft(carRigidbody))
				return;

			// A car that is already pending or drafting is not added again, so it keeps its first
			// start time.
			if (!m_wakeEnterTime.ContainsKey(carRigidbody) && !m_drafting.Contains(carRigidbody))
				m_wakeEnterTime.Add(carRigidbody, Time.time);
		}

		void OnTriggerStay(Collider other)
		{
			if (other.gameObject.layer != m_carLayer)
				return;

			var carRigidbody = other.attachedRigidbody;

			if (!CanDraft(carRigidbody))
			{
				// A car that stops qualifying while inside loses its pending entry, and if it is
				// drafting, its exit time is recorded only once.
				m_wakeEnterTime.Remove(carRigidbody);

				if (m_drafting.Contains(carRigidbody) && !m_wakeExitTime.ContainsKey(carRigidbody))
					m_wakeExitTime.Add(carRigidbody, Time.time);
			}
			else if (!m_wakeEnterTime.ContainsKey(carRigidbody) && !m_drafting.Contains(carRigidbody))
			{
				m_wakeEnterTime.Add(carRigidbody, Time.time);
			}
		}

		void OnTriggerExit(Collider other)
		{
			if (other.gameObject.layer != m_carLayer)
				return;

			var carRigidbody = other.attachedRigidbody;

			if (!CanDraft(carRigidbody))
			{
				m_wakeEnterTime.Remove(carRigidbody);

				if (m_drafting.Contains(carRigidbody) && !m_wakeExitTime.ContainsKey(carRigidbody))
					m_wakeExitTime.Add(carRigidbody, Time.time);
			}
		}

		static OutCode ComputeOutCode(Vector2 rectExtents, float topReduction, Vector2 p)
		{
			OutCode code = OutCode.Inside;

			// The half width narrows linearly from rectExtents.x at the far edge to rectExtents.x
			// - topReduction at the near edge: with x 3, y 3 and a reduction of 2, a point at y 0
			// gives 3 - 1 = 2. The tiny constant keeps points lying on a slanted side counted as
			// inside.
			var halfWidth = rectExtents.x - (rectExtents.y + p.y) / (rectExtents.y * 2) * topReduction + 0.00001f;

			if (p.x < -halfWidth)
			{
				code |= OutCode.Left;
			}
			else if (p.x > halfWidth)
			{
				code |= OutCode.Right;
			}

			if (p.y > rectExtents.y)
			{
				code |= OutCode.Top;
			}
			else if (p.y < -rectExtents.y)
			{
				code |= OutCode.Bottom;
			}

			return code;
		}

		bool CanDraft(Rigidbody other)
		{
			if (m_canDraftCache.ContainsKey(other))
			{
				return m_canDraftCache[other];
			}

			// Both cars must exceed the minimum speed and must not face opposite ways, which a
			// negative dot product of their forward vectors would mean.
			if (m_rigidbody.velocity.sqrMagnitude < m_sqrMinSpeedMS || other.velocity.sqrMagnitude < m_sqrMinSpeedMS || Vector3.Dot(transform.forward, other.transform.forward) < 0)
			{
				m_canDraftCache.Add(other, false);
				return false;
			}

			var bounds = other.GetComponentInChildren<CarCollidersWrapper>().wrapped.m_bounds;

			// Takes the other car's front corners from its collider bounds into this trigger's
			// local space, then flattens them to x and z.
			var frontLeft = transform.InverseTransformPoint(other.transform.position - other.transform.right * bounds.extents.x + other.transform.forward * bounds.extents.z);
			var frontRight = transform.InverseTransformPoint(other.transform.position + other.transform.right * bounds.extents.x + other.transform.forward * bounds.extents.z);

			var size = (collider as BoxCollider).size;
			var rectExtents = new Vector2(size.x, size.z) * 0.5f;

			var additionalWidth = m_length * Mathf.Tan(m_spreadAngle * Mathf.Deg2Rad);

			Debug.DrawLine(transform.TransformPoint(new Vector3(-rectExtents.x + additionalWidth, 0, rectExtents.y)), transform.TransformPoint(new Vector3(rectExtents.x - additionalWidth, 0, rectExtents.y)), Color.cyan, 0, false);
			Debug.DrawLine(transform.TransformPoint(new Vector3(rectExtents.x - additionalWidth, 0, rectExtents.y)), transform.TransformPoint(new Vector3(rectExtents.x, 0, -rectExtents.y)), Color.cyan, 0, false);
			Debug.DrawLine(transform.TransformPoint(new Vector3(rectExtents.x, 0, -rectExtents.y)), transform.TransformPoint(new Vector3(-rectExtents.x, 0, -rectExtents.y)), Color.cyan, 0, false);
			Debug.DrawLine(transform.TransformPoint(new Vector3(-rectExtents.x, 0, -rectExtents.y)), transform.TransformPoint(new Vector3(-rectExtents.x + additionalWidth, 0, rectExtents.y)), Color.cyan, 0, false);
			
			var p0 = new Vector2(frontLeft.x, frontLeft.z);
			var p1 = new Vector2(frontRight.x, frontRight.z);

			Debug.DrawLine(transform.TransformPoint(new Vector3(p0.x, 0, p0.y)), transform.TransformPoint(new Vector3(p1.x, 0, p1.y)), Color.blue, 0, false);

			var leftOutCode = ComputeOutCode(rectExtents, additionalWidth, p0);
			var rightOutCode = ComputeOutCode(rectExtents, additionalWidth, p1);

			var clippedLeft = p0;
			var clippedRight = p1;

			bool crosses = false;

			// Clips the front edge against the trapezoid. If both codes are zero, the remaining
			// segment is inside. If they share a bit, the segment lies wholly beyond one side.
			// Otherwise an outside end is moved onto the side it crosses and coded again.
			while (true)
			{
				if ((leftOutCode | rightOutCode) == 0)
				{
					crosses = true;
					break;
				}
				else if ((leftOutCode & rightOutCode) != 0)
				{ 
					break;
				}
				else
				{
					var intersection = Vector2.zero;
					var outCode = (leftOutCode != 0) ? leftOutCode : rightOutCode;

					if ((outCode & OutCode.Top) != 0)
					{
						intersection.x = clippedLeft.x + (clippedRight.x - clippedLeft.x) * (rectExtents.y - clippedLeft.y) / (clippedRight.y - clippedLeft.y);
						intersection.y = rectExtents.y;
					}
					else if ((outCode & OutCode.Bottom) != 0)
					{
						intersection.x = clippedLeft.x + (clippedRight.x - clippedLeft.x) * (-rectExtents.y - clippedLeft.y) / (clippedRight.y - clippedLeft.y);
						intersection.y = -rectExtents.y;
					}
					else if ((outCode & OutCode.Right) != 0)
					{
						// The slanted sides run from a narrow near corner to a wide far corner, so
						// they are passed to MathfX.Intersects as segments.
						MathfX.Intersects(clippedLeft, clippedRight, new Vector2(rectExtents.x - additionalWidth, rectExtents.y), new Vector2(rectExtents.x, -rectExtents.y), out intersection);
					}
					else if ((outCode & OutCode.Left) != 0)
					{
						MathfX.Intersects(clippedLeft, clippedRight, new Vector2(-rectExtents.x + additionalWidth, rectExtents.y), -rectExtents, out intersection);
					}

					if (outCode == leftOutCode)
					{
						clippedLeft.x = intersection.x;
						clippedLeft.y = intersection.y;
						leftOutCode = ComputeOutCode(rectExtents, additionalWidth, clippedLeft);
					}
					else
					{
						clippedRight.x = intersection.x;
						clippedRight.y = intersection.y;
						rightOutCode = ComputeOutCode(rectExtents, additionalWidth, clippedRight);
					}
				}
			}

			if (!crosses)
			{
				m_canDraftCache.Add(other, false);
				return false;
			}

			// The clipped length divided by the full front width must exceed
			// m_requiredWidthPercentage: a 2 m front with 1.5 m inside gives 0.75.
			var wideEnough = (clippedRight - clippedLeft).magnitude / (frontRight - frontLeft).magnitude > m_requiredWidthPercentage;

			m_canDraftCache.Add(other, wideEnough);

			Debug.DrawLine(transform.TransformPoint(new Vector3(clippedLeft.x, 0, clippedLeft.y)), transform.TransformPoint(new Vector3(clippedRight.x, 0, clippedRight.y)), Color.green, 0, false);

			return wideEnough;
		}
	}
}
