/*
 * Initializes the store, profile and social sign-in, then shows each splash sprite in turn on one
 * image and finally loads scene m_toLoad. All steps are IEnumerator routines passed to Cx.Sequence
 * and started as a single coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Soomla.Profile;
using Soomla.Store;
using UnityEngine.UI;

namespace MELDENEX
{
	public class Autoload : MonoBehaviour
	{
		public int m_toLoad = -1;
		public VirtualEconomy m_economy;
		public Image m_display;
		public Sprite[] m_splashes;
		public float m_displayTime;
		public float m_fadeTime;

		// Use this for initialization
		void Start ()
		{
			SoomlaStore.Initialize (m_economy);
			SoomlaProfile.Initialize ();
			SocialPlatform.Authenticate (null);

			// One routine per splash in array order, with the level load appended after them.
			List<IEnumerator> routines = new List<IEnumerator>(m_splashes.ConvertAll (s => SplashRoutine (s)));
			routines.Add (Cx.Call (this, () => Application.LoadLevel (m_toLoad)));
			StartCoroutine (Cx.Sequence(this, routines.ToArray()));
		}

		private IEnumerator SplashRoutine (Sprite splash)
		{
			// Sets the image to black with the new sprite, ramps the grey level 0 to 1 over
			// m_fadeTime, waits m_displayTime, then ramps it back to 0.
			return Cx.Sequence(
				this,
				Cx.Call (this, () =>
				         {
					m_display.color = Color.black;
					m_display.sprite = splash;
				}),
				Cx.ValueTo (this, f => m_display.color = new Color (f,f,f,1.0f), m_fadeTime, 0.0f, 1.0f, Easing.EaseType.linear),
				Cx.Delay (this, m_displayTime),
				Cx.ValueTo (this, f => m_display.color = new Color (f,f,f,1.0f), m_fadeTime, 1.0f, 0.0f, Easing.EaseType.linear)
			);
		}
	}
}
