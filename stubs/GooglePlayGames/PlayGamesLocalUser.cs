// Stand-in for Google Play Games (GooglePlayGames.PlayGamesLocalUser): Social.localUser once the platform is active; signs in through it.
using System;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		readonly PlayGamesPlatform m_platform;

		internal PlayGamesLocalUser(PlayGamesPlatform platform)
		{
			m_platform = platform;
		}

		public bool authenticated { get { return m_platform.IsAuthenticated(); } }

		public void Authenticate(Action<bool> callback)
		{
			m_platform.Authenticate(callback);
		}
	}
}
