/*
 * Builds the reporting circle record from an enterprise feature whose geometry is a circle.
 * ConvertBaseFeatureData first copies the id, name and type. The nominal and measured halves are
 * then filled separately from whichever geometries exist, and a missing side keeps its default
 * values. The center comes from the frame translation, the normal from the frame Z axis and the
 * diameter from twice the radius.
 */
using System;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class CircleConverter
    {
        public static MRCircle Convert(EnterpriseFeature featureToConvert)
        {
            var convertedFeature = new MRCircle();
            FeatureConverterFactory.ConvertBaseFeatureData(convertedFeature, featureToConvert);

            // Both casts rely on the factory having matched a Circle, so a geometry of another
            // type would throw InvalidCastException here. A null geometry casts to null and skips
            // its block below.
            var nominalGeometry = (Circle)featureToConvert.NominalGeometry;
            var actualGeometry = (Circle)featureToConvert.ActualGeometry;

            // The nominal flag wins when there is a nominal geometry; otherwise the actual
            // geometry decides. One of them is non-null because the factory returns null before
            // dispatching when both are missing.
            convertedFeature.isInternal = nominalGeometry?.InwardPositiveNormals ?? actualGeometry.InwardPositiveNormals;

            if (nominalGeometry != null)
            {
                convertedFeature.NominalCenterX = nominalGeometry.Frame.GetTranslationX();
                convertedFeature.NominalCenterY = nominalGeometry.Frame.GetTranslationY();
                convertedFeature.NominalCenterZ = nominalGeometry.Frame.GetTranslationZ();

                // The Z axis is written as it is, whatever InwardPositiveNormals says.
                var nominalFrameNormal = nominalGeometry.Frame.GetZAxis();
                convertedFeature.NominalNormalI = nominalFrameNormal.x;
                convertedFeature.NominalNormalJ = nominalFrameNormal.y;
                convertedFeature.NominalNormalK = nominalFrameNormal.z;

                // A radius of 5 gives a diameter of 10. When called through DataConverter, this
                // value is in millimetres.
                convertedFeature.NominalDiameter = nominalGeometry.Radius * 2;
            }

            if (actualGeometry != null)
            {
                convertedFeature.MeasuredCenterX = actualGeometry.Frame.GetTranslationX();
                convertedFeature.MeasuredCenterY = actualGeometry.Frame.GetTranslationY();
                convertedFeature.MeasuredCenterZ = actualGeometry.Frame.GetTranslationZ();

                var measuredFrameNormal = actualGeometry.Frame.GetZAxis();
                convertedFeature.MeasuredNormalI = measuredFrameNormal.x;
                convertedFeature.MeasuredNormalJ = measuredFrameNormal.y;
                convertedFeature.MeasuredNormalK = measuredFrameNormal.z;

                convertedFeature.MeasuredDiameter = actualGeometry.Radius * 2;
            }

            return convertedFeature;
        }
    }
}
