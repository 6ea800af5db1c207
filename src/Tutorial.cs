/*
 * Steps a popup through a list of tutorial steps, with an optional multiplayer tip shown once
 * before them. The step index, skip flag and multiplayer flag live in KeyValueStorageCache; each
 * write also copies the value into the user's misc storage and starts an asynchronous save, while
 * the static Restore methods write only the cache. EnableStep and DisableStep apply and undo a
 * step's blinking, disabled controls, Next listener and custom events. Next, Skip and upgrade
 * purchases move between steps.
 */
using System;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace MELDENEX
{
	public class Tutorial : MonoBehaviour
	{
		[Serializable]
		public class Step
		{
			/// <summary>
			/// When set, the popup is reparented here and keeps its world position.
			/// </summary>
			public Transform m_parent;
			public string m_text;
			public Graphic[] m_toBlink;
			public Selectable[] m_toDisable;
			public Button m_toNextStep;
			public UnityEvent m_customActions;
			public UnityEvent m_customActionsOut;
			/// <summary>
			/// When true, the first Next while the popup shows only hides it; the following Next
			/// advances.
			/// </summary>
			public bool m_userInteraction;
			public bool m_hideSkip;
			/// <summary>
			/// Used as both anchor and pivot of the popup in normalized parent space; the default
			/// centers it.
			/// </summary>
			public Vector2 m_position = new Vector2(0.5f, 0.5f);
		}
		
		private const string KEY = "tutorial.";

		private const string KEY_STEP = "tutorial.step";
		private const string KEY_MULTIPLAYER = "tutorial.multiplayer";
		private const string KEY_SKIPPED = "tutorial.skipped";

		public RectTransform m_popup;
		public Text m_text;
		public GameObject m_skip;
		public Step[] m_steps;
		public Step m_multiplayerStep;
		
		private bool m_showingMultiplayer;

		/// <summary>
		/// Set from outside; while true, every upgrade purchase calls Next.
		/// </summary>
		public bool listenForUpgrades { get; set; }

		private bool skipped { 
			get { return KeyValueStorageCache.GetBool(KEY_SKIPPED); }
			set { 
				KeyValueStorageCache.Set(KEY_SKIPPED, value); 
				User.CurrentUser.miscStorage["tutorialSkipped"] = value;
				User.CurrentUser.miscStorage.SaveAsync();
			}
		}
		
		private int stepIndex
		{
			get { return KeyValueStorageCache.GetInt(KEY_STEP); }
			set { 
				KeyValueStorageCache.Set(KEY_STEP, value);
				User.CurrentUser.miscStorage["tutorialStep"] = value;
				User.CurrentUser.miscStorage.SaveAsync();
			}
		}
		
		private bool shownMultiplayer
		{
			get { return KeyValueStorageCache.GetBool(KEY_MULTIPLAYER); }
			set { 
				KeyValueStorageCache.Set(KEY_MULTIPLAYER, value);
				User.CurrentUser.miscStorage["tutorialMultiplayer"] = value;
				User.CurrentUser.miscStorage.SaveAsync();
			}
		}
		
		/// <summary>
		/// Indexes with the stored stepIndex; Start and Next check stepIndex &lt; m_steps.Length
		/// before using it.
		/// </summary>
		private Step currentStep { get { return m_steps[stepIndex]; } }
		
		private void Awake()
		{
			StoreEvents.OnGoodUpgrade += UpgradeBought;
		}

		private void OnDestroy()
		{
			StoreEvents.OnGoodUpgrade -= UpgradeBought;
		}

		/// <summary>
		/// Order matters: a skipped tutorial stays hidden, and the multiplayer tip comes before the
		/// saved step when playing multiplayer and not yet shown. Once all steps are done, the
		/// tutorial hides itself.
		/// </summary>
		private void Start()
		{
			if (skipped)
			{
				gameObject.SetActive(false);
			}
			else if (!shownMultiplayer && GameData.instance != null && GameData.instance.m_multiplayer &&
					 !string.IsNullOrEmpty(m_multiplayerStep.m_text))
			{
				EnableStep(m_multiplayerStep);
				m_showingMultiplayer = true;
				// Marked shown as soon as it appears, so the tip is shown at most once even if it
				// is never dismissed.
				shownMultiplayer = true;
			}
			else if (stepIndex < m_steps.Length)
			{
				EnableStep(currentStep);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		private void EnableStep(Step step)
		{
			m_text.text = step.m_text;
			m_skip.SetActive(!step.m_hideSkip);
			
			Array.ForEach(step.m_toBlink, g =>
			{
				var blinker = g.GetComponent<Blinker>();
				// The Blinker is added on first use and reused afterwards; DisableStep expects it
				// to exist.
				if (blinker == null)
					blinker = g.gameObject.AddComponent<Blinker>();
				blinker.enabled = true;
			});
			
			Array.ForEach(step.m_toDisable, s =>
			{
				s.interactable = false;
			});
			
			if (step.m_toNextStep != null)
				step.m_toNextStep.onClick.AddListener(Next);
			
			step.m_customActions.Invoke();
			
			if (step.m_parent != null)
				transform.SetParent(step.m_parent, true);

			m_popup.anchorMin = step.m_position;
			m_popup.anchorMax = step.m_position;
			m_popup.pivot = step.m_position;

			gameObject.SetActive(true);
		}
		
		private void DisableStep(Step step)
		{
			Array.ForEach(step.m_toBlink, g => { g.GetComponent<Blinker>().enabled = false; });
			Array.ForEach(step.m_toDisable, s => { s.interactable = true; });
			
			if (step.m_toNextStep != null)
				step.m_toNextStep.onClick.RemoveListener(Next);
			
			step.m_customActionsOut.Invoke();
		}

		public void Next()
		{
			// Showing Multiplayer tip?
			if (m_showingMultiplayer)
			{
				// User didn't interact with popup. Close the popup and keep showing tip on next click
				if (gameObject.activeSelf && m_multiplayerStep.m_userInteraction)
				{
					gameObject.SetActive(false);
				}
				// User interacted with popup or interaction was not required. Go to next tutorial step
				else
				{
					DisableStep(m_multiplayerStep);
					m_showingMultiplayer = false;
					if (stepIndex < m_steps.Length)
					{
						EnableStep(currentStep);
					}
					else
					{
						gameObject.SetActive(false);
					}
				}
			}
			// Cheking if user didin't interact with tutorial, and let them click again
			else if (gameObject.activeSelf && currentStep.m_userInteraction)
			{
				gameObject.SetActive(false);
			}
			else
			{
				DisableStep(currentStep);
				// The incremented index is saved before the bounds check, so after the last step
				// m_steps.Length is stored and later Starts hide the tutorial.
				stepIndex++;
				if (stepIndex < m_steps.Length)
				{
					EnableStep(currentStep);
				}
				else
				{
					gameObject.SetActive(false);
				}
			}
		}
		
		public void Skip()
		{
			// Disables the step on screen: the multiplayer tip while it shows, else the current step.
			DisableStep(m_showingMultiplayer ? m_multiplayerStep : currentStep);
			skipped = true;
			gameObject.SetActive(false);
		}
		
		void UpgradeBought(VirtualGood pvi, UpgradeVG upgrade)
		{
			if (listenForUpgrades)
				Next();
		}
		
		/// <summary>
		/// These write only the cache and skip the misc-storage save done by the private setters.
		/// </summary>
		public static void RestoreStep(int step)
		{
			KeyValueStorageCache.Set(KEY_STEP, step);
		}
		
		public static void RestoreMultiplayer(bool shown)
		{
			KeyValueStorageCache.Set(KEY_MULTIPLAYER, shown);
		}

		public static void RestoreSkipped(bool skipped)
		{
			KeyValueStorageCache.Set(KEY_SKIPPED, skipped);
		}
	}
}
