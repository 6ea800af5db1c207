/*
 * Cycles a door forever. After a closed period, lights and a looping alarm start; then the door
 * opens, stays open and closes, and each door animation is awaited until the door animator
 * settles. A voice warning runs alongside each opening and is stopped when the cycle ends.
 */
using UnityEngine;
using System.Collections;

namespace MELDENEX
{
	public class SpaceDoorTimeline : MonoBehaviour
	{
		public float m_stayClosedTime;
		public float m_stayOpenTime;
		public float m_lightsDelay;
		public Animator m_lightAnimator;
		public Animator m_doorAnimator;
		public string m_transitionTag;

		public float m_warningDelay;
		public float m_warningInterval;
		public float m_warningCount;
		public AudioSource m_alarm;
		public AudioSource m_warning;
		public AudioSource m_doorSounds;
		public AudioClip m_openingClip;
		public AudioClip m_closingClip;

		private void Start()
		{
			StartCoroutine(Routine());
		}

		private IEnumerator Routine()
		{
			while (true)
			{
				yield return new WaitForSeconds(m_stayClosedTime);
				m_lightAnimator.SetBool("open", true);

                m_alarm.loop = true;
				m_alarm.Play();

				IEnumerator voiceRoutine = WarningVoiceRoutine();
				StartCoroutine(voiceRoutine);

				yield return new WaitForSeconds(m_lightsDelay);
				m_doorAnimator.SetBool("open", true);
                m_doorSounds.PlayOneShot(m_openingClip);

				yield return StartCoroutine(WaitForDoorTransitionEnd());
				yield return new WaitForSeconds(m_stayOpenTime);
				m_doorAnimator.SetBool("open", false);
                m_doorSounds.PlayOneShot(m_closingClip);

				yield return StartCoroutine(WaitForDoorTransitionEnd());
				m_lightAnimator.SetBool("open", false);

                // The alarm stops once the clip it is playing reaches its end.
                m_alarm.loop = false;

				StopCoroutine(voiceRoutine);
			}
		}

		private IEnumerator WarningVoiceRoutine()
		{
			yield return new WaitForSeconds(m_warningDelay);

			// The count is a float, so 2.5 gives three warnings (i = 0, 1, 2).
			for (int i = 0; i < m_warningCount; i++)
			{
				m_warning.Play();
				while (m_warning.isPlaying) yield return null;
				yield return new WaitForSeconds(m_warningInterval);
			}
		}

		private IEnumerator WaitForDoorTransitionEnd()
		{
			while (true) 
			{
				// Yields before checking so the animator has a frame to react to the new open
				// value.
				yield return null;
				if (!m_doorAnimator.IsInTransition(0) && !m_doorAnimator.GetCurrentAnimatorStateInfo(0).IsTag(m_transitionTag)) break;
			}
		}
	}
}
