/*
 * Carries a line feature as nominal and measured start and end points, with a nominal normal given
 * as I, J, K. Unlike most features it has no isInternal flag and no measured normal. All
 * coordinates are nullable, so unset values stay null instead of 0.
 */
namespace GARSALIA.Enterprise.MetrologyReporting.Models
{
    public class MRLine : MRFeatureBase
    {
        public double? NominalStartX { get; set; }
        public double? NominalStartY { get; set; }
        public double? NominalStartZ { get; set; }
        public double? NominalEndX { get; set; }
        public double? NominalEndY { get; set; }
        public double? NominalEndZ { get; set; }
        public double? NominalNormalI { get; set; }
        public double? NominalNormalJ { get; set; }
        public double? NominalNormalK { get; set; }
        public double? MeasuredStartX { get; set; }
        public double? MeasuredStartY { get; set; }
        public double? MeasuredStartZ { get; set; }
        public double? MeasuredEndX { get; set; }
        public double? MeasuredEndY { get; set; }
        public double? MeasuredEndZ { get; set; }
    }
}
