/*
 * Lets subclasses hand actions from any thread to the main thread: RunInMainThread queues under a
 * lock, and Update moves the queue out under that lock, then runs each action outside it, logging
 * exceptions so later actions still run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX {
	public class MultithreadedBehaviour : MonoBehaviour {

		readonly object m_mutex = new object();
		readonly List<Action> m_mainThreadActions = new List<Action>(); 
		readonly List<Action> m_toRun = new List<Action>();

		protected void RunInMainThread(Action action) {
			lock(m_mutex) {
				m_mainThreadActions.Add(action);
			}
		}

		protected virtual void Update() {
			lock (m_mutex) {
				m_toRun.AddRange(m_mainThreadActions);
				m_mainThreadActions.Clear();
			}

			m_toRun.ForEach(action => {
				try {
					action();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			});
			m_toRun.Clear();
		}
	}
}
