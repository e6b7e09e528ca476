/*
 * Turns an enterprise torus feature into a reporting torus record. Shared feature data is copied
 * first, then nominal and measured geometry are filled in the same way: position from the frame
 * translation, axis from the frame's Z axis, and radii doubled into diameters. If a side's
 * geometry is null, its fields are left unset.
 */
using GARSALIA.Core;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;
using GARSALIA.Logging;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class TorusConverter
    {
        public static MRTorus Convert(EnterpriseFeature featureToConvert)
        {
            MRTorus converterOutputFeature = new MRTorus();
            FeatureConverterFactory.ConvertBaseFeatureData(converterOutputFeature, featureToConvert);

            // A null geometry stays null after the cast, but geometry of any other type throws an
            // InvalidCastException.
            Torus torus = (Torus)featureToConvert.NominalGeometry;
            Torus torusActual = (Torus)featureToConvert.ActualGeometry;

            // Nominal orientation wins when present. Because the fallback reads the actual torus
            // without a null check, at least one of the two geometries must exist.
            converterOutputFeature.isInternal = torus?.InwardPositiveNormals ?? torusActual.InwardPositiveNormals;

            if (torus != null)
            {
                converterOutputFeature.NominalStartX = torus.Frame.GetTranslationX();
                converterOutputFeature.NominalStartY = torus.Frame.GetTranslationY();
                converterOutputFeature.NominalStartZ = torus.Frame.GetTranslationZ();

                NVector3 axisDirection = torus.Frame.GetZAxis();
                converterOutputFeature.NominalNormalI = axisDirection.x;
                converterOutputFeature.NominalNormalJ = axisDirection.y;
                converterOutputFeature.NominalNormalK = axisDirection.z;

                // For example, a MajorRadius of 25 gives 50, and a MinorRadius of 3 gives 6.
                converterOutputFeature.NominalMajorDiameter = torus.MajorRadius * 2d;
                converterOutputFeature.NominalMinorDiameter = torus.MinorRadius * 2d;
            }

            if (torusActual != null)
            {
                converterOutputFeature.MeasuredStartX = torusActual.Frame.GetTranslationX();
                converterOutputFeature.MeasuredStartY = torusActual.Frame.GetTranslationY();
                converterOutputFeature.MeasuredStartZ = torusActual.Frame.GetTranslationZ();

                NVector3 axisDirection = torusActual.Frame.GetZAxis();

                converterOutputFeature.MeasuredNormalI = axisDirection.x;
                converterOutputFeature.MeasuredNormalJ = axisDirection.y;
                converterOutputFeature.MeasuredNormalK = axisDirection.z;

                converterOutputFeature.MeasuredMajorDiameter = torusActual.MajorRadius * 2d;
                converterOutputFeature.MeasuredMinorDiameter = torusActual.MinorRadius * 2d;
            }
            return converterOutputFeature;
        }
    }
}
