// Stand-in for Soomla Profile (Facebook sign-in through Soomla): never logged in, so each social call fails through its event.
using System.Collections.Generic;

namespace Soomla.Profile
{
	public static class SoomlaProfile
	{
		const string NotLoggedIn = "Not logged in: no sign-in service is available.";

		public static void Initialize()
		{
		}

		public static bool IsLoggedIn(Provider provider)
		{
			return false;
		}

		public static void Login(Provider provider, string payload = "", Reward reward = null)
		{
			if (ProfileEvents.OnLoginStarted != null)
				ProfileEvents.OnLoginStarted(provider, false, payload);
			if (ProfileEvents.OnLoginFailed != null)
				ProfileEvents.OnLoginFailed(provider, "Login failed: no sign-in service is available.", false, payload);
		}

		public static UserProfile GetStoredUserProfile(Provider provider)
		{
			return null;
		}

		public static void GetContacts(Provider provider, bool reset, string payload)
		{
			if (ProfileEvents.OnGetContactsFailed != null)
				ProfileEvents.OnGetContactsFailed(provider, NotLoggedIn, payload);
		}

		public static void Invite(Provider provider, string inviteMessage, string dialogTitle, string payload)
		{
			if (ProfileEvents.OnInviteFailed != null)
				ProfileEvents.OnInviteFailed(provider, NotLoggedIn, payload);
		}

		// The reward would be given after a successful post; there is none here.
		public static void UpdateStoryDialog(Provider provider, string name, string caption, string description, string link, string picture, string payload, Reward reward)
		{
			if (ProfileEvents.OnSocialActionStarted != null)
				ProfileEvents.OnSocialActionStarted(provider, SocialActionType.UPDATE_STORY, payload);
			if (ProfileEvents.OnSocialActionFailed != null)
				ProfileEvents.OnSocialActionFailed(provider, SocialActionType.UPDATE_STORY, NotLoggedIn, payload);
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
