/*
 * Builds the reporting line record from an enterprise feature whose geometry is a line. It copies
 * the shared identity fields, then writes start and end points for each geometry present. Only the
 * nominal side also gets a normal, taken from its frame Z axis. Unlike the closed shapes, no
 * internal or external flag is set.
 */
using System;
using GARSALIA.Core;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class LineConverter
    {
        public static MRLine Convert(EnterpriseFeature featureToConvert)
        {
            var convertedFeature = new MRLine();
            FeatureConverterFactory.ConvertBaseFeatureData(convertedFeature, featureToConvert);

            // Both geometries must be Line or null for these casts to succeed. The factory picks
            // this converter from whichever one is non-null.
            var nominalGeometry = (Line)featureToConvert.NominalGeometry;
            var actualGeometry = (Line)featureToConvert.ActualGeometry;

            if (nominalGeometry != null)
            {
                // GetEndPoints supplies both points through out parameters, and their coordinates
                // are copied one by one.
                nominalGeometry.GetEndPoints(out var start, out var end);
                convertedFeature.NominalStartX = start.x;
                convertedFeature.NominalStartY = start.y;
                convertedFeature.NominalStartZ = start.z;
                convertedFeature.NominalEndX = end.x;
                convertedFeature.NominalEndY = end.y;
                convertedFeature.NominalEndZ = end.z;

                // The normal here is the frame Z axis. The measured block below writes end points
                // only.
                var nominalFrameNormal = nominalGeometry.Frame.GetZAxis();
                convertedFeature.NominalNormalI = nominalFrameNormal.x;
                convertedFeature.NominalNormalJ = nominalFrameNormal.y;
                convertedFeature.NominalNormalK = nominalFrameNormal.z;
            }

            if (actualGeometry != null)
            {
                actualGeometry.GetEndPoints(out var start, out var end);
                convertedFeature.MeasuredStartX = start.x;
                convertedFeature.MeasuredStartY = start.y;
                convertedFeature.MeasuredStartZ = start.z;
                convertedFeature.MeasuredEndX = end.x;
                convertedFeature.MeasuredEndY = end.y;
                convertedFeature.MeasuredEndZ = end.z;
            }

            return convertedFeature;
        }
    }
}
