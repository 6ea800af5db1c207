// Stand-in for Soomla's KeyValueStorage: a string store kept in one small JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Soomla
{
	public static class KeyValueStorage
	{
		const string FileName = "soomla-storage.json";
		static Dictionary<string, string> s_values;
		static string s_path;

		static KeyValueStorage()
		{
			EngineHost.Resetting += () => s_values = null;
		}

		public static string GetValue(string key)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : null;
		}

		public static void SetValue(string key, string value)
		{
			Values[key] = value;
			Directory.CreateDirectory(Path.GetDirectoryName(s_path));
			File.WriteAllText(s_path, JsonSerializer.Serialize(s_values));
		}

		// Read lazily; read again when the data path changes.
		static Dictionary<string, string> Values
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, FileName);
				if (s_values == null || path != s_path)
				{
					s_path = path;
					s_values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
				}
				return s_values;
			}
		}
	}
}
