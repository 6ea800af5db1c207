// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): sign-in stand-in; activating it changes nothing, nobody is signed in, so every report is refused.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform s_instance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return s_instance ?? (s_instance = new PlayGamesPlatform()); }
		}

		// The configuration only chooses what a signed-in client may ask for: nobody signs in here.
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			s_instance = new PlayGamesPlatform();
		}

		// Unity's Social keeps its own (unauthenticated) local user: nothing is switched over.
		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			Refuse("ShowLeaderboardUI", null);
		}

		public void SetStepsAtLeast(string achievementId, int steps, Action<bool> callback)
		{
			Refuse("SetStepsAtLeast", callback);
		}

		public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
		{
			Refuse("IncrementAchievement", callback);
		}

		static void Refuse(string call, Action<bool> callback)
		{
			if (DebugLogEnabled)
				Debug.Log(call + " refused: not signed in to Google Play Games");
			if (callback != null)
				callback(false);
		}
	}
}
