/*
 * Builds the reporting ellipse record from an enterprise feature whose geometry is an ellipse. It
 * copies the shared identity fields, then fills the nominal and measured halves separately from
 * whichever geometries exist. Each half reports the frame translation as the center and the frame
 * Z axis as the normal. The frame X axis is reported as the angle vector, and each semi-axis is
 * doubled into a diameter. The factory only sends features here whose first non-null geometry is
 * an Ellipse.
 */
using System;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class EllipseConverter
    {
        public static MREllipse Convert(EnterpriseFeature featureToConvert)
        {
            var convertedFeature = new MREllipse();
            FeatureConverterFactory.ConvertBaseFeatureData(convertedFeature, featureToConvert);

            // Both geometries must be Ellipse or null for these casts to succeed.
            var nominalGeometry = (Ellipse)featureToConvert.NominalGeometry;
            var actualGeometry = (Ellipse)featureToConvert.ActualGeometry;

            // Nominal takes priority, with actual as the fallback. The factory has already ruled
            // out the case where both are null.
            convertedFeature.isInternal = nominalGeometry?.InwardPositiveNormals ?? actualGeometry.InwardPositiveNormals;

            if (nominalGeometry != null)
            {
                convertedFeature.NominalCenterX = nominalGeometry.Frame.GetTranslationX();
                convertedFeature.NominalCenterY = nominalGeometry.Frame.GetTranslationY();
                convertedFeature.NominalCenterZ = nominalGeometry.Frame.GetTranslationZ();

                // The Z axis is copied as it is, with no flip for inward-positive geometry.
                var nominalFrameNormal = nominalGeometry.Frame.GetZAxis();
                convertedFeature.NominalNormalI = nominalFrameNormal.x;
                convertedFeature.NominalNormalJ = nominalFrameNormal.y;
                convertedFeature.NominalNormalK = nominalFrameNormal.z;

                // Reporting the frame X axis alongside the normal fixes the ellipse's in-plane
                // orientation, which a center and normal alone cannot give.
                var nominalFrameAngleNormal = nominalGeometry.Frame.GetXAxis();
                convertedFeature.NominalAngleVectorI = nominalFrameAngleNormal.x;
                convertedFeature.NominalAngleVectorJ = nominalFrameAngleNormal.y;
                convertedFeature.NominalAngleVectorK = nominalFrameAngleNormal.z;

                // A major axis of 6 and a minor axis of 4 are reported as diameters of 12 and 8.
                convertedFeature.NominalMajorDiameter = nominalGeometry.MajorAxis * 2;
                convertedFeature.NominalMinorDiameter = nominalGeometry.MinorAxis * 2;
            }

            // This mirrors the nominal block field for field, but reads from the measured
            // geometry's own frame.
            if (actualGeometry != null)
            {
                convertedFeature.MeasuredCenterX = actualGeometry.Frame.GetTranslationX();
                convertedFeature.MeasuredCenterY = actualGeometry.Frame.GetTranslationY();
                convertedFeature.MeasuredCenterZ = actualGeometry.Frame.GetTranslationZ();

                var measuredFrameNormal = actualGeometry.Frame.GetZAxis();
                convertedFeature.MeasuredNormalI = measuredFrameNormal.x;
                convertedFeature.MeasuredNormalJ = measuredFrameNormal.y;
                convertedFeature.MeasuredNormalK = measuredFrameNormal.z;

                var measuredFrameAngleNormal = actualGeometry.Frame.GetXAxis();
                convertedFeature.MeasuredAngleVectorI = measuredFrameAngleNormal.x;
                convertedFeature.MeasuredAngleVectorJ = measuredFrameAngleNormal.y;
                convertedFeature.MeasuredAngleVectorK = measuredFrameAngleNormal.z;

                convertedFeature.MeasuredMajorDiameter = actualGeometry.MajorAxis * 2;
                convertedFeature.MeasuredMinorDiameter = actualGeometry.MinorAxis * 2;
            }

            return convertedFeature;
        }
    }
}
