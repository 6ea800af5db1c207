/*
 * Matches a whole address against one regex, which requires a final domain part of two or three
 * word characters.
 */
using System.Text.RegularExpressions;

namespace MELDENEX
{
	public static class Email
	{
		private const string EMAIL_PATTERN = @"^\w([\w._-]*\w)?@\w([\w.-]*\w)?\.\w{2,3}$";
		private static readonly Regex s_emailRegex = new Regex(EMAIL_PATTERN);

		public static bool IsValid(string email)
		{
			return s_emailRegex.IsMatch(email);
		}
	}
}
