/*
 * Keeps a stack of callbacks on one scene object reached through instance; on each frame the
 * Escape key is released, the most recently pushed callback is popped and run, so handlers answer
 * in reverse push order.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace MELDENEX
{
	public class EscapeStack: MonoBehaviour
	{
		private static EscapeStack s_instance;
		public static EscapeStack instance { get { return s_instance; } }

		private Stack<Action> m_actions;

		private void Awake()
		{
			s_instance = this;
			m_actions = new Stack<Action>();
		}

		private void OnDestroy()
		{
			s_instance = null;
		}

		public void PushAction( Action action )
		{
			m_actions.Push( action );
		}

		public void Pop()
		{
			m_actions.Pop(); 
		}

		private void Update()
		{
			if( !Input.GetKeyUp( KeyCode.Escape ) || m_actions.Count == 0 )
			{
				return;
			}

			Action action = m_actions.Pop();
			action();
		}
	}
}
