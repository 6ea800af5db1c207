using UnityEngine;

namespace MELDENEX
{
	public class LevelPlayerMenuActions : MonoBehaviour
	{
		public int m_mainMenuSceneIndex = -1;

		IngameUIController m_ui;

		void Awake()
		{
			m_ui = GameObject.FindObjectOfType<IngameUIController>();
		}

		public void PauseGame()
		{
			// A tiny nonzero scale instead of zero, so time-scaled code keeps getting a positive,
			// near-zero delta.
			Time.timeScale = 0.0000000001f;

			m_ui.ShowPauseMenu();
		}

		public void Resume()
		{
			Time.timeScale = 1f;

			m_ui.HidePauseMenu();
		}

		/// <summary>
		/// Pops the pause menu's escape action before resuming, so escape doesn't reopen the closed
		/// menu.
		/// </summary>
		public void Respawn()
		{
			EscapeStack.instance.Pop();
			Resume();
			GameType.current.SoftRespawn(GameType.current.GetLocalPlayerInfo().m_Id);
		}

		public void Forfeit()
		{
			EscapeStack.instance.Pop();
			Resume();
			GameType.current.Forfeit();
		}

		/// <summary>
		/// Pauses when the app goes to the background, as long as the match is still running.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			if (pause && !GameType.current.gameEnded)
			{
				PauseGame();
			}
		}
	}
}
