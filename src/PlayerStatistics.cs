/*
 * Keeps the player's lifetime and per-arena counters in KeyValueStorageCache under dotted keys
 * built by key(), and copies each write into User.CurrentUser.statistics. Load fills the cache
 * from a Statistics object. The getters and Increment methods then read and update the cache. Save
 * starts the asynchronous upload of the user's statistics, and PushToLeaderboards sends the cached
 * totals to global and per-arena leaderboards.
 */
using System;
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;

namespace MELDENEX
{
	public static class PlayerStatistics
	{
		private const string TAG_PLAYED = "gamesPlayed";
		private const string TAG_SCORE = "totalScore";
		private const string TAG_KILLS = "kills";
		private const string TAG_DEATHS = "deaths";
		private const string TAG_VICTORIES = "victories";
		private const string TAG_MONEY = "money";
		
		/// <summary>
		/// Tags that Load looks for in the global and per-arena dictionaries; a tag left out here
		/// is never copied into the cache on load.
		/// </summary>
		private static readonly string[] TAGS = new string[] {
			TAG_PLAYED, TAG_SCORE, TAG_KILLS, TAG_DEATHS, TAG_VICTORIES, TAG_MONEY
		};
		
		// (Stat tag) -> (accessor of the leaderboard id)
		private static readonly Dictionary<string, Func<Constants.Leaderboard.Entries, string>> STAT_LEADERBOARD_MAPPING = new Dictionary<string, Func<Constants.Leaderboard.Entries, string>> {
			{ TAG_SCORE, (e) => e.TotalPoints },
			{ TAG_KILLS, (e) => e.Kills },
			{ TAG_DEATHS, (e) => e.Deaths },
			{ TAG_VICTORIES, (e) => e.Victories },
			{ TAG_MONEY, (e) => e.MoneyEarned },
		};
		
		/// <summary>
		/// Joins the parts with dots under a fixed prefix, e.g. key("desert", "kills") gives
		/// "player.stats.desert.kills" and key("kills") gives "player.stats.kills".
		/// </summary>
		private static string key(params string[] args)
		{
			return "player.stats." + String.Join(".", args);
		}

		private static string keyAvgPos { get { return key("position"); } }

		private static string keyForfeits { get { return key("forfeits"); } }

		private static string keyBackflips { get { return key("backlips"); } }

		/// <summary>
		/// Load writes car counts with this same key form, built from the keys of carsUsed, so the
		/// two must stay in step.
		/// </summary>
		private static string keyCarUsed(Guid car) { return key(car.m_id, "used"); }

		/// <summary>
		/// Reads the lifetime total for a tag; IncrementArenaStat adds to this same key on every
		/// arena update.
		/// </summary>
		private static int GetGlobalStat(string statTag)
		{
			return KeyValueStorageCache.GetInt(key(statTag));
		}

		public static int gamesPlayed { get { return GetGlobalStat(TAG_PLAYED); } }
		public static int totalScore { get { return GetGlobalStat(TAG_SCORE); } }
		public static int victories { get { return GetGlobalStat(TAG_VICTORIES); } }
		public static int kills { get { return GetGlobalStat(TAG_KILLS); } }
		public static int deaths { get { return GetGlobalStat(TAG_DEATHS); } }
		public static int moneyEarned { get { return GetGlobalStat(TAG_MONEY); } }

		/// <summary>
		/// The setter writes the cache and the user's statistics but calls no save itself; Save
		/// starts the upload.
		/// </summary>
		public static float averagePosition
		{
			get
			{
				return KeyValueStorageCache.GetFloat(keyAvgPos);
			}
			set
			{
				KeyValueStorageCache.Set(keyAvgPos, value);
				User.CurrentUser.statistics.averagePosition = value;
			}
		}

		public static int forfeits
		{
			get
			{
				return KeyValueStorageCache.GetInt(keyForfeits);
			}
			set
			{
				KeyValueStorageCache.Set(keyForfeits, value);
				User.CurrentUser.statistics.forfeits = value;
			}
		}

		public static int backflips
		{
			get
			{
				return KeyValueStorageCache.GetInt(keyBackflips);
			}
			set
			{
				KeyValueStorageCache.Set(keyBackflips, value);
				User.CurrentUser.statistics.backflips = value;
			}
		}

		public static int GetTimesCarUsed(Guid car)
		{
			return KeyValueStorageCache.GetInt(keyCarUsed(car));
		}

		/// <summary>
		/// Read, add, write: a stored 4 becomes 5, which goes to the cache and to carsUsed under
		/// the car's id.
		/// </summary>
		public static void IncrementTimesCarUsed(Guid car)
		{
			int timesUsed = GetTimesCarUsed(car) + 1;
			KeyValueStorageCache.Set(keyCarUsed(car), timesUsed);
			User.CurrentUser.statistics.carsUsed[car.m_id] = timesUsed;
		}
		
		private static int GetArenaStat(string arena, string statTag)
		{
			return KeyValueStorageCache.GetInt(key(arena, statTag));
		}
		
		public static int GetGamesPlayed(string arena) { return GetArenaStat(arena, TAG_PLAYED); }
		public static int GetTotalScore(string arena) { return GetArenaStat(arena, TAG_SCORE); }
		public static int GetVictories(string arena) { return GetArenaStat(arena, TAG_VICTORIES); }
		public static int GetKills(string arena) { return GetArenaStat(arena, TAG_KILLS); }
		public static int GetDeaths(string arena) { return GetArenaStat(arena, TAG_DEATHS); }
		public static int GetMoneyEarned(string arena) { return GetArenaStat(arena, TAG_MONEY); }

		/// <summary>
		/// Adds value to both the lifetime and the arena counter, e.g. 10 global and 3 arena kills
		/// plus 2 give 12 and 5; both new totals go to the cache and to the user's statistics.
		/// value is added as given, so a negative value lowers both.
		/// </summary>
		private static void IncrementArenaStat(string arena, string statTag, int value)
		{
			string globalKey = key(statTag);
			string arenaKey = key(arena, statTag);
			
			int global = KeyValueStorageCache.GetInt(globalKey) + value;
			int arenaSpecific = KeyValueStorageCache.GetInt(arenaKey) + value;

			KeyValueStorageCache.Set(globalKey, global);
			KeyValueStorageCache.Set(arenaKey, arenaSpecific);
			
			var stats = User.CurrentUser.statistics;
			stats.globalStats[statTag] = global;
			stats.StatsForLevel(arena)[statTag] = arenaSpecific;
		}
		
		public static void IncrementGamesPlayed(string arena) { IncrementArenaStat(arena, TAG_PLAYED, 1); }
		public static void IncrementTotalScore(string arena, int value) { IncrementArenaStat(arena, TAG_SCORE, value); }
		public static void IncrementVictories(string arena) { IncrementArenaStat(arena, TAG_VICTORIES, 1); }
		public static void IncrementKills(string arena, int value) { IncrementArenaStat(arena, TAG_KILLS, value); }
		public static void IncrementDeaths(string arena, int value) { IncrementArenaStat(arena, TAG_DEATHS, value); }
		public static void IncrementMoneyEarned(string arena, int value) { IncrementArenaStat(arena, TAG_MONEY, value); }
		
		/// <summary>
		/// Only overwrites keys found in stats; nothing is cleared first, so values absent from
		/// stats keep what the cache already held.
		/// </summary>
		public static void Load(Statistics stats)
		{
			Debug.Log("Loading statistics");
			KeyValueStorageCache.Set(keyAvgPos, stats.averagePosition);
			KeyValueStorageCache.Set(keyForfeits, stats.forfeits);
			KeyValueStorageCache.Set(keyBackflips, stats.backflips);
			
			foreach (var car in stats.carsUsed)
				KeyValueStorageCache.Set(key(car.Key, "used"), car.Value);
			
			foreach (string tag in TAGS)
			{
				// A tag missing from the stored dictionary leaves its cached value untouched.
				if (stats.globalStats.ContainsKey(tag))
					KeyValueStorageCache.Set(key(tag), stats.globalStats.Get<int>(tag));
			}
			
			// details[arena] is indexed directly, so every arena listed in detailsKeys is expected
			// to have an entry.
			foreach (string arena in stats.detailsKeys)
			{
				foreach (string tag in TAGS)
				{
					if (stats.details[arena].ContainsKey(tag))
						KeyValueStorageCache.Set(key(arena, tag), stats.details[arena].Get<int>(tag));
				}
			}
		}

		public static void Save()
		{
			User.CurrentUser.statistics.SaveAsync();
		}

		/// <summary>
		/// Each mapped stat is sent twice, the lifetime total to the global board and the arena
		/// total to that arena's board; games played has no mapping and is not sent. PushScore
		/// drops null or empty ids and does nothing while not signed in.
		/// </summary>
		public static void PushToLeaderboards(string arena)
		{
			var globalEntries = Constants.Leaderboard.Global;
			var levelEntries = Constants.Leaderboard.GetEntriesForLevel(arena);
			
			foreach (var kvp in STAT_LEADERBOARD_MAPPING)
			{
				SocialPlatform.PushScore(kvp.Value(globalEntries), GetGlobalStat(kvp.Key));
				SocialPlatform.PushScore(kvp.Value(levelEntries), GetArenaStat(arena, kvp.Key));
			}
		}
	}
}
