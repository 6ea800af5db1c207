using System;
using MELDENEX;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// What an arena level adds to a level scene: on the car logic prefab, what hunters navigate with
	/// (NavMeshAgent, NavMeshObstacle), the flames effect of its FireDamage and the camera shaker; spawn points
	/// facing the middle of the floor; hazards, the HUD, the kill feed and the on-screen controls.
	/// </summary>
	public static partial class LevelScene
	{
		/// <summary>
		/// An arena match as the menu starts it: the player against <paramref name="ai"/> hunters for
		/// <paramref name="timeLimit"/> seconds, a spawn point at each position, facing the origin.
		/// </summary>
		public static CarDefinitionsDatabase Arena(int ai, int timeLimit, params Vector3[] spawns)
		{
			Player();
			var db = Database(ai);
			db.m_logicPrefab.AddComponent<NavMeshAgent>();
			db.m_logicPrefab.AddComponent<NavMeshObstacle>().enabled = false;
			var flames = EngineHost.Prefab(new GameObject("Flames"));
			flames.AddComponent<ParticleSystem>().startLifetime = 0.5f;
			db.m_logicPrefab.AddComponent<FireDamage>().m_fxPrefab = flames;
			db.m_logicPrefab.AddComponent<CameraShakerOnCollision>();
			Settings(db, GameData.Type.Arena, ai, timeLimit, "Arena");
			Level(db);
			SpawnPoints(spawns);
			foreach (var point in Object.FindObjectsOfType<SpawnPointWrapper>())
				if (point.transform.position != Vector3.zero)
					point.transform.rotation = Quaternion.LookRotation(-point.transform.position);
			return db;
		}

		/// <summary>Steps through loading, spawning and the countdown until the cars are let go.</summary>
		public static ArenaGame Started()
		{
			EngineHost.RunUntil(() => GameType.current != null && GameType.current.startTime > 0, 1000);
			return (ArenaGame)GameType.current;
		}

		/// <summary>
		/// A box in the level (a wall, a pit, a zone), solid or a trigger, with its <typeparamref name="T"/>
		/// set up before it wakes, as a scene file would.
		/// </summary>
		public static T Box<T>(string name, Vector3 position, Vector3 size, bool trigger, Action<T> setup) where T : Component
		{
			var go = Asleep(name);
			go.transform.position = position;
			var box = go.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = trigger;
			var part = go.AddComponent<T>();
			setup(part);
			go.SetActive(true);
			return part;
		}

		/// <summary>An inactive object, so that what is added to it wakes only once its fields are set.</summary>
		static GameObject Asleep(string name, GameObject parent = null)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			if (parent != null)
				go.transform.SetParent(parent.transform, false);
			return go;
		}

		/// <summary>The HUD in the in-game UI: every text, image and button it shows on a child named after its field.</summary>
		public static HUDController Hud()
		{
			var hud = Asleep("Status", Object.FindObjectOfType<IngameUIController>().m_HUD).AddComponent<HUDController>();
			foreach (var f in typeof(HUDController).GetFields())
			{
				if (f.FieldType == typeof(Text) || f.FieldType == typeof(Image) || f.FieldType == typeof(Animator))
					f.SetValue(hud, Child(hud.gameObject, f.Name).AddComponent(f.FieldType));
				else if (f.FieldType == typeof(GameObject))
					f.SetValue(hud, Child(hud.gameObject, f.Name));
			}
			hud.m_respawnButton = Child(hud.gameObject, "Respawn").AddComponent<Button>();
			hud.m_respawnButton.targetGraphic = hud.m_respawnButton.gameObject.AddComponent<Image>();
			hud.m_maxRespawnSpeed = 5f;
			hud.m_timeStuckToRespawn = 3f;
			hud.gameObject.SetActive(true);
			return hud;
		}

		/// <summary>
		/// The kill feed: the dispatcher's three slots (a text and an image each) and the instantiator with a
		/// HUDMessages asset whose sprites are named after its fields.
		/// </summary>
		public static VisualFeedbackDispatcher KillFeed()
		{
			var go = Asleep("KillFeed");
			var dispatcher = go.AddComponent<VisualFeedbackDispatcher>();
			dispatcher.m_generic = Slot(go, "Generic");
			dispatcher.m_death = Slot(go, "Death");
			dispatcher.m_wrongWay = Slot(go, "WrongWay");
			var sprites = ScriptableObject.CreateInstance<HUDMessages>();
			foreach (var f in typeof(HUDMessages).GetFields())
			{
				var sprite = Resources.Load<Sprite>("HUD/" + f.Name);
				f.SetValue(sprites, f.FieldType == typeof(Sprite) ? (object)sprite : new[] { sprite });
			}
			go.AddComponent<VisualFeedbackInstantiator>().m_sprites = sprites;
			go.SetActive(true);
			return dispatcher;
		}

		/// <summary>
		/// The on-screen controls (steering wheel, slide wheel, steer buttons, pedals and brake areas) with the
		/// control scheme the options screen saved.
		/// </summary>
		public static MobileCarInput MobileControls(MobileCarInput.Type scheme)
		{
			Options.InputType = (int)scheme;
			var go = Asleep("MobileControls");
			var input = go.AddComponent<MobileCarInput>();
			input.m_fullInputTime = 0.2f;
			input.m_turnWheel = Child(go, "TurnWheel").AddComponent<SteeringWheel>();
			input.m_turnWheel.m_maxDistance = 100f;
			input.m_turnWheel.m_centerTime = 0.5f;
			input.m_slideWheel = Child(go, "SlideWheel").AddComponent<Slider>();
			input.m_slideWheel.minValue = -1f;
			input.m_steerButtons = Child(go, "SteerButtons");
			input.m_pedals = Child(go, "Pedals");
			input.m_fullScreenBrake = Child(go, "FullScreenBrake");
			input.m_sideButtonsAndCenterBrake = Child(go, "SideButtonsAndCenterBrake");
			go.SetActive(true);
			return input;
		}

		static ReplaceSlot Slot(GameObject feed, string name)
		{
			var slot = Child(feed, name);
			return new ReplaceSlot { m_text = Child(slot, "Text").AddComponent<Text>(), m_image = Child(slot, "Image").AddComponent<Image>() };
		}
	}
}
