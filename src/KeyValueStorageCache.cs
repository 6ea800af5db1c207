/*
 * Typed read and write helpers over Soomla KeyValueStorage with an in-memory string cache. Get
 * fetches each key from storage at most once per run, and Set writes to storage before passing the
 * value to the cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Soomla;
using UnityEngine;

namespace MELDENEX
{
	public static class KeyValueStorageCache
	{
		private static Dictionary<string, string> s_cache = new Dictionary<string, string>();
		
		public static bool GetBool (string key)
		{
			string content = Get(key);
			// Missing or empty values read as false; bool.Parse accepts the True/False text that
			// Set(bool) writes.
			if (string.IsNullOrEmpty(content))
				return false;
			return bool.Parse(content);
		}
		public static int GetInt (string key)
		{
			string content = Get (key);
			if (string.IsNullOrEmpty(content))
				return 0;
			return Convert.ToInt32 (content);
		}
		
		public static float GetFloat (string key)
		{
			string content = Get (key);
			if (string.IsNullOrEmpty (content))
				return 0f;
			// Invariant culture on both sides keeps a dot separator, so 1.5 is stored as "1.5" and
			// parsed back.
			return Convert.ToSingle (content, NumberFormatInfo.InvariantInfo);
		}
		public static DateTime GetDate (string key)
		{
			string content = Get (key);
			if (string.IsNullOrEmpty (content))
				return new DateTime ();
			// Dates are stored as whole milliseconds of DateTime ticks, so sub-millisecond ticks
			// are dropped. For example, 15000 ticks is saved as 1 and read back as 10000.
			long milliseconds = Convert.ToInt64 (content);
			TimeSpan span = TimeSpan.FromMilliseconds (milliseconds);
			return new DateTime (span.Ticks);
		}

		public static void Set (string key, bool val)
		{
			Set(key, val.ToString());
		}
		public static void Set (string key, int value)
		{
			Set (key, value.ToString ());
		}
		
		public static void Set (string key, float value)
		{
			Set (key, value.ToString (NumberFormatInfo.InvariantInfo));
		}
		
		public static void Set (string key, DateTime value)
		{
			Set (key, (value.Ticks / TimeSpan.TicksPerMillisecond).ToString ());
		}
		
		public static string Get (string key)
		{
			if (s_cache.ContainsKey(key))
				return s_cache[key];
			
			string val = KeyValueStorage.GetValue (key);
			// A null from storage is cached too, so later reads of an unset key skip storage.
			s_cache.Add(key, val);
			return val;
		}
		
		public static void Set (string key, string value)
		{
			KeyValueStorage.SetValue (key, value);
			s_cache.AddOrUpdate(key, value);
		}
	}	
}
