using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX
{
	/// <summary>
	/// Launches pooled effects. A prefab with a limit reuses its oldest running instance once that many
	/// run; whoever launched an effect kills it when done, which returns it to the pool.
	/// </summary>
	public class FX : MonoBehaviour
	{
		Dictionary<GameObject, int> m_limits = new Dictionary<GameObject, int>();
		Dictionary<GameObject, List<GameObject>> m_running = new Dictionary<GameObject, List<GameObject>>();

		public void SetFXLimit(GameObject prefab, int maxInstances)
		{
			m_limits[prefab] = maxInstances;
		}

		public void LaunchFX(GameObject prefab, Action<GameObject> init)
		{
			List<GameObject> running;
			if (!m_running.TryGetValue(prefab, out running))
				m_running[prefab] = running = new List<GameObject>();
			// Killed instances are back in the pool, inactive.
			running.RemoveAll(g => g == null || !g.activeSelf);

			int limit;
			GameObject instance;
			if (running.Count > 0 && m_limits.TryGetValue(prefab, out limit) && running.Count >= limit)
			{
				instance = running[0];
				running.RemoveAt(0);
			}
			else
			{
				instance = Pool.InstantiateFromPool(prefab);
			}
			running.Add(instance);
			init(instance);
		}
	}
}
