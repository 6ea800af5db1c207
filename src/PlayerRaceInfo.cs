/*
 * Extends PlayerInfo with race progress: completed laps plus start, finish and best lap times,
 * where -1 means not yet set. totalTime is finish minus start, or -1 if either is unset. For
 * example, a start of 12 and a finish of 95.5 give 83.5. The hash adds laps and times to the base
 * hash.
 */
using UnityEngine;

namespace MELDENEX
{
	public class PlayerRaceInfo : PlayerInfo
	{
		public float totalTime 
		{
			get
			{
				if(m_startTime < 0 || m_finishTime < 0)
				{
					return -1;
				}

				return m_finishTime - m_startTime;
			}
		}
		public bool m_inRace = false;
		public int m_completedLaps = 0;
		public float m_startTime = -1;
		public float m_finishTime = -1;
		public float m_bestLap = -1;

		public PlayerRaceInfo(int playerId) : base(playerId){}

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ m_completedLaps.GetHashCode() ^ m_startTime.GetHashCode() ^ m_finishTime.GetHashCode() ^ m_bestLap.GetHashCode();
		}
	}
}
