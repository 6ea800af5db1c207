using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX {

public class RaceResultRow : UI.CollectionItem {

	public Text m_position;
	public Text m_name;
	public Text m_bestLap;
	public Text m_totalTime;
	public Text m_kills;

	public Color m_playerColor = Color.white;
	public Color m_forfeitColor = Color.white;
	public Color m_destroyedColor = Color.white;
	public Color m_otherColor = Color.white;

	void Update() {
		var r = (PlayerRaceInfo)item;
		// Rank comes from the row's place among its siblings, so rows must be sorted before
		// display.
		var i = transform.GetSiblingIndex() + 1;

		m_position.text = i.ToString();
		m_name.text = r.m_name.ToUpper();
		m_bestLap.text = FormatTime(r.m_bestLap);
		m_totalTime.text = FormatTime(r.totalTime);
		m_kills.text = r.m_opponentsWrecked > 0 ? r.m_opponentsWrecked.ToString() : string.Empty;

		var color = m_otherColor;

		if (r.m_forfeited) {
			color = m_forfeitColor;
			m_totalTime.text = "FORFEIT";
		}
		else if (r.m_Id == 1) {
			color = m_playerColor;
		}

		m_position.color = m_kills.color = m_totalTime.color = m_bestLap.color = m_name.color = color;
	}

	/// <summary>
	/// Negative times show as blank; 75.5 becomes "01:15.50".
	/// </summary>
	static string FormatTime(float time) {
		if (time < 0f) {
			return string.Empty;
		}

		var s = time % 60f;
		var m = (int)time / 60;

		return "{0:00}:{1:00.00}".Format(m, s);
	}

}

}
