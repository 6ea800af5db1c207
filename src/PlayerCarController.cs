using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX
{
	/// <summary>
	/// The car's central component. It finishes the car that CarInstantiator started, hands the driver's
	/// (or the AI's) input to CarControl each physics step, and announces the car when it is ready and
	/// when it goes.
	/// </summary>
	public class PlayerCarController : MonoBehaviour, VehicleInterface
	{
		public enum MessageType
		{
			Instantiate,
			Destroy
		}

		public class Message
		{
			public int m_senderID;
			public GameObject m_car;
		}

		public ProRacingAI m_proRacingAI = new ProRacingAI();

		/// <summary>
		/// Negative for AI cars.
		/// </summary>
		public int playerId { get; set; }
		public Guid car { get; set; }
		public CarCustomization customization { get; set; }
		public IDictionary<string, int> upgrades { get; set; }
		/// <summary>
		/// Guid.Empty for a car driven by a human.
		/// </summary>
		public Guid ai { get; set; }

		CarControl m_control;
		IInput m_input;
		ProRacingAI.InputParameters m_inputParameters = new ProRacingAI.InputParameters();
		bool m_instantiated;

		bool isAI
		{
			get { return (object)ai != null && ai != Guid.Empty; }
		}

		void Awake()
		{
			m_control = GetComponent<CarControl>();

			// Unity's serializer never leaves these null; a car built in code may.
			var pro = m_proRacingAI = m_proRacingAI ?? new ProRacingAI();
			pro.commonParameters = pro.commonParameters ?? new CommonParameters();
			pro.aiParameters = pro.aiParameters ?? new AIParameters();
			pro.playerParameters = pro.playerParameters ?? new PlayerParameters();
		}

		/// <summary>
		/// Builds the car from its definition, setup and upgrades at once (the car's Start methods read
		/// the model), then waits a frame, so that CarInstantiator has returned and the game has recorded
		/// the car, and raises the Instantiate message.
		/// </summary>
		public IEnumerator ContinueInstantiation()
		{
			var handler = FindObjectOfType<GameTypeHandler>();
			var db = handler != null ? handler.m_db : GetComponent<CustomizationHandler>().m_db;
			var definition = Array.Find(db.m_models, d => d.m_id == car);

			CarInstantiator.ApplyCarDefinitionTo(gameObject, definition, SetupFor(db, definition));

			if (isAI)
			{
				var player = Array.Find(db.m_aiPlayers, p => p.m_id == ai);
				var behaviour = Array.Find(db.m_aiBehaviours, b => b.m_id == player.m_behaviour);
				if (behaviour != null)
					CarInstantiator.ApplyAITo(gameObject, behaviour);
				CarInstantiator.ApplyFixedMaterialsTo(gameObject, player.m_paint, player.m_tires, player.m_rims, player.m_paintColors);
			}
			else if (customization != null)
			{
				CarInstantiator.ApplyCustomizationTo(gameObject, customization, User.CurrentUser != null ? User.CurrentUser.playerName : string.Empty);
			}

			// Init reads the vehicle size that the model has just set.
			m_proRacingAI.vehicleType = isAI ? ProRacingAI.VehicleType.AIControlledVehicle : ProRacingAI.VehicleType.PlayerControlledVehicle;
			m_proRacingAI.Init(rigidbody);

			var drafting = GetComponentInChildren<Drafting>();
			if (drafting != null)
			{
				drafting.m_rigidbody = drafting.m_rigidbody ?? rigidbody;
				drafting.Init(GetComponentInChildren<CarCollidersWrapper>().wrapped.m_bounds);
			}

			yield return null;

			// The on-screen controls join the keyboard when the level has them.
			if (!isAI)
				m_input = FindObjectOfType<MobileCarInput>() != null ? (IInput)new DualInput() : new AxisInput();

			m_instantiated = true;
			Event.Get<Message>(MessageType.Instantiate).OnNext(new Message { m_senderID = playerId, m_car = gameObject });
		}

		/// <summary>
		/// Fills the setup's runtime values: the level table entry at each part's base level plus the
		/// upgrades bought for it (none for AI cars).
		/// </summary>
		CarSetup SetupFor(CarDefinitionsDatabase db, CarDefinition definition)
		{
			var setup = Array.Find(db.m_setups, s => s.m_id == definition.m_setup);
			var engine = setup.m_engine;
			engine.m_maxSpeed = Level(db, engine.m_speedBaseLevel, "speed").m_maxSpeed;
			engine.m_performancePeak = Level(db, engine.m_performanceBaseLevel, "acceleration").m_performancePeak;
			engine.m_life = Level(db, engine.m_lifeBaseLevel, "engine").m_engineLife;
			setup.m_frontSuspension.m_life = Level(db, setup.m_frontSuspension.m_lifeBaseLevel, "suspensions").m_suspensionsLife;
			setup.m_rearSuspension.m_life = Level(db, setup.m_rearSuspension.m_lifeBaseLevel, "suspensions").m_suspensionsLife;
			setup.m_wheels.m_life = Level(db, setup.m_wheels.m_lifeBaseLevel, "suspensions").m_wheelsLife;
			return setup;
		}

		CarSetupValues Level(CarDefinitionsDatabase db, int baseLevel, string upgradeId)
		{
			int bought;
			if (upgrades == null || !upgrades.TryGetValue(upgradeId, out bought))
				bought = 0;
			return db.m_levels[Mathf.Clamp(baseLevel + bought, 0, db.m_levels.Length - 1)];
		}

		void FixedUpdate()
		{
			if (!m_instantiated || m_control == null)
				return;

			var input = m_inputParameters;
			var mode = m_proRacingAI.commonParameters.vehicleMode;
			input.throttle = input.brake = input.steering = input.pitch = input.handbrake = 0f;
			if (m_input != null)
				m_input.GetInput(mode, out input.throttle, out input.brake, out input.steering);

			// The AI drives its own car; for a player's car it only limits speed and tracks progress.
			m_proRacingAI.GetInput(input);

			// Held at the grid, wrecked or forfeited: no drive, and the handbrake brings the car to rest.
			if (mode != CommonParameters.VehicleMode.Go)
			{
				input.throttle = input.brake = input.steering = 0f;
				input.handbrake = 1f;
			}

			m_control.motorInput = input.throttle;
			m_control.brakeInput = input.brake;
			m_control.steerInput = input.steering;
			m_control.handbrakeInput = input.handbrake;
		}

		/// <summary>
		/// Holds the car (the grid, the finish) or lets it go; a wrecked car stays off.
		/// </summary>
		public void ForceBrakes(bool force)
		{
			var common = m_proRacingAI.commonParameters;
			if (common.vehicleMode != CommonParameters.VehicleMode.Off)
				common.vehicleMode = force ? CommonParameters.VehicleMode.BrakesOn : CommonParameters.VehicleMode.Go;
		}

		void OnDestroy()
		{
			if (m_instantiated)
				Event.Get<Message>(MessageType.Destroy).OnNext(new Message { m_senderID = playerId, m_car = gameObject });
		}

		public GameObject GetGameObject()
		{
			return gameObject;
		}

		public ProRacingAI GetProRacingAI()
		{
			return m_proRacingAI;
		}
	}
}
