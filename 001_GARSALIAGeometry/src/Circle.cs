/*
 * Models a circle whose centre and normal come from the frame origin and frame z axis, with Radius
 * in that frame's XY plane. It supports sampling points around the rim, projecting points onto the
 * rim or onto its plane, and comparing and scaling circles. InwardPositiveNormals only changes the
 * sign of the normals that projection returns.
 */
using System;
using System.Collections.Generic;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
    [Serializable]
    public class Circle : GeometryBase, IRadius, IDirection, IPlanar, IPointReducible,  IProjectionTarget
    {
        public double Radius { get; set; }
        /// <summary>
        /// When true, ProjectPoint returns normals pointing toward the centre instead of away from
        /// it.
        /// </summary>
        public bool InwardPositiveNormals { get; set; }
        /// <summary>
        /// Places the frame at origin with its z axis along normal, then sets the radius.
        /// </summary>
        public void Set(NVector origin, NUnitVector normal, double radius)
        {
            Frame.SetOriginAndZAxis(origin, normal);
            Radius = radius;
        }
        public Circle()
        {
            Radius = 1;
        }
        public Circle(Circle source)
        {
            Set(source);
        }
        public void Set(Circle source)
        {
            Frame = source.Frame.MakeCopy();
            Radius = source.Radius;
            InwardPositiveNormals = source.InwardPositiveNormals;
        }
        public override void Quantize(double nearestValue)
        {
            base.Quantize(nearestValue);
            Radius = Radius.Quantize(nearestValue);
        }
        public override double? GetSize()
        {
            return Radius;
        }
        public override IList<NVector> GetRepresentativePoints()
        {
            return GetPointsAroundCircle(10);
        }

        /// <summary>
        /// Returns the largest absolute value among centre distance, radius difference and axis
        /// angle expressed as a distance scaled by the radius. Axes are compared ignoring sign, and
        /// non-circles score double.MaxValue.
        /// </summary>
        public override double GetDifferenceScore(GeometryBase other)
        {
            var circle = other as Circle;
            if (circle == null) return double.MaxValue;
            List<double> diffList = new List<double> { this.GetOrigin().Distance(circle.GetOrigin()),
                 circle.Radius - (this.Radius)};
            var angleDiff = this.GetAxis().AngleBetweenIgnoreSign(circle.GetAxis());
            diffList.Add(WeightingTools.GetAngularErrorAsDistance(angleDiff, GetSize() ?? 1));
            return diffList.MaxAbs();
        }
        public override bool ValidateGeometry()
        {
            return (Radius > 0);
        }
        /// <summary>
        /// The radius is compared with linearTolerance, and only the axis check uses the angle
        /// tolerance.
        /// </summary>
        public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1.0E-14, double angleToleranceDeg = 1.0E-14,
            bool treatOppositeDirectionAsEqual = false)
        {
            var other = geom as Circle;
            if (other == null) return false;
            if (!GetOrigin().IsEqualWithinTolerance(other.GetOrigin(), linearTolerance)) return false;
            if (!GetAxis().IsEqualWithinToleranceDegrees(other.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual)) return false;
            if (!Radius.IsEqualWithinTolerance(other.Radius, linearTolerance)) return false;
            return true;
        }
        /// <summary>
        /// Only the radius is scaled; the centre position stays as it is.
        /// </summary>
        public override void ScaleLength(double s)
        {
            Radius *= s;
        }
        /// <summary>
        /// A circle has no angular parameter, so there is nothing to scale.
        /// </summary>
        public override void ScaleAngle(double s)
        {
        }
        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            Radius = Globals.Rand.GetDouble(2.0, 10.0);
        }
        public override string ToString()
        {
            return base.ToString() + string.Format(",  Radius: {0}, InwardPositiveNormals: {1}", Radius, InwardPositiveNormals);
        }

        public NVector GetReduciblePoint()
        {
            return GetOrigin();
        }

        public Plane GetPlane()
        {
            return new Plane {Frame = new NTransform(Frame)};
        }

        public void ReverseNormalDirection()
        {
            Frame.FlipZAxisWhilePreservingXAxis();
        }

        public void ReverseDirection()
        {
            ReverseNormalDirection();
        }

        public NUnitVector GetDirection()
        {
            return GetAxis();
        }

        /// <summary>
        /// Finds the in-plane angle of the point and returns the rim point at that angle; any
        /// height along the axis is ignored. Example: local (3,4,7) with radius 10 gives (6,8,0). A
        /// point on the axis gives Atan2(0,0) = 0, which is the frame x direction.
        /// </summary>
        public override PointAndNormal ProjectPoint(NVector measuredPt)
        {
            var result = new PointAndNormal();
            NVector tempInCircleFrame = !Frame * measuredPt;

            // Compute the angle in the XY plane
            double angle = Math.Atan2(tempInCircleFrame.y, tempInCircleFrame.x);

            // Calculate the new point on the circle using the angle
            NVector newPoint = new NVector(Radius * Math.Cos(angle), Radius * Math.Sin(angle), 0); // z is 0 since it is in the XY plane

            result.point = Frame * newPoint;

            // Normal calculation, ensure it points away from the center
            var newPointUnit = new NUnitVector(newPoint);
            // The radial unit vector is mapped as a free vector so the normal lies along the world
            // radial direction from the centre.
            NUnitVector normal = new NUnitVector(Frame * (NFreeVector)newPointUnit);

            if (InwardPositiveNormals)
                normal.Reverse();

            result.normal = normal;
            return result;
        }
        /// <summary>
        /// Projects onto the circle's plane, not the rim. The point may end up anywhere in that
        /// plane, and the normal is the circle axis.
        /// </summary>
        public PointAndNormal ProjectPointToPrimitivePlane(NVector measuredPt)
        {
            var result = new PointAndNormal();
            NVector measuredPtInCircFrame = !Frame * measuredPt;
            measuredPtInCircFrame.z = 0;//fix point to circle plane
            result.point = Frame * measuredPtInCircFrame;
            result.normal = GetAxis();//UnitVector pointing in circle frame z
            return result;
        }

        /// <summary>
        /// Samples numPoints evenly spaced rim points starting on the frame x axis; 10 points sit
        /// at 36° steps. Zero or negative numPoints gives an empty list.
        /// </summary>
        public List<NVector> GetPointsAroundCircle(int numPoints)
        {
            List<NVector> retList = new List<NVector>();
            double idealAngleIncrementDeg = 360.0 / numPoints;
            double angleDeg = 0;
            for (int i = 0; i < numPoints; i++)
            {
                //Calculate an idealized eccentricity location
                NVector pt1 = new NVectorCylindric(Radius, angleDeg, 0).GetCartesian();

                //transform the values to get the point in studio coordinates
                NVector convertedToRefFrame = Frame * pt1;
                retList.Add(convertedToRefFrame);
                angleDeg += idealAngleIncrementDeg;
            }
            return retList;
        }
    }
}
