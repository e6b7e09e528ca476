/*
 * Describes one measured feature: its id and name, its shape category, nominal and actual
 * geometry, and the units profile of its source.
 */
using System;
using GARSALIA.Core;
using GARSALIA.Geometry;

namespace GARSALIA.Enterprise.Models
{
    public class EnterpriseFeature
    {
        public Guid FeatureId { get; set; }
        public MeasurementFeatureType FeatureType { get; set; }
        public GeometryBase NominalGeometry { get; set; }
        public GeometryBase ActualGeometry { get; set; }
        public string FeatureName { get; set; }
        public UnitsProfile SourceUnits { get; set; }
    }
}
