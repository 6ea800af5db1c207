/*
 * Fills a race result row from a PlayerRaceInfo each frame, coloring all its texts by the racer's
 * state.
 */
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
		var info = (PlayerRaceInfo)item;
		// The rank comes from the row's place among its siblings, so the order of the rows sets
		// the displayed positions.
		var position = transform.GetSiblingIndex() + 1;

		m_position.text = position.ToString();
		m_name.text = info.m_name.ToUpper();
		m_bestLap.text = FormatTime(info.m_bestLap);
		m_totalTime.text = FormatTime(info.totalTime);
		m_kills.text = info.m_opponentsWrecked > 0 ? info.m_opponentsWrecked.ToString() : string.Empty;

		var color = m_otherColor;

		// A forfeit takes precedence over the m_Id check and replaces the total time text.
		if (info.m_forfeited) {
			color = m_forfeitColor;
			m_totalTime.text = "FORFEIT";
		}
		else if (info.m_Id == 1) {
			color = m_playerColor;
		}

		m_position.color = m_kills.color = m_totalTime.color = m_bestLap.color = m_name.color = color;
	}

	/// <summary>
	/// Negative times show as blank. For 75.5, seconds is 15.5 and minutes is 1, giving 01:15.50.
	/// </summary>
	static string FormatTime(float time) {
		if (time < 0f) {
			return string.Empty;
		}

		var seconds = time % 60f;
		var minutes = (int)time / 60;

		return "{0:00}:{1:00.00}".Format(minutes, seconds);
	}

}

}
