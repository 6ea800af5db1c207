// Stand-in for the Easing equations (Easing): the ease types src uses, computed from their definitions.
using UnityEngine;

public static class Easing
{
	public enum EaseType
	{
		linear,
		easeInOutSine
	}

	// Returns the eased value between start and end for value (the time fraction, 0 to 1).
	public delegate float EasingFunction(float start, float end, float value);

	public static EasingFunction GetEasingFunction(EaseType easeType)
	{
		switch (easeType)
		{
			case EaseType.linear:
				return Linear;
			case EaseType.easeInOutSine:
				return EaseInOutSine;
		}
		return null;
	}

	static float Linear(float start, float end, float value)
	{
		return start + (end - start) * value;
	}

	// Half a cosine period: slow at both ends, fastest in the middle.
	static float EaseInOutSine(float start, float end, float value)
	{
		return start + (end - start) * 0.5f * (1f - Mathf.Cos(Mathf.PI * value));
	}
}
