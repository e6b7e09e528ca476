/*
 * Lists the units a dimension's values can be expressed in, from temperatures and pressures to
 * lengths, angles and percentages.
 */
namespace GARSALIA.Enterprise
{
    public enum MeasurementUnitsType
    {
        Unknown = 0,
        Celsius,
        Farenheit,
        PSI,
        Bars,
        Centimeters,
        Millimeters,
        MillimentersPerSecond,
        MillimetersCubed,
        Inches,
        InchesSquared,
        InchesCubed,
        Degrees,
        DegreesMinutesSeconds,
        Percent,
    }
}
