/*
 * Defines high and low limit stop value settings, which turn a list of values or a tolerance
 * deviation into a stop limit value, plus exceptions for missing values or tolerance. The high
 * variant takes the maximum, plus three sigma, and the high-tolerance percentage. The low variant
 * mirrors it with the minimum, minus three sigma, and the low-tolerance percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
  public class NoValuesToCalculateStopLimitException : Exception
  {
    public NoValuesToCalculateStopLimitException()
      : base("Error values needed to calculate stop limit value.") {}
  }

  public class ToleranceNotValidToCalculateStopLimitException : Exception
  {
    public ToleranceNotValidToCalculateStopLimitException()
      : base("ToleranceDeviation needed to calculate stop limit value.") {}
  }

  [Blur("HighLimitStopValueSettings", 0)]
  public class HighLimitStopValueSettings : LimitStopValueSettings
  {
    public HighLimitStopValueSettings() { }
    public HighLimitStopValueSettings(HighLimitStopValueSettings s) : base(s) {}

    protected HighLimitStopValueSettings(BlurSerializer s) : base(s) { }
    public override double GetLimit(List<double> values)
    {
      // LINQ Max throws InvalidOperationException on an empty list, so callers need at least one
      // value; Min in the low variant behaves the same way.
      return values.Max();
    }

    public override double Get3Sigma(List<double> values)
    {
      return values.GetPlus3Sigma();
    }

    public override double GetPercentOfTolerance(IToleranceDeviation deviation)
    {
      // PercentOfTolerance comes from the base settings and is passed through unchanged.
      return deviation.GetPercentOfHighTolerance(PercentOfTolerance);
    }
  }

  [Blur("LowLimitValueSettings", 0)]
  public class LowLimitStopValueSettings : LimitStopValueSettings
  {
    public LowLimitStopValueSettings() { }
    public LowLimitStopValueSettings(LowLimitStopValueSettings s):base(s) {}

    protected LowLimitStopValueSettings(BlurSerializer s) : base(s) { }

    public override double GetLimit(List<double> values)
    {
      return values.Min();
    }

    public override double Get3Sigma(List<double> values)
    {
      return values.GetMinus3Sigma();
    }

    public override double GetPercentOfTolerance(IToleranceDeviation deviation)
    {
      return deviation.GetPercentOfLowTolerance(PercentOfTolerance);
    }
  }
}
