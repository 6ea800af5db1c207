// Stand-in for Soomla Profile's ProfileEvents: the static events the sign-in stand-in raises.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Profile
{
	public static class ProfileEvents
	{
		/// <summary>
		/// Each starts null and returns to null on EngineHost's reset, where Soomla starts its
		/// events as empty delegates, so raisers must check for null first.
		/// </summary>
		public static Action<Provider, bool, string> OnLoginStarted;
		public static Action<Provider, bool, string> OnLoginCancelled;
		public static Action<Provider, string, bool, string> OnLoginFailed;
		public static Action<UserProfile, bool, string> OnLoginFinished;
		public static Action<Provider, SocialActionType, string> OnSocialActionStarted;
		public static Action<Provider, SocialActionType, string> OnSocialActionFinished;
		public static Action<Provider, SocialActionType, string> OnSocialActionCancelled;
		public static Action<Provider, SocialActionType, string, string> OnSocialActionFailed;
		public static Action<Provider, SocialPageData<UserProfile>, string> OnGetContactsFinished;
		public static Action<Provider, string, string> OnGetContactsFailed;
		public static Action<Provider, string, List<string>, string> OnInviteFinished;
		public static Action<Provider, string, string> OnInviteFailed;
		public static Action OnUserRatingEvent;

		static ProfileEvents()
		{
			EngineHost.Resetting += () =>
			{
				OnLoginStarted = null;
				OnLoginCancelled = null;
				OnLoginFailed = null;
				OnLoginFinished = null;
				OnSocialActionStarted = null;
				OnSocialActionFinished = null;
				OnSocialActionCancelled = null;
				OnSocialActionFailed = null;
				OnGetContactsFinished = null;
				OnGetContactsFailed = null;
				OnInviteFinished = null;
				OnInviteFailed = null;
				OnUserRatingEvent = null;
			};
		}
	}
}
