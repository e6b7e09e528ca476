/*
 * Deprecated colorization settings, kept so that stored data can still be read.
 * ColorizationSettingsBindable and Colorizer only deserialize and throw when asked to serialize,
 * while ColorizerStyle both reads and writes. A style holds an ordered, thread-safe list of stops,
 * and GetColor blends between neighboring stops. Colorizer acts as a settings profile whose Apply
 * copies a cloned style. ColorizationSettingsBindable converts an old Colorizer into
 * WorkingColorizerSettings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GARSALIA.Core.Blur;
using GARSALIA.Core.Graphing;
using GARSALIA.Core.Interfaces;
namespace GARSALIA.Core;

[Obsolete]
/// <summary>
/// DEPRECATED
/// </summary>
[Blur("ToleranceSettingsBindable", 0)]
public class ColorizationSettingsBindable : IBlurSerializable {
    private readonly Colorizer _colorizer;
    /// <summary>
    /// The colorizer is read first, then a second object that is discarded. The reads must follow
    /// the stored order.
    /// </summary>
    protected ColorizationSettingsBindable(BlurSerializer s) {
        _colorizer = (Colorizer)s.ReadObject();
        s.ReadObject();
    }

    public void Serialize(BlurSerializer s) => throw new InvalidOperationException();

    public Colorizer Colorizer => _colorizer;

    /// <summary>
    /// Only the stop colors and stop values of the converted settings are carried over, so any
    /// other setting on them is dropped.
    /// </summary>
    public WorkingColorizerSettings ConvertToNewType() {
        DynamicColorizerSettings converted = ColorizerStyleToColorizerSettingsConverter.Convert(_colorizer);
        var dynamicSettingsWithNoGoSetting = new DynamicColorizerSettings(converted.StopColorSettings, converted.StopValueSettings);
        return WorkingColorizerSettings.CreateUsingDynamicSettings(dynamicSettingsWithNoGoSetting);
    }
}

/// <summary>
/// This represents a working instance of the ColorizerManager and is Serializable. Additionally, it contains a property
/// that references the stops in the current colorization style. If you get a ref to the Stops property and clear it,
/// the instance in ColorizerManager will be cleared as well.
/// </summary>
[Obsolete("SA-10264")]
[Blur("Colorizer", 0)]
public class Colorizer : ISettingsProfile, IBlurSerializable {
    // these are for the settings-frame
    private static readonly List<double> _emptyValuesForSettingsObjects = new List<double>();

    public ColorizerStyle WorkingStyle { get; set; }

    public void Serialize(BlurSerializer s) {
        throw new InvalidOperationException("this is obsolete!");
    }

    public Colorizer(ColorizerStyle style) {
        WorkingStyle = style;
    }

    public Colorizer(Colorizer c) : this(c.WorkingStyle) {
    }

    // current version
    protected Colorizer(BlurSerializer s) {
        // Fields are read in a fixed order that ends with a style type read and discarded, which
        // keeps the stream aligned.
        WorkingStyle = (ColorizerStyle)s.ReadObject();
        PercentOfHighTolerance = s.ReadDouble();
        PercentOfLowTolerance = s.ReadDouble();
        HighWarningOffset = s.ReadDouble();
        LowWarningOffset = s.ReadDouble();
        // doing nothing with empty values anymore
        s.Read<ColorizerStyleType>();
    }

    public double LowWarningOffset { get; set; }

    public double HighWarningOffset { get; set; }

    public double PercentOfLowTolerance { get; set; }

    public double PercentOfHighTolerance { get; set; }

    // static constructor!
    static Colorizer() {
        // The static constructor builds one shared default from the toleranced go/no-go style, and
        // FactoryDefaults returns that same instance.
        ColorizerStyle style =
            ColorizerStyleFactory.GetStyleFromStyleType(ColorizerStyleType.TolerancedGoNoGo);
        _factoryDefaults = new Colorizer(style);
    }

    /// These are the "Factory settings".
    private static readonly Colorizer _factoryDefaults;

    public ISettingsProfile FactoryDefaults => _factoryDefaults;

    /// <summary>
    /// Profiles that are not a Colorizer are ignored. Only the style is copied, and it is cloned so
    /// the two profiles do not share stop lists; the offsets and percentages stay unchanged.
    /// </summary>
    public void Apply(ISettingsProfile settings) {
        if (settings is Colorizer src) {
            WorkingStyle = src.WorkingStyle.MakeClone();
        }
    }

    /// <summary>
    /// Only the styles are compared, using ColorizerStyle.Equals, so offsets and percentages do not
    /// affect equality.
    /// </summary>
    public bool IsProfileEqual(ISettingsProfile src) {
        if (src is not Colorizer c) return false;
        return WorkingStyle.Equals(c.WorkingStyle);
    }

    public void ApplyActiveProfileFromRepository(ISettingsRepository settings) =>
        Apply(settings.GetActiveProfile<Colorizer>());
}

public static class ColorizerManagerExtensions {
    public static ColorizerStop? GetStopFromStopType(this Colorizer colorizer, ColorizerStopType type) =>
        GetStopFromStopType(colorizer.WorkingStyle, type);

    public static ColorizerStop? GetStopFromStopType(this ColorizerStyle style, ColorizerStopType type) {
        // Holds the list's lock so the search does not run while the stops change.
        lock (style.Stops.GetLockObject()) {
            return style.Stops.FirstOrDefault(stop => stop.StopType == type);
        }
    }
}

[Obsolete("SA-10264")]
[Blur("ColorizerStyle", 0)]
public class ColorizerStyle : IBlurSerializable {
    public ColorizerStyleType StyleType { get; set; }

    public string? Name { get; set; }

    public void Serialize(BlurSerializer s) {
        s.Write(StyleType);
        s.Write(Name);
        s.WriteObjects(Stops);
    }

    /// <summary>
    /// The deserializing constructor replaces this list with the one read from the stream.
    /// </summary>
    public GarsaliaThreadSafeList<ColorizerStop> Stops { get; } = new GarsaliaThreadSafeList<ColorizerStop>();

    protected ColorizerStyle(BlurSerializer s) {
        StyleType = s.Read<ColorizerStyleType>();
        Name = s.ReadString()!;
        Stops = s.ReadGarsaliaThreadSafeObjectList<ColorizerStop>();
    }

    public ColorizerStyle() {
        SetDefaults();
    }

    private void SetDefaults() {
        var lowStop = new ColorizerStop {
            StopType = ColorizerStopType.LowLimit,
            ValType = StopValDataType.UserSpecifiedVal,
            Val = -0.01,
            AboveColor = ColorizerStyleFactory.LowColor
        };
        // Both colors on a limit stop match, so every value beyond a limit gets that limit's
        // color.
        lowStop.BelowColor = lowStop.AboveColor;
        Stops.Add(lowStop);

        var highStop = new ColorizerStop {
            StopType = ColorizerStopType.HighLimit,
            ValType = StopValDataType.UserSpecifiedVal,
            Val = 0.01,
            BelowColor = ColorizerStyleFactory.HighColor
        };
        highStop.AboveColor = highStop.BelowColor;
        Stops.Add(highStop);
    }

    /// <summary>
    ///     We need the Stops property to be thread safe and this behavior only scopes over the properties of this
    ///     instance.
    /// </summary>
    public ColorizerStyle MakeClone() {
        var style = new ColorizerStyle {
            Name = Name,
            StyleType = StyleType
        };
        // The constructor added default stops, which are removed here so the clone holds only
        // copies of this style's stops.
        style.Stops.Clear();
        foreach (ColorizerStop stop in Stops) {
            ColorizerStop clone = stop.MakeClone();
            style.Stops.Add(clone);
        }

        return style;
    }

    /// <summary>
    /// Inserts before the last stop, so the high limit stays last. Nothing is added to an empty
    /// list.
    /// </summary>
    public void AddInnerStop(ColorizerStop stop) {
        if (Stops.Any())
            Stops.Insert(Stops.Count - 1, stop);
    }

    /// <summary>
    /// Works on the stops passed in rather than on Stops, and expects them to be nonempty and
    /// ordered by ascending Val.
    /// </summary>
    public Color GetColor(double val, IList<ColorizerStop> stops) {
        if (double.IsNaN(val))
            return ColorizerStyleFactory.NoColor;

        ColorizerStop first = stops[0];
        if (val < first.Val)
            return first.BelowColor;

        ColorizerStop last = stops[stops.Count - 1];
        if (val > last.Val)
            return last.AboveColor;

        for (int i = 0; i < stops.Count - 1; ++i) {
            ColorizerStop currStop = stops[i];
            ColorizerStop followingStop = stops[i + 1];

            if (val >= currStop.Val && val <= followingStop.Val) {
                // Fraction of the way from one stop to the next: stops at 0 (AboveColor R 0) and
                // 10 (BelowColor R 200) with val 2.5 give slope 0.25 and R 50.
                double slope = (val - currStop.Val) / (followingStop.Val - currStop.Val);
                // Two stops at the same value make 0/0 here, so the loop stops and NoColor is
                // returned.
                if (double.IsNaN(slope)) {
                    break;
                }

                double r = (followingStop.BelowColor.R - currStop.AboveColor.R) * slope +
                           currStop.AboveColor.R;
                double g = (followingStop.BelowColor.G - currStop.AboveColor.G) * slope +
                           currStop.AboveColor.G;
                double b = (followingStop.BelowColor.B - currStop.AboveColor.B) * slope +
                           currStop.AboveColor.B;

                // The channels are truncated toward zero by the byte casts, and this FromArgb
                // overload gives full alpha.
                return Color.FromArgb((byte)r, (byte)g, (byte)b);
            }
        }

        return ColorizerStyleFactory.NoColor;
    }

    public override bool Equals(object? obj) {
        if (obj is not ColorizerStyle style)
            return false;

        // Name is ignored, and stops are compared pairwise in order with Equivalent.
        if (StyleType != style.StyleType || Stops.Count != style.Stops.Count)
            return false;

        for (int i = 0; i < Stops.Count; ++i)
            if (!Stops[i].Equivalent(style.Stops[i]))
                return false;

        return true;
    }

    public override int GetHashCode() {
        // Uses only the type and the stop count, both of which match whenever Equals is true.
        return StyleType.GetHashCode() ^ Stops.Count;
    }
}
