// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): sign-in stand-in; activating it makes it Social's platform, it signs in the device's account (PlayGamesHost), keeps the signed-in player's reports there, and refuses them while nobody is signed in.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform s_instance;

		readonly PlayGamesLocalUser m_localUser;
		string m_account;

		static PlayGamesPlatform()
		{
			EngineHost.Resetting += () => s_instance = null;
		}

		PlayGamesPlatform()
		{
			m_localUser = new PlayGamesLocalUser(this);
		}

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return s_instance ?? (s_instance = new PlayGamesPlatform()); }
		}

		public ILocalUser localUser { get { return m_localUser; } }

		// The configuration only chooses what a signed-in client may ask for; as in the plug-in, a second call is ignored.
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (s_instance == null)
				s_instance = new PlayGamesPlatform();
		}

		// Social's calls (Social.localUser, reports, screens) go to Play Games from now on.
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		// Signs in the device's account, unless the player cancels; with no account it fails.
		public void Authenticate(Action<bool> callback)
		{
			if (m_account == null && !PlayGamesHost.Cancel)
				m_account = PlayGamesHost.Account;
			if (callback != null)
				callback(m_account != null);
		}

		public bool IsAuthenticated()
		{
			return m_account != null;
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!SignedIn("ReportScore", callback))
				return;
			long best;
			if (!PlayGamesHost.BestScores.TryGetValue(board, out best) || score > best)
				PlayGamesHost.BestScores[board] = score;
			callback?.Invoke(true);
		}

		// Without the game's achievement definitions every achievement reported this way is a standard one: 0 reveals it,
		// 100 unlocks it, and what lies between changes nothing.
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!SignedIn("ReportProgress", callback))
				return;
			if (progress >= 100)
				PlayGamesHost.Unlocked.Add(achievementID);
			if (progress >= 100 || progress <= 0)
				PlayGamesHost.Revealed.Add(achievementID);
			callback?.Invoke(true);
		}

		public void ShowAchievementsUI()
		{
			if (SignedIn("ShowAchievementsUI", null))
				PlayGamesHost.Opened.Add("achievements");
		}

		public void ShowLeaderboardUI()
		{
			if (SignedIn("ShowLeaderboardUI", null))
				PlayGamesHost.Opened.Add("leaderboards");
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			if (SignedIn("ShowLeaderboardUI", null))
				PlayGamesHost.Opened.Add("leaderboard " + leaderboardId);
		}

		public void SetStepsAtLeast(string achievementId, int steps, Action<bool> callback)
		{
			if (!SignedIn("SetStepsAtLeast", callback))
				return;
			int now;
			PlayGamesHost.AchievementSteps.TryGetValue(achievementId, out now);
			PlayGamesHost.AchievementSteps[achievementId] = Math.Max(now, steps);
			callback?.Invoke(true);
		}

		public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
		{
			if (!SignedIn("IncrementAchievement", callback))
				return;
			int now;
			PlayGamesHost.AchievementSteps.TryGetValue(achievementId, out now);
			PlayGamesHost.AchievementSteps[achievementId] = now + steps;
			callback?.Invoke(true);
		}

		// Refuses the call (callback false) while nobody is signed in.
		bool SignedIn(string call, Action<bool> callback)
		{
			if (m_account != null)
				return true;
			if (DebugLogEnabled)
				Debug.Log(call + " refused: not signed in to Google Play Games");
			if (callback != null)
				callback(false);
			return false;
		}
	}
}
