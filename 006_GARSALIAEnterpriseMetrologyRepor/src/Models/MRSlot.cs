/*
 * Carries a slot feature's center, normal and a second direction (AngleVector I, J, K), plus a
 * length and width, each in nominal and measured form, on top of MRFeatureBase's identity fields.
 * All geometry is nullable, so unset values stay null rather than 0. The member layout mirrors
 * MREllipse, with length and width in place of the major and minor diameters.
 */
namespace GARSALIA.Enterprise.MetrologyReporting.Models
{
    public class MRSlot : MRFeatureBase
    {
        /// <summary>
        /// Plain flag set by the caller; nothing here derives it from the geometry.
        /// </summary>
        public bool isInternal { get; set; }
        public double? NominalCenterX { get; set; }
        public double? NominalCenterY { get; set; }
        public double? NominalCenterZ { get; set; }
        public double? NominalNormalI { get; set; }
        public double? NominalNormalJ { get; set; }
        public double? NominalNormalK { get; set; }
        public double? NominalAngleVectorI { get; set; }
        public double? NominalAngleVectorJ { get; set; }
        public double? NominalAngleVectorK { get; set; }
        public double? NominalLength { get; set; }
        public double? NominalWidth { get; set; }
        public double? MeasuredCenterX { get; set; }
        public double? MeasuredCenterY { get; set; }
        public double? MeasuredCenterZ { get; set; }
        public double? MeasuredNormalI { get; set; }
        public double? MeasuredNormalJ { get; set; }
        public double? MeasuredNormalK { get; set; }
        public double? MeasuredAngleVectorI { get; set; }
        public double? MeasuredAngleVectorJ { get; set; }
        public double? MeasuredAngleVectorK { get; set; }
        public double? MeasuredLength { get; set; }
        public double? MeasuredWidth { get; set; }
    }
}
