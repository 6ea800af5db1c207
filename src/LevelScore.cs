using System;
using UnityEngine;

namespace MELDENEX
{

/// <summary>
/// Gives an achievement for collecting x points during the race
/// </summary>
public class LevelScore : AchievementLogic
{
    private bool m_enabled;
    private int m_playerId;
    private int m_targetScore;

    public override void OnGameStart ( string levelName, int localPlayerId, bool multiplayer, string[] args )
    {
        m_playerId = localPlayerId;
        // args[0] is the level name; on any other level the result is always 0.
        m_enabled = levelName == args[0];
        // args[1] is the target, and reaching it exactly counts, e.g. a score of 500 passes a
        // target of 500.
        m_targetScore = Convert.ToInt32( args[1] );
    }

    public override int OnGameFinished ( PlayerInfo[] classification )
    {
        if ( !m_enabled )
        {
            return 0;
        }
        // Without the local player in the classification it gives 0.
        var p = classification == null ? null : Array.Find( classification, i => i.m_Id == m_playerId );
        return p != null && p.m_score >= m_targetScore ? 1 : 0;
    }

    public override void OnGameDestroy ()
    {
    }
}

}
