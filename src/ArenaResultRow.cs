/*
 * Fills one leaderboard row every frame from the PlayerInfo bound to this cell. It shows the rank,
 * the upper-cased name, the score and "wrecked/times wrecked", all in one tint.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MELDENEX.UI;

namespace MELDENEX
{
	public class ArenaResultRow : CollectionItem
	{
		public Text m_position;
		public Text m_name;
		public Text m_score;
		public Text m_KD;
		
		public Color m_playerColor = Color.white;
		public Color m_forfeitColor = Color.white;
		public Color m_otherColor = Color.white;
		
		private void Update ()
		{
			PlayerInfo info = (PlayerInfo)item;
			// Rank comes from the row's place among its siblings, so sibling index 0 shows "1".
			int position = transform.GetSiblingIndex() + 1;
			
			m_position.text = position.ToString();
			m_name.text = info.m_name.ToUpper();
			m_score.text = info.m_score.ToString();
			m_KD.text = string.Format("{0}/{1}", info.m_opponentsWrecked, info.m_timesWrecked);
			
			Color c = m_otherColor;
			// Forfeit takes precedence over the player colour and replaces the score text. Only a
			// non-forfeited entry with id 1 gets m_playerColor.
			if (info.m_forfeited)
			{
				c = m_forfeitColor;
				m_score.text = "FORFEIT";
			}
			else if (info.m_Id == 1)
			{
				c = m_playerColor;
			}
			m_position.color = m_score.color = m_name.color = m_KD.color = c;
		}
	}
}
