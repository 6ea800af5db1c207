using UnityEngine;

namespace MELDENEX
{

/// <summary>
/// Returned ints are 1 or 0 for unlocked, or a progress count, depending on the subclass.
/// </summary>
public abstract class AchievementLogic : ScriptableObject
{
    public abstract void OnGameStart ( string levelName, int localPlayerId, bool multiplayer, string[] args );

    // Called when the game is officially finished (i.e. race won't count any more)
    public abstract int OnGameFinished ( PlayerInfo[] classification );

    // Might get called at any random moment, don't assume.
    // Always pair destructors with OnGameStart or OnFinished (the only time when OnDestroy might be checking should be
    // considered garbage-collection).
    public abstract void OnGameDestroy ();

    /// <summary>
    /// Forfeited games add no progress unless a subclass overrides this.
    /// </summary>
    public virtual int OnGameForfeited ( PlayerInfo[] classification )
    {
        return 0;
    }
}
}
