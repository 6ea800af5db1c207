/*
 * Runs the multiplayer lobby and level draw. On enable the controller calls the "matchmaking"
 * cloud function. Under a lock it builds a roster of the local user, the returned users and AI
 * fillers up to twelve entries, with real users first. MatchmakingOpponent cells read this roster
 * through the datasource and get bot and car names from the controller's caches. SelectLevel
 * spends one gas unit and draws a level, Update spins level images for five seconds before showing
 * the draw, and Launch copies roster and level into GameData and loads the scene. PaintFontItem
 * renders a font preview cell.
 */
using strange.extensions.promise.api;
using strange.extensions.promise.impl;
using UnityEngine;
using UnityEngine.UI;
using MELDENEX.Multiplayer;
using MELDENEX.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;

namespace MELDENEX
{
	/// <summary>
	/// Lobby row for one PlayerListItem. It finds the MatchmakingController among its parents in
	/// Start and refreshes texts and colours every frame.
	/// </summary>
	public class MatchmakingOpponent : CollectionItem 
	{
		public Text m_name;
		public Text m_level;
		public Text m_car;
		public Color m_selfColor;
		public Color m_otherColor;
		
		private MatchmakingController m_controller;
		
		protected override void Start ()
		{
			base.Start();
			m_controller = GetComponentInParent<MatchmakingController>();
		}
		
		private void Update ()
		{
			PlayerListItem player = (PlayerListItem)item;
			
			// Bot rows show the AI's name and car, looked up by m_aiPlayer, with the fixed level
			// label BOT.
			if (player.m_user == null) // AI
			{
				m_name.text = m_controller.GetAIName(player.m_aiPlayer);
				m_level.text = "BOT";
				m_car.text = m_controller.GetAICarName(player.m_aiPlayer);
			}
			else // real user
			{
				m_name.text = player.m_user.playerName;
				m_level.text = player.m_user.level.ToString();
				m_car.text = m_controller.GetCarName(player.m_user.car);
			}
			
			// Rows are tinted by reference equality with User.CurrentUser, so bot rows, whose user
			// is null, get m_otherColor while a user is logged in.
			m_name.color = player.m_user == User.CurrentUser ? m_selfColor : m_otherColor;
			m_level.color = player.m_user == User.CurrentUser ? m_selfColor : m_otherColor;
			m_car.color = player.m_user == User.CurrentUser ? m_selfColor : m_otherColor;
		}
	}
	
	
	public class PaintFontItem : CustomizationItem<SkinFont>
	{
		public Color m_normalColor = new Color(0.9f, 0.9f, 0.9f, 1f);
		public Color m_selectedColor = Color.white;
		
		private Text m_text;
		
		protected override void Awake ()
		{
			base.Awake();
			m_text = GetComponentInChildren<Text>();
		}
		
		protected override void Update ()
		{
			base.Update();
			
			CustomizationElementWrapper<SkinFont> wrapper = (CustomizationElementWrapper<SkinFont>)item;
			
			SkinFont font = wrapper.m_item;
			
			// The label is shifted by (m_yOffset − (m_lineSpacing − 1) / 2) × fontSize. For
			// example, yOffset 0.1, line spacing 1.4 and size 40 give (0.1 − 0.2) × 40 = −4.
			m_text.rectTransform.anchoredPosition = new Vector2(0, (font.m_yOffset - (font.m_lineSpacing-1f) * 0.5f ) * font.m_font.fontSize);
			m_text.font = font.m_font;
			m_text.fontSize = font.m_font.fontSize;
			m_text.lineSpacing = font.m_lineSpacing;
			m_text.color = selected ? m_selectedColor : m_normalColor;
		}
	
	}
		
}

namespace MELDENEX
{
    public class MatchmakingController : MultithreadedBehaviour, IEnumerable, IDatasource
    {
        public CarDefinitionsDatabase m_db;
        public GameObject m_spinner;
        public GameObject m_list;
        public string m_errorMessage;
        public Button m_toLevelSelect;
        public LevelDatabase m_levels;
        public Image m_levelImage;
        public float m_levelSpinSpeed;
        public Button m_launch;
        public GameObject m_gameDataPrefab;

        public GameObject m_lobby;
        public GameObject m_levelSelect;

        public GameObject m_back;

        readonly object m_mutex = new object();
        /// <summary>
        /// Filled by the cloud-call continuation and read by the UI through Count and
        /// GetEnumerator, so access goes through m_mutex.
        /// </summary>
        readonly List<PlayerListItem> m_players = new List<PlayerListItem>();
        /// <summary>
        /// Counts the lobby's openings and closings, so an answer to an earlier opening is dropped.
        /// </summary>
        int m_request;

        Dictionary<Guid, string> m_carNameCache;
        Dictionary<Guid, AIPlayer> m_aiCache;
        IEnumerator<AIPlayer> m_aiEnum;

        float m_levelSpinStart;
        LevelDefinition m_selectedLevel;

        /// <summary>
        /// The first lookup of an id searches m_db.m_models linearly and caches the name; later
        /// lookups hit the dictionary.
        /// </summary>
        public string GetCarName(Guid carId)
        {
            if (m_carNameCache == null)
            {
                // NOTE: do not perform O(N) lookup every time
                m_carNameCache = new Dictionary<Guid, string>();                
            }

            if (m_carNameCache.ContainsKey(carId))
                return m_carNameCache[carId];

            var carDef = Array.Find(m_db.m_models, d => d.m_id == carId);

            m_carNameCache[carId] = carDef.m_name;

            return carDef.m_name;
        }

        AIPlayer GetAI(Guid aiId)
        {
            if (m_aiCache == null)
            {
                // NOTE: do not perform O(N) lookup every time
                m_aiCache = new Dictionary<Guid, AIPlayer>();
            }

            if (m_aiCache.ContainsKey(aiId))
                return m_aiCache[aiId];

            var ai = Array.Find(m_db.m_aiPlayers, p => p.m_id == aiId);

            m_aiCache[aiId] = ai;

            return ai;
        }

        public string GetAIName(Guid aiId)
        {
            return GetAI(aiId).m_name;
        }

        public string GetAICarName(Guid aiId)
        {
            var ai = GetAI(aiId);

            return GetCarName(ai.m_car);
        }

        private void OnEnable()
        {
            m_spinner.SetActive(true);
            m_list.SetActive(false);
            m_toLevelSelect.interactable = false;
            // One enumerator per lobby opening over the Shuffle() result. AsPlayers and
            // GenerateAIOpponents both advance it, so each roster entry takes the next AI in that
            // order.
            m_aiEnum = new List<AIPlayer>(m_db.m_aiPlayers.Shuffle()).GetEnumerator();
            int request = ++m_request;
            
            ParseCloud.CallFunctionAsync<IList<User>>("matchmaking", null).ContinueWith(task =>
            {
                // The request number is checked here to skip stale work early. It is checked again
                // inside the lock, because OnDisable can bump it between the two checks.
                if (request != m_request)
                    return;
                // Unity objects are touched only through RunInMainThread, as this continuation may
                // run off the main thread.
                RunInMainThread(() =>
                {
                    m_spinner.SetActive(false);
                });

                if (task.IsFaulted == false)
                {
                    lock (m_mutex)
                    {
                        if (request != m_request)
                            return;
                        m_players.Add(new PlayerListItem()
                        {
                            m_type = PlayerListItem.Type.Player,
                            m_id = 1,
                            m_user = User.CurrentUser
                        });
                        // AsPlayers runs to completion here, drawing one AI per returned user
                        // before the fillers below draw theirs.
                        m_players.AddRange(AsPlayers(task.Result));
                        // Fills to twelve entries: the local user plus 3 returned users leaves 8
                        // bots. With twelve or more, the count is zero or negative and no bot is
                        // added.
                        m_players.AddRange(GenerateAIOpponents(12 - m_players.Count));
                        m_players.Sort(PlayerCompare);
                    }

                    RunInMainThread(() =>
                    {
                        m_list.SetActive(true);
                        m_toLevelSelect.interactable = true;
                    });
                }
                else
                {
                    // On failure only the first inner exception is logged and the error popup is
                    // shown, while the list and the level-select button stay disabled.
                    Debug.LogException(task.Exception.InnerExceptions[0]);
                    RunInMainThread(() =>
                        {
                            PopupController.instance.ShowPopup<MessagePopup>().message = m_errorMessage;
                        });
                }                
            });
        }

        void OnDisable()
        {
            m_spinner.SetActive(false);
            m_list.SetActive(false);
            m_toLevelSelect.interactable = false;
            lock (m_mutex)
            {
                // Clearing and bumping m_request in the same lock means a late continuation either
                // sees its roster cleared here or finds the new number and adds nothing.
                m_players.Clear();                
                m_request++;
            }
        }

        IEnumerable<PlayerListItem> AsPlayers(IEnumerable<User> users)
        {
            foreach (var u in users)
            {
                var player = new PlayerListItem();

                player.m_type = PlayerListItem.Type.AI;
                player.m_id = -1;
                player.m_user = u;

                // Each returned user also consumes one entry from m_aiEnum and records its id in
                // m_aiPlayer.
                m_aiEnum.MoveNext();

                player.m_aiPlayer = m_aiEnum.Current.m_id;

                yield return player;
            }
        }

        IEnumerable<PlayerListItem> GenerateAIOpponents(int count)
        {
            // Stops at count or when m_aiEnum runs out, so the roster can end below twelve.
            for (int i = 0; i < count && m_aiEnum.MoveNext(); ++i) 
            {
                var player = new PlayerListItem();

                player.m_type = PlayerListItem.Type.AI;
                player.m_id = -1;
                player.m_aiPlayer = m_aiEnum.Current.m_id;

                yield return player;
            }
        }

        int PlayerCompare(PlayerListItem a, PlayerListItem b)
        {
            // Two users compare by level descending, e.g. levels 7 and 3 put the level-7 user
            // first. A user sorts before a bot, and two bots compare equal.
            if (a.m_user != null && b.m_user != null)
                return Comparer<int>.Default.Compare(b.m_user.level, a.m_user.level); // Players sorted first

            if (a.m_user != null) return -1;
            if (b.m_user != null) return 1;
            return 0;
        }

        public IEnumerator GetEnumerator()
        {
            lock (m_mutex)
            {
                return m_players.GetEnumerator();
            }
        }

        public int Count
        {
            get 
            {
                lock (m_mutex)
                {
                    return m_players.Count;
                }
            }
        }

        public void SelectLevel()
        {
            // Drawing a level needs at least one gas unit; otherwise the gas popup opens and the
            // lobby stays as it is.
            if (GasTank.instance.quantity < 1)
            {
                PopupController.instance.ShowPopup<GasPopup>();
                return;
            }
            
            m_lobby.SetActive(false);
            m_levelSelect.SetActive(true);
            m_back.SetActive(false);
            GasTank.instance.Consume();

            m_levelSpinStart = Time.time;
            
            // About one call in ten draws from locked levels, the rest from playable ones.
            var pickLocked = UnityEngine.Random.value < 0.1f;
            var candidates = new List<LevelDefinition>();

            foreach (LevelDefinition level in m_levels)
            {
                var locked = VirtualEconomy.GetBalance(level) == 0 || level.levelRequired > PlayerLeveling.level;

                // Keeps only levels whose locked state equals pickLocked. With pickLocked false, a
                // locked level gives false ^ true = true and is skipped.
                if (pickLocked ^ locked)
                    continue;

                candidates.Add(level);
            }

            if (candidates.Count == 0)
                candidates.AddRange(m_levels.m_items);

            m_selectedLevel = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        }

        protected override void Update()
        {
            base.Update();

            // m_levelSpinStart starts at 0, so this branch also runs in the first five seconds of
            // play time, before any draw.
            if (Time.time - m_levelSpinStart < 5)
            {
                // Cycles sprites at m_levelSpinSpeed per second. For example, speed 4 at time 12.3
                // gives floor(49.2) = 49, which is sprite 1 of 6 levels.
                m_levelImage.sprite = m_levels.m_items[Mathf.FloorToInt(Time.time * m_levelSpinSpeed) % m_levels.Count].m_menuSprite;
                return;
            }

            // Launch becomes usable only after the spin ends with a level drawn.
            if (m_selectedLevel != null)
            {                
                m_levelImage.sprite = m_selectedLevel.m_menuSpriteSelected;
                m_launch.interactable = true;
            }
        }

        public void Launch()
        {          
            var gameData = GameData.instance ?? (Instantiate(m_gameDataPrefab) as GameObject).GetComponent<GameData>();

            gameData.m_type = GameData.Type.Arena;

            gameData.m_multiplayer = true;

            gameData.m_players = m_players.ToArray();

            gameData.m_laps = 0;

            gameData.m_timeLimit = 180;

            gameData.m_levels = new GameData.LevelDefinition[]{ new GameData.LevelDefinition() };

            gameData.m_levels[0].m_sceneName = m_selectedLevel.m_sceneName;
            gameData.m_levels[0].m_readbleName = m_selectedLevel.m_name;
            
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Level").SetEventAction("Launch multiplayer").SetEventLabel(m_selectedLevel.displayName));

            // Shows the loading screen before loading the drawn level's scene by name.
            FindObjectOfType<MenuController>().ShowLoadingScreen();
            Application.LoadLevel(gameData.m_levels[0].m_sceneName);
        }        
    }
}
