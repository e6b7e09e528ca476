/*
 * A point in the plane with settable x and y, the base of the 2D family: NFreeVector2D (a
 * direction or size) and NUnitVector2D (a direction of length 1). The rectangle, triangle and 2D
 * ray classes hold references to them, copy them with MakeCopy, and test for null where a point
 * may be missing. The operators return new NVector2D instances.
 */
using System;

namespace GARSALIA.Core
{
    [Blur("NVector2D")]
    public class NVector2D : IBlurSerializable
    {
        public double x, y;

        public NVector2D() { }

        public NVector2D(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public NVector2D(NVector2D source)
        {
            x = source.x;
            y = source.y;
        }

        protected NVector2D(BlurSerializer s)
        {
            x = s.ReadDouble();
            y = s.ReadDouble();
        }

        public void Serialize(BlurSerializer s)
        {
            s.Write(x);
            s.Write(y);
        }

        public double Length() => Math.Sqrt(x * x + y * y);

        /// <summary>
        /// In place: divides both components by the length.
        /// </summary>
        public void Normalize()
        {
            double length = Length();
            x /= length;
            y /= length;
        }

        public double SquaredDistance(NVector2D other) => (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y);
        public double Distance(NVector2D other) => Math.Sqrt(SquaredDistance(other));

        /// <summary>
        /// Signed distance along the axis through start with unit direction to the foot of the
        /// perpendicular from this point.
        /// </summary>
        public double DistanceAlongAxisToPoint(NVector2D start, NUnitVector2D direction) => (x - start.x) * direction.x + (y - start.y) * direction.y;

        /// <summary>
        /// Unsigned distance from the axis through start with unit direction.
        /// </summary>
        public double DistanceFromAxisToPoint(NVector2D start, NUnitVector2D direction) => Math.Abs((x - start.x) * direction.y - (y - start.y) * direction.x);

        public bool IsEqualWithinTolerance(NVector2D other, double tolerance = 1e-14) => Math.Abs(x - other.x) < tolerance && Math.Abs(y - other.y) < tolerance;

        public NFreeVector2D ToFreeVector() => new NFreeVector2D(x, y);
        public NUnitVector2D ToUnitVector() => new NUnitVector2D(this);

        public static NVector2D operator +(NVector2D lhs, NVector2D rhs) => new NVector2D(lhs.x + rhs.x, lhs.y + rhs.y);
        public static NVector2D operator -(NVector2D lhs, NVector2D rhs) => new NVector2D(lhs.x - rhs.x, lhs.y - rhs.y);
        public static NVector2D operator *(NVector2D lhs, double scalar) => new NVector2D(lhs.x * scalar, lhs.y * scalar);
        public static NVector2D operator /(NVector2D lhs, double dividend) => new NVector2D(lhs.x / dividend, lhs.y / dividend);
    }
}
