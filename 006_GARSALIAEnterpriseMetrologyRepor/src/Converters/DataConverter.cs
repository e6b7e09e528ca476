/*
 * Turns one EnterpriseData object into the upload payload for metrology reporting. Program and
 * sample identity are copied as strings, and files become Binary entries. Each feature's geometry
 * is converted into millimetres, degrees and Celsius, then handed to FeatureConverterFactory.
 * Dimensions are copied field by field, with id lists joined into comma-separated strings. The
 * caller's feature geometry is not written back; converted results go only into new objects.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using GARSALIA.Core;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class DataConverter
    {
        /// <summary>
        /// This is the single target unit set for all feature geometry, whatever units each feature
        /// arrived in.
        /// </summary>
        private static UnitsProfile MRFeatureUnits = new UnitsProfile
        {
            LengthUnits = UnitOfLength.UnitType.Millimeters,
            AngleUnits = UnitOfAngle.UnitType.Degrees,
            TemperatureUnits = UnitOfTemperature.UnitType.C,
        };

        public static MRUploadData ConvertEnterpriseData(EnterpriseData dataToConvert)
        {
            var convertedData = new MRUploadData();
            convertedData.ProgramName = dataToConvert.ProgramName;
            convertedData.ProgramId = dataToConvert.ProgramId.ToString();
            convertedData.Evaluation = dataToConvert.Evaluation.ToString();
            convertedData.SampleId = dataToConvert.SampleId.ToString();
            // Both timestamps come from the clock at call time, not from the source data, and the
            // end is always one minute after the start. Invariant culture keeps the digits and
            // separators independent of the machine's locale. The T and Z characters are not
            // format specifiers, so they appear literally.
            convertedData.SampleStartMeasured = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
            convertedData.SampleEndMeasured = DateTime.UtcNow.AddMinutes(1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
            foreach (var enterpriseFile in dataToConvert.FileList)
            {
                var mrBinary = new Binary();
                // Only FileType.CAD maps to "PartModelGLB". Every other file type becomes
                // "Report".
                mrBinary.Type = enterpriseFile.FileType == FileType.CAD ? "PartModelGLB" : "Report";
                mrBinary.Id = enterpriseFile.FileId.ToString();
                mrBinary.DisplayName = enterpriseFile.DisplayName;
                mrBinary.Filename = enterpriseFile.Filename;
                convertedData.Binaries.Add(mrBinary);
            }

            // The payload now holds the same list instance as the source, so later changes to
            // either list show in both.
            convertedData.TraceFields = dataToConvert.TraceFields;

            foreach (var enterpriseFeature in dataToConvert.Features)
            {
                // The converted geometry goes into a copy of the feature, so the caller's data keeps its units.
                var convertedFeature = new EnterpriseFeature
                {
                    FeatureId = enterpriseFeature.FeatureId,
                    FeatureType = enterpriseFeature.FeatureType,
                    FeatureName = enterpriseFeature.FeatureName,
                };
                // A missing geometry stays null through the null-conditional. Each feature
                // converts from its own SourceUnits, so features measured in different units all
                // end up in millimetres and degrees.
                convertedFeature.NominalGeometry = enterpriseFeature.NominalGeometry?
                    .Convert(enterpriseFeature.SourceUnits, MRFeatureUnits);
                convertedFeature.ActualGeometry = enterpriseFeature.ActualGeometry?
                    .Convert(enterpriseFeature.SourceUnits, MRFeatureUnits);

                // The factory returns null when a feature has no geometry or an unrecognised
                // geometry type. Such features are left out of FeaturesData, but dimensions that
                // name their ids are still added below.
                var mrFeature = FeatureConverterFactory.GetConvertedFeature(convertedFeature);
                if (mrFeature != null) convertedData.FeaturesData.Add(mrFeature);
            }

            foreach (var enterpriseDimension in dataToConvert.Dimensions)
            {
                var mrDimension = new Dimension();
                mrDimension.DimensionId = enterpriseDimension.DimensionId.ToString();
                // Ids 4 and 9 become "4,9", and an empty list becomes an empty string.
                mrDimension.BinaryIdReferences = string.Join(",", enterpriseDimension.ReferenceFileIds);
                mrDimension.FeatureIds = string.Join(",", enterpriseDimension.FeatureIds);
                mrDimension.DimensionName = enterpriseDimension.DimensionName;
                // Enum values go out as their member names through ToString.
                mrDimension.Evaluation = enterpriseDimension.Evaluation.ToString();
                mrDimension.Specification = enterpriseDimension.Specification;
                mrDimension.SpecificationFont = enterpriseDimension.SpecificationFont;
                mrDimension.DimensionType = enterpriseDimension.DimensionType.ToString();
                mrDimension.Units = enterpriseDimension.Units.ToString();
                mrDimension.Nominal = enterpriseDimension.Nominal;
                mrDimension.Measured = enterpriseDimension.Measured;
                mrDimension.Deviation = enterpriseDimension.Deviation;
                // The source's AmountOut feeds the out-of-tolerance field under a different name.
                mrDimension.OutOfToleranceVal = enterpriseDimension.AmountOut;
                mrDimension.USL = enterpriseDimension.USL;
                mrDimension.LSL = enterpriseDimension.LSL;
                convertedData.DimensionsData.Add(mrDimension);
            }

            return convertedData;
        }
    }
}
