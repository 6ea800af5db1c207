// Stand-in for Google Play Games (GooglePlayGames.BasicApi.PlayGamesClientConfiguration): the default client settings.
namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public static readonly PlayGamesClientConfiguration DefaultConfiguration = new PlayGamesClientConfiguration();
	}
}
