/*
 * Holds one measured dimension, linked by id to its features and referenced files, with its values
 * and tolerance limits.
 */
using System;
using System.Collections.Generic;

namespace GARSALIA.Enterprise.Models
{
    public class EnterpriseDimension
    {
        public Guid DimensionId { get; set; }
        public List<Guid> FeatureIds { get; set; } = new List<Guid>();
        public List<Guid> ReferenceFileIds { get; set; } = new List<Guid>();
        public MeasurementDimensionEvaluationType Evaluation { get; set; }
        public string DimensionName { get; set; }
        public string Specification { get; set; }
        public string SpecificationFont { get; set; }
        public MeasurementDimensionType DimensionType { get; set; }
        public MeasurementUnitsType Units { get; set; }
        public double Nominal { get; set; }
        public double Measured { get; set; }
        /// <summary>
        /// Stored as given; nothing here derives it from Nominal and Measured.
        /// </summary>
        public double Deviation { get; set; }
        /// <summary>
        /// Nullable so each can stay unset; the plain doubles above default to 0 instead.
        /// </summary>
        public double? AmountOut { get; set; }
        public double? USL { get; set; }
        public double? LSL { get; set; }
    }
}
