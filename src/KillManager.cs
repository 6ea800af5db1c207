/*
 * Defers destruction of GameObjects to the end of the frame and lets code veto it. Kill queues an
 * object; in LateUpdate the queued object's registered handlers run, and if any returns false the
 * object survives. Pool relies on this to turn a kill into a return to the pool. KillHelper and
 * the extension methods route destroy calls through this queue.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace MELDENEX
{
    public class KillManager : AutoSingleton<KillManager>
    {
        private List<GameObject> m_toKill = new List<GameObject>();
        /// <summary>
        /// Handlers for one object are combined into one multicast delegate; one-time handlers are
        /// dropped after their first run.
        /// </summary>
        private Dictionary<GameObject, Func<GameObject, bool>> m_handlers = new Dictionary<GameObject, Func<GameObject, bool>>();
        private Dictionary<GameObject, Func<GameObject, bool>> m_oneTimeHandlers = new Dictionary<GameObject, Func<GameObject, bool>>();

        public void RegisterHandler(GameObject go, Func<GameObject, bool> handler)
        {
            if (!m_handlers.ContainsKey(go))
            {
                m_handlers.Add(go, handler);
            }
            else
            {
                m_handlers[go] += handler;
            }
        }

        public void RegisterOneTimeHandler(GameObject go, Func<GameObject, bool> handler)
        {
            if (!m_oneTimeHandlers.ContainsKey(go))
            {
                m_oneTimeHandlers.Add(go, handler);
            }
            else
            {
                m_oneTimeHandlers[go] += handler;
            }
        }

        public void UnregisterHandler(GameObject go, Func<GameObject, bool> handler)
        {
            // The object must already have a handler entry, since the indexer throws
            // KeyNotFoundException otherwise; removing the last handler leaves null, which
            // LateUpdate skips.
            m_handlers[go] -= handler;
        }

        public void Kill(GameObject go)
        {
            m_toKill.Add(go);
        }

        private void LateUpdate()
        {
            // Runs backwards so vetoed entries can be removed by index without skipping the next
            // one.
            for (int i = m_toKill.Count - 1; i >= 0; i--)
            {
                GameObject go = m_toKill[i];
                bool doKill = true;

                if (m_handlers.ContainsKey(go) && m_handlers[go] != null)
                {
                    // Each delegate in the chain is called separately because a multicast Func
                    // returns only the last result; all handlers run even after one has returned
                    // false.
                    foreach (Func<GameObject, bool> handler in m_handlers[go].GetInvocationList())
                    {
                        bool retVal = (bool)handler.DynamicInvoke(go);
                        doKill = doKill && retVal;
                    }
                }

                if (m_oneTimeHandlers.ContainsKey(go))
                {
                    foreach (Func<GameObject, bool> handler in m_oneTimeHandlers[go].GetInvocationList())
                    {
                        bool retVal = (bool)handler.DynamicInvoke(go);
                        doKill = doKill && retVal;
                    }

                    // Removed whether or not the kill goes ahead.
                    m_oneTimeHandlers.Remove(go);
                }

                if (!doKill) m_toKill.RemoveAt(i);
            }

            for (int i = 0; i < m_toKill.Count; i++)
            {
                GameObject go = m_toKill[i];

                // Destroyed objects lose their persistent handlers, while survivors keep theirs,
                // so a pooled object stays registered for its next kill.
                if (m_handlers.ContainsKey(go)) m_handlers.Remove(go);

                UnityEngine.Object.Destroy(m_toKill[i]);
            }

            m_toKill.Clear();
        }
    }

    public static class KillHelper
    {
        public static void SafeDestroy(UnityEngine.Object obj)
        {
            UnityEngine.Object.Destroy(obj);
        }

        public static void SafeDestroyChildren(Transform parent)
        {
            List<Transform> children = new List<Transform>();

            foreach (Transform toDestroy in parent) children.Add(toDestroy);

            foreach (Transform child in children)
            {
                SafeDestroy(child.gameObject);
            }
        }

        public static void SafeDestroy(GameObject obj)
        {
            // Goes through the kill queue, unlike the Object overload and the SafeDestroyImmediate
            // methods, which call Object.Destroy directly and skip kill handlers.
            obj.Kill();
        }

        public static void SafeDestroy(Component obj)
        {
            // Kills the whole GameObject the component belongs to, not just the component.
            SafeDestroy(obj.gameObject);
        }

        public static void SafeDestroy(MonoBehaviour obj)
        {
            SafeDestroy(obj.gameObject);
        }

        public static void SafeDestroyImmediate(GameObject obj)
        {
            UnityEngine.Object.Destroy(obj);
        }

        public static void SafeDestroyImmediate(Component obj)
        {
            SafeDestroyImmediate(obj.gameObject);
        }

        public static void SafeDestroyImmediate(MonoBehaviour obj)
        {
            SafeDestroyImmediate(obj.gameObject);
        }
    }

    public static class KillManagerExtensions
    {
        public static void Kill(this GameObject go) { KillManager.Instance.Kill(go); }
        public static void RegisterKillHandler(this GameObject go, Func<GameObject, bool> handler) { KillManager.Instance.RegisterHandler(go, handler); }
        public static void UnregisterKillHandler(this GameObject go, Func<GameObject, bool> handler) { KillManager.Instance.UnregisterHandler(go, handler); }
    }
}
