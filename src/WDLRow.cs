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
		var u = (User)item;

		
		// ranking starts at zero, so the first row shows 1.
		m_rank.text = (u.ranking + 1).ToString();
		m_name.text = u.playerName.ToUpper();
		m_level.text = u.level.ToString();
		m_score.text = u.WDLScore.ToString();

		// The current player's row is drawn in its own colour so it stands out in the leaderboard.
		var color = u.HasSameId(User.CurrentUser) ? m_selfColor : m_otherColor;

		m_score.color = m_level.color = m_rank.color = m_name.color = color;
	}

}

}
