/*
 * Builds the reporting cylinder record from an enterprise feature whose geometry is a cylinder. It
 * copies the shared identity fields, then fills the nominal and measured halves separately from
 * whichever geometries exist. Each half takes the frame translation as its start point, the frame
 * Z axis as its axis direction, and the length and twice the radius. This is the only shown
 * converter that flips the reported normal for inward-positive geometry.
 */
using System;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class CylinderConverter
    {
        public static MRCylinder Convert(EnterpriseFeature featureToConvert)
        {
            var convertedFeature = new MRCylinder();
            FeatureConverterFactory.ConvertBaseFeatureData(convertedFeature, featureToConvert);

            // The factory dispatches here only after matching a Cylinder. A non-null geometry of
            // any other type would fail this cast.
            var nominalGeometry = (Cylinder)featureToConvert.NominalGeometry;
            var actualGeometry = (Cylinder)featureToConvert.ActualGeometry;

            // Nominal takes priority, with actual as the fallback. The factory guarantees at least
            // one geometry.
            convertedFeature.isInternal = nominalGeometry?.InwardPositiveNormals ?? actualGeometry.InwardPositiveNormals;

            if (nominalGeometry != null)
            {
                convertedFeature.NominalStartX = nominalGeometry.Frame.GetTranslationX();
                convertedFeature.NominalStartY = nominalGeometry.Frame.GetTranslationY();
                convertedFeature.NominalStartZ = nominalGeometry.Frame.GetTranslationZ();

                var frameNormal = nominalGeometry.Frame.GetZAxis();
                // With InwardPositiveNormals true, a frame Z axis of (0,0,1) is reported as
                // (0,0,-1). The flag is read from this geometry alone, so nominal and measured can
                // each be flipped or not.
                if (nominalGeometry.InwardPositiveNormals) frameNormal = frameNormal.Reverse();
                convertedFeature.NominalNormalI = frameNormal.x;
                convertedFeature.NominalNormalJ = frameNormal.y;
                convertedFeature.NominalNormalK = frameNormal.z;

                convertedFeature.NominalLength = nominalGeometry.Length;
                // A radius of 3 gives a diameter of 6. The length is copied without any scaling.
                convertedFeature.NominalDiameter = nominalGeometry.Radius * 2;
            }

            if (actualGeometry != null)
            {
                convertedFeature.MeasuredStartX = actualGeometry.Frame.GetTranslationX();
                convertedFeature.MeasuredStartY = actualGeometry.Frame.GetTranslationY();
                convertedFeature.MeasuredStartZ = actualGeometry.Frame.GetTranslationZ();

                var frameNormal = actualGeometry.Frame.GetZAxis();
                // This applies the same flip rule as the nominal block, using the actual
                // geometry's own flag.
                if (actualGeometry.InwardPositiveNormals) frameNormal = frameNormal.Reverse();
                convertedFeature.MeasuredNormalI = frameNormal.x;
                convertedFeature.MeasuredNormalJ = frameNormal.y;
                convertedFeature.MeasuredNormalK = frameNormal.z;

                convertedFeature.MeasuredLength = actualGeometry.Length;
                convertedFeature.MeasuredDiameter = actualGeometry.Radius * 2;
            }

            return convertedFeature;
        }
    }
}
