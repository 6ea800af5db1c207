using UnityEngine;
using UniRx;

namespace MELDENEX
{
/// <summary>
/// Gives an achievement for playing games without a different player
/// </summary>
public class SoloGamesPlayed : AchievementLogic
{
    private bool m_multiplayer;

    /// <summary>
    /// Stores only whether the game is online.
    /// </summary>
    public override void OnGameStart ( string levelName, int localPlayerId, bool multiplayer, string[] args )
    {
        m_multiplayer = multiplayer;
    }

    /// <summary>
    /// Tells us whether the achievement has been unlocked
    /// </summary>
    /// <param name="classification">Player info about the race results. Have PlayerInfo.cs at hand when checking for
    /// various conditions. Might be null if you just need to call the game done code.</param>
    /// <returns></returns>
    public override int OnGameFinished ( PlayerInfo[] classification )
    {
        // Each finished offline game reports 1 and an online one 0, whatever the classification holds.
        return m_multiplayer ? 0 : 1;
    }

    public override void OnGameDestroy ()
    {
    }
}

}
