using System.Collections.Generic;
using System.Reflection;
using MELDENEX;
using MELDENEX.UI;
using Parse;
using Soomla;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Guid = MELDENEX.Guid;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// What a level scene and the car assets hold, built in code with the fewest objects the game reads:
	/// the player and services a level expects from the menu, the car definitions database with its
	/// logic prefab, GameData, the level's game driver, camera and in-game UI, spawn points, and a race
	/// track with its checkpoint manager.
	/// </summary>
	public static partial class LevelScene
	{
		public static readonly Guid CarId = new Guid("car-racer");
		static readonly Guid SetupId = new Guid("setup-racer");
		static readonly Guid BehaviourId = new Guid("ai-normal");
		public const string PlayerName = "Racer";
		/// <summary>The level the end screen goes back to.</summary>
		public const int MainMenuLevel = 2;

		/// <summary>Top speed (m/s) and acceleration (m/s²) of each upgrade level of the level table.</summary>
		public static readonly float[] LevelSpeeds = { 20f, 24f, 28f };
		public static readonly float[] LevelAccelerations = { 8f, 10f, 12f };

		// --- What the boot and menu scenes leave behind ---

		/// <summary>
		/// A new install with the store's currencies, a signed-in player driving the test car, and the
		/// persistent analytics object.
		/// </summary>
		public static User Player()
		{
			var economy = ScriptableObject.CreateInstance<VirtualEconomy>();
			economy.m_goods = new PurchasableList[0];
			economy.m_currencyPacks = new CurrencyPacks[0];
			SoomlaStore.Initialize(economy);
			ParseObject.RegisterSubclass<User>();
			ParseObject.RegisterSubclass<Statistics>();
			ParseObject.RegisterSubclass<Inventory>();
			new User { Username = "racer", Password = "secret", playerName = PlayerName }.SignUpAsync().Wait();
			User.CurrentUser.car = CarId;
			Object.DontDestroyOnLoad(new GameObject("GAnalytics", typeof(GoogleAnalyticsV3)));
			return User.CurrentUser;
		}

		/// <summary>
		/// GameData as the menu leaves it: the local player (id 1) and the first <paramref name="ai"/>
		/// AI players of the database, in one level named <paramref name="scene"/>; one value is both
		/// the laps and the time limit, as on the menu's slider.
		/// </summary>
		public static GameData Settings(CarDefinitionsDatabase db, GameData.Type type, int ai, int lapsOrTime, string scene)
		{
			var data = new GameObject("GameData").AddComponent<GameData>();
			data.m_type = type;
			data.m_laps = lapsOrTime;
			data.m_timeLimit = lapsOrTime;
			data.m_players = new PlayerListItem[ai + 1];
			data.m_players[0] = new PlayerListItem { m_type = PlayerListItem.Type.Player, m_id = 1, m_user = User.CurrentUser };
			for (int i = 1; i <= ai; i++)
				data.m_players[i] = new PlayerListItem { m_type = PlayerListItem.Type.AI, m_id = -1, m_aiPlayer = db.m_aiPlayers[i - 1].m_id };
			data.m_levels = new[] { new GameData.LevelDefinition { m_sceneName = scene, m_readbleName = scene } };
			return data;
		}

		// --- Assets ---

		/// <summary>
		/// One car (its model, colliders and setup), a three-step level table, one AI behaviour, the given
		/// number of AI players driving that car, and the logic prefab every car is built from.
		/// </summary>
		public static CarDefinitionsDatabase Database(int aiPlayers = 3)
		{
			var db = ScriptableObject.CreateInstance<CarDefinitionsDatabase>();
			db.m_models = new[] { Car() };
			db.m_setups = new[] { Setup() };
			db.m_levels = new CarSetupValues[LevelSpeeds.Length];
			for (int i = 0; i < LevelSpeeds.Length; i++)
				db.m_levels[i] = new CarSetupValues { m_maxSpeed = LevelSpeeds[i], m_performancePeak = LevelAccelerations[i], m_engineLife = 100, m_suspensionsLife = 50, m_wheelsLife = 50 };
			db.m_aiBehaviours = new[] { new AIBehaviour { m_id = BehaviourId, m_name = "Normal" } };
			db.m_aiPlayers = new AIPlayer[aiPlayers];
			for (int i = 0; i < aiPlayers; i++)
				db.m_aiPlayers[i] = new AIPlayer { m_id = new Guid("ai-" + i), m_name = "Bot " + (i + 1), m_car = CarId, m_behaviour = BehaviourId, m_paintColors = new Color[0] };
			db.m_wheels = new[] { new WheelTexture { m_id = Guid.Empty, m_texture = Resources.Load<Texture2D>("Wheels/Standard") } };
			db.m_baseRimMaterial = Resources.Load<Material>("Materials/Rim");
			db.m_baseTireMaterial = Resources.Load<Material>("Materials/Tire");
			db.m_logicPrefab = CarLogic(db);
			return db;
		}

		static CarDefinition Car()
		{
			// The body mesh is 1.8 m wide and 4 m long; the wheel pivots each hold one wheel mesh.
			var model = EngineHost.Prefab(new GameObject("Model"));
			var mesh = Resources.Load<Mesh>("Meshes/Body");
			mesh.bounds = new Bounds(new Vector3(0f, 0.7f, 0f), new Vector3(1.8f, 1.2f, 4f));
			Child(model, "body_ncl1").AddComponent<MeshFilter>().sharedMesh = mesh;
			foreach (var pivot in new[] { "FrontLeft", "FrontRight", "BackLeft", "BackRight" })
			{
				var go = Child(model, "wheel" + pivot + "Pivot");
				go.transform.localPosition = new Vector3(pivot.EndsWith("Left") ? -0.8f : 0.8f, 0.35f, pivot.StartsWith("Front") ? 1.3f : -1.3f);
				Child(go, "wheel");
			}
			var colliders = EngineHost.Prefab(new GameObject("Colliders")).AddComponent<CarCollidersWrapper>();
			colliders.gameObject.layer = LayerMask.NameToLayer("Car");
			var box = colliders.gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(1.8f, 1.2f, 4f);
			var none = new Collider[0];
			colliders.wrapped = new CarColliders { m_frontLeft = none, m_frontRight = none, m_frontLeftWing = none, m_frontRightWing = none, m_centerLeft = new Collider[] { box },
				m_centerRight = none, m_rearLeftWing = none, m_rearRightWing = none, m_rearLeft = none, m_rearRight = none };
			return new CarDefinition
			{
				m_id = CarId, m_name = "Test Racer", m_model = model, m_colliders = colliders, m_setup = SetupId, m_damagedModels = new GameObject[0],
				m_objectMaterials = new ObjectMaterialType[0], m_basePaintMaterial = Resources.Load<Material>("Materials/Paint"),
				m_numbers = new SkinElement[0], m_playerNames = new SkinElement[0], m_teamNames = new TextWithPlacement[0], m_stickers = new StickerElements[0],
			};
		}

		static CarSetup Setup()
		{
			return new CarSetup
			{
				m_id = SetupId, m_maxSteeringAngle = 30f,
				m_body = new CarSetup.Body { m_weight = 1200f },
				m_engine = new CarSetup.Engine(),
				m_transmission = new CarSetup.Transmission { m_type = CarSetup.Transmission.Type.AWD, m_autoReverse = true },
				m_brakes = new CarSetup.Brakes { m_forceFactor = 1f, m_balance = 0.5f },
				m_frontSuspension = new CarSetup.Suspension { m_travel = 0.2f },
				m_rearSuspension = new CarSetup.Suspension { m_travel = 0.2f },
				m_wheels = new CarSetup.Wheels { m_radius = 0.35f, m_rimRadius = 0.3f, m_frontSidewaysFrictionFactor = 1f, m_rearSidewaysFrictionFactor = 1f },
			};
		}

		/// <summary>
		/// The car logic prefab CarInstantiator accepts: the driving, collision, damage and customization
		/// components on a rigidbody, the four wheels, the engine audio and the smoke and fire effects.
		/// </summary>
		static GameObject CarLogic(CarDefinitionsDatabase db)
		{
			var car = EngineHost.Prefab(new GameObject("CarLogic"));
			car.tag = "Car";
			car.AddComponent<Rigidbody>();
			var control = car.AddComponent<CarControl>();
			var wheels = new CarWheel[4];
			string[] names = { "WheelFL", "WheelFR", "WheelRL", "WheelRR" };
			for (int i = 0; i < 4; i++)
			{
				var go = Child(car, names[i]);
				go.transform.localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.35f, i < 2 ? 1.3f : -1.3f);
				go.AddComponent<WheelCollider>();
				wheels[i] = go.AddComponent<CarWheel>();
			}
			control.WheelFL = wheels[0];
			control.WheelFR = wheels[1];
			control.WheelRL = wheels[2];
			control.WheelRR = wheels[3];
			var visuals = car.AddComponent<CarVisuals>();
			car.AddComponent<CarSound>().EngineAudio = Child(car, "Audio").AddComponent<AudioSource>();
			var controller = car.AddComponent<PlayerCarController>();
			var collisions = car.AddComponent<CarCollisionController>();
			var damage = car.AddComponent<CarDamage>();
			damage.m_controller = collisions;
			damage.m_wheelFL = wheels[0];
			damage.m_wheelFR = wheels[1];
			damage.m_wheelRL = wheels[2];
			damage.m_wheelRR = wheels[3];
			damage.m_control = control;
			damage.m_visuals = visuals;
			damage.m_carController = controller;
			damage.m_engineSmoke = Child(car, "Smoke").AddComponent<ParticleSystem>();
			damage.m_engineFire = Child(car, "Fire").AddComponent<ParticleSystem>();
			var customization = car.AddComponent<CustomizationHandler>();
			customization.m_db = db;
			customization.m_fonts = ScriptableObject.CreateInstance<FontDatasource>();
			customization.m_fonts.m_source = ScriptableObject.CreateInstance<FontPacks>();
			customization.m_fonts.m_source.m_packs = new FontPack[0];
			customization.m_stickers = ScriptableObject.CreateInstance<StickersDatasource>();
			customization.m_stickers.m_source = ScriptableObject.CreateInstance<StickersPacks>();
			customization.m_stickers.m_source.m_packs = new StickersPack[0];
			car.AddComponent<Ghost>();
			return car;
		}

		/// <summary>
		/// The game type factories in the order of GameData.Type's bits (None, SoloRace, Championship,
		/// Arena), each on its own prefab with the results list of its mode.
		/// </summary>
		static GameTypeCollection GameTypes()
		{
			var collection = ScriptableObject.CreateInstance<GameTypeCollection>();
			collection.m_gameTypes = new GameTypeFactory[]
			{
				Factory<DummyGameTypeFactory, RaceResultRow>(), Factory<RaceGameFactory, RaceResultRow>(),
				Factory<RaceGameFactory, RaceResultRow>(), Factory<ArenaGameFactory, ArenaResultRow>(),
			};
			return collection;
		}

		static GameTypeFactory Factory<TFactory, TRow>() where TFactory : GameTypeFactory where TRow : CollectionItem
		{
			var factory = EngineHost.Prefab(new GameObject(typeof(TFactory).Name)).AddComponent<TFactory>();
			factory.m_endGameList = ResultsList<TRow>();
			return factory;
		}

		/// <summary>
		/// The end screen's results list: a Collection over the game's classification with one row per
		/// player, each row's text fields on children named after them.
		/// </summary>
		static RectTransform ResultsList<TRow>() where TRow : CollectionItem
		{
			var list = EngineHost.Prefab(new GameObject("Results", typeof(RectTransform)));
			var collection = list.AddComponent<Collection>();
			typeof(Collection).GetField("m_datasource", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(collection, list.AddComponent<GameResultsDatasource>());
			collection.onSelectionChangeIndex = new Collection.SelectionChangeIndexEvent();
			collection.onSelectionChangeItem = new Collection.SelectionChangeItemEvent();
			var row = EngineHost.Prefab(new GameObject("Row", typeof(RectTransform))).AddComponent<TRow>();
			foreach (var f in typeof(TRow).GetFields())
				if (f.FieldType == typeof(Text))
					f.SetValue(row, Child(row.gameObject, f.Name).AddComponent<Text>());
			collection.m_itemPrefab = row;
			return (RectTransform)list.transform;
		}

		// --- The level scene ---

		/// <summary>
		/// The parts every level has: the escape stack, the in-game UI with its pause menu and end
		/// screen, the menu actions, the camera and the GameTypeHandler that runs the game.
		/// </summary>
		public static GameTypeHandler Level(CarDefinitionsDatabase db)
		{
			new GameObject("EscapeStack").AddComponent<EscapeStack>();
			Ui();
			new GameObject("MenuActions").AddComponent<LevelPlayerMenuActions>();
			var handler = new GameObject("GameTypeHandler").AddComponent<GameTypeHandler>();
			handler.m_gameTypes = GameTypes();
			handler.m_db = db;
			handler.m_achievements = ScriptableObject.CreateInstance<AchievementDefinitions>();
			handler.m_achievements.m_achievementTypes = new AchievementDefinitions.AchievementList[0];
			handler.m_camera = new GameObject("Camera", typeof(Camera)).AddComponent<CamerasWrapper>();
			return handler;
		}

		/// <summary>
		/// The in-game UI: HUD and pause button shown; pause menu (its Resume button goes on the escape
		/// stack when shown) and end screen hidden.
		/// </summary>
		static IngameUIController Ui()
		{
			var ui = new GameObject("IngameUI", typeof(RectTransform)).AddComponent<IngameUIController>();
			ui.m_HUD = Child(ui.gameObject, "HUD");
			ui.m_pauseButton = Child(ui.gameObject, "PauseButton");
			ui.m_pauseMenu = Child(ui.gameObject, "PauseMenu", false);
			Child(ui.m_pauseMenu, "Resume").AddComponent<Button>().gameObject.AddComponent<ClickOnEscape>();
			ui.m_endScreen = Child(ui.gameObject, "EndScreen", false);
			ui.m_earningsScreen = Child(ui.m_endScreen, "Earnings", false);
			ui.m_creditsAndGoldLine = Child(ui.m_earningsScreen, "CreditsAndGold");
			ui.m_credits = Child(ui.m_creditsAndGoldLine, "Credits").AddComponent<Text>();
			ui.m_gold = Child(ui.m_creditsAndGoldLine, "Gold").AddComponent<Text>();
			ui.m_creditsElements = new[] { ui.m_credits.gameObject };
			ui.m_goldElements = new[] { ui.m_gold.gameObject };
			ui.m_levelUpLine = Child(ui.m_earningsScreen, "LevelUp");
			ui.m_level = Child(ui.m_levelUpLine, "Level").AddComponent<Text>();
			ui.m_levelUpGoldElements = new GameObject[0];
			ui.m_nextButton = Child(ui.m_endScreen, "Next");
			ui.m_facebookButton = Child(ui.m_endScreen, "Facebook");
			ui.m_mainMenuIndex = MainMenuLevel;
			return ui;
		}

		/// <summary>Spawn points with their index, facing along +z.</summary>
		public static void SpawnPoints(params Vector3[] positions)
		{
			for (int i = 0; i < positions.Length; i++)
			{
				var point = new GameObject("Spawn " + i).AddComponent<SpawnPointWrapper>();
				point.m_index = i;
				point.transform.position = positions[i];
			}
		}

		// --- Race track ---

		public const float StraightLength = 60f, BendRadius = 25f, TrackHalfWidth = 6f;

		/// <summary>
		/// A point of the stadium-shaped circuit, <paramref name="metres"/> along it from the start line:
		/// up the straight at x = BendRadius (heading +z from z = 0), round the far bend to the left, down
		/// the other straight and round the near bend back.
		/// </summary>
		public static Vector3 TrackPoint(float metres)
		{
			float half = StraightLength / 2f, arc = Mathf.PI * BendRadius, r = BendRadius;
			float s = Mathf.Repeat(metres, TrackLength);
			if (s < half)
				return new Vector3(r, 0f, s);
			if ((s -= half) < arc)
				return new Vector3(r * Mathf.Cos(s / r), 0f, half + r * Mathf.Sin(s / r));
			if ((s -= arc) < StraightLength)
				return new Vector3(-r, 0f, half - s);
			if ((s -= StraightLength) < arc)
				return new Vector3(-r * Mathf.Cos(s / r), 0f, -half - r * Mathf.Sin(s / r));
			return new Vector3(r, 0f, s - arc - half);
		}

		/// <summary>How far along the circuit (m from the start line) the point nearest to a position lies.</summary>
		public static float TrackProgress(Vector3 position)
		{
			float best = 0f, bestDistance = float.MaxValue;
			for (float s = 0f; s < TrackLength; s += 0.5f)
			{
				float d = (TrackPoint(s) - position).sqrMagnitude;
				if (d < bestDistance)
				{
					best = s;
					bestDistance = d;
				}
			}
			return best;
		}

		public static float TrackLength { get { return 2f * StraightLength + 2f * Mathf.PI * BendRadius; } }

		/// <summary>
		/// The circuit's racing line (a node every 2 m, borders TrackHalfWidth each side, walls 2 m
		/// further), with one sector whose look-ahead reaches 12 m.
		/// </summary>
		public static BaseRacingLine RacingLine()
		{
			var line = new GameObject("RacingLine").AddComponent<RacingLine>();
			int count = Mathf.RoundToInt(TrackLength / 2f);
			var nodes = new RacingLineNode[count];
			for (int i = 0; i < count; i++)
			{
				float s = i * TrackLength / count;
				nodes[i] = new RacingLineNode
				{
					position = TrackPoint(s), rotation = Quaternion.LookRotation(TrackPoint(s + 1f) - TrackPoint(s - 1f)),
					leftBorderDistance = TrackHalfWidth, rightBorderDistance = TrackHalfWidth, leftWallDistance = TrackHalfWidth + 2f, rightWallDistance = TrackHalfWidth + 2f,
				};
			}
			line.SetNodes(nodes);
			line.SetSectors(new List<TrackSector> { new TrackSector(2f, 0.5f, 24f / TrackLength, 1f, Color.cyan) });
			return line;
		}

		/// <summary>
		/// A race level's track: the racing line, and the checkpoint manager that generates from it
		/// <paramref name="checkpoints"/> evenly spread checkpoints (the last on the start line) and the
		/// start collider.
		/// </summary>
		public static BaseCheckpointManager Track(int checkpoints = 3)
		{
			RacingLine();
			var manager = new GameObject("CheckpointManager").AddComponent<CheckpointManager>();
			manager.checkpointGeneration = BaseCheckpointManager.CheckpointGeneration.GenerateFromRacingLine;
			manager.numberOfCheckpoints = checkpoints;
			manager.generateStartTimeCollider = true;
			return manager;
		}

		/// <summary>The starting grid behind the start line, two abreast, 8 m between rows.</summary>
		public static void Grid(int cars)
		{
			var points = new Vector3[cars];
			for (int i = 0; i < cars; i++)
				points[i] = new Vector3(BendRadius + (i % 2 == 0 ? -2.5f : 2.5f), 0f, -6f - 8f * (i / 2));
			SpawnPoints(points);
		}

		static GameObject Child(GameObject parent, string name, bool active = true)
		{
			var go = new GameObject(name);
			go.SetActive(active);
			go.transform.SetParent(parent.transform, false);
			return go;
		}
	}
}
