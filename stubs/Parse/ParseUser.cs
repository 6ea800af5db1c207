// Stand-in for the Parse SDK (ParseUser, ParseFacebookUtils): accounts of the in-process store, also reached through the device's Facebook session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	[ParseClassName("_User")]
	public class ParseUser : ParseObject
	{
		internal const string HashKey = "_hashed_password", TokenKey = "_session_token";
		static ParseUser s_current;
		static bool s_currentRead;

		[ParseFieldName("username")]
		public string Username
		{
			get { return GetProperty<string>(); }
			set { SetProperty(value); }
		}

		[ParseFieldName("email")]
		public string Email
		{
			get { return GetProperty<string>(); }
			set { SetProperty(value); }
		}

		[ParseFieldName("password")]
		public string Password
		{
			set { SetProperty(value); }
		}

		/// <summary>The signed-in user; its session is kept in the store, so it survives a restart.</summary>
		public static ParseUser CurrentUser
		{
			get
			{
				lock (ParseStore.Lock)
				{
					if (!s_currentRead)
					{
						s_currentRead = true;
						s_current = FromSession(ParseStore.Session);
					}
					return s_current;
				}
			}
		}

		public static ParseQuery<ParseUser> Query
		{
			get { return new ParseQuery<ParseUser>("_User"); }
		}

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return ParseStore.Run(() =>
			{
				var row = ParseStore.Table("_User").FirstOrDefault(r => Equals(r.Value.GetValueOrDefault("username"), username));
				if (row.Key == null || password == null || !Equals(row.Value.GetValueOrDefault(HashKey), Hash(password, row.Key)))
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
				return SignIn(row.Value);
			});
		}

		public static Task<ParseUser> BecomeAsync(string sessionToken, CancellationToken cancellationToken)
		{
			return ParseStore.Run(() =>
			{
				var user = FromSession(sessionToken);
				if (user == null)
					throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
				return SetCurrent(user);
			}, cancellationToken);
		}

		public static void LogOut()
		{
			// The account's record keeps its token, so BecomeAsync with that token still signs in
			// after logging out; the Parse SDK revokes the session on the server when logging out.
			lock (ParseStore.Lock)
			{
				ParseStore.Session = null;
				ParseStore.Persist();
				s_current = null;
				s_currentRead = true;
			}
		}

		/// <summary>Checks that an account has this e-mail; the in-process server has no mail to send.</summary>
		public static Task RequestPasswordResetAsync(string email)
		{
			return ParseStore.Run(() =>
			{
				if (email == null || !ParseStore.Table("_User").Values.Any(r => Equals(r.GetValueOrDefault("email"), email)))
					throw new ParseException(ParseException.ErrorCode.EmailNotFound, "No user found with email " + email + ".");
				return true;
			});
		}

		internal static void Forget()
		{
			s_current = null;
			s_currentRead = false;
		}

		internal static string NewToken()
		{
			return "r:" + Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// The hash goes under _hashed_password, the field name Parse Server uses, but it is
		/// SHA-256 over objectId and password where Parse Server stores bcrypt, so hashes from one
		/// do not verify in the other.
		/// </summary>
		internal static string Hash(string password, string objectId)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(objectId + ":" + password)));
		}

		static ParseUser FromSession(string sessionToken)
		{
			if (sessionToken == null)
				return null;
			var row = ParseStore.Table("_User").FirstOrDefault(r => Equals(r.Value.GetValueOrDefault(TokenKey), sessionToken));
			return row.Key == null ? null : (ParseUser)ParseStore.Materialize("_User", row.Key);
		}

		// Makes the user of a store record current, giving the record a session token if it has none.
		internal static ParseUser SignIn(Dictionary<string, object> record)
		{
			// Each account keeps one token, reused by every later login and by Facebook sign-in; a
			// Parse server creates a new session, with a new token, for each login.
			if (!(record.GetValueOrDefault(TokenKey) is string))
				record[TokenKey] = NewToken();
			return SetCurrent(FromSession((string)record[TokenKey]));
		}

		static ParseUser SetCurrent(ParseUser user)
		{
			ParseStore.Session = (string)ParseStore.Table("_User")[user.ObjectId][TokenKey];
			ParseStore.Persist();
			s_current = user;
			s_currentRead = true;
			return user;
		}

		internal override void Put(Dictionary<string, object> record, string key, object encoded)
		{
			if (key == "password")
				record[HashKey] = Hash((string)encoded, ObjectId);
			else if (key != "sessionToken")
				base.Put(record, key, encoded);
		}
	}

	public static class ParseFacebookUtils
	{
		// The server checks the token with Facebook (the device's FB session), then signs in the user linked
		// to that Facebook id, made on its first login.
		public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiresAt)
		{
			return ParseStore.Run(() =>
			{
				if (string.IsNullOrEmpty(accessToken) || accessToken != FB.AccessToken || userId != FB.UserId)
					throw new ParseException(ParseException.ErrorCode.InvalidLinkedSession, "Invalid Facebook session.");
				var users = ParseStore.Table("_User");
				var id = users.FirstOrDefault(r => r.Value.GetValueOrDefault("authData") is Dictionary<string, object> a
					&& a.GetValueOrDefault("facebook") is Dictionary<string, object> f && Equals(f.GetValueOrDefault("id"), userId)).Key;
				if (id == null)
				{
					id = ParseStore.NewId();
					users[id] = new Dictionary<string, object> { { "username", ParseStore.NewId() } };
				}
				users[id]["authData"] = new Dictionary<string, object> { { "facebook", new Dictionary<string, object>
					{ { "id", userId }, { "access_token", accessToken }, { "expiration_date", expiresAt.ToUniversalTime().ToString("o") } } } };
				return ParseUser.SignIn(users[id]);
			});
		}
	}
}
