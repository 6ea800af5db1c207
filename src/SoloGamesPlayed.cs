using UnityEngine;
using UniRx;

namespace MELDENEX
{
/// <summary>
/// Gives an achievement for playing games without a different player
/// </summary>
public class SoloGamesPlayed : AchievementLogic
{
    /// <summary>
    /// Stores nothing, so no state carries between games.
    /// </summary>
    public override void OnGameStart ( string levelName, int localPlayerId, bool multiplayer, string[] args )
    {
    }

    /// <summary>
    /// Tells us whether the achievement has been unlocked
    /// </summary>
    /// <param name="classification">Player info about the race results. Have PlayerInfo.cs at hand when checking for
    /// various conditions. Might be null if you just need to call the game done code.</param>
    /// <returns></returns>
    public override int OnGameFinished ( PlayerInfo[] classification )
    {
        // Each finished game reports 1, whatever the classification holds.
        return 1;
    }

    public override void OnGameDestroy ()
    {
    }
}

}
