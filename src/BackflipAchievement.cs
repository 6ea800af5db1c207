using UnityEngine;
using System;
using UniRx;

namespace MELDENEX
{

/// <summary>
/// Gives an achievement for backflipping
/// </summary>
public class BackflipAchievement : AchievementLogic
{
    private int m_playerId;
    // Event subscription object. Can be disposed at any time. Keep the act of subscribing and disposing as close to the
    // event source as possible!
    private IDisposable m_event;
    // We need to count all flips. Whether the race is won or lost doesn't matter. OnGameFinished can't give us that info,
    // so we set it ourselves.
    private bool m_backflipped;

    public override void OnGameStart ( string levelName, int localPlayerId, bool multiplayer, string[] args )
    {
        m_playerId = localPlayerId;
        // Each game starts with no backflip, and an earlier game's subscription is dropped.
        m_backflipped = false;
        if ( m_event != null )
            m_event.Dispose();
        m_event = Event.Get<FlyCheck.Message>( FlyCheck.MessageType.BackFlip ).Subscribe( FlipDone );
    }

    /// <summary>
    /// Tells us whether the achievement has been unlocked
    /// </summary>
    /// <param name="classification">Player info about the race results. Have PlayerInfo.cs at hand when checking for
    /// various conditions. Might be null if you just need to call the game done code.</param>
    /// <returns></returns>
    public override int OnGameFinished ( PlayerInfo[] classification )
    {
        // Returns 1 if the local player backflipped at least once this game, win or lose.
        return m_backflipped ? 1 : 0;
    }

    /// <summary>
    /// Disposes of the event subscription.
    /// </summary>
    public override void OnGameDestroy ()
    {
        // It's a performance (waste of resources) and memory leak issue to leave event subscriptions unmanaged.
        m_event.Dispose();
        // Though not directly necessary, since the event is disposed, we can help the C#/Mono GC by forgetting about
        // the reference.
        m_event = null;
    }

    /// <summary>
    /// Event callback when a player backflips.
    /// </summary>
    /// <param name="m">Message.</param>
    private void FlipDone ( FlyCheck.Message m )
    {
        // Backflips by other players are ignored.
        if ( m.m_playerId == m_playerId )
        {
            m_backflipped = true;
            // We don't dispose here, just mark our status; the subscription is disposed in OnGameDestroy.
        }
    }
}

}
