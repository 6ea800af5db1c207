/*
 * Reuses instances of prefabs instead of creating and destroying them. Each prefab has a
 * configuration holding its instances and, at the same indices, whether each one is in use.
 * InstantiateFromPool hands out an idle instance or makes a new one. Killing an instance through
 * KillManager triggers its registered handler, which marks it idle, deactivates it and parks it
 * under the pool object instead of destroying it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace MELDENEX
{
    public class Pool : AutoSingleton<Pool>
    {
        public enum State
        {
            Active,
            Passive
        }

        [Serializable]
        public class PoolConfiguration
        {
            public GameObject prefab;
            [HideInInspector] public List<GameObject> pool;
            /// <summary>
            /// Parallel to pool: states[i] describes pool[i].
            /// </summary>
            [HideInInspector] public List<State> states;
            public int startPoolSize = 1;
        }

        public List<PoolConfiguration> m_configurations = new List<PoolConfiguration>();

        private void Awake()
        {
            for (int i = 0; i < m_configurations.Count; i++)
            {
                InitializePool(m_configurations[i]);
            }
        }

        private void InitializePool(PoolConfiguration config)
        {
            // Prewarms startPoolSize inactive instances parked under the pool object.
            config.pool = new List<GameObject>(config.startPoolSize);
            config.states = new List<State>(config.startPoolSize);

            GameObject go = null;
            Transform stash = transform;

            for (int i = 0; i < config.startPoolSize; i++)
            {
                go = InstantiatePooledObject(config);
                go.SetActive(false);
                go.transform.parent = stash;
                config.pool.Add(go);
                config.states.Add(State.Passive);
            }
        }

        public static GameObject InstantiateFromPool(GameObject prefab)
        {
            return InstantiateFromPool(prefab, Vector3.zero, Quaternion.identity);
        }

        public static GameObject InstantiateFromPool(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            // Prefabs not configured in the inspector get a configuration on first use, prewarmed
            // with one instance that the loop below then hands out.
            PoolConfiguration config = Instance.m_configurations.Find(c => (c.prefab.GetInstanceID() == prefab.GetInstanceID()));
            if (config == null)
            {
                config = new PoolConfiguration();
                config.prefab = prefab;
                config.startPoolSize = 1;
                
                Instance.m_configurations.Add(config);

                Instance.InitializePool(config);
            }

            for (int i = 0; i < config.states.Count; i++)
            {
                // Takes the first idle instance; OnGet is sent so pooled objects can reset
                // themselves.
                if (config.states[i] == State.Passive)
                {
                    GameObject go = config.pool[i];
                    config.states[i] = State.Active;
                    go.transform.position = position;
                    go.transform.rotation = rotation;
                    go.SetActive(true);
                    go.SendMessage("OnGet", SendMessageOptions.DontRequireReceiver);
                    return go;
                }
            }

            // Every instance is in use, so a new one is added as active; it stays where
            // Instantiate placed it in the hierarchy and gets no OnGet message.
            GameObject pooledGo = Instance.InstantiatePooledObject(config);
            pooledGo.transform.position = position;
            pooledGo.transform.rotation = rotation;
            config.pool.Add(pooledGo);
            config.states.Add(State.Active);

            return pooledGo;
        }

        private void Release(PoolConfiguration config, GameObject obj)
        {
            for (int i = 0; i < config.pool.Count; i++)
            {
                if (config.pool[i] == obj)
                {
                    config.states[i] = State.Passive;
                    obj.SetActive(false);
                    obj.transform.parent = transform;
                    obj.transform.localPosition = Vector3.zero;
                    obj.SendMessage("OnRelease", SendMessageOptions.DontRequireReceiver);
                    return;
                }
            }

            // Reached for objects that this handler's configuration does not list.
            Debug.LogWarning(string.Format("Object given is not in pool : {0}", obj));
        }

        private GameObject InstantiatePooledObject(PoolConfiguration config)
        {
            GameObject go = Instantiate(config.prefab) as GameObject;
            // Returning false vetoes the destruction, so Kill releases the object back to this
            // configuration.
            go.RegisterKillHandler(t => { Release(config, t); return false; } );
            return go;
        }
    }
}
