/*
 * Holds references to three racing-line variants (centered, optimized, shortest) as fields set in
 * the inspector. It has no logic of its own.
 */
namespace MELDENEX
{
	using UnityEngine;

	public class RacingLinesBehaviour : MonoBehaviour {
		public RacingLine m_centeredLine;
		public RacingLine m_optimizedLine;
		public RacingLine m_shortestLine;

	}
}
