/*
 * Supplies default stop color sets for each colorizer style, plus an HSV-to-RGB helper used to
 * derive their intermediate colors. The static constructor builds one StopColorSettings per style
 * type, with red for the high limit, blue for the low limit and green for in tolerance. Hues from
 * ColorFromHSV, and from PercentStopsBuilder for the discrete styles, fill the stops between them.
 * GetStyleFromStyleType hands out a new settings object built from cloned colors of the stored
 * default, while DefaultStopColorSettings exposes the stored dictionary itself.
 */
using System.Collections.Generic;
using System.Drawing;

namespace GARSALIA.Core
{
  public static class StopColorSettingsFactory
  {
    private static readonly Dictionary<ColorizerStyleType, StopColorSettings> _defaultStyles;
    public static readonly Dictionary< ColorizerStyleType, StopColorSettings> DefaultStopColorSettings;

    /// <summary>
    /// Gets the default high color which is red
    /// </summary>
    public static Color HighColor => Color.Red;

    /// <summary>
    /// Gets the default low color which is blue
    /// </summary>
    public static Color LowColor => Color.Blue;

    /// <summary>
    /// Gets the default in tolerance color which is green
    /// </summary>
    private static Color InToleranceColor => Color.FromArgb(0, 255, 0);

    /// <summary>
    /// Gets the gray color that is not used as background color
    /// </summary>
    public static Color GrayNotBackgroundColor => Color.Gray;

    private static EndStopColor CreateDefaultLowLimitStopColor()
    {
      return new EndStopColor(LowColor);
    }
    private static EndStopColor CreateDefaultHighLimitStopColor()
    {
      return new EndStopColor(HighColor);
    }

    public static StopColorSettings GetStyleFromStyleType(ColorizerStyleType styleType)
    {
      // The dictionary indexer throws KeyNotFoundException for any style type not among the seven
      // registered in the static constructor.
      var defaultStyle = _defaultStyles[styleType];
      // Wrapping the CloneColors result in a new StopColorSettings means callers never receive the
      // stored default instance itself.
      var colors = defaultStyle.CloneColors();
      return new StopColorSettings(colors, styleType);
    }

    static StopColorSettingsFactory()
    {
      _defaultStyles = new Dictionary< ColorizerStyleType, StopColorSettings> 
      { 
        { ColorizerStyleType.Continuous , new StopColorSettings(CreateContinuous(), ColorizerStyleType.Continuous)},
        { ColorizerStyleType.TolerancedGoNoGo , new StopColorSettings(CreateTolerancedGoNoGo(), ColorizerStyleType.TolerancedGoNoGo)},
        { ColorizerStyleType.GoNoGoWithWarning , new StopColorSettings(CreateGoNoGoWithWarning(), ColorizerStyleType.GoNoGoWithWarning)},
        { ColorizerStyleType.TolerancedContinuous , new StopColorSettings(CreateTolerancedContinuous(), ColorizerStyleType.TolerancedContinuous)},
        { ColorizerStyleType.Discrete8, new StopColorSettings(CreateDiscrete(8), ColorizerStyleType.Discrete8)},
        { ColorizerStyleType.Discrete16, new StopColorSettings(CreateDiscrete(16), ColorizerStyleType.Discrete16)},
        { ColorizerStyleType.Discrete32, new StopColorSettings(CreateDiscrete(32), ColorizerStyleType.Discrete32)},
      };
      // Both fields refer to the same dictionary, so changes made through the public field are
      // seen by GetStyleFromStyleType.
      DefaultStopColorSettings = _defaultStyles;
    }
    private static StopColors CreateContinuous()
    {
      return new StopColors
      {
        HighLimit = CreateDefaultHighLimitStopColor(),
        LowLimit = CreateDefaultLowLimitStopColor(),
        PercentStops = CreateContinuousInnerStops()
      };
    }
    private static List<IPercentStopColor> CreateContinuousInnerStops()
    {
      // HSV hues 180, 120 and 60 at full saturation and value give cyan (0,255,255), green
      // (0,255,0) and yellow (255,255,0), placed at 25, 50 and 75 percent.
      var color1 = ColorFromHSV(180, 1, 1);
      var color2 = ColorFromHSV(120, 1, 1);
      var color3 = ColorFromHSV(60, 1, 1);
      var result = new List<IPercentStopColor>
      {
        PercentStopColor.SolidColor(color1, 25),
        PercentStopColor.SolidColor(color2, 50),
        PercentStopColor.SolidColor(color3, 75)
      };

      return result;
    }

    private static StopColors CreateTolerancedGoNoGo()
    {
      var high = new StopColor {Above = HighColor, Below = InToleranceColor};
      var low = new StopColor{Above = InToleranceColor, Below = LowColor};
      return new StopColors
      {
        HighLimit = CreateDefaultHighLimitStopColor(),
        LowLimit = CreateDefaultLowLimitStopColor(),
        HighTolerance = new DiscreteStopColorDecorator(high),
        LowTolerance = new DiscreteStopColorDecorator(low)
      };
    }

    private static StopColors CreateGoNoGoWithWarning()
    {
      // Each band's Below reuses the neighbouring band's Above, so colors run blue, cyan, green,
      // yellow, red from low to high with no gap between bands.
      var low = new StopColor
      {
        Above = ColorFromHSV(180, 1, 1),
        Below = LowColor
      };
      var lowWarn = new StopColor
      {
        Above = InToleranceColor,
        Below = low.Above
      };
      var highWarn = new StopColor
      {
        Above = ColorFromHSV(60, 1, 1),
        Below = lowWarn.Above,
      };
      var high = new StopColor
      {
        Above = HighColor,
        Below = highWarn.Above
      };
      return new StopColors
      {
        HighLimit = CreateDefaultHighLimitStopColor(),
        LowLimit = CreateDefaultLowLimitStopColor(),
        LowTolerance = new DiscreteStopColorDecorator(low),
        LowWarning = new DiscreteStopColorDecorator(lowWarn),
        HighTolerance = new DiscreteStopColorDecorator(high),
        HighWarning = new DiscreteStopColorDecorator(highWarn)
      };
    }
    private static StopColors CreateTolerancedContinuous()
    {
      return new StopColors
      {
        HighLimit = CreateDefaultHighLimitStopColor(),
        LowLimit = CreateDefaultLowLimitStopColor(),
        LowTolerance = new StopColor { Above = GrayNotBackgroundColor, Below = ColorFromHSV(180, 1, 1) },
        HighTolerance = new StopColor() { Above = ColorFromHSV(60, 1, 1), Below = GrayNotBackgroundColor }
      };
    }

    private static StopColors CreateDiscrete(int bins)
    {
      var high = Color.Red;
      var low = Color.Blue;
      // With red (hue 0) above and blue (hue 240) below, the discrete stops step the hue down from
      // 240 toward 0 in increments of 240/bins, for example 30 degrees for Discrete8.
      var inBetween = PercentStopsBuilder.Discrete.Build(high, low, bins);
      return new StopColors
      {
        HighLimit = new EndStopColor(high), 
        LowLimit = new EndStopColor(low),
        PercentStops = inBetween
      };
    }
    /// <summary>
    /// Gets a color based on hue, saturation, value
    /// </summary>
    public static Color ColorFromHSV(double hue, double saturation, double value)
    {
      // Hue is in degrees, and saturation and value are fractions from 0 to 1; a value that is
      // effectively zero yields black whatever the hue.
      if (value.IsZeroWithinTolerance(1e-14)) return Color.Black;
      double r;
      double g;
      double b;
      if (saturation.IsZeroWithinTolerance(1e-14))
      {
        // With no saturation every channel equals value, giving a gray.
        r = g = b = value;
      }
      else
      {
        // i picks the 60-degree sector of the hue and f the position within it; hue 210 gives i 3
        // and f 0.5, so at full saturation and value p is 0, q is 0.5 and t is 0.5.
        var i = (int)(hue / 60);
        var f = hue / 60 - i;
        var p = value * (1 - saturation);
        var q = value * (1 - saturation * f);
        var t = value * (1 - saturation * (1 - f));

        switch (i)
        {
          case 0:
            r = value;
            g = t;
            b = p;
            break;
          case 1:
            r = q;
            g = value;
            b = p;
            break;
          case 2:
            r = p;
            g = value;
            b = t;
            break;
          case 3:
            r = p;
            g = q;
            b = value;
            break;
          case 4:
            r = t;
            g = p;
            b = value;
            break;
          case 5:
          // Sector 5 and any other sector index share this branch.
          default:
            r = value;
            g = p;
            b = q;
            break;
        }
      }
      // Channels are truncated, not rounded, so 0.5 becomes 127 and hue 210 yields (0,127,255).
      int R = (int)(255 * r);
      int G = (int)(255 * g);
      int B = (int)(255 * b);
      return Color.FromArgb(R, G, B);
    }
  }
}
