using UnityEngine;
using System;
using UniRx;

namespace MELDENEX
{

/// <summary>
/// Counts the opponents wrecked during the race towards the achievement
/// </summary>
public class OpponentsWrecked : AchievementLogic
{
    private int m_playerId;

    public override void OnGameStart ( string levelName, int localPlayerId, bool multiplayer, string[] args )
    {
        m_playerId = localPlayerId;
    }

    /// <summary>
    /// Tells us the progress made towards the achievement
    /// </summary>
    /// <param name="classification">Player info about the race results. Have PlayerInfo.cs at hand when checking for
    /// various conditions. Might be null if you just need to call the game done code.</param>
    /// <returns></returns>
    public override int OnGameFinished ( PlayerInfo[] classification )
    {
        // We make the PlayerInfo info complete enough so you don't need any spooky stuff here. Just consult existing
        // data.
        var p = classification == null ? null : Array.Find( classification, i => i.m_Id == m_playerId );
        // Returns the raw count as progress rather than 1 or 0, e.g. three wrecked opponents
        // report 3; no progress without the local player in the classification.
        return p != null ? p.m_opponentsWrecked : 0;
    }

    public override void OnGameDestroy ()
    {
    }
}

}
