using System;
using System.Collections.Generic;

namespace MELDENEX
{
	public static class IEnumerableExtensions
	{
		public static TOut[] ConvertAll<TIn, TOut>(this TIn[] array, Func<TIn, TOut> converter)
		{
			var result = new TOut[array.Length];
			for (int i = 0; i < array.Length; i++)
				result[i] = converter(array[i]);
			return result;
		}

		/// <summary>
		/// A shuffled copy (Fisher-Yates over UnityEngine.Random); the array itself is left as it is.
		/// </summary>
		public static IEnumerable<T> Shuffle<T>(this T[] array)
		{
			var result = (T[])array.Clone();
			for (int i = result.Length - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				var t = result[i];
				result[i] = result[j];
				result[j] = t;
			}
			return result;
		}

		/// <summary>
		/// Index of the first element that matches, or -1 if none does.
		/// </summary>
		public static int IndexOfFirst<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			int i = 0;
			foreach (var item in source)
			{
				if (predicate(item))
					return i;
				i++;
			}
			return -1;
		}

		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
				action(item);
		}

		public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			dictionary[key] = value;
		}
	}
}
