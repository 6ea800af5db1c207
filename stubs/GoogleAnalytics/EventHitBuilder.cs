// Stand-in for the Google Analytics plugin (EventHitBuilder): an event hit, kept as it was built.
using System.Collections.Generic;

public class EventHitBuilder
{
	public string category { get; private set; }
	public string action { get; private set; }
	public string label { get; private set; }
	public readonly Dictionary<int, string> customDimensions = new Dictionary<int, string>();

	public EventHitBuilder SetEventCategory(string value)
	{
		category = value;
		return this;
	}

	public EventHitBuilder SetEventAction(string value)
	{
		action = value;
		return this;
	}

	public EventHitBuilder SetEventLabel(string value)
	{
		label = value;
		return this;
	}

	public EventHitBuilder SetCustomDimension(int index, string value)
	{
		customDimensions[index] = value;
		return this;
	}
}
