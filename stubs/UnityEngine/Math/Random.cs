// Stand-in for the Unity engine (UnityEngine.Random): one seeded System.Random, so runs are repeatable.
using System;

namespace UnityEngine
{
	public static partial class Random
	{
		static int s_seed;
		static System.Random s_random = new System.Random(0);

		static Random() { EngineHost.Resetting += ResetState; }
		internal static void ResetState() { seed = 0; }

		public static int seed { get { return s_seed; } set { s_seed = value; s_random = new System.Random(value); } }
		public static float value { get { return (float)s_random.NextDouble(); } }

		// max is exclusive; with max < min the result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			return min < max ? s_random.Next(min, max) : min - s_random.Next(0, min - max);
		}
		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
			}
		}
	}
}
