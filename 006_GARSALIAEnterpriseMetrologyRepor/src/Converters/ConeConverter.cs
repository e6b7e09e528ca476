/*
 * Turns an enterprise cone feature into a reporting MRCone. The shared feature data is copied
 * first, then the nominal and the measured cone each fill their own start point, axis direction,
 * length and minor and major diameters. Either geometry may be null, which leaves its fields
 * unset, but not both: the internal flag falls back to the actual cone when there is no nominal
 * one. Both geometries must be Cone, or the casts throw.
 */
using System;
using GARSALIA.Core;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class ConeConverter
    {
        /// <summary>
        /// The cone's frame sits on its vertex with Z along the axis, and its surface runs from
        /// StartOffsetFromOrigin to Length from the vertex: the start is the point at the start
        /// offset, the minor diameter is the one there and the major diameter the one at Length.
        /// </summary>
        public static MRCone Convert(EnterpriseFeature featureToConvert)
        {
            var convertedFeature = new MRCone();
            FeatureConverterFactory.ConvertBaseFeatureData(convertedFeature, featureToConvert);

            var nominalGeometry = (Cone)featureToConvert.NominalGeometry;
            var actualGeometry = (Cone)featureToConvert.ActualGeometry;

            convertedFeature.isInternal = nominalGeometry?.InwardPositiveNormals ?? actualGeometry.InwardPositiveNormals;

            if (nominalGeometry != null)
            {
                // Frame maps the local axis point (0, 0, StartOffsetFromOrigin) to world
                // coordinates; an offset of 2 with an identity frame gives the start (0, 0, 2).
                var start = nominalGeometry.Frame * new NVector3(0, 0, nominalGeometry.StartOffsetFromOrigin);
                convertedFeature.NominalStartX = start.x;
                convertedFeature.NominalStartY = start.y;
                convertedFeature.NominalStartZ = start.z;

                var frameNormal = nominalGeometry.Frame.GetZAxis();
                convertedFeature.NominalNormalI = frameNormal.x;
                convertedFeature.NominalNormalJ = frameNormal.y;
                convertedFeature.NominalNormalK = frameNormal.z;

                // The reported length is the span of the surface, not the distance from the
                // vertex: Length 10 with a start offset of 2 gives 8.
                convertedFeature.NominalLength = nominalGeometry.Length - nominalGeometry.StartOffsetFromOrigin;
                convertedFeature.NominalMinorDiameter = nominalGeometry.GetRadiusAtDistanceFromVertex(nominalGeometry.StartOffsetFromOrigin) * 2;
                convertedFeature.NominalMajorDiameter = nominalGeometry.GetRadiusAtDistanceFromVertex(nominalGeometry.Length) * 2;
            }

            // The same derivation as the nominal block, applied to the measured cone.
            if (actualGeometry != null)
            {
                var start = actualGeometry.Frame * new NVector3(0, 0, actualGeometry.StartOffsetFromOrigin);
                convertedFeature.MeasuredStartX = start.x;
                convertedFeature.MeasuredStartY = start.y;
                convertedFeature.MeasuredStartZ = start.z;

                var frameNormal = actualGeometry.Frame.GetZAxis();
                convertedFeature.MeasuredNormalI = frameNormal.x;
                convertedFeature.MeasuredNormalJ = frameNormal.y;
                convertedFeature.MeasuredNormalK = frameNormal.z;

                convertedFeature.MeasuredLength = actualGeometry.Length - actualGeometry.StartOffsetFromOrigin;
                convertedFeature.MeasuredMinorDiameter = actualGeometry.GetRadiusAtDistanceFromVertex(actualGeometry.StartOffsetFromOrigin) * 2;
                convertedFeature.MeasuredMajorDiameter = actualGeometry.GetRadiusAtDistanceFromVertex(actualGeometry.Length) * 2;
            }

            return convertedFeature;
        }
    }
}
