/*
 * A per-player match record holding a fixed id, name, user, forfeit flag, wreck counts and scores.
 * The hash mixes only the id, name and forfeit state, and it needs m_name to be set.
 */
using UnityEngine;

namespace MELDENEX
{
	public class PlayerInfo
	{
		public readonly int m_Id;

		public string m_name;
		public User m_user = null;
		public bool m_forfeited = false;
		public int m_opponentsWrecked;
		public int m_timesWrecked;
		public int m_spectating;
		public int m_score;
		public int m_WDLScore;
		public Guid m_aiPlayer = Guid.Empty;

		public PlayerInfo(int id) { m_Id = id; }

		public override int GetHashCode()
		{
			return m_Id.GetHashCode() ^ m_name.GetHashCode() ^ m_forfeited.GetHashCode();
		}
	}
}
