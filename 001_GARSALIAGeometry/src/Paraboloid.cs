using System;
using System.Collections.Generic;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
    /// <summary>
    /// A <see cref="GeometryBase"/> of a 3d paraboloid.  The geometry uses it's <see cref="GeometryBase.Frame"/>'s
    /// x and y axes to determine the radial direction and the z axis to establish the axis of the paraboloid.
    /// </summary>
    [Serializable]
    public class Paraboloid : GeometryBase, IDirection, IRay, ILength, IProjectionTarget
    {
        /// <summary>
        /// The focal length of the paraboloid.
        /// </summary>
        public double FocalLength { get; set; }

        /// <summary>
        /// The length of the paraboloid.
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// true to indicate that <see cref="GeometryBase.ProjectPoint(NVector)"/> should
        /// point normals -into- the paraboloid.  False to point toward the point measured.
        /// </summary>
        public bool InwardPositiveNormals { get; set; }

        /// <summary>
        /// Create a new instance of <see cref="Paraboloid"/>.
        /// </summary>
        public Paraboloid()
        {
            FocalLength = 1.0;
            Length = 1.0;
        }

        /// <summary>
        /// Create a new instance of <see cref="Paraboloid"/> using the data from source.
        /// </summary>
        public Paraboloid(Paraboloid source)
        {
            Set(source);
        }

        /// <summary>
        /// Deep copies the values of source to this instance.
        /// </summary>
        /// <param name="source">The instance to copy.</param>
        public void Set(Paraboloid source)
        {
            Frame = source.Frame.MakeCopy();
            FocalLength = source.FocalLength;
            Length = source.Length;
            InwardPositiveNormals = source.InwardPositiveNormals;
        }

        /// <summary>
        /// Sets the current instance's data to <paramref name="focalPoint"/>, <paramref name="direction"/>, 
        /// <paramref name="focalLength"/>.
        /// </summary>
        /// <param name="focalPoint">The vertex of the paraboloid.</param>
        /// <param name="direction">The direction of the paraboloid, i.e. the direction of the paraboloid's axis.</param>
        /// <param name="focalLength">The focal length of the paraboloid.</param>
        public void Set(NVector focalPoint, NUnitVector direction, double focalLength)
        {
            FocalLength = focalLength;
            Frame.SetOriginAndZAxis(focalPoint, direction);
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
            FocalLength = FocalLength.Quantize(nearestValue);
            Length = Length.Quantize(nearestValue);
        }

        /// <summary>
        /// Returns <see cref="Length"/>.
        /// </summary>
        public override double? GetSize()
        {
            return Length;
        }

        /// <summary>
        /// Tests the <see cref="FocalLength"/> is greater than zero.
        /// 
        /// Note that this does not test the validity of the <see cref="NFrame"/> <see cref="GeometryBase.Frame"/>.
        /// </summary>
        public override bool ValidateGeometry()
        {
            if (FocalLength <= 0.0)
                return false;

            return true;
        }

        public override double GetDifferenceScore(GeometryBase other)
        {
            Paraboloid o = other as Paraboloid;

            if (o == null)
                return double.MaxValue;

            var distance = GetOrigin().Distance(o.GetOrigin());
            var focalLengthDelta = FocalLength - o.FocalLength;
            var errors = new List<double>()
            {
                distance, 
                focalLengthDelta,
            };

            double errAngle = GetAxis().AngleBetween(o.GetAxis(), false);
            errors.Add(WeightingTools.GetAngularErrorAsDistance(errAngle, GetSize() ?? 1.0));

            return errors.MaxAbs();
        }

        public override string ToString()
        {
            return string.Format("Origin: {0}, Direction: {1}, FocalLength: {2}, Length: {3}, InwardPositiveNormals: {4}",
                GetOrigin(), GetDirection(), FocalLength, Length, InwardPositiveNormals);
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
        /// Scales the <see cref="Length"/> and <see cref="FocalLength"/> by the specified value.
        /// </summary>
        /// <param name="s"></param>
        public override void ScaleLength(double s)
        {
            FocalLength *= s;
            Length *= s;
        }

        public override void ScaleAngle(double s)
        {
        }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            FocalLength = Globals.Rand.GetDouble(1.0, 2.0);
            Length = Globals.Rand.GetDouble(1.0, 6.0);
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
            Paraboloid source = geom as Paraboloid;
            if (source == null)
                return false;

            if (!GetOrigin().IsEqualWithinTolerance(source.GetOrigin(), linearTolerance))
                return false;

            if (!GetAxis().IsEqualWithinToleranceDegrees(source.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
                return false;

            if (!FocalLength.IsEqualWithinTolerance(source.FocalLength, linearTolerance))
                return false;

            return true;
        }

        /// <summary>
        /// Given a <paramref name="measuredPt"/> in this <see cref="GeometryBase"/>'s global reference frame, this
        /// method will return an extent infinite point and normal pair.
        /// </summary>
        public override PointAndNormal ProjectPoint(NVector measuredPt)
        {
            NVector locMeasPt = new NVector();
            NTransform GlobToLoc = new NTransform(Frame);

            //locMeasPt is the measured point in the local coordinate frame but still having z
            //as the central axis
            locMeasPt = !Frame * measuredPt;

            //angle of the measured point around the central axis
            double angle = Math.Atan2(locMeasPt.y, locMeasPt.x);

            //rotationFreeMeasPt is the same as locMeasPt but with a zero'ed angle
            //i.e. its point is in terms of cartesian coordinates along the same plane as the central axis 
            NVector rotationFreeMeasPt = new NVector(DoubleExtensionMethods.SafeSqrt(locMeasPt.x * locMeasPt.x + locMeasPt.y * locMeasPt.y), 0, locMeasPt.z);

            double A, B, C;
            A = 1.0 / (4 * FocalLength);
            B = FocalLength - rotationFreeMeasPt.z;
            C = -2 * FocalLength * rotationFreeMeasPt.x;

            double[] roots;
            GARSALIA.Core.GarsaliaCoreMathProviderFactoryInstance.Instance.RootCubicPolynomial(A, 0.0, B, C, out roots);

            int rootCount = roots?.Length ?? 0;
            if (rootCount < 1)
            {
                return null;
            }

            double x1 = 0;

            if (rootCount == 1)
            {
                x1 = roots[0];
            }

            //there are three roots, find the real root that is closest to the measured point
            if (rootCount > 1)
            {
                double rootDistance = 1.0e6;
                foreach (double root in roots)
                {
                    NVector rootPt = new NVector();
                    rootPt.x = root;
                    rootPt.z = 1.0 / (4 * FocalLength) * root * root - FocalLength;
                    double d = rootPt.Distance(rotationFreeMeasPt);
                    if (d < rootDistance)
                    {
                        x1 = root;
                        rootDistance = d;
                    }
                }
            }

            double xo = x1;
            double zo = 1.0 / (4 * FocalLength) * xo * xo - FocalLength;

            //now the closest points local coordinate be (xo,zo) then zt = zo is the projected z vallue.
            NVector normal = new NUnitVector();
            normal.x = 1;
            normal.z = 1 / (2 * FocalLength) * (new NVector() { x = xo, z = zo }).x;
            normal.Normalize();

            //as of now, we have the projection in a (r,theta,z) coordinate system, where r = xo,
            //theta =0,z = zt.  we will convert it back to the cartesian system as follow.
            NVector projPt = (new NVector() { x = xo * Math.Cos(angle), y = xo * Math.Sin(angle), z = zo });

            NVector projNormal = new NUnitVector();
            projNormal.x = normal.z * Math.Cos(angle);
            projNormal.y = normal.z * Math.Sin(angle);
            projNormal.z = -normal.x;
            projNormal.Normalize();

            if (InwardPositiveNormals)
            {
                projNormal.Reverse();
            }

            PointAndNormal result = new PointAndNormal
            {
                point = GlobToLoc * projPt, //put back in to global
                normal = new NUnitVector((NVector)(GlobToLoc * (NFreeVector)projNormal)), //put back in to global
            };
            return result;
        }

        /// <summary>
        /// Projects the point to the outside surface of the paraboloid only if the given <paramref name="measuredPt"/> is within extent of the paraboloid.
        /// </summary>
        /// <param name="measuredPt">The measurement to be projected onto the paraboloid.</param>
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
