/*
 * Holds fixed identifiers and defaults: per-level sets of six leaderboard id strings, chosen by
 * level name through GetEntriesForLevel, key strings for the option settings, and a default value
 * for those keys in Options.Defaults. Nothing here changes at runtime; every member is a constant
 * or a readonly field set once.
 */
namespace MELDENEX
{
	public static class Constants
	{
		public static class Leaderboard
		{
			/// <summary>
			/// Six leaderboard ids for one scope, one for each tracked statistic: total points,
			/// best single-game points, kills, deaths, victories and money. An instance cannot
			/// change once built.
			/// </summary>
			public class Entries
			{
				public readonly string TotalPoints;
				public readonly string OneGameTotalPoints;

				public readonly string Kills;
				public readonly string Deaths;

				public readonly string Victories;

				public readonly string MoneyEarned;

				/// <summary>
				/// Built with the private constructor, so every id on it is null;
				/// GetEntriesForLevel returns it for any level name it does not know.
				/// </summary>
				public static readonly Entries Empty = new Entries();

				private Entries() { }

				/// <summary>
				/// Arguments fill the fields in declared order, and the money argument fills
				/// MoneyEarned.
				/// </summary>
				public Entries( string totalPoints, string oneGameTP, string kills, string deaths, string victories, string money )
				{
					TotalPoints = totalPoints;
					OneGameTotalPoints = oneGameTP;

					Kills = kills;
					Deaths = deaths;

					Victories = victories;

					MoneyEarned = money;
				}
			}

			/// <summary>
			/// GetEntriesForLevel never returns this set, so callers reach it only by naming the
			/// field.
			/// </summary>
			public static readonly Entries Global = new Entries( "GLOBAL_TOTALPOINTS_LEADERBOARD_ID", "GLOBAL_ONEGAMETOTALPOINTS_LEADERBOARD_ID", "GLOBAL_KILLS_LEADERBOARD_ID", "GLOBAL_DEATHS_LEADERBOARD_ID", "GLOBAL_VICTORIES_LEADERBOARD_ID", "GLOBAL_MONEYRECORD_LEADERBOARD_ID" );

			public static readonly Entries Hangar = new Entries( "HANGAR_TOTALPOINTS_LEADERBOARD_ID", "HANGAR_ONEGAMETOTALPOINTS_LEADERBOARD_ID", "HANGAR_KILLS_LEADERBOARD_ID", "HANGAR_DEATHS_LEADERBOARD_ID", "HANGAR_VICTORIES_LEADERBOARD_ID", "HANGAR_MONEYRECORD_LEADERBOARD_ID" );

			public static readonly Entries Skatepark = new Entries( "SKATEPARK_TOTALPOINTS_LEADERBOARD_ID", "SKATEPARK_ONEGAMETOTALPOINTS_LEADERBOARD_ID", "SKATEPARK_KILLS_LEADERBOARD_ID", "SKATEPARK_DEATHS_LEADERBOARD_ID", "SKATEPARK_VICTORIES_LEADERBOARD_ID", "SKATEPARK_MONEYRECORD_LEADERBOARD_ID" );

			public static readonly Entries Funpark = new Entries( "FUNPARK_TOTALPOINTS_LEADERBOARD_ID", "FUNPARK_ONEGAMETOTALPOINTS_LEADERBOARD_ID", "FUNPARK_KILLS_LEADERBOARD_ID", "FUNPARK_DEATHS_LEADERBOARD_ID", "FUNPARK_VICTORIES_LEADERBOARD_ID", "FUNPARK_MONEYRECORD_LEADERBOARD_ID" );

			public static readonly Entries Stadium = new Entries( "STADIUM_TOTALPOINTS_LEADERBOARD_ID", "STADIUM_ONEGAMETOTALPOINTS_LEADERBOARD_ID", "STADIUM_KILLS_LEADERBOARD_ID", "STADIUM_DEATHS_LEADERBOARD_ID", "STADIUM_VICTORIES_LEADERBOARD_ID", "STADIUM_MONEYRECORD_LEADERBOARD_ID" );

			public static readonly Entries Warship = new Entries( "WARSHIP_TOTALPOINTS_LEADERBOARD_ID", "WARSHIP_ONEGAMETOTALPOINTS_LEADERBOARD_ID", "WARSHIP_KILLS_LEADERBOARD_ID", "WARSHIP_DEATHS_LEADERBOARD_ID", "WARSHIP_VICTORIES_LEADERBOARD_ID", "WARSHIP_MONEYRECORD_LEADERBOARD_ID" );

			public static readonly Entries SpaceHangar = new Entries( "SPACEHANGAR_TOTALPOINTS_LEADERBOARD_ID", "SPACEHANGAR_ONEGAMETOTALPOINTS_LEADERBOARD_ID", "SPACEHANGAR_KILLS_LEADERBOARD_ID", "SPACEHANGAR_DEATHS_LEADERBOARD_ID", "SPACEHANGAR_VICTORIES_LEADERBOARD_ID", "SPACEHANGAR_MONEYRECORD_LEADERBOARD_ID" );

			public static readonly Entries NFunpark = new Entries( "NFUNPARK_TOTALPOINTS_LEADERBOARD_ID", "NFUNPARK_ONEGAMETOTALPOINTS_LEADERBOARD_ID", "NFUNPARK_KILLS_LEADERBOARD_ID", "NFUNPARK_DEATHS_LEADERBOARD_ID", "NFUNPARK_VICTORIES_LEADERBOARD_ID", "NFUNPARK_MONEYRECORD_LEADERBOARD_ID" );

			/// <summary>
			/// Maps a level name to its id set by exact, case-sensitive match; for example
			/// "Skatepark" gives Skatepark, while "skatepark", null or any unlisted name falls
			/// through to Entries.Empty.
			/// </summary>
			public static Entries GetEntriesForLevel( string level )
			{
				switch( level )
				{
				case "Hangar":
					return Hangar;

				case "Skatepark":
					return Skatepark;

				case "Funpark":
					return Funpark;

				case "Stadium":
					return Stadium;

				case "Warship":
					return Warship;

				case "SpaceHangar":
					return SpaceHangar;

				// The level name and the field name differ here: "NightFunpark" maps to NFunpark.
				case "NightFunpark":
					return NFunpark;

				default:
					break;
				}

				return Entries.Empty;
			}
		}

		/// <summary>
		/// Option key strings; a few differ from their member names, such as InputSensitivity,
		/// whose key is "InputSensi", and MusicMute, whose key is "MusicMuted".
		/// </summary>
		public static class Options
		{
			public const string QualityDetected		= "QualityDetected";

			public const string InputType 			= "InputType";
			public const string InputSensitivity 	= "InputSensi";

			public const string MusicVolume 		= "MusicVolume";
			public const string MusicMute 			= "MusicMuted";

			public const string SoundVolume 		= "SoundVolume";
			public const string SoundMute 			= "SoundMuted";

			public const string GraphicShadows		= "GraphicShadows";
			public const string CrashParticles 		= "CrashParticles";

			public const string HUDDamage 			= "HUDDamage";
			public const string HUDScore			= "HUDScore";
			public const string HUDPosition			= "HUDPosition";
			public const string HUDTime				= "HUDTime";

			public const string Camera				= "Camera";

			/// <summary>
			/// Members share their names with the keys in Options, so each key pairs with the value
			/// of the same name; QualityDetected has no default here.
			/// </summary>
			public static class Defaults
			{
				public const int InputType = 3;
				public const float InputSensitivity = 1.2f;

				public const float MusicVolume = 0.9f;
				public const bool MusicMute = false;

				public const float SoundVolume = 0.9f;
				public const bool SoundMute = false;

				public const bool GraphicShadows = true;
				/// <summary>
				/// An int, while GraphicShadows just above it is a bool.
				/// </summary>
				public const int  CrashParticles = 1;

				public const bool HUDDamage			= true;
				public const bool HUDScore			= true;
				public const bool HUDPosition		= true;
				public const bool HUDTime			= true;

				public const int Camera				= 0;
			}
		}
	}
}
