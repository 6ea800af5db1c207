/*
 * Checks at startup for the main expansion file and starts its download when it is missing; once
 * the path exists, scene 1 is loaded, polling every frame.
 */
using System;
using UnityEngine;

namespace MELDENEX {
	public class ObbDownload : MonoBehaviour {

		public string m_publicKey;

		string m_expPath;

		void Start() {
			GooglePlayDownloader.Initialize(m_publicKey);
			m_expPath = GooglePlayDownloader.GetExpansionFilePath();

			var mainPath = GooglePlayDownloader.GetMainOBBPath(m_expPath);

			if (String.IsNullOrEmpty(mainPath)) {
				GooglePlayDownloader.FetchOBB();
			} else {
				Application.LoadLevel(1);
			}
		}

		void Update() {
			var mainPath = GooglePlayDownloader.GetMainOBBPath(m_expPath);
			if (!String.IsNullOrEmpty(mainPath)) {
				Application.LoadLevel(1);
			}
		}
	}
}
