/*
 * Models a cone with its vertex at the frame origin, opening along the frame z axis with full apex
 * angle IncludedAngle in degrees, out to axial distance Length. It provides sample points for
 * fitting or display, comparison and scaling, and a Length fitted from measured points. Projection
 * onto the surface goes through a shared geometry math provider, and ProjectPointBounded adds an
 * axial range check before that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
    [Serializable]
    public class Cone : GeometryBase, IDirection, IPointReducible, IRay, IProjectionTarget, ILength
    {
        /// <summary>
        /// Full apex angle in degrees; the radius at axial distance d is d·tan(IncludedAngle/2).
        /// </summary>
        public double IncludedAngle { get; set; }
        public double Length { get; set; }
        public bool InwardPositiveNormals { get; set; }
        public Cone()
        {
            IncludedAngle = 10;
            Length = 1;
        }
        public Cone(Cone source)
        {
            Set(source);
        }
        public void Set(Cone source)
        {
            Frame = source.Frame.MakeCopy();
            IncludedAngle = source.IncludedAngle;
            Length = source.Length;
            InwardPositiveNormals = source.InwardPositiveNormals;
        }

        public override void Quantize(double nearestValue)
        {
            base.Quantize(nearestValue);
            IncludedAngle = IncludedAngle.Quantize(nearestValue);
            Length = Length.Quantize(nearestValue);
        }
        public override bool ValidateGeometry()
        {
            return (IncludedAngle > 0);
        }
        public override double? GetSize()
        {
            return Length;
        }
        /// <summary>
        /// Gives 81 points: the vertex, 10 rim points on each of 4 circles at Length/4, /2, 3/4 and
        /// Length, and 10 points along each of 4 generator lines at 0°, 90°, 180° and 270°.
        /// </summary>
        public override IList<NVector> GetRepresentativePoints()
        {
            // one on the vertex, 4 circle planes along the axis, 10 locations around on each plane
            List<NVector> rtVal = new List<NVector>();
            rtVal.Add(GetOrigin());
            double deltaLength = Length / 4.0;
            double currentLength = deltaLength;
            for (int i = 0; i < 4; i++)
            {
                // The last circle is pinned to Length exactly, so repeated adding of deltaLength
                // cannot leave it slightly short or long.
                if (i == 3)
                    currentLength = Length;
                var circle = new Circle {Radius = currentLength*Math.Tan(IncludedAngle/2.0*Globals.DegreesToRadians), Frame = new NTransform(Frame)};
                circle.Frame.SetTranslation(Frame * new NVector(0, 0, currentLength));
                var points = circle.GetRepresentativePoints();
                rtVal.AddRange(points);
                currentLength += deltaLength;
            }
            //Add 10 points along each of 4 lines on the surface
            double angleIncr = 360.0 / 4.0;
            double angle = 0.0;
            for (int i = 0; i < 4; i++)
            {
                // Dividing by 11 spaces the ten points at L/11 … 10L/11, so they stay strictly
                // between the vertex and the base.
                double deltaZ = Length / 11.0;
                double currentZ = deltaZ;
                for (int j = 0; j < 10; j++)
                {
                    NVector pt1 = new NVectorCylindric(currentZ * Math.Tan(IncludedAngle / 2.0 * Globals.DegreesToRadians), angle, currentZ).GetCartesian();
                    //transform the values to get the point in studio
                    NVector convertedToRefFrame = Frame * pt1;
                    rtVal.Add(convertedToRefFrame);
                    currentZ += deltaZ;
                }
                angle += angleIncr;
            }
            return rtVal;
        }

        /// <summary>
        /// Scores by the largest absolute value among vertex distance, axis angle and apex-angle
        /// difference. Both angles are turned into distances scaled by Length, and Length itself is
        /// not compared.
        /// </summary>
        public override double GetDifferenceScore(GeometryBase other)
        {
            var cone = other as Cone;
            if (cone == null) return double.MaxValue;
            List<double> diffList = new List<double> {this.GetOrigin().Distance(cone.GetOrigin()) };

            var angleDiff = this.GetAxis().AngleBetween(cone.GetAxis(), false);
            diffList.Add(WeightingTools.GetAngularErrorAsDistance(angleDiff, GetSize() ?? 1));
            var includeAngleDiff = IncludedAngle - cone.IncludedAngle;
            diffList.Add(WeightingTools.GetAngularErrorAsDistance(includeAngleDiff, GetSize() ?? 1));
            return diffList.MaxAbs();
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(", IncludedAngle: {0}, Length: {1}, InwardPositiveNormals: {2}", IncludedAngle, Length, InwardPositiveNormals);
        }

        public override void ScaleLength(double s)
        {
            Length *= s;
        }
        public override void ScaleAngle(double s)
        {
            this.IncludedAngle *= s;
        }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            IncludedAngle = Globals.Rand.GetDouble(2.0, 45.0);
            Length = Globals.Rand.GetDouble(1.0, 5.0);
        }

        /// <summary>
        /// Sets Length to the largest axial coordinate among the points in the cone frame. Example:
        /// local z values 2.5, −1 and 4 give Length 4.
        /// </summary>
        public void AdjustLengthUsingPoints(IEnumerable<INVector> pts)
        {
            NTransform invTrans = !Frame;
            // Starting at 0 ignores points behind the vertex.
            double maxZ = 0;
            foreach (var v in pts)
            {
                NVector pt = invTrans * v.GetNVector();
                maxZ = Math.Max(maxZ, pt.z);
            }
            Length = maxZ;
            // If no point lies in front of the vertex, Length falls back to 1 so it never stays
            // zero.
            if (Length == 0) Length = 1;
        }

        public NVector GetReduciblePoint()
        {
            return GetOrigin();
        }

       public NUnitVector GetDirection()
        {
            return GetAxis();
        }

        public void ReverseDirection()
        {
            Frame.FlipZAxisWhilePreservingXAxis();
        }

        public Ray GetRay()
        {
            return new Ray(GetOrigin(), GetAxis(), Length);
        }

        /// <summary>
        /// Length is not part of the comparison, and the apex angle uses the angle tolerance.
        /// </summary>
        public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1.0E-14, double angleToleranceDeg = 1.0E-14,
            bool treatOppositeDirectionAsEqual = false)
        {
            var other = geom as Cone;
            if (other == null) return false;

            if (!GetOrigin().IsEqualWithinTolerance(other.GetOrigin(), linearTolerance)) return false;
            if (!GetAxis().IsEqualWithinToleranceDegrees(other.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual)) return false;
            if (!IncludedAngle.IsEqualWithinTolerance(other.IncludedAngle, angleToleranceDeg)) return false;
            return true;
        }

        /// <summary>
        /// The provider does the surface projection using this cone's Units, or a default profile
        /// when none is set. Null is returned when the provider reports failure.
        /// </summary>
        public override PointAndNormal ProjectPoint(NVector measuredPt)
        {
            PointAndNormal result = new PointAndNormal();
            var gmp = GeometryMathProviderInstance.geomMathProvider;
            UnitsProfile up = Units ?? new UnitsProfile();
            if (gmp.ProjectPointToCone(this, measuredPt, up, out result.point, out result.normal))
                return result;
            result = null;
            return result;
        }
        /// <summary>
        /// Only the axial range from 0 to Length is checked; points outside it return null without
        /// being projected.
        /// </summary>
        public override PointAndNormal ProjectPointBounded(NVector measuredPt)
        {
            NVector measuredPtIn = !Frame * measuredPt;
            if (measuredPtIn.z < 0 || measuredPtIn.z > this.Length)
                return null;
            return ProjectPoint(measuredPt);
        }

        /// <summary>
        /// Example: a 90° cone at distance 2 has radius 2·tan 45° = 2.
        /// </summary>
        public double GetRadiusAtDistanceFromVertex(double distance)
        {
            return distance*Math.Tan(this.IncludedAngle*Globals.DegreesToRadians/2.0);
        }
    }
}
