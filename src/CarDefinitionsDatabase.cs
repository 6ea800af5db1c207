/*
 * Holds the car assets as a Unity ScriptableObject: the logic prefab, setups and setup levels,
 * models, wheel textures, base rim and tire materials, and AI behaviours and players. BaseLevelFor
 * reads an upgrade's base level from a car's setup.
 */
namespace MELDENEX {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class CarDefinitionsDatabase : ScriptableObject {
        public GameObject m_logicPrefab = default(GameObject);

        public CarSetup[] m_setups = default(CarSetup[]);
        public CarSetupValues[] m_levels = default(CarSetupValues[]);

        public CarDefinition[] m_models = default(CarDefinition[]);
        public WheelTexture[] m_wheels = default(WheelTexture[]);
        public Material m_baseRimMaterial = default(Material);
        public Material m_baseTireMaterial = default(Material);

        public AIBehaviour[] m_aiBehaviours = default(AIBehaviour[]);
        public AIPlayer[] m_aiPlayers = default(AIPlayer[]);

        /// <summary>
        /// These keys are the only upgrade ids BaseLevelFor accepts, and any other id throws
        /// KeyNotFoundException. The "suspensions" entry reads only the front suspension.
        /// </summary>
        private static readonly Dictionary<String,Func<CarSetup,Int32>> LEVEL_MAPPINGS = new Dictionary<String,Func<CarSetup,Int32>>() {
            { "speed", s => s.m_engine.m_speedBaseLevel },
            { "acceleration", s => s.m_engine.m_performanceBaseLevel },
            { "engine", s => s.m_engine.m_lifeBaseLevel },
            { "suspensions", s => s.m_frontSuspension.m_lifeBaseLevel }
        };

        /// <summary>
        /// Takes the first setup whose m_id equals car.m_setup and passes it to the mapping for
        /// upgradeId.
        /// </summary>
        public Int32 BaseLevelFor(CarDefinition car, String upgradeId) {
            var setup = Array.Find(m_setups, s => s.m_id == car.m_setup);
            return LEVEL_MAPPINGS[upgradeId](setup);
        }
    }
}
