// Stand-in for the Google Analytics plugin (GoogleAnalyticsV3): the scene's analytics component; it records hits instead of sending them.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	// Set by the component's Awake: null while no analytics object is in the scene.
	public static GoogleAnalyticsV3 instance { get; private set; }

	public readonly List<EventHitBuilder> events = new List<EventHitBuilder>();
	public readonly List<string> screens = new List<string>();

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public void LogEvent(EventHitBuilder builder)
	{
		events.Add(builder);
	}

	public void LogScreen(string name)
	{
		screens.Add(name);
	}
}
