// The host's side of the Google Play Games stand-in (not the plug-in's API): the device's account and a cancelled sign-in,
// set by the host; the best scores, achievement progress and screens the signed-in player left, for the host to read.
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
	public static class PlayGamesHost
	{
		// The Google account on the device; null (the default): none, so every sign-in fails.
		public static string Account;
		// The player cancels the sign-in dialog.
		public static bool Cancel;

		// The player's best score per leaderboard id.
		public static readonly Dictionary<string, long> BestScores = new Dictionary<string, long>();
		// Per achievement id: steps of an incremental one, and which were revealed or unlocked.
		public static readonly Dictionary<string, int> AchievementSteps = new Dictionary<string, int>();
		public static readonly HashSet<string> Revealed = new HashSet<string>();
		public static readonly HashSet<string> Unlocked = new HashSet<string>();
		// The screens opened, in order: "leaderboards" (all of them), "leaderboard <id>", "achievements".
		public static readonly List<string> Opened = new List<string>();

		// Cleared on EngineHost.Reset, as a new device.
		static PlayGamesHost()
		{
			EngineHost.Resetting += () =>
			{
				Account = null;
				Cancel = false;
				BestScores.Clear();
				AchievementSteps.Clear();
				Revealed.Clear();
				Unlocked.Clear();
				Opened.Clear();
			};
		}
	}
}
