/*
 * Grants one daily reward per UTC calendar day from the m_rewards table, indexed by a streak.
 * WantsToBeShown works out the index and must run before Start, which awards the reward, fills the
 * display, stores the next streak index and the run time both in the local cache and in the user's
 * misc storage, and then resets the index.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using N2;

using Soomla.Store;

using Random = UnityEngine.Random;

namespace MELDENEX {

public class DailyRewardPopup : Popup {

	[Serializable]
	public class Reward {
		public int m_credits;
		public int m_gold;
		public int m_experience;
		public int m_level;
	}

	const string keyReward = "dailyreward";
	const string keyLastRun = "dailyreward.lastrun";
	const string keyStreak = "dailyreward.streak";

	public Reward[] m_rewards;

	public Transform m_dayIcons;
	public GameObject m_credits;
	public GameObject m_gold;
	public Text m_experience;
	public Text m_level;
	public Color m_dayEnabled;
	public Color m_dayDisabled;

	Text m_creditsText;
	Text m_goldText;

	/// <summary>
	/// -1 until WantsToBeShown finds a new day.
	/// </summary>
	int m_awardIndex = -1;

	void Awake() {
		m_creditsText = m_credits.GetComponentInChildren<Text>();
		m_goldText = m_gold.GetComponentInChildren<Text>();
	}

	public override int priority {
		get { return 1; }
	}

	public override bool WantsToBeShown() {
		var now = DateTime.UtcNow;
		var last = KeyValueStorageCache.GetDate(keyLastRun);
		var streak = KeyValueStorageCache.GetInt(keyStreak);
		// Differences are between UTC dates, not times, so 23:59 and the next day's 00:01 count as
		// one day; with no stored run the result is 1.
		var daysSinceLastRun = last != default( DateTime ) ? (int)(now.Date - last.Date).TotalDays : 1;

		// Skipping a whole day restarts the streak at reward 0, but that is only written out in
		// Start.
		if (daysSinceLastRun > 1) {
			streak = 0;
		}

		if (daysSinceLastRun > 0) {
			m_awardIndex = streak;
		}

		return daysSinceLastRun > 0;
	}

	void Start() {
		AwardReward(m_awardIndex);

		// Wraps to the start of the table: with 7 rewards, index 6 leads to index 0.
		var nextIndex = (m_awardIndex + 1) % m_rewards.Length;
		var now = DateTime.UtcNow;

		KeyValueStorageCache.Set(keyStreak, nextIndex);
		KeyValueStorageCache.Set(keyLastRun, now);

		User.CurrentUser.miscStorage["dailyStreak"] = nextIndex;
		User.CurrentUser.miscStorage["dailyLast"] = now;
		User.CurrentUser.miscStorage.SaveAsync();
		
		m_awardIndex = -1;
	}

	void AwardReward(int index) {
		var reward = m_rewards[index];

		StoreInventory.GiveItem("credits", reward.m_credits);
		StoreInventory.GiveItem("gold", reward.m_gold);
		PlayerLeveling.AwardExperience(reward.m_experience);
		PlayerLeveling.AwardLevel(reward.m_level);

		Show(index, reward);

		GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
			.SetEventCategory("Player")
			.SetEventAction("Daily reward")
			.SetEventLabel("D+" + index)
		);
	}

	void Show(int day, Reward reward) {
		m_credits.SetActive(reward.m_credits > 0);
		m_creditsText.text = "+" + reward.m_credits;

		m_gold.SetActive(reward.m_gold > 0);
		m_goldText.text = "+" + reward.m_gold;

		m_experience.gameObject.SetActive(reward.m_experience > 0);
		m_experience.text = "+{0} <color>XP</color>".Format(reward.m_experience);

		m_level.gameObject.SetActive(reward.m_level > 0);
		m_level.text = "+{0} <color>LEVELS</color>".Format(reward.m_level);

		// Child i is enabled while i/2 (integer division) is at most day; for day 2, children 1 to
		// 5 give 0,1,1,2,2 and are enabled, and child 6 gives 3 and is disabled.
		int i = 1;
		foreach (var t in m_dayIcons) {
			((Transform)t).GetComponent<Image>().color = (i / 2) <= day ? m_dayEnabled : m_dayDisabled;
			i++;
		}
	}

	/// <summary>
	/// Writes only the local cache, not the user's misc storage.
	/// </summary>
	public static void RestoreDailyRewards(int streak, DateTime lastRun) {
		Debug.Log("Restoring daily rewards");

		KeyValueStorageCache.Set(keyStreak, streak);
		KeyValueStorageCache.Set(keyLastRun, lastRun);
	}

}

}
