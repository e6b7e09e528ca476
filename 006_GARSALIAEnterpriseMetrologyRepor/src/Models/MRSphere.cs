/*
 * Carries a sphere feature's nominal and measured center, normal components I, J, K and diameter,
 * plus the identity fields from MRFeatureBase. All values are nullable, so unset ones stay null
 * rather than 0.
 */
namespace GARSALIA.Enterprise.MetrologyReporting.Models
{
    public class MRSphere : MRFeatureBase
    {
        /// <summary>
        /// Plain flag set by the caller, not computed from the geometry.
        /// </summary>
        public bool isInternal { get; set; }
        public double? NominalCenterX { get; set; }
        public double? NominalCenterY { get; set; }
        public double? NominalCenterZ { get; set; }
        public double? NominalNormalI { get; set; }
        public double? NominalNormalJ { get; set; }
        public double? NominalNormalK { get; set; }
        public double? NominalDiameter { get; set; }
        public double? MeasuredCenterX { get; set; }
        public double? MeasuredCenterY { get; set; }
        public double? MeasuredCenterZ { get; set; }
        public double? MeasuredNormalI { get; set; }
        public double? MeasuredNormalJ { get; set; }
        public double? MeasuredNormalK { get; set; }
        public double? MeasuredDiameter { get; set; }
    }
}
