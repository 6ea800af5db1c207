/*
 * Stores item balances as fields of the Parse class Inventory, turning item ids into field names
 * and back, and wraps Parse error codes in an exception.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Parse;
using Soomla.Store;

namespace MELDENEX {
	[ParseClassName("Inventory")]
	public class Inventory : ParseObject {

		static readonly Regex s_setRegex = new Regex(@"\.(\w)");
		static readonly Regex s_getRegex = new Regex(@"([A-Z])");

		public void SetBalance(string itemId, int balance) {
			// Each dot is removed and the letter after it uppercased, so "power.up" becomes
			// "powerUp"; ids map back unchanged only if they have no capitals of their own.
			this[s_setRegex.Replace(itemId, new MatchEvaluator(EvaluateSet))] = balance;
		}

		public IEnumerable<KeyValuePair<string, int>> itemsBalance {
			get {
				foreach (var key in Keys) {
					int? value = null;
					try {
						// Fields whose value fails the int cast are skipped.
						value = Get<int>(key);
					} catch (InvalidCastException) { }

					if (value != null) {
						yield return new KeyValuePair<string, int>(s_getRegex.Replace(key, new MatchEvaluator(EvaluateGet)), value.Value);
					}
				}
			}
		}

		string EvaluateSet(Match match) {
			return match.Groups[1].Value.ToUpper();
		}

		string EvaluateGet(Match match) {
			return "." + match.Groups[1].Value.ToLower();
		}
	}

	public class ParseException : Exception {

		public ParseException(Parse.ParseException.ErrorCode code, string message, Exception cause = null) : base(message, cause) {
			Code = code;
		}

		public Parse.ParseException.ErrorCode Code { get; private set; }
	}
}
