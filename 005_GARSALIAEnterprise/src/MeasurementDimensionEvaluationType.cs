/*
 * Enumerates the verdicts a dimension, or a whole upload, can receive.
 */
namespace GARSALIA.Enterprise
{
    public enum MeasurementDimensionEvaluationType
    {
        Unknown,
        InTolerance,
        OutOfTolerance,
        WarningTolerance,
        CalculationError,
        Skipped
    }
}
