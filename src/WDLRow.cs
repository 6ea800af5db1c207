/*
 * Fills a leaderboard row from a User each frame, using the self color when the user has the
 * current user's id.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX {

public class WDLRow : UI.CollectionItem {

	public Text m_rank;
	public Text m_name;
	public Text m_level;
	public Text m_score;
	public Color m_selfColor;
	public Color m_otherColor;

	void Update() {
		var user = (User)item;

		
		// Ranking is zero-based, so the display adds one.
		m_rank.text = (user.ranking + 1).ToString();
		m_name.text = user.playerName.ToUpper();
		m_level.text = user.level.ToString();
		m_score.text = user.WDLScore.ToString();

		var color = user.HasSameId(User.CurrentUser) ? m_selfColor : m_otherColor;

		m_score.color = m_level.color = m_rank.color = m_name.color = color;
	}

}

}
