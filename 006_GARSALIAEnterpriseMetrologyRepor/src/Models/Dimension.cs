/*
 * Holds one dimension result as settable properties: identifiers, names and specification text as
 * strings, with nominal, measured and deviation as plain doubles. Nothing here computes Deviation
 * or checks Measured against the limits.
 */
namespace GARSALIA.Enterprise.MetrologyReporting.Models
{
    public class Dimension
    {
        public string DimensionId { get; set; }
        public string FeatureIds { get; set; }
        public string BinaryIdReferences { get; set; }
        public string DimensionName { get; set; }
        public string Evaluation { get; set; }
        public string Specification { get; set; }
        public string SpecificationFont { get; set; }
        public string DimensionType { get; set; }
        public string Units { get; set; }
        public double Nominal { get; set; }
        /// <summary>
        /// Null means no limit value was given, which stays distinct from a limit of 0; LSL,
        /// MeasuredMin, MeasuredMax and OutOfToleranceVal follow the same rule.
        /// </summary>
        public double? USL { get; set; }
        public double? LSL { get; set; }
        public double Measured { get; set; }
        public double? MeasuredMin { get; set; }
        public double? MeasuredMax { get; set; }
        public double Deviation { get; set; }
        public double? OutOfToleranceVal { get; set; }
        public string Algorithm { get; set; }
        public string Standard { get; set; }
        public string Comment { get; set; }
    }
}
