namespace GARSALIA.Core.Tolerance
{
	public enum TolResult
	{
		InBounds,
		OutHigh,
		OutLow
	}

	/// <summary>
	/// Where a value lies against a tolerance, and by how much it is out: value - Upper when
	/// OutHigh, value - Lower (negative) when OutLow, 0 when InBounds.
	/// </summary>
	public class ToleranceDeviationResult
	{
		public TolResult Result { get; set; }
		public double AmountOut { get; set; }

		public override string ToString() => $"{Result}, AmountOut: {AmountOut}";
	}

	public class CannotDetermineToleranceRangeException : System.Exception
	{
		public CannotDetermineToleranceRangeException(IToleranceDeviation deviation)
			: base($"Cannot determine the range of tolerance ({deviation}): both sides must be in use.") { }
	}
}
