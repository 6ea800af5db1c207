/*
 * Scene components that create a game mode: the generic subclass builds a new T, while the base
 * holds the name, end-screen list, countdown and chain-collision settings.
 */
using UnityEngine;

namespace MELDENEX
{

public abstract class GameTypeFactory : MonoBehaviour
{
    public string m_name;
    // List shown on the end game screen
    public UnityEngine.RectTransform m_endGameList;
    public abstract GameType CreateGame ();

    // Settings
    public int m_countdownTime = 3;
    public float m_chainCollisionCoefficient = 1.0f;
    public float m_chainCollisionVariation = 0.1f;
    public float m_chainCollisionDuration = 0.25f;
}

public class GameTypeFactory<T> : GameTypeFactory where T : GameType, new()
{
    public override GameType CreateGame ()
    {
        return new T();
    }
}

}
