/*
 * Holds game setup and results that outlive scene loads. The object is kept alive with
 * DontDestroyOnLoad and published through the static instance, which is cleared on destroy. It
 * records the chosen mode, levels and race settings alongside players, spectators and per-player
 * results. ScoreForPosition converts a finishing position into points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX {
    /// <summary>
    /// Cross-level data storage for ZombieRace
    /// </summary>
    public class GameData : MonoBehaviour {
        /// <summary>
        /// Defines a game mode
        /// </summary>
        [Flags]
        public enum Type : int {
            /// <summary>
            /// Each mode is its own bit so values can be combined, e.g. SoloRace | Arena is 10.
            /// </summary>
            None        = 1 << 0,
            SoloRace    = 1 << 1,
            Championship= 1 << 2,
            Arena       = 1 << 3,
        }

        /// <summary>
        /// Defines a level available in a ZombieRace game
        /// </summary>
        [Serializable]
        public class LevelDefinition {
            /// <summary>
            /// Scene file name
            /// </summary>
            public string m_sceneName = string.Empty;
            /// <summary>
            /// Name to show in the UI
            /// </summary>
            public string m_readbleName = "None";
            /// <summary>
            /// Unique identifier.
            /// </summary>
            public string m_id = Guid.EmptyGuid;
        }

        /// <summary>
        /// The result arrays start empty rather than null, so reading their length is always
        /// possible.
        /// </summary>
        public class PlayerData {
            public string m_name;

            public int[] m_position = new int[0];
            public int[] m_score = new int[0];
        }

        public float              m_timeLimit;
        public int                m_racesPlayed;

        public bool               m_multiplayer;

        public PlayerListItem[]   m_players = new PlayerListItem[0];
        public List<int>          m_spectators = new List<int>();

        public Type               m_type = Type.SoloRace;
        public LevelDefinition[]  m_levels = new LevelDefinition[0];
        public int                m_laps = 2;

        /// <summary>
        /// Starts empty; nothing in this class adds entries.
        /// </summary>
        public Dictionary<int, PlayerData> m_playerData = new Dictionary<int, PlayerData>();

        public static GameData instance { get; private set; }

        void Awake ()
        {
            DontDestroyOnLoad (gameObject);
            // A later GameData's Awake overwrites instance, and destroying any one of them sets it
            // to null.
            instance = this;
        }

        void OnDestroy ()
        {
            instance = null;
        }

        /// <summary>
        /// Position 0 earns 50 points and position 1 earns 40, then the value falls to 1 at
        /// position 28. Any other value, including negatives, earns 0; for example, position 3
        /// returns 32.
        /// </summary>
        public static int ScoreForPosition (int position)
        {
            switch (position)
            {
                case 0: return 50;
                case 1: return 40;
                case 2: return 35;
                case 3: return 32;
                case 4: return 30;
                case 5: return 28;
                case 6: return 26;
                case 7: return 24;
                case 8: return 22;
                case 9: return 20;
                case 10: return 19;
                case 11: return 18;
                case 12: return 17;
                case 13: return 16;
                case 14: return 15;
                case 15: return 14;
                case 16: return 13;
                case 17: return 12;
                case 18: return 11;
                case 19: return 10;
                case 20: return 9;
                case 21: return 8;
                case 22: return 7;
                case 23: return 6;
                case 24: return 5;
                case 25: return 4;
                case 26: return 3;
                case 27: return 2;
                case 28: return 1;
                default: return 0;
            }
        }
    }
}
