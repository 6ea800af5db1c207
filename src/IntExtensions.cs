namespace MELDENEX
{
	public static class IntExtensions
	{
		/// <summary>
		/// Bit index of a single-bit flag: 1 gives 0, 1 << 3 gives 3.
		/// </summary>
		public static int GetSingleFlagIndex(this int flag)
		{
			int index = 0;
			while (flag > 1)
			{
				flag >>= 1;
				index++;
			}
			return index;
		}
	}
}
