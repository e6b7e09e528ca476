/*
 * Names the kinds of dimension a measurement can report.
 */
namespace GARSALIA.Enterprise
{
    public enum MeasurementDimensionType
    {
        /// <summary>
        /// Being zero, Unknown is what an unset field of this type holds; the rest number upward
        /// from one.
        /// </summary>
        Unknown = 0,
        Location,
        Angle,
        Angularity,
        Circularity,
        Coaxiality,
        Concentricity,
        Cylindricity,
        Distance,
        Flatness,
        Keyln,
        Parallelism,
        Perpendicularity,
        Position,
        ProfileLine,
        ProfileSurface,
        Runout,
        Straightness,
        Symmetry,
        Size,
        Temperature,
        Thickness,
        Porosity
    }
}
