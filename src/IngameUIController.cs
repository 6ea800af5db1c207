/*
 * Drives the in-match UI, toggling the pause menu and the end screen. After a match it steps the
 * player through the earnings and level-up pages, then goes to the main menu, sometimes through an
 * interstitial ad. ShowEndScreen stores the score and level name that a Facebook share later
 * posts. It also pushes EndGameNextClicked onto the escape stack, so Back acts like Next. Soomla
 * profile events hide the share button while a login or post runs and show it again on failure or
 * cancel. Handlers are added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using Soomla.Profile;

namespace MELDENEX
{
	public class IngameUIController : MonoBehaviour
	{
		public GameObject m_pauseButton;
		public GameObject m_HUD;
		public GameObject m_pauseMenu;

		public GameObject m_endScreen;
		public GameObject m_earningsScreen;
		public GameObject m_creditsAndGoldLine;
		public Text m_gold;
		public GameObject[] m_goldElements;
		public Text m_credits;
		public GameObject[] m_creditsElements;
		public GameObject m_levelUpLine;
		public Text m_level;
		public GameObject[] m_levelUpGoldElements;
		public GameObject m_nextButton;
		public int m_mainMenuIndex;
		public GameObject m_facebookButton;

		bool m_showEarnings;
		bool m_showLevelUp;
		string m_levelName;
		int m_score;

		void Awake()
		{
			ProfileEvents.OnLoginStarted += OnFBLoginStart;
			ProfileEvents.OnLoginFailed += OnFBLoginError;
			ProfileEvents.OnLoginCancelled += OnFBLoginError;
			ProfileEvents.OnLoginFinished += OnFBLoginSuccess;

			ProfileEvents.OnSocialActionStarted += OnFBPostStarted;
			ProfileEvents.OnSocialActionCancelled += OnFBPostError;
			ProfileEvents.OnSocialActionFailed += OnFBPostError;

			Ads.instance.OnInterstitialClosed += OnInterstitialClosed;
		}

		void OnDestroy()
		{
			ProfileEvents.OnLoginStarted -= OnFBLoginStart;
			ProfileEvents.OnLoginFailed -= OnFBLoginError;
			ProfileEvents.OnLoginCancelled -= OnFBLoginError;
			ProfileEvents.OnLoginFinished -= OnFBLoginSuccess;

			ProfileEvents.OnSocialActionStarted -= OnFBPostStarted;
			ProfileEvents.OnSocialActionCancelled -= OnFBPostError;
			ProfileEvents.OnSocialActionFailed -= OnFBPostError;

			Ads.instance.OnInterstitialClosed -= OnInterstitialClosed;
		}

		void Start()
		{
			Ads.instance.LoadInterstitial();
		}

		public void ShowPauseMenu()
		{
			m_pauseButton.SetActive(false);
			m_pauseMenu.SetActive(true);
			m_endScreen.SetActive(false);
		}


		public void HidePauseMenu()
		{
			m_pauseButton.SetActive(true);
			m_pauseMenu.SetActive(false);
			m_endScreen.SetActive(false);
		}

		/// <summary>
		/// Resets to the first end-screen page. The credit and gold rows only show for amounts
		/// above zero. The extra gold rows on the level-up line only show when the current level is
		/// a multiple of 5, for example at level 10 but not at 12.
		/// </summary>
		public void ShowEndScreen(string levelName, int score, int credits, int gold, int levelUp)
		{
			m_pauseButton.SetActive(false);
			m_pauseMenu.SetActive(false);
			m_HUD.SetActive(false);
			m_endScreen.SetActive(true);
			m_earningsScreen.SetActive(false);
			m_nextButton.SetActive(true);

			m_levelName = levelName;
			m_score = score;

			m_credits.text = string.Format("+{0}", credits);
			System.Array.ForEach(m_creditsElements, go => go.SetActive(credits > 0));
			m_gold.text = string.Format("+{0}", gold);
			System.Array.ForEach(m_goldElements, go => go.SetActive(gold > 0));

			m_showEarnings = credits > 0 || gold > 0;
			m_showLevelUp = levelUp > 0;

			m_level.text = PlayerLeveling.level.ToString();
			System.Array.ForEach(m_levelUpGoldElements, go => go.SetActive(PlayerLeveling.level % 5 == 0));

			EscapeStack.instance.PushAction(EndGameNextClicked);
		}

		/// <summary>
		/// Each call advances one page. It opens the earnings page if there are earnings and it is
		/// not yet open, then the level-up line if needed, and otherwise leaves. Each page pushes
		/// this method onto the escape stack again, so Back keeps advancing. With no earnings and
		/// no level-up, the first call leaves at once.
		/// </summary>
		public void EndGameNextClicked()
		{
			if (m_showEarnings && !m_earningsScreen.activeSelf)
			{
				m_earningsScreen.SetActive(true);

				m_creditsAndGoldLine.SetActive(true);
				m_levelUpLine.SetActive(false);

				EscapeStack.instance.PushAction(EndGameNextClicked);
			}
			else if (m_showLevelUp && !m_levelUpLine.activeSelf)
			{
				m_earningsScreen.SetActive(true);

				m_creditsAndGoldLine.SetActive(false);
				m_levelUpLine.SetActive(true);

				EscapeStack.instance.PushAction(EndGameNextClicked);
			}
			else
			{
				// The ad only shows when the balance of the no-ads item is zero and an ad is
				// loaded. In that case the main menu loads later from OnInterstitialClosed.
				if (VirtualEconomy.GetBalance(VirtualEconomy.s_noAds) == 0 && Ads.instance.IsInterstitialLoaded())
				{
					Ads.instance.ShowInterstitial();
				}
				else
				{
					Application.LoadLevel(m_mainMenuIndex);
				}
			}
		}

		public void FacebookShare()
		{
			if (SoomlaProfile.IsLoggedIn(Provider.FACEBOOK))
			{
				DoFBShare();
			}
			else
			{
				SoomlaProfile.Login(Provider.FACEBOOK);
			}
		}

		private void DoFBShare()
		{
			// The share reward is 1000 of the credits item, on a schedule that allows it any
			// number of times.
			Soomla.VirtualItemReward reward = new Soomla.VirtualItemReward(
				"fbReward", "Facebook share reward",
				"credits", 1000);
			reward.Schedule = Soomla.Schedule.AnyTimeUnLimited();
			SoomlaProfile.UpdateStoryDialog(
				Provider.FACEBOOK,
				string.Format("I scored {0} points on {1}! Join me in Extreme Gear: Demolition Arena", m_score, m_levelName),
				"Extreme Gear: Demolition Arena",
				string.Empty,
				"https://share.example/extreme-gear",
				"https://images.example/extreme-gear/share.jpg",
				string.Empty,
				reward);
		}

		void OnFBLoginStart(Provider provider, bool autoLogin, string payload)
		{
			m_facebookButton.SetActive(false);
		}

		/// <summary>
		/// Two overloads let one name serve both the failed and the cancelled login events, whose
		/// signatures differ.
		/// </summary>
		void OnFBLoginError(Provider provider, string message, bool autoLogin, string payload)
		{
			m_facebookButton.SetActive(true);
		}

		void OnFBLoginError(Provider provider, bool autoLogin, string payload)
		{
			m_facebookButton.SetActive(true);
		}

		/// <summary>
		/// Any finished login opens the share dialog, which continues a share that FacebookShare
		/// first had to log in for.
		/// </summary>
		void OnFBLoginSuccess(UserProfile profile, bool autoLogin, string payload)
		{
			DoFBShare();
		}

		void OnFBPostStarted(Provider provider, SocialActionType action, string payload)
		{
			m_facebookButton.SetActive(false);
		}

		void OnFBPostError(Provider provider, SocialActionType action, string payload)
		{
			m_facebookButton.SetActive(true);
		}

		void OnFBPostError(Provider provider, SocialActionType action, string message, string payload)
		{
			m_facebookButton.SetActive(true);
		}

		void OnInterstitialClosed()
		{
			Application.LoadLevel(m_mainMenuIndex);
		}
	}
}
