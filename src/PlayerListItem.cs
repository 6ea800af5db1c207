/*
 * A serializable lobby slot that is a player, an AI or empty, with empty as the default. Its hash
 * mixes the type, id, ready flag and AI guid, but not the user.
 */
using UnityEngine;

namespace MELDENEX
{
	[System.Serializable]
	public class PlayerListItem
	{
		public enum Type
		{
			Player,
			AI,
			Empty
		}
		
		public int m_id;
		public bool m_ready;
		public Type m_type = Type.Empty;
		public Guid m_aiPlayer = Guid.Empty;
		public User m_user;

		public override int GetHashCode()
		{
			return m_type.GetHashCode() ^ m_id.GetHashCode() ^ m_ready.GetHashCode() ^ m_aiPlayer.GetHashCode();
		}
	}
}
