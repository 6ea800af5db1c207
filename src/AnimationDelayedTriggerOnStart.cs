/*
 * Waits m_delay seconds after the object starts, sets the Animator trigger m_triggerName once,
 * then disables itself.
 */
using UnityEngine;
using System.Collections;

namespace MELDENEX
{
	[RequireComponent(typeof(Animator))]
	public class AnimationDelayedTriggerOnStart : MonoBehaviour
	{
		public string m_triggerName;
		public float m_delay;
		
		private IEnumerator Start()
		{
			yield return new WaitForSeconds(m_delay);
			GetComponent<Animator>().SetTrigger(m_triggerName);

			enabled = false;
		}
	}
}
