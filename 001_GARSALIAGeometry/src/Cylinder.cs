using System;
using System.Collections.Generic;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
    /// <summary>
    ///  A type of <see cref="GeometryBase"/>, <see cref="Cylinder"/> is a cylinder where the axis is defined
    ///  by inherited function <see cref="GetAxis"/> and the origin is defined by inherited
    ///  function <see cref="GetOrigin"/>.  It also exposes the properties <see cref="Length"/> and
    ///  <see cref="Radius"/>.
    /// </summary>
    [Serializable]
    public class Cylinder : GeometryBase, IDirection, IRadius, IRay, ILength
    {
        /// <summary>
        /// The radius of the cylinder.
        /// </summary>
        public double Radius { get; set; }

        /// <summary>
        /// true to indicate that <see cref="GeometryBase.ProjectPoint(NVector)"/> should
        /// point normals -into- the cylinder.  False to point toward the point measured.
        /// </summary>
        public bool InwardPositiveNormals { get; set; }

        /// <summary>
        /// The length of the cylinder.
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// A new instance of <see cref="Cylinder"/> with a length and radius of 1.
        /// </summary>
        public Cylinder()
        {
            Length = 1.0;
            Radius = 1.0;
        }

        /// <summary>
        /// A new instance of <see cref="Cylinder"/> with a deep copy of
        /// the data of <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The value to be copied.</param>
        public Cylinder(Cylinder source)
        {
            Set(source);
        }

        /// <summary>
        /// Deep copies the values of source to this instance.
        /// </summary>
        /// <param name="source">The instance to copy.</param>
        public void Set(Cylinder source)
        {
            Frame = source.Frame.MakeCopy();
            Radius = source.Radius;
            InwardPositiveNormals = source.InwardPositiveNormals;
            Length = source.Length;
        }

        /// <summary>
        /// Quantizes all size fields.
        /// 
        /// See the summary for this function in the parent class for details.
        /// </summary>
        /// <param name="nearestValue">
        /// Any and all applicable <see cref="NFlaggedType.Size"/> doubles here
        /// will be rounded to the nearest <paramref name="nearestValue"/>.
        /// </param>
        public override void Quantize(double nearestValue)
        {
            base.Quantize(nearestValue);

            Length = Length.Quantize(nearestValue);
            Radius = Radius.Quantize(nearestValue);
        }

        /// <summary>
        /// Tests the <see cref="Radius"/> is greater than zero.
        /// 
        /// Note that this does not test the validity of the <see cref="NFrame"/> <see cref="GeometryBase.Frame"/>.
        /// </summary>
        public override bool ValidateGeometry()
        {
            if (Radius <= 0.0)
                return false;

            return true;
        }

        /// <summary>
        /// Returns <see cref="Length"/>.
        /// </summary>
        public override double? GetSize()
        {
            return Length;
        }

        /// <summary>
        /// Returns an ordered list of the representative points of 3 circles along the axis
        /// followed by 40 representative points of the cylinder surface.
        /// </summary>
        public override IList<NVector> GetRepresentativePoints()
        {
            List<NVector> points = new List<NVector>();
            Circle circle = new Circle { Radius = Radius, Frame = new NTransform(Frame) };

            //front circle
            IList<NVector> circlePoints = circle.GetRepresentativePoints();
            points.AddRange(circlePoints);

            //middle circle
            Circle backCircle = new Circle { Radius = Radius, Frame = new NTransform(Frame) };
            backCircle.Frame.SetTranslation(Frame * new NVector(0, 0, Length / 2.0));
            IList<NVector> backCirclePoints = backCircle.GetRepresentativePoints();
            points.AddRange(backCirclePoints);

            //back circle
            Circle extCircle = new Circle { Radius = Radius, Frame = new NTransform(Frame) };
            extCircle.Frame.SetTranslation(Frame * new NVector(0, 0, Length));
            IList<NVector> extCirclePoints = extCircle.GetRepresentativePoints();
            points.AddRange(extCirclePoints);


            //cylinder
            double deltaAngle = 360.0 / 4;
            double angle = 15.0;
            for (int i = 0; i < 4; i++)
            {
                double deltaLength = Length / 11.0;
                double height = deltaLength;
                for (int j = 0; j < 10; j++)
                {
                    NVector vect = new NVectorCylindric(Radius, angle, height).GetCartesian();
                    points.Add(Frame * vect);
                    height += deltaLength;
                }
                angle += deltaAngle;
            }
            return points;
        }

        public override double GetDifferenceScore(GeometryBase other)
        {
            Cylinder o = other as Cylinder;

            if (o == null)
                return double.MaxValue;

            List<double> errors = new List<double>();
            Ray otherRay = o.GetRay();
            NVector myCenter = GetCenter();
            double errOrthog = otherRay.DistanceFromRayToPoint(myCenter);
            errors.Add(errOrthog);

            double errAlong = otherRay.DistanceAlongRayBeyondBounds(myCenter) ?? 0;
            errors.Add(errAlong);

            double errRad = (o.Radius - Radius);
            errors.Add(errRad);

            double errAngle = GetAxis().AngleBetweenIgnoreSign(o.GetAxis());
            errors.Add(WeightingTools.GetAngularErrorAsDistance(errAngle, GetSize() ?? 1.0));

            return errors.MaxAbs();
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(", Radius: {0}, Length: {1}, InwardPositiveNormals: {2}", Radius, Length, InwardPositiveNormals);
        }

        //IDirection
        public NUnitVector GetDirection()
        {
            return GetAxis();
        }

        public void ReverseDirection()
        {
            Reverse();
        }

        //IRay
        public Ray GetRay()
        {
            return new Ray(GetOrigin(), GetAxis(), Length);
        }

        /// <summary>
        /// Use's the <paramref name="ray"/>'s <see cref="GeometryBase.GARSALIA.Core.Ray.startPoint"/> and
        /// <see cref="GeometryBase.GARSALIA.Core.Ray.normal"/> to define the <see cref="GeometryBase.Frame"/>'s
        /// origin and direction.
        /// 
        /// Update's the <see cref="Length"/> to the <paramref name="ray"/>'s <see cref="GeometryBase.GARSALIA.Core.Ray.Length"/>.
        /// </summary>
        /// <param name="ray"></param>
        public void Set(Ray ray)
        {
            Set(ray.startPoint, ray.normal);
            if (ray.Length != null)
                Length = ray.Length.Value;
        }

        /// <summary>
        /// Sets the <paramref name="origin"/> and <paramref name="direction"/> to the <see cref="GeometryBase.Frame"/>.
        /// </summary>
        /// <param name="origin">The origin of the axis.</param>
        /// <param name="direction">The direction of the axis.</param>
        public void Set(NVector origin, NUnitVector direction)
        {
            Frame.SetOriginAndZAxis(origin, direction);
            Length = 1.0;
        }

        public void GetEndPoints(out NVector ptA, out NVector ptB)
        {
            ptA = GetOrigin();
            ptB = ptA + (NVector)GetDirection() * Length;
        }

        /// <summary>
        /// Sets the start point, end point, direction and length.
        /// </summary>
        public void SetEndPoints(NVector ptA, NVector ptB)
        {
            Set(ptA, new NUnitVector(ptB - ptA));
            Length = ptA.Distance(ptB);
        }

        /// <summary>
        /// Returns the far or near end of the cylinder as a <see cref="Circle"/> with the <see cref="Circle.Frame"/>
        /// translated along the <see cref="GeometryBase.GetAxis"/>" to the end of the cylinder.
        /// </summary>
        /// <param name="farEnd">True to return the far end of the cylinder, false to return the near end.</param>
        /// <returns></returns>
        public Circle GetCircle(bool farEnd)
        {
            NTransform translatedFrame = Frame.MakeCopy();
            if (farEnd)
                translatedFrame.ShiftTranslationAlongZAxis(Length);
            return new Circle { Frame = translatedFrame, Radius = Radius };
        }

        /// <summary>
        /// Adjust the length and center point of the cylinder by offsetting the Origin and Extent by the specified
        /// distances along the <see cref="GetDirection"/>.
        /// </summary>
        /// <param name="distAlongNormalForOrigin">Distance to move the existing cylinder origin, along <see cref="GetDirection"/></param>
        /// <param name="distAlongNormalForEnd">Distance to move the existing cylinder end, along <see cref="GetDirection"/></param>
        public void StretchLength(double distAlongNormalForOrigin, double distAlongNormalForEnd)
        {
            NVector originDelta = (NVector)GetDirection() * distAlongNormalForOrigin;

            double deltaLength = -distAlongNormalForOrigin + distAlongNormalForEnd;

            Frame.SetTranslation(Frame.GetTranslation() + originDelta);

            Length += deltaLength;
        }

        /// <summary>
        /// Converts the cylinder to a new Line representing the axis of the cylinder.
        /// </summary>
        /// <returns> Line representation of the cylinders axis, with the length as its length.</returns>
        public Line ToLine()
        {
            NVector start, end;
            GetEndPoints(out start, out end);

            Line l = new Line();
            l.Set(start, end);

            return l;
        }

        /// <summary>
        /// Reverses the Start End points
        /// </summary>
        public void Reverse()
        {
            NVector start, end;
            GetEndPoints(out start, out end);
            SetEndPoints(end, start);
        }

        public NVector GetCenter()
        {
            NVector start, end;
            GetEndPoints(out start, out end);
            return (start + end) / 2.0;
        }

        /// <summary>
        /// Compares this instance's data to the <see cref="GeometryBase"/> <paramref name="geom"/>
        /// and determines if they are close enough to be considered equal.
        /// </summary>
        /// <param name="geom">The source to compare to this instance's data.</param>
        /// <param name="linearTolerance">The tolerance to use during the comparison.</param>
        /// <param name="angleToleranceDeg">The tolerance to use during the comparison.</param>
        /// <param name="treatOppositeDirectionAsEqual">True to treat opposite directions as equal.</param>
        /// <returns>True if the specified source is equal to the current instance.</returns>
        public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1e-14, double angleToleranceDeg = 1e-14, bool treatOppositeDirectionAsEqual = false)
        {
            Cylinder source = geom as Cylinder;
            if (source == null)
                return false;

            if (!GetAxis().IsEqualWithinToleranceDegrees(source.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
                return false;

            if (!GetOrigin().DistanceFromAxisToPoint(source.GetOrigin(), source.GetAxis()).IsZeroWithinTolerance(linearTolerance))
                return false;

            if (!Radius.IsEqualWithinTolerance(source.Radius, linearTolerance))
                return false;

            return true;
        }

        /// <summary>
        /// Scales the <see cref="Length"/> and <see cref="Radius"/> by the specified value.
        /// </summary>
        /// <param name="s"></param>
        public override void ScaleLength(double s)
        {
            Radius *= s;
            Length *= s;
        }

        public override void ScaleAngle(double s)
        {
        }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            Radius = Globals.Rand.GetDouble(1.0, 3.0);
            Length = Globals.Rand.GetDouble(2.0, 5.0);
        }

        /// <summary>
        /// Given a <paramref name="measuredPt"/> in this <see cref="GeometryBase"/>'s global reference frame, this
        /// method will return an extent infinite point and normal pair.
        /// </summary>
        public override PointAndNormal ProjectPoint(NVector measuredPt)
        {
            NVector locMeasPt = !Frame * measuredPt;
            //The projected point keeps the measured point's angle and height but lies on this instance's radius.

            NVectorCylindric outPoint = new NVectorCylindric(locMeasPt);
            outPoint.r = Radius;

            var vectorToTargetLine = new NVector(0, 0, locMeasPt.z); //vector towards the center in local frame

            var normal = new NUnitVector(locMeasPt - vectorToTargetLine);

            if (InwardPositiveNormals)
            {
                normal.Reverse();
            }

            var outPointAndNormal = new PointAndNormal
            {
                point = Frame * outPoint.GetCartesian(), //put back in to global
                normal = new NUnitVector((NVector)(Frame * (NFreeVector)normal)), //put back in to global
            };

            return outPointAndNormal;
        }

        /// <summary>
        /// Projects the point onto the cylinder only if the given <paramref name="measuredPt"/> lies within the length of the cylinder.
        /// </summary>
        /// <param name="measuredPt">The measurement to be projected onto the outer radius of the geometry.</param>
        public override PointAndNormal ProjectPointBounded(NVector measuredPt)
        {
            var locMeasPt = !Frame * measuredPt;

            if (locMeasPt.z < 0 || locMeasPt.z > Length)
            {
                return null;
            }

            return ProjectPoint(measuredPt);
        }

    }
}
