// Stand-in for the Facebook Unity SDK (FB): sign-in stand-in, never logged in, so there is no user id or access token.
using System;

public static class FB
{
	public static string UserId
	{
		get { return string.Empty; }
	}

	public static string AccessToken
	{
		get { return string.Empty; }
	}

	public static DateTime AccessTokenExpiresAt
	{
		get { return DateTime.MinValue; }
	}
}
