/*
 * Identity fields that every MR feature model, from MRCircle to MRTorus, inherits.
 */
namespace GARSALIA.Enterprise.MetrologyReporting.Models
{
    public class MRFeatureBase
    {
        public string FeatureId { get; set; }
        public string FeatureName { get; set; }
        public string FeatureType { get; set; }
    }
}
