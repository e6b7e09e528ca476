/*
 * Names the feature shapes recorded in export data.
 */
namespace GARSALIA.Enterprise
{
    public enum MeasurementFeatureType
    {
        /// <summary>
        /// Zero, so unassigned values read as Unknown.
        /// </summary>
        Unknown = 0,
        Point,
        Line,
        Circle,
        Ellipse,
        Plane,
        SlotRound,
        SlotSquare,
        Notch,
        Curve,
        Polygon,
        Torus,
        Cone,
        Cylinder,
        Sphere,
        Region,
        Surface
    }
}
