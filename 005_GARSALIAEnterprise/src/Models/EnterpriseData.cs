/*
 * Bundles everything sent in one export: attached files, program and sample identity, trace
 * fields, features, dimensions and an overall verdict.
 */
using System;
using System.Collections.Generic;

namespace GARSALIA.Enterprise.Models
{
    public class EnterpriseData
    {
        /// <summary>
        /// Each list starts empty rather than null, so callers can add items straight away.
        /// </summary>
        public List<EnterpriseFile> FileList { get; set; } = new List<EnterpriseFile>();
        public string ProgramName { get; set; }
        public Guid ProgramId { get; set; }
        public Guid SampleId { get; set; }
        public List<TraceField> TraceFields { get; set; } = new List<TraceField>();
        public List<EnterpriseFeature> Features { get; set; } = new List<EnterpriseFeature>();
        public List<EnterpriseDimension> Dimensions { get; set; } = new List<EnterpriseDimension>();
        public MeasurementDimensionEvaluationType Evaluation { get; set;  }
    }
}
