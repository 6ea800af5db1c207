// Stand-in for Soomla Profile (Facebook sign-in through Soomla) on the FB stand-in: signs in the device's account (FacebookHost); without a session each social call fails through its event.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Soomla.Profile
{
	public static class SoomlaProfile
	{
		const string NotLoggedIn = "Not logged in.";
		// Friends per page, as Facebook's Graph API pages them by default.
		const int ContactsPage = 25;
		static int s_contactsRead;

		static SoomlaProfile()
		{
			EngineHost.Resetting += () => s_contactsRead = 0;
		}

		public static void Initialize()
		{
		}

		public static bool IsLoggedIn(Provider provider)
		{
			return FB.Session != null;
		}

		// The sign-in dialog opens the device's account, unless the player cancels; a device without one is refused.
		public static void Login(Provider provider, string payload = "", Reward reward = null)
		{
			if (ProfileEvents.OnLoginStarted != null)
				ProfileEvents.OnLoginStarted(provider, false, payload);
			if (FacebookHost.Account == null)
			{
				if (ProfileEvents.OnLoginFailed != null)
					ProfileEvents.OnLoginFailed(provider, "Login failed: no Facebook account on this device.", false, payload);
			}
			else if (FacebookHost.Cancel)
			{
				if (ProfileEvents.OnLoginCancelled != null)
					ProfileEvents.OnLoginCancelled(provider, false, payload);
			}
			else
			{
				FB.Session = FacebookHost.Account;
				if (reward != null)
					reward.Give();
				if (ProfileEvents.OnLoginFinished != null)
					ProfileEvents.OnLoginFinished(GetStoredUserProfile(provider), false, payload);
			}
		}

		public static UserProfile GetStoredUserProfile(Provider provider)
		{
			var session = FB.Session;
			return session != null ? new UserProfile { ProfileId = session.Id, FirstName = session.FirstName } : null;
		}

		// One page of the friends' ids: reset starts again from the first page.
		public static void GetContacts(Provider provider, bool reset, string payload)
		{
			var session = FB.Session;
			if (session == null)
			{
				if (ProfileEvents.OnGetContactsFailed != null)
					ProfileEvents.OnGetContactsFailed(provider, NotLoggedIn, payload);
				return;
			}
			if (reset)
				s_contactsRead = 0;
			var page = new SocialPageData<UserProfile>();
			page.PageData = session.FriendIds.Skip(s_contactsRead).Take(ContactsPage).Select(id => new UserProfile { ProfileId = id }).ToList();
			s_contactsRead += page.PageData.Count;
			page.HasMore = s_contactsRead < session.FriendIds.Length;
			if (ProfileEvents.OnGetContactsFinished != null)
				ProfileEvents.OnGetContactsFinished(provider, page, payload);
		}

		// The request dialog sends the invitation to every friend.
		public static void Invite(Provider provider, string inviteMessage, string dialogTitle, string payload)
		{
			var session = FB.Session;
			if (session == null)
			{
				if (ProfileEvents.OnInviteFailed != null)
					ProfileEvents.OnInviteFailed(provider, NotLoggedIn, payload);
				return;
			}
			FacebookHost.Invitations.Add(inviteMessage);
			if (ProfileEvents.OnInviteFinished != null)
				ProfileEvents.OnInviteFinished(provider, Guid.NewGuid().ToString("N"), session.FriendIds.ToList(), payload);
		}

		// The story is posted and its reward given.
		public static void UpdateStoryDialog(Provider provider, string name, string caption, string description, string link, string picture, string payload, Reward reward)
		{
			if (ProfileEvents.OnSocialActionStarted != null)
				ProfileEvents.OnSocialActionStarted(provider, SocialActionType.UPDATE_STORY, payload);
			if (FB.Session == null)
			{
				if (ProfileEvents.OnSocialActionFailed != null)
					ProfileEvents.OnSocialActionFailed(provider, SocialActionType.UPDATE_STORY, NotLoggedIn, payload);
				return;
			}
			FacebookHost.Stories.Add(name);
			if (reward != null)
				reward.Give();
			if (ProfileEvents.OnSocialActionFinished != null)
				ProfileEvents.OnSocialActionFinished(provider, SocialActionType.UPDATE_STORY, payload);
		}

		// Opening the store's rating page needs no sign-in: it raises the rating event.
		public static void OpenAppRatingPage()
		{
			if (ProfileEvents.OnUserRatingEvent != null)
				ProfileEvents.OnUserRatingEvent();
		}
	}

	public sealed class Provider
	{
		public static readonly Provider FACEBOOK = new Provider("facebook");

		readonly string m_name;

		Provider(string name)
		{
			m_name = name;
		}

		public override string ToString()
		{
			return m_name;
		}
	}

	public enum SocialActionType { UPDATE_STORY }

	public class UserProfile
	{
		public string ProfileId;
		public string FirstName;
	}

	public class SocialPageData<T>
	{
		public List<T> PageData;
		public bool HasMore;
	}
}
