using UnityEngine;
using System;
using UniRx;

namespace MELDENEX
{

/// <summary>
/// Gives an achievement for not getting wrecked during the race
/// </summary>
public class NotWrecked : AchievementLogic
{
    private int m_playerId;

    public override void OnGameStart ( string levelName, int localPlayerId, bool multiplayer, string[] args )
    {
        m_playerId = localPlayerId;
    }

    /// <summary>
    /// Tells us whether the achievement has been unlocked
    /// </summary>
    /// <param name="classification">Player info about the race results. Have PlayerInfo.cs at hand when checking for
    /// various conditions. Might be null if you just need to call the game done code.</param>
    /// <returns></returns>
    public override int OnGameFinished ( PlayerInfo[] classification )
    {
        // Looks up the local player by id, not by classification position.
        var p = classification == null ? null : Array.Find( classification, i => i.m_Id == m_playerId );
        // Unlocks only with zero wrecks; a single wreck in the game gives 0, and so does a
        // classification without the local player.
        return p != null && p.m_timesWrecked == 0 ? 1 : 0;
    }

    public override void OnGameDestroy ()
    {
    }
}

}
