using UnityEngine;
using System;
using UniRx;

namespace MELDENEX
{

/// <summary>
/// Gives an achievement for wrecking n cars during a race
/// </summary>
public class SingleGameOpponentsWrecked : AchievementLogic
{
    private int m_playerId;
    private int m_requiredWrecks;

    public override void OnGameStart ( string levelName, int localPlayerId, bool multiplayer, string[] args )
    {
        m_playerId = localPlayerId;
        // args[0] is the required count and must parse as an integer.
        m_requiredWrecks = Convert.ToInt32( args[0] );
    }

    /// <summary>
    /// Tells us whether the achievement has been unlocked
    /// </summary>
    /// <param name="classification">Player info about the race results. Have PlayerInfo.cs at hand when checking for
    /// various conditions. Might be null if you just need to call the game done code.</param>
    /// <returns></returns>
    public override int OnGameFinished ( PlayerInfo[] classification )
    {
        var p = classification == null ? null : Array.Find( classification, i => i.m_Id == m_playerId );
        // Reaching the count exactly is enough, e.g. 3 required and 3 wrecked gives 1. Without
        // the local player in the classification it gives 0.
        return p != null && p.m_opponentsWrecked >= m_requiredWrecks ? 1 : 0;
    }

    public override void OnGameDestroy ()
    {
    }
}

}
