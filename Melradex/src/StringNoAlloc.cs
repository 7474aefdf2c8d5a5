namespace Melradex
{
	/// <summary>
	/// Zero-padded digits of small numbers, each string built once and then reused, so drawing
	/// times every frame makes no garbage.
	/// </summary>
	public static class StringNoAlloc
	{
		const int CachedValues = 1000;
		const int CachedDigitCounts = 4;
		static readonly string[][] cache = new string[CachedDigitCounts + 1][];

		/// <summary>
		/// value with at least digitCount digits: Digit(7, 2) is "07", Digit(12, 1) is "12".
		/// </summary>
		public static string Digit(int value, int digitCount)
		{
			if (value < 0 || value >= CachedValues || digitCount > CachedDigitCounts)
				return value.ToString("D" + digitCount);
			string[] strings = cache[digitCount] ?? (cache[digitCount] = new string[CachedValues]);
			return strings[value] ?? (strings[value] = value.ToString("D" + digitCount));
		}
	}
}
