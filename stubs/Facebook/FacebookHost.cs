// The host's side of the Facebook stand-in (not the SDK's API): the device's account and the player's choice, set by the host, and what was sent.
using System.Collections.Generic;
using UnityEngine;

public static class FacebookHost
{
	// The device's Facebook account: none by default, so a sign-in is refused.
	public static FacebookAccount Account;
	// The player cancels the sign-in dialog.
	public static bool Cancel;
	// The messages of the invitations and the texts of the stories sent, for the host to read.
	public static readonly List<string> Invitations = new List<string>();
	public static readonly List<string> Stories = new List<string>();

	static FacebookHost()
	{
		EngineHost.Resetting += () =>
		{
			Account = null;
			Cancel = false;
			Invitations.Clear();
			Stories.Clear();
			FB.Session = null;
		};
	}
}

public class FacebookAccount
{
	public readonly string Id, FirstName;
	public readonly string[] FriendIds;

	public FacebookAccount(string id, string firstName, params string[] friendIds)
	{
		Id = id;
		FirstName = firstName;
		FriendIds = friendIds;
	}
}
