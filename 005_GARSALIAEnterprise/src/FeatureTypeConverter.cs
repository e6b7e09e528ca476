/*
 * Maps a geometry object to the feature category used in enterprise export records, choosing by
 * its runtime type.
 */
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;

namespace GARSALIA.Enterprise
{
    public static class FeatureTypeConverter
    {
        public static MeasurementFeatureType FeatureTypeForGeometry(GeometryBase geo)
        {
            switch (geo)
            {
                case Circle _: return MeasurementFeatureType.Circle;
                case PointGeometry _: return MeasurementFeatureType.Point;
                case Line _: return MeasurementFeatureType.Line;
                case Ellipse _: return MeasurementFeatureType.Ellipse;
                case Plane _: return MeasurementFeatureType.Plane;
                // Slots split into two categories by shape: Round gives SlotRound, and any other
                // slot type gives SlotSquare.
                case Slot slot: return slot.SlotType == Slot.TypeOfSlot.Round ? MeasurementFeatureType.SlotRound : MeasurementFeatureType.SlotSquare;
                case Torus _: return MeasurementFeatureType.Torus;
                case Cone _: return MeasurementFeatureType.Cone;
                case Cylinder _: return MeasurementFeatureType.Cylinder;
                case Sphere _: return MeasurementFeatureType.Sphere;
                // A null geometry or any unlisted type lands here as Unknown; no case yields
                // Notch, Curve, Polygon, Region or Surface.
                default: return MeasurementFeatureType.Unknown;
            }
        }
    }
}
