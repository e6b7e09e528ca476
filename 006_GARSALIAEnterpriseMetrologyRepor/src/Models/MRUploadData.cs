/*
 * Holds the payload shapes that DataConverter fills and hands on for upload. Each collection
 * starts as an empty list, so the converter can add to it directly. A return type pairs a status
 * code and message with settings and the payload.
 */
using System.Collections.Generic;
using GARSALIA.Enterprise.Models;

namespace GARSALIA.Enterprise.MetrologyReporting.Models
{
	public class MRUploadData
	{
        public string ProgramName { get; set; }
        public string ProgramId { get; set; }
        public string Evaluation { get; set; }
        public string SampleId { get; set; }
        public string SampleStartMeasured { get; set; }
        public string SampleEndMeasured { get; set; }
        /// <summary>
        /// These initialisers guarantee that a new payload never has a null list. TraceFields,
        /// however, is replaced with the source's list by DataConverter.
        /// </summary>
        public List<Binary> Binaries { get; set; } = new List<Binary>();
        public List<TraceField> TraceFields { get; set; } = new List<TraceField>();
        public List<Dimension> DimensionsData { get; set; } = new List<Dimension>();
        public List<MRFeatureBase> FeaturesData { get; set; } = new List<MRFeatureBase>();

    }

    public class Binary
    {
        /// <summary>
        /// DataConverter sets this to "PartModelGLB" for CAD files and to "Report" for every other
        /// file type.
        /// </summary>
        public string Type { get; set; }
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Filename { get; set; }
    }


    /// <summary>
    /// This wraps a status code and message together with the settings and the upload payload.
    /// </summary>
    public class UploaderReturnObject
    {
        public int statusCode { get; set; }
        public string message { get; set; }
        public MRSettings settings { get; set; }
        public MRUploadData payload { get; set; }
    }
}
