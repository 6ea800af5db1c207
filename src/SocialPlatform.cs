/*
 * Wraps Unity's Social API with Google Play Games for sign-in, leaderboards and achievements.
 * Authenticate activates Play Games as the Social backend and should run first. Until the local
 * user is authenticated, the show, push and achievement methods return without acting. Achievement
 * progress is also counted in KeyValueStorageCache, so unlock checks read the cached count.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace MELDENEX
{
	public static class SocialPlatform
	{
		public static bool authenticated { get { return Social.localUser.authenticated; } }
		
		public static void Authenticate(Action<bool> callback = null)
		{
			PlayGamesPlatform.InitializeInstance(PlayGamesClientConfiguration.DefaultConfiguration);
			PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
			PlayGamesPlatform.Activate();
			
			Social.localUser.Authenticate(callback);
		}

		public static void ShowLeaderboard()
		{
			if (!authenticated) return;
			
			Social.ShowLeaderboardUI();
		}
		
		public static void ShowLeaderboard(string leaderboardId)
		{
			if (!authenticated) return;
			
			PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId);
		}
		
		public static void PushScore(string leaderboardId, int score)
		{
			if (string.IsNullOrEmpty(leaderboardId))
			{
				Debug.LogWarning("Trying to push score to an undefined leaderboard");
				return;
			}
			
			if (!authenticated) return;
			
			Social.ReportScore(score, leaderboardId, null);
		}
		
		public static void ShowAchievements()
		{
			if (!authenticated) return;
			
			Social.ShowAchievementsUI();
		}

		/// <summary>
		/// The key comes from the lower-cased class name of the achievement's logic, so
		/// achievements with the same logic type share one counter.
		/// </summary>
		private static string AchievementProgressKey(Achievement achievement)
		{
			return "achievement." + achievement.m_logic.GetType().Name.ToLower() + ".progress";
		}

		public static bool IsAchievementUnlocked(Achievement achievement)
		{
			string key = AchievementProgressKey(achievement);
			return KeyValueStorageCache.GetInt(key) >= achievement.m_highBound;
		}

		public static void UnhideAchievement(Achievement achievement)
		{
			if (!authenticated) return;
			
			// Reporting 0 percent reveals the achievement; SetStepsAtLeast then raises the
			// platform's steps to the cached count.
			Social.ReportProgress(achievement.platformId, 0, null);
			
			int progress = KeyValueStorageCache.GetInt(AchievementProgressKey(achievement));
			PlayGamesPlatform.Instance.SetStepsAtLeast(achievement.platformId, progress, null);
		}
		
		public static void IncrementAchievementProgress(Achievement achievement, int amount)
		{
			if (String.IsNullOrEmpty(achievement.platformId)) return;
			if (!authenticated || amount < 1) return;
			
			string key = AchievementProgressKey(achievement);

			// A one-step achievement is reported as 100 percent and stored as 1. Others add amount
			// on the platform and cache the sum capped at m_highBound, e.g. 8 of 10 plus 5 caches
			// 10.
			if (achievement.m_highBound == 1)
			{
				Social.ReportProgress(achievement.platformId, 100.0f, null);
				KeyValueStorageCache.Set(key, 1);
			}
			else
			{
				int previous = KeyValueStorageCache.GetInt(key);
				PlayGamesPlatform.Instance.IncrementAchievement(achievement.platformId, amount, null);
				KeyValueStorageCache.Set(key, Mathf.Min(previous + amount, achievement.m_highBound));
			}

		}
	}
}
