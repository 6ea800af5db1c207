/*
 * On start, gives the current user a random preset car and customization when their saved car is
 * missing or unknown to the database, or their customization is empty. It then saves the user.
 */
using System;
using UnityEngine;

namespace MELDENEX
{
    public class RandomCarAndCustomIfNone : MonoBehaviour
    {
        [Serializable]
        public class Configuration
        {
            public Guid m_carId;
            public CarCustomization m_cutomization;
        }

        public CarDefinitionsDatabase m_db;
	    public Configuration[] m_configurations;

	    // Use this for initialization
	    void Start ()
	    {
            bool applySetup = false;
            if (User.CurrentUser.car == Guid.Empty)
                applySetup = true;
	        else if (Array.Find(m_db.m_models, d => d.m_id == User.CurrentUser.car) == null)
	            applySetup = true;

            // An empty customization alone also replaces the car, not just the customization.
            if (applySetup || User.CurrentUser.carCustomization.empty)
            {
                // The int Range excludes its maximum, so any result is a valid index, but
                // m_configurations must not be empty, and each preset's car and setup must exist
                // in m_db.
                Configuration pick = m_configurations[UnityEngine.Random.Range(0, m_configurations.Length)];
                CarDefinition car = Array.Find(m_db.m_models, d => d.m_id == pick.m_carId);
                CarSetup setup = Array.Find(m_db.m_setups, s => s.m_id == car.m_setup);
                User user = User.CurrentUser;
                user.car = pick.m_carId;
                user.carCustomization = pick.m_cutomization;
                user.CTS = setup.m_engine.m_lifeBaseLevel + setup.m_engine.m_performanceBaseLevel + setup.m_engine.m_speedBaseLevel + setup.m_wheels.m_lifeBaseLevel;
                user.SaveAsync();
            }
	    }
    }
}
