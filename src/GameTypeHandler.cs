/*
 * Scene component that owns the running GameType. Start waits up to five real-time seconds for
 * GameData, picks a factory by the index of the type's single flag, then creates, initialises and
 * marks the game loaded. Update then forwards frame time and OnDestroy destroys it; ShowEndMenu
 * clones that factory's end-game list into the end screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;

namespace MELDENEX
{
public class GameTypeHandler : MonoBehaviour
{
    public GameTypeCollection m_gameTypes;
    public CarDefinitionsDatabase m_db;
    public AchievementDefinitions m_achievements;
    public CamerasWrapper m_camera;
    public AIUtility m_aiUtility;
    GameType m_gameType;
    IngameUIController m_ui;

    public GameTypeFactory factory
    {
        get;
        private set;
    }

    void Awake ()
    {
        m_ui = FindObjectOfType<IngameUIController>();
    }

    IEnumerator Start ()
    {
        GameData settings = GameData.instance;
        // Unscaled real time keeps the five-second limit running even at time scale 0.
        float firstSearchTime = Time.realtimeSinceStartup;
        while ( settings == null && Time.realtimeSinceStartup < firstSearchTime + 5.0f )
        {
            // Wait until Level is ready
            yield return null;
            settings = GameData.instance;
        }
        if ( settings == null )
        {
            Debug.LogError( "Could not find GameData. GameType not initializing" );
            yield break;
        }
        // The flag's index selects the factory, so the order of m_gameTypes must match the type
        // flags.
        int gameTypeIndex = IntExtensions.GetSingleFlagIndex( (int)settings.m_type );
        factory = m_gameTypes.m_gameTypes[gameTypeIndex];
        m_gameType = factory.CreateGame();
        m_gameType.Init( this, settings );
        m_gameType.DoneLoading();
    }

    void Update ()
    {
        // Stays null until Start finishes, and for good if GameData never appeared.
        if ( m_gameType == null )
        {
            return;
        }
        m_gameType.Update( Time.deltaTime );
    }

    void OnDestroy ()
    {
        if ( m_gameType == null )
        {
            return;
        }
        m_gameType.Destroy();
    }

    public void ShowEndMenu ( string levelName, int score, int credits, int gold, int levelUp )
    {
        int gameTypeIdx = IntExtensions.GetSingleFlagIndex( (int)GameData.instance.m_type );
        RectTransform newList = (RectTransform)Instantiate( m_gameTypes.m_gameTypes[gameTypeIdx].m_endGameList );
        newList.SetParent( m_ui.m_endScreen.transform, false );
        // First sibling puts the cloned list ahead of the end screen's other children.
        newList.SetAsFirstSibling();
        m_ui.ShowEndScreen( levelName, score, credits, gold, levelUp );
    }
}
}
