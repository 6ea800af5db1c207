/*
 * Drives the sign-up and login screen against a Parse backend: email sign-up, two-step email
 * login, password reset and Facebook login through Soomla Profile. Each flow checks its input,
 * swaps its controls for m_spinner, and chains Parse tasks whose continuations change the UI only
 * through RunInMainThread or the Show helpers. A successful login passes through OnLoginTask,
 * which fetches the user's statistics, inventory and miscellaneous storage and hands them to the
 * game's restore methods. LoadNext then switches to scene m_nextScene. The static Soomla login
 * events are subscribed in Awake and removed in OnDestroy, so a destroyed screen stops receiving
 * them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Soomla.Profile;
using Soomla.Store;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Parse;

namespace MELDENEX
{
	public class Login : MultithreadedBehaviour
	{
		public GameObject m_spinner;

		public GameObject m_signupControls;
		public InputField m_nameField;
		public InputField m_signupEmailField;
		public Text m_signupError;

		public GameObject m_loginControls;
		public InputField m_loginEmailField;
		public GameObject m_passwordObject;
		public InputField m_passwordField;
		public Text m_loginError;

		/// <summary>
		/// Alphabet for RandomString. Each character is picked by index into this 68-character
		/// string, so its length is the modulus used there.
		/// </summary>
		private const string CHARS = "abcdefghighklmnopqrstuvwxyzABCDEFGHIJKLMNOPKRSTUVWXYZ0123456789+-?/=";

		/// <summary>
		/// Shared cryptographic generator that supplies the bytes behind every character
		/// RandomString picks.
		/// </summary>
		private static readonly RandomNumberGenerator s_random = RandomNumberGenerator.Create();

		public int m_nextScene;

		private void Awake()
		{
			Soomla.Profile.ProfileEvents.OnLoginStarted += FacebookLoginStarted;
			Soomla.Profile.ProfileEvents.OnLoginCancelled += FacebookLoginError;
			Soomla.Profile.ProfileEvents.OnLoginFailed += FacebookLoginError;
			Soomla.Profile.ProfileEvents.OnLoginFinished += FacebookLoginSuccess;
		}

		private void Start()
		{
			// A session already exists, so the statistics fetch is started without waiting and the
			// screen moves straight on. OnLoginTask is not run on this path.
			if (User.CurrentUser != null)
			{
				m_spinner.SetActive(true);
				User.CurrentUser.statistics.FetchIfNeededAsync();
				LoadNext();
			}
			else
				ShowSignupControls(true);
		}

		private void OnDestroy()
		{
			Soomla.Profile.ProfileEvents.OnLoginStarted -= FacebookLoginStarted;
			Soomla.Profile.ProfileEvents.OnLoginCancelled -= FacebookLoginError;
			Soomla.Profile.ProfileEvents.OnLoginFailed -= FacebookLoginError;
			Soomla.Profile.ProfileEvents.OnLoginFinished -= FacebookLoginSuccess;
		}

		public void Signup()
		{
			if (string.IsNullOrEmpty(m_nameField.text))
			{
				m_signupError.text = "Please enter a name";
				m_signupError.enabled = true;
				return;
			}

			if (!string.IsNullOrEmpty(m_signupEmailField.text))
			{
				if (!Email.IsValid(m_signupEmailField.text.ToLower()))
				{
					m_signupError.text = "Invalid email address";
					m_signupError.enabled = true;
					return;
				}
			}

			// Accounts without an email get a username of 8 random characters followed by the
			// device identifier. For example, a 40-character device id gives a 48-character
			// username.
			string username = null;
			if (!string.IsNullOrEmpty(m_signupEmailField.text))
				username = m_signupEmailField.text.ToLower();
			else
				username = RandomString(8) + SystemInfo.deviceUniqueIdentifier;

			// The password is the device identifier plus 8 random characters. It is not shown to
			// the player or kept by this class.
			User user = new User()
			{
				Username = username,
				Password = SystemInfo.deviceUniqueIdentifier + RandomString(8),
				Email = string.IsNullOrEmpty(m_signupEmailField.text) ? null : m_signupEmailField.text.ToLower(),
				playerName = m_nameField.text,
			};

			ShowSignupControls(false);

			// The continuation may run off the Unity main thread, which is why the error text
			// below is set inside RunInMainThread.
			user.SignUpAsync().ContinueWith(delegate(Task task)
			{
				if (task.IsCanceled || task.IsFaulted)
				{
					// Only the first inner exception is inspected. A Parse error code of
					// UsernameTaken or EmailTaken switches to the already-registered message, and
					// any other cause keeps the connection message.
					Exception e = task.Exception.InnerExceptions[0];

					string errorMessage = "Signup error. Please check your internet connection.";

					Parse.ParseException.ErrorCode errorCode = Parse.ParseException.ErrorCode.OtherCause;
					if(e is ParseException)
						errorCode = (e as ParseException).Code;
					else if(e is Parse.ParseException)
						errorCode = (e as Parse.ParseException).Code;

					if (errorCode == Parse.ParseException.ErrorCode.UsernameTaken ||
					         errorCode == Parse.ParseException.ErrorCode.EmailTaken)
						errorMessage = "This email address is already registered.";

					ShowSignupControls(true);
					RunInMainThread(() =>
					                {
						m_signupError.text = errorMessage;
						m_signupError.enabled = true;
					});

					Debug.LogError(string.Format("{0} ({1})\n{2}", e.Message, errorCode, e.StackTrace));
				}
				else
					LoadNext();
			});
		}

		public void NormalLogin()
		{
			if (string.IsNullOrEmpty(m_loginEmailField.text))
			{
				m_loginError.text = "Please enter your email address";
				m_loginError.enabled = true;
				return;
			}

			if (!Email.IsValid(m_loginEmailField.text))
			{
				m_loginError.text = "Invalid email address";
				m_loginError.enabled = true;
				return;
			}

			// Login takes two presses. The first, while the password field is hidden, only checks
			// that a user with this username exists. The second, with the password shown, performs
			// the actual login.
			if(!m_passwordObject.activeSelf)
			{
				ShowLoginControls(false);

				// The lowercased email is looked up as the username, matching how Signup stores
				// email accounts.
				ParseUser.Query.WhereEqualTo("username", m_loginEmailField.text.ToLower()).FirstAsync().ContinueWith
				(delegate(Task<ParseUser> task)
				 {
					// Controls come back whatever the lookup result. On success the email is
					// locked and the password field revealed, which sends the next press to the
					// other branch.
					ShowLoginControls(true);
					if(task.IsCanceled || task.IsFaulted)
						RunInMainThread(() =>
						                {
							m_loginError.text = "No user found with this email address or no Internet connection";
							m_loginError.enabled = true;
						});
					else
						RunInMainThread(() =>
						                {
							m_loginError.enabled = false;
							m_loginEmailField.text = m_loginEmailField.text.ToLower();
							m_loginEmailField.interactable = false;
							m_passwordObject.SetActive(true);
						});
				});
			}
			else
			{
				if (string.IsNullOrEmpty(m_passwordField.text))
				{
					m_loginError.text = "Please enter your password";
					m_loginError.enabled = true;
					return;
				}

				ShowLoginControls(false);

				// Any failure, including a network error, is reported to the player as a wrong
				// password.
				ParseUser.LogInAsync(m_loginEmailField.text.ToLower(), m_passwordField.text).ContinueWith(delegate(Task<ParseUser> task)
				{
					if (task.IsCanceled || task.IsFaulted)
					{
						ShowLoginControls(true);
						RunInMainThread(() =>
						                {
							m_loginError.text = "Wrong password";
							m_loginError.enabled = true;
						});
					}
					else
					{
						// The scene is loaded once OnLoginTask's task completes, whether it
						// succeeded or faulted.
						User user = task.Result as User;

						// Initialize statistics
						OnLoginTask(user).ContinueWith(_ => LoadNext());
					}
				});
			}
		}

		public void PasswordReset()
		{
			ShowLoginControls(false);

			// The reset request uses the lowercased email field without the checks NormalLogin
			// applies. The success message shows the field's text as typed.
			ParseUser.RequestPasswordResetAsync(m_loginEmailField.text.ToLower()).ContinueWith(
				delegate(Task task)
				{
					ShowLoginControls(true);
					if(task.IsCanceled || task.IsFaulted)
					{
						RunInMainThread(() =>
						                {
							m_loginError.text = "Error while sending password";
							m_loginError.enabled = true;
						});
						Debug.LogException(task.Exception.InnerExceptions[0]);
					}
					else
					{
						RunInMainThread(() =>
						                {
							m_loginError.text = "Instructions to change your password have been sent to " + m_loginEmailField.text;
							m_loginError.enabled = true;
						});
					}
				});
		}

		/// <summary>
		/// When Soomla already holds a Facebook session, the Parse login runs at once. Otherwise
		/// Soomla's login is started, and its OnLoginFinished event reaches DoFacebookLogin through
		/// FacebookLoginSuccess.
		/// </summary>
		public void FacebookLogin()
		{
			if(SoomlaProfile.IsLoggedIn(Provider.FACEBOOK))
				DoFacebookLogin();
			else
				SoomlaProfile.Login(Provider.FACEBOOK, string.Empty, null);
		}

		private void DoFacebookLogin()
		{
			UserProfile profile = SoomlaProfile.GetStoredUserProfile(Provider.FACEBOOK);

			// Logs into Parse with the Facebook user id, access token and expiry from FB. A
			// failure restores the sign-up controls, logs the exception and rethrows it, so the
			// continuation's task faults.
			ParseFacebookUtils.LogInAsync(FB.UserId, FB.AccessToken, FB.AccessTokenExpiresAt).ContinueWith(delegate(Task<ParseUser> task)
			{
				if (task.IsCanceled || task.IsFaulted)
				{
					ShowSignupControls(true);
					Exception e = task.IsFaulted ? task.Exception.InnerExceptions[0] : new TaskCanceledException(task);
					Debug.LogException(e);
					throw e;
				}

				// Initialize statistics
				User user = task.Result as User;

				// A missing player name is taken from the Facebook first name, cut to at most 12
				// characters. A 15-letter name keeps its first 12 letters, while a 5-letter one
				// stays whole.
				if (!user.hasPlayerName)
					user.playerName = profile.FirstName.Substring(0, Mathf.Min(12, profile.FirstName.Length));
				user.facebookId = FB.UserId;

				// Saving the user and fetching its data run in parallel, and LoadNext follows once
				// both have finished, whatever their outcome.
				return Task.WhenAll(new Task[]{user.SaveAsync(), OnLoginTask(user)}).ContinueWith(_ => LoadNext());
			});
		}

		#region Social login
		private void FacebookLoginStarted(Provider provider, bool autologin, string payload)
		{
			ShowSignupControls(false);
		}

		private void FacebookLoginError(Provider provider, bool autologin, string payload)
		{
			ShowSignupControls(true);
		}

		private void FacebookLoginError(Provider provider, string message, bool autologin, string payload)
		{
			ShowSignupControls(true);
		}

		/// <summary>
		/// Automatic logins are skipped here, so only a login the player started leads on to the
		/// Parse login.
		/// </summary>
		private void FacebookLoginSuccess(UserProfile profile, bool autologin, string payload)
		{
			if (!autologin)
				DoFacebookLogin();
		}
		#endregion

		#region Login Tasks
		/// <summary>
		/// Builds one fetch task per piece of data the user has, so a user with none completes at
		/// once. A statistics failure only logs and yields null, while inventory and storage
		/// failures are rethrown and fault the combined task.
		/// </summary>
		private Task OnLoginTask(User user)
		{
			// Initialize statistics
			List<Task> fetchList = new List<Task>();
			if(user.hasStatistics)
				fetchList.Add(user.statistics.FetchIfNeededAsync().ContinueWith(t => StatisticsFetchResult(t)).Unwrap());
			if(user.hasInventory)
				fetchList.Add(user.inventory.FetchIfNeededAsync().ContinueWith(t => InventoryFetchResult(t)).Unwrap());
			if(user.hasMiscStorage)
				fetchList.Add(user.miscStorage.FetchIfNeededAsync().ContinueWith(t => MiscStorageFetchResult(t)).Unwrap());

			return Task.WhenAll(fetchList);
		}

		private Task<Statistics> StatisticsFetchResult(Task<Statistics> task)
		{
			if(!task.IsCanceled && !task.IsFaulted)
			{
				// Fetches every statistics detail object first. PlayerStatistics is then loaded on
				// the main thread even if that fetch failed, because StatisticsDetailsFetchResult
				// only logs.
				return ParseObject.FetchAllIfNeededAsync(task.Result.details.Values).ContinueWith(StatisticsDetailsFetchResult).ContinueWith<Task<Statistics>>(delegate(Task _)
				{
					RunInMainThread(() => PlayerStatistics.Load(task.Result));
					return Task.FromResult<Statistics>(task.Result);
				}).Unwrap();
			}
			else
			{
				Debug.LogWarning("Error fetching player statistics");
				return Task.FromResult<Statistics>(null);
			}
		}

		private void StatisticsDetailsFetchResult(Task<IEnumerable<ParseObject>> task)
		{
			if(task.IsCanceled || task.IsFaulted)
			{
				Debug.LogWarning("Error fetching player statistics details");
			}
		}

		private Task<Inventory> InventoryFetchResult(Task<Inventory> task)
		{
			if(task.IsCanceled || task.IsFaulted)
			{
				Debug.LogWarning("Error fetching player inventory");
				Debug.LogException(task.Exception.InnerExceptions[0]);
				throw task.Exception.InnerExceptions[0];
			}
			RunInMainThread(() => ParseStuff.RestoreInventory(task.Result));

			return task;
		}

		private Task<ParseObject> MiscStorageFetchResult(Task<ParseObject> task)
		{
			if(task.IsCanceled || task.IsFaulted)
			{
				Debug.LogWarning("Error fetching player miscellaneous storage");
				Debug.LogException(task.Exception.InnerExceptions[0]);
				throw task.Exception.InnerExceptions[0];
			}

			ParseObject storage = task.Result;
			// Each value is read by key from the fetched storage object and handed to its restore
			// method in a separate main-thread call.
			RunInMainThread(() => GasTank.RestoreFillDate(storage.Get<DateTime>("gasFillDate")));
			RunInMainThread(() => GasTank.RestoreBonuses(storage.Get<IList<IDictionary<string, object>>>("gasBonuses")));
			RunInMainThread(() => PlayerLeveling.RestoreBonuses(storage.Get<IList<IDictionary<string, object>>>("xpBonuses")));
			RunInMainThread(() => DailyRewardPopup.RestoreDailyRewards(storage.Get<int>("dailyStreak"), storage.Get<DateTime>("dailyLast")));
			RunInMainThread(() => Tutorial.RestoreStep(storage.Get<int>("tutorialStep")));
			RunInMainThread(() => Tutorial.RestoreMultiplayer(storage.Get<bool>("tutorialMultiplayer")));
			RunInMainThread(() => Tutorial.RestoreSkipped(storage.Get<bool>("tutorialSkipped")));

			return task;
		}
		#endregion

		/// <summary>
		/// Showing a panel hides the spinner and hiding it shows the spinner, so the two end up in
		/// opposite states once the queued call runs.
		/// </summary>
		private void ShowSignupControls(bool show)
		{
			RunInMainThread(() =>
			                {
				m_signupControls.SetActive(show);
				m_spinner.SetActive(!show);
			});
		}

		private void ShowLoginControls(bool show)
		{
			RunInMainThread(() =>
			                {
				m_loginControls.SetActive(show);
				m_spinner.SetActive(!show);
			});
		}

		private void LoadNext()
		{
			RunInMainThread(() => Application.LoadLevel(m_nextScene));
		}

		/// <summary>
		/// Each character uses 4 fresh random bytes, read as an unsigned int and reduced modulo the
		/// alphabet length. For example, a value of 1000 picks index 1000 % 68 = 48.
		/// </summary>
		private static string RandomString(int length)
		{
			string str = string.Empty;
			byte[] buffer = new byte[4];
			for (int i = 0; i < length; i++)
			{
				s_random.GetBytes(buffer);
				str += CHARS[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)CHARS.Length)];
			}

			return str;
		}
	}
}
