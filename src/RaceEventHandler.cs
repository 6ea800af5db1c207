/*
 * Passes race start, lap-completed and race-completed events unchanged to the RaceGame in m_game,
 * which must be assigned before any of them arrive.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
	public class RaceEventHandler : MonoBehaviour
	{
		public RaceGame m_game;
		
		void RaceStarted(RaceStartEvent ev)
		{
			m_game.RaceStarted(ev);
		}
		
		void LapCompleted(LapCompletedEvent ev)
		{
			m_game.LapCompleted(ev);
		}
		
		void RaceCompleted(RaceCompletedEvent ev)
		{
			m_game.RaceCompleted(ev);
		}				
	}
}
