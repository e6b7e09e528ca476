/*
 * The choices of the colorizer settings. They are stored with BlurSerializer.Write<T>, so each
 * keeps int as its underlying type and its members keep their order.
 */
namespace GARSALIA.Core {
    /// <summary>
    /// The stock colour styles of StopColorSettingsFactory; Custom is any other set of colours.
    /// </summary>
    public enum ColorizerStyleType {
        None,
        Continuous,
        TolerancedGoNoGo,
        GoNoGoWithWarning,
        TolerancedContinuous,
        Discrete8,
        Discrete16,
        Discrete32,
        Custom
    }

    /// <summary>
    /// Which stops DynamicColorStopsBuilder places: percent stops spread between the limits, or the
    /// tolerance stops, or the tolerance and warning stops.
    /// </summary>
    public enum ColorizationStyle {
        EvenlySpaced,
        Toleranced,
        TolerancedWithWarning
    }

    public enum PercentStopsColorStyle {
        Discrete,
        Continuous
    }

    /// <summary>
    /// Where a limit stop goes: at the extreme value, at mean ± 3 sigma of the values, a percentage
    /// of the tolerance range beyond the tolerance, or at a value the user gives.
    /// </summary>
    public enum StopLimitValueBehavior {
        Limit,
        ThreeSigma,
        PercentOfTolerance,
        UserSpecified
    }

    public enum StopCreationMethod {
        Dynamic,
        Fixed
    }

    /// <summary>
    /// Kind of a legacy ColorizerStop, from the bottom of the scale to the top.
    /// </summary>
    public enum ColorizerStopType {
        InvalidStopType,
        LowLimit,
        LowTolerance,
        LowWarning,
        Percentage,
        HighWarning,
        HighTolerance,
        HighLimit
    }

    /// <summary>
    /// What the Val of a legacy ColorizerStop means.
    /// </summary>
    public enum StopValDataType {
        InvalidStopType,
        Percentage,
        PercentWithinRange,
        PercentOfTolerance,
        ToleranceVal,
        NumberOfSigmaFromLimit,
        NumberOfSigmaFromTargetVal,
        UserSpecifiedVal
    }
}
