// Stand-in for the Google Play expansion-file downloader (GooglePlayDownloader): the download sits behind Play licensing, whose server stand-in always refuses.
using System;
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	static string s_publicKey;

	public static void Initialize(string publicKey)
	{
		s_publicKey = publicKey;
	}

	// The expansion folder under the device storage, which here is the persistent data path.
	public static string GetExpansionFilePath()
	{
		string storage = Application.persistentDataPath;
		return string.IsNullOrEmpty(storage) ? null : Path.Combine(storage, "obb");
	}

	// The main expansion file (main.<version>.<package>.obb) if it is there, otherwise null.
	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (string.IsNullOrEmpty(expansionFilePath) || !Directory.Exists(expansionFilePath))
			return null;
		string[] files = Directory.GetFiles(expansionFilePath, "main.*.obb");
		Array.Sort(files, StringComparer.Ordinal);
		return files.Length > 0 ? files[0] : null;
	}

	// A download starts only once the licence server grants a licence checked with the public key;
	// the licence server stand-in always refuses, so nothing is downloaded.
	public static void FetchOBB()
	{
		if (s_publicKey == null)
			Debug.LogError("GooglePlayDownloader.FetchOBB called before Initialize");
		else
			Debug.LogWarning("Expansion file not downloaded: the licence server refused the licence check");
	}
}
