using System;
using System.Collections.Generic;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
    /// <summary>
    /// A type of <see cref="GeometryBase"/>, an <see cref="Ellipse"/> has it's point defined by the inherited property <see cref="GetOrigin"/> and a direction
    /// by it's inherited function <see cref="GetNormal"/>.  The plane passes through it's
    /// <see cref="GetOrigin"/> and is normal to the direction.
    /// </summary>
    [Serializable]
    public class Ellipse : GeometryBase, IDirection, IPlanar, IProjectionTarget, IPointReducible
    {
        /// <summary>
        /// The major axis for the ellipse along the local frame's X axis.
        /// </summary>
        public double MajorAxis { get; set; }

        /// <summary>
        /// The minor axis for the ellipse along the local frame's Y axis.
        /// </summary>
        public double MinorAxis { get; set; }

        /// <summary>
        /// true to indicate that <see cref="GeometryBase.ProjectPoint(NVector)"/> should
        /// point normals -into- the ellipse.  False to point toward the point measured.
        /// </summary>
        public bool InwardPositiveNormals { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="Ellipse"/>.
        /// </summary>
        public Ellipse()
        {
            InwardPositiveNormals = true;
            MajorAxis = 2;
            MinorAxis = 1;
        }

        /// <summary>
        /// Creates a new instance of <see cref="Ellipse"/> with a deep copy of <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The value to be copied.</param>
        public Ellipse(Ellipse source)
        {
            Set(source);
        }

        /// <summary>
        /// Deep copies the values of source to this instance.
        /// </summary>
        /// <param name="source">The instance to copy.</param>
        public void Set(Ellipse source)
        {
            Frame = source.Frame.MakeCopy();
            MajorAxis = source.MajorAxis;
            MinorAxis = source.MinorAxis;
            InwardPositiveNormals = source.InwardPositiveNormals;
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
            MajorAxis = MajorAxis.Quantize(nearestValue);
            MinorAxis = MinorAxis.Quantize(nearestValue);
        }

        /// <summary>
        /// Tests that both axes are greater than zero.
        /// </summary>
        public override bool ValidateGeometry()
        {
            if (MajorAxis <= 0 || MinorAxis <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// Returns the average of the <see cref="MajorAxis"/> and the <see cref="MinorAxis"/>
        /// </summary>
        public override double? GetSize()
        {
            return (MajorAxis + MinorAxis) / 2.0;
        }

        public override double GetDifferenceScore(GeometryBase other)
        {
            Ellipse p = other as Ellipse;
            if (p == null)
                return double.MaxValue;

            var distance = GetOrigin().Distance(p.GetOrigin());
            var primaryDelta = p.MajorAxis - MajorAxis;
            var secondaryDelta = p.MinorAxis - MinorAxis;

            var errors = new List<double>()
            {
                distance, 
                primaryDelta,
                secondaryDelta,
            };

            double errAngle = GetAxis().AngleBetweenIgnoreSign(p.GetAxis());
            errors.Add(WeightingTools.GetAngularErrorAsDistance(errAngle, GetSize() ?? 1.0));

            return errors.MaxAbs();
        }

        /// <summary>
        /// Converts the ellipse to a new plane, with the plane's <see cref="GeometryBase.Frame"/> set to a copy of this
        /// instance's frame.
        /// </summary>
        /// <returns></returns>
        public Plane GetPlane()
        {
            Plane p = new Plane();
            p.Frame = new NTransform(Frame);
            return p;
        }

        /// <summary>
        /// Flips the direction that the normal is pointing.
        /// Will flip the plane normal (the local frame Z axis)
        /// while preserving the local frame X axis.
        /// </summary>
        public void ReverseNormalDirection()
        {
            Frame.FlipZAxisWhilePreservingXAxis();
        }

        public NUnitVector GetDirection()
        {
            return GetAxis();
        }

        public void ReverseDirection()
        {
            ReverseNormalDirection();
        }

        public NVector GetReduciblePoint()
        {
            return GetOrigin();
        }

        /// <summary>
        /// Scales the <see cref="MajorAxis"/> and the <see cref="MinorAxis"/>.
        /// </summary>
        public override void ScaleLength(double s)
        {
            MajorAxis *= s;
            MinorAxis *= s;
        }

        public override void ScaleAngle(double s)
        {
        }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            var a = 0.0;
            var b = 0.0;
            a = Globals.Rand.GetDouble(2.0, 10.0);
            b = Globals.Rand.GetDouble(1.0, 5.0);
            if (a > b)
            {
                MajorAxis = a;
                MinorAxis = b;
            }
            else
            {
                MajorAxis = b;
                MinorAxis = a;
            }
        }

        public override string ToString()
        {
            return base.ToString() + String.Format(", MajorAxis: {0}, MinorAxis: {1}, InwardPositiveNormals: {2}", MajorAxis, MinorAxis, InwardPositiveNormals);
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
            Ellipse source = geom as Ellipse;
            if (source == null)
                return false;

            if (!GetOrigin().IsEqualWithinTolerance(source.GetOrigin(), linearTolerance))
                return false;

            if (!MajorAxis.IsEqualWithinTolerance(MinorAxis, linearTolerance))
            {
                if (!GetOrigin().IsEqualWithinTolerance(source.GetOrigin(), linearTolerance))
                    return false;
                if (!Frame.GetZAxis().IsEqualWithinToleranceDegrees(source.Frame.GetZAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
                    return false;
                if (!Frame.GetXAxis().IsEqualWithinToleranceDegrees(source.Frame.GetXAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
                    return false;
            }
            else
            {
                if (!GetOrigin().IsEqualWithinTolerance(source.GetOrigin(), linearTolerance))
                    return false;
                if (!Frame.GetZAxis().IsEqualWithinToleranceDegrees(source.Frame.GetZAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
                    return false;
            }

            if (!MajorAxis.IsEqualWithinTolerance(source.MajorAxis, linearTolerance))
                return false;

            if (!MinorAxis.IsEqualWithinTolerance(source.MinorAxis, linearTolerance))
                return false;

            return true;
        }

        public override PointAndNormal ProjectPoint(NVector measuredPt)
        {
            UnitsProfile units = Units ?? new UnitsProfile();
            PointAndNormal closestPointAndNormal = new PointAndNormal();
            var success = GeometryMathProviderInstance.geomMathProvider.ProjectPointToEllipse(this, measuredPt, units, out closestPointAndNormal.point,
                out closestPointAndNormal.normal);

            if (!success)
                return null;

            return closestPointAndNormal;
        }
    }
}
