/*
 * Builds the reporting point record from an enterprise feature whose geometry is a point. It
 * copies the shared identity fields, then takes the position from the frame translation and a
 * direction from the frame Z axis, for each of the nominal and measured geometries that exist. A
 * missing side keeps its default values.
 */
using System;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class PointConverter
    {
        public static MRPoint Convert(EnterpriseFeature featureToConvert)
        {
            var convertedFeature = new MRPoint();
            FeatureConverterFactory.ConvertBaseFeatureData(convertedFeature, featureToConvert);

            // Both geometries must be PointGeometry or null for these casts to succeed. No
            // internal flag is set for points.
            var nominalGeometry = (PointGeometry)featureToConvert.NominalGeometry;
            var actualGeometry = (PointGeometry)featureToConvert.ActualGeometry;

            if (nominalGeometry != null)
            {
                // The point's position is simply the origin of its frame.
                convertedFeature.NominalX = nominalGeometry.Frame.GetTranslationX();
                convertedFeature.NominalY = nominalGeometry.Frame.GetTranslationY();
                convertedFeature.NominalZ = nominalGeometry.Frame.GetTranslationZ();

                // A point also carries a direction here: its frame Z axis, reported as the normal.
                var nominalFrameNormal = nominalGeometry.Frame.GetZAxis();
                convertedFeature.NominalNormalI = nominalFrameNormal.x;
                convertedFeature.NominalNormalJ = nominalFrameNormal.y;
                convertedFeature.NominalNormalK = nominalFrameNormal.z;
            }

            if (actualGeometry != null)
            {
                // This mirrors the nominal block, reading from the measured geometry's frame.
                convertedFeature.MeasuredX = actualGeometry.Frame.GetTranslationX();
                convertedFeature.MeasuredY = actualGeometry.Frame.GetTranslationY();
                convertedFeature.MeasuredZ = actualGeometry.Frame.GetTranslationZ();

                var measuredFrameNormal = actualGeometry.Frame.GetZAxis();
                convertedFeature.MeasuredNormalI = measuredFrameNormal.x;
                convertedFeature.MeasuredNormalJ = measuredFrameNormal.y;
                convertedFeature.MeasuredNormalK = measuredFrameNormal.z;
            }

            return convertedFeature;
        }
    }
}
