/*
 * Carries a plane feature as one nominal and one measured point with their normal components I, J,
 * K. Every value is nullable, so an unset one stays null rather than 0. Its members match
 * MRPoint's.
 */
namespace GARSALIA.Enterprise.MetrologyReporting.Models
{
    public class MRPlane : MRFeatureBase
    {
        public double? NominalX { get; set; }
        public double? NominalY { get; set; }
        public double? NominalZ { get; set; }
        public double? NominalNormalI { get; set; }
        public double? NominalNormalJ { get; set; }
        public double? NominalNormalK { get; set; }
        public double? MeasuredX { get; set; }
        public double? MeasuredY { get; set; }
        public double? MeasuredZ { get; set; }
        public double? MeasuredNormalI { get; set; }
        public double? MeasuredNormalJ { get; set; }
        public double? MeasuredNormalK { get; set; }
    }
}
