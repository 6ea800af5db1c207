// Stand-in for the Facebook Unity SDK (FB): the session of the device's account (FacebookHost), opened by a sign-in; empty while logged out.
using System;
using System.Runtime.CompilerServices;

// Soomla Profile opens and reads the session.
[assembly: InternalsVisibleTo("Soomla")]

public static class FB
{
	static string s_token;
	static DateTime s_expiresAt;
	static FacebookAccount s_session;

	// The signed-in account, or null; opening it gives a new access token, valid 60 days as Facebook's long-lived ones.
	internal static FacebookAccount Session
	{
		get { return s_session; }
		set
		{
			s_session = value;
			s_token = value != null ? "EAA" + Guid.NewGuid().ToString("N") : null;
			s_expiresAt = value != null ? DateTime.UtcNow.AddDays(60) : DateTime.MinValue;
		}
	}

	public static string UserId
	{
		get { return s_session != null ? s_session.Id : string.Empty; }
	}

	public static string AccessToken
	{
		get { return s_token ?? string.Empty; }
	}

	public static DateTime AccessTokenExpiresAt
	{
		get { return s_expiresAt; }
	}
}
