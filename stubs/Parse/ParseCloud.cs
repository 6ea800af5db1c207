// Stand-in for Parse Cloud Code (ParseCloud, ParseException): the game's functions signUp, editUser and matchmaking, computed from the in-process store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseException : Exception
	{
		public enum ErrorCode
		{
			OtherCause = -1,
			ObjectNotFound = 101,
			InvalidEmailAddress = 125,
			ScriptFailed = 141,
			UsernameMissing = 200,
			PasswordMissing = 201,
			UsernameTaken = 202,
			EmailTaken = 203,
			EmailNotFound = 205,
			InvalidSessionToken = 209,
			InvalidLinkedSession = 251,
		}

		internal ParseException(ErrorCode code, string message, Exception cause = null) : base(message, cause)
		{
			Code = code;
		}

		public ErrorCode Code { get; private set; }
	}

	public static class ParseCloud
	{
		// A lobby holds 12 racers: the player and up to 11 matched users.
		const int MatchCount = 11;

		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters, CancellationToken cancellationToken = default)
		{
			return ParseStore.Run(() =>
			{
				var p = parameters ?? new Dictionary<string, object>();
				object result;
				switch (name)
				{
					case "signUp": result = SignUp(p); break;
					case "editUser": result = EditUser(p); break;
					case "matchmaking": result = Matchmaking(); break;
					default: throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Function not found: " + name);
				}
				return (T)ParseStore.ConvertTo(result, typeof(T));
			}, cancellationToken);
		}

		// Creates the account; answers {user} carrying its "sessionToken", or {code, message}.
		static IDictionary<string, object> SignUp(IDictionary<string, object> p)
		{
			string username = Arg(p, "username"), password = Arg(p, "password"), email = Arg(p, "email"), playerName = Arg(p, "playerName");
			if (string.IsNullOrEmpty(password))
				return Error(ParseException.ErrorCode.PasswordMissing, "Cannot sign up without a password.");
			var error = Check(username, email, null);
			if (error != null)
				return error;
			var id = ParseStore.NewId();
			var record = new Dictionary<string, object> { { "username", username }, { ParseUser.HashKey, ParseUser.Hash(password, id) }, { ParseUser.TokenKey, ParseUser.NewToken() } };
			if (email != null)
				record["email"] = email;
			if (playerName != null)
				record["playerName"] = playerName;
			ParseStore.Table("_User")[id] = record;
			ParseStore.Persist();
			var user = ParseStore.Materialize("_User", id);
			user.m_fields["sessionToken"] = record[ParseUser.TokenKey];
			user.m_saved["sessionToken"] = ParseStore.Json(record[ParseUser.TokenKey]);
			return new Dictionary<string, object> { { "user", user } };
		}

		// Changes the signed-in user's username and/or e-mail, with the sign-up checks.
		static IDictionary<string, object> EditUser(IDictionary<string, object> p)
		{
			var me = ParseUser.CurrentUser;
			if (me == null || me.ObjectId == null || !ParseStore.Table("_User").TryGetValue(me.ObjectId, out var record))
				throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
			string username = p.ContainsKey("username") ? Arg(p, "username") : (string)record["username"], email = Arg(p, "email");
			var error = Check(username, email, me.ObjectId);
			if (error != null)
				return error;
			record["username"] = username;
			if (p.ContainsKey("email"))
				record["email"] = email;
			ParseStore.Persist();
			return new Dictionary<string, object> { { "objectId", me.ObjectId } };
		}

		// The other users of the store, nearest in level first.
		static List<ParseObject> Matchmaking()
		{
			var me = ParseUser.CurrentUser;
			if (me == null || me.ObjectId == null)
				throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
			var users = ParseStore.Table("_User");
			Func<Dictionary<string, object>, long> level = r => r != null && r.GetValueOrDefault("level") is long l ? l : 1;
			var mine = level(users.GetValueOrDefault(me.ObjectId));
			return users.Where(u => u.Key != me.ObjectId)
				.OrderBy(u => Math.Abs(level(u.Value) - mine))
				.Take(MatchCount)
				.Select(u => ParseStore.Materialize("_User", u.Key))
				.ToList();
		}

		static IDictionary<string, object> Check(string username, string email, string self)
		{
			var users = ParseStore.Table("_User").Where(u => u.Key != self).Select(u => u.Value).ToList();
			if (string.IsNullOrEmpty(username))
				return Error(ParseException.ErrorCode.UsernameMissing, "Cannot sign up without a username.");
			if (users.Any(u => Equals(u.GetValueOrDefault("username"), username)))
				return Error(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
			if (email == null)
				return null;
			if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
				return Error(ParseException.ErrorCode.InvalidEmailAddress, "Email address format is invalid.");
			if (users.Any(u => Equals(u.GetValueOrDefault("email"), email)))
				return Error(ParseException.ErrorCode.EmailTaken, "Account already exists for this email address.");
			return null;
		}

		static string Arg(IDictionary<string, object> p, string key)
		{
			return p.TryGetValue(key, out var v) && v is string s && s != "" ? s : null;
		}

		static IDictionary<string, object> Error(ParseException.ErrorCode code, string message)
		{
			return new Dictionary<string, object> { { "code", (int)code }, { "message", message } };
		}
	}
}
