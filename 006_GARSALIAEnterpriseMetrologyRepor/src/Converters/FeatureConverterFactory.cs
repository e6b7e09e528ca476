/*
 * Chooses the reporting converter for a feature by the runtime type of its geometry and returns
 * that converter's result as the shared base type. It also holds the helper every converter calls
 * first to copy id, name and type. DataConverter calls GetConvertedFeature once per feature and
 * drops any null result.
 */
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class FeatureConverterFactory
    {
        public static MRFeatureBase GetConvertedFeature(EnterpriseFeature featureToConvert)
        {
            // The type is taken from the nominal geometry when there is one, otherwise from the
            // actual geometry. With neither, there is nothing to convert.
            var anyFeatureGeo = featureToConvert.NominalGeometry ?? featureToConvert.ActualGeometry;
            if (anyFeatureGeo == null) return null;

            // Each converter casts both geometries to the matched type, so a feature's nominal and
            // actual geometries must share that type.
            switch (anyFeatureGeo)
            {
                case Circle _: return CircleConverter.Convert(featureToConvert);
                case Cone _: return ConeConverter.Convert(featureToConvert);
                case Cylinder _: return CylinderConverter.Convert(featureToConvert);
                case Ellipse _: return EllipseConverter.Convert(featureToConvert);
                case Line _: return LineConverter.Convert(featureToConvert);
                case Plane _: return PlaneConverter.Convert(featureToConvert);
                case PointGeometry _: return PointConverter.Convert(featureToConvert);
                case Sphere _: return SphereConverter.Convert(featureToConvert);
                case Torus _: return TorusConverter.Convert(featureToConvert);
                case Slot _: return SlotConverter.Convert(featureToConvert);
            }

            // Any geometry type not listed above ends up here, and the feature is then left out of
            // the payload.
            return null;
        }

        /// <summary>
        /// This extension method writes only the three identity fields common to every record. Ids
        /// and the type enum are turned into strings with ToString.
        /// </summary>
        public static void ConvertBaseFeatureData(this MRFeatureBase mrFeature, EnterpriseFeature featureToConvert)
        {
            mrFeature.FeatureId = featureToConvert.FeatureId.ToString();
            mrFeature.FeatureName = featureToConvert.FeatureName;
            mrFeature.FeatureType = featureToConvert.FeatureType.ToString();
        }
    }
}
