/*
 * Carries a cylinder feature as a start point, an axis direction with components I, J, K, a length
 * and a diameter, each in nominal and measured form, on top of MRFeatureBase's identity fields.
 * All geometry is nullable, so an unset value stays null rather than 0.
 */
namespace GARSALIA.Enterprise.MetrologyReporting.Models
{
    public class MRCylinder : MRFeatureBase
    {
        /// <summary>
        /// Plain flag set by the caller; no geometry here determines it.
        /// </summary>
        public bool isInternal { get; set; }
        public double? NominalStartX { get; set; }
        public double? NominalStartY { get; set; }
        public double? NominalStartZ { get; set; }
        public double? NominalNormalI { get; set; }
        public double? NominalNormalJ { get; set; }
        public double? NominalNormalK { get; set; }
        public double? NominalLength { get; set; }
        public double? NominalDiameter { get; set; }
        public double? MeasuredStartX { get; set; }
        public double? MeasuredStartY { get; set; }
        public double? MeasuredStartZ { get; set; }
        public double? MeasuredNormalI { get; set; }
        public double? MeasuredNormalJ { get; set; }
        public double? MeasuredNormalK { get; set; }
        public double? MeasuredLength { get; set; }
        public double? MeasuredDiameter { get; set; }
    }
}
