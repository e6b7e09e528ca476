/*
 * Builds a list of intermediate percent stops whose colors sweep in hue from the below color
 * toward the above color. Build computes each stop's position and hue, and the injected
 * IBuildPercentStop turns them into stop objects. The Discrete and Continuous instances differ
 * only in that strategy, and the static Build picks one by style. A BuildParameters value carries
 * the direction, start hue and step from Build into CalculateHueFromBuildParameters for each stop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GARSALIA.Core
{
  public class PercentStopsBuilder
  {
    private readonly IBuildPercentStop _percentStopBuilder;

    public static readonly PercentStopsBuilder Discrete = new PercentStopsBuilder(DiscreteStopBuilder.Instance);
    public static readonly PercentStopsBuilder Continuous = new PercentStopsBuilder(ContinuousStopBuilder.Instance);

    private struct BuildParameters
    {
      public bool colorsDescend;
      public float bottomHue;
      public float hueStep;
    }

    private PercentStopsBuilder(IBuildPercentStop percentStopBuilder)
    {
      _percentStopBuilder = percentStopBuilder;
    }

    private PercentStopsBuilder()
    {
    }

    public static List<IPercentStopColor> Build(Color aboveColor, Color belowColor, int bins, PercentStopsColorStyle colorStyle)
    {
      // Only PercentStopsColorStyle.Discrete selects the discrete builder; every other style value
      // gets the continuous one.
      var builder = colorStyle == PercentStopsColorStyle.Discrete ? Discrete : Continuous;
      return builder.Build(aboveColor, belowColor, bins);
    }

    public List<IPercentStopColor> Build(Color aboveColor, Color belowColor, int bins)
    {
      if (bins < 1)
        throw new InvalidOperationException();

      BuildParameters bp = new BuildParameters();
      if (bins == 1)
      {
        return new List<IPercentStopColor>
        {
          _percentStopBuilder.CreateSingleStop(aboveColor, belowColor)
        };
      }

      var top = aboveColor.GetHue();
      bp.bottomHue = belowColor.GetHue();
      var changeInHue = Math.Abs(bp.bottomHue - top);
      // Example: Red above (hue 0) and Blue below (hue 240) with 8 bins give changeInHue 240,
      // hueStep 30, stepAsPct 100/9 ≈ 11.11 and colorsDescend true. Stop 1 then sits near 11.11%
      // with hue 210 and stop 8 near 88.89% with hue 0, so no stop lands on 0% or 100%.
      bp.hueStep = changeInHue / bins;

      var result = new List<IPercentStopColor>(bins);
      var stepAsPct = (double)100 / (bins + 1);
      bp.colorsDescend = (top < bp.bottomHue);
      var upper = belowColor;
      var pct = stepAsPct;
      for (var i = 1; i <= bins; i++)
      {
        var hue = CalculateHueFromBuildParameters(i, ref bp);
        var lower = StopColorSettingsFactory.ColorFromHSV(hue, 1, 1);
        //each percent stop gets the below stop of the previous as it's above color
        var p = _percentStopBuilder.CreateStop(pct, lower, upper);
        upper = lower;
        result.Add(p);
        pct += stepAsPct;
      }

      return result;
    }

    private static double CalculateHueFromBuildParameters(int iterate, ref BuildParameters bp)
    {
      if (bp.colorsDescend)
        return bp.bottomHue - iterate * bp.hueStep;
      return bp.bottomHue + iterate * bp.hueStep;
    }
  }
}
