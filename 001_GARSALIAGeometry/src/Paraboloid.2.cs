/*
 * Models a paraboloid of revolution about the frame Z axis, with the frame origin at the focal
 * point. In local coordinates the surface is z = r²/(4·FocalLength) − FocalLength, so the vertex
 * sits at z = −FocalLength and the rim plane at z = Length − FocalLength. Projection maps a world
 * point into the frame and reduces it to the half-plane through the axis using its radius and
 * azimuth. It then finds the nearest profile point by solving a cubic and rotates the point and
 * normal back to world. Bounded variants reject or snap points past the rim plane, and
 * InwardPositiveNormals flips every returned normal.
 */
using GARSALIA.Core;
using GARSALIA.Geometry.Interfaces;
using GARSALIA.Optimization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GARSALIA.Geometry
{
    [Blur("Paraboloid", 1)]
	public class Paraboloid : GeometryBase, IDirection, IRay, ILength, IInwardNormal, IPointReducible, GARSALIA.Core.INominalLengthProvider
    {
        /// <summary>
        /// Distance from the vertex to the focus; ValidateGeometry requires it to be positive, and
        /// every projection formula divides by it.
        /// </summary>
        public double FocalLength { get; set; }

        /// <summary>
        /// Axial depth from the vertex to the rim plane, not from the focal point.
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// When true, projected normals are reversed from their default direction, which at the
        /// vertex is local −Z.
        /// </summary>
        public bool InwardPositiveNormals { get; set; }

        #region Serialization

        public override void Serialize(BlurSerializer s)
        {
            base.Serialize(s);
            s.Write(FocalLength);
            s.Write(Length);
            s.Write(InwardPositiveNormals);
        }

        protected Paraboloid(BlurSerializer s) : base(s)
		{
            // The saved schema is fetched before any field is read; fields follow in the order
            // Serialize writes them.
            var savedSchemaParaboloid = s.GetSavedSchema<Paraboloid>(this);
            FocalLength = s.ReadDouble();
            Length = s.ReadDouble();
            InwardPositiveNormals = s.ReadBool();
            //KLUDGE deserialization backward compatibility: data saved with schema below 1 carries an extra int
            if(savedSchemaParaboloid < 1)
                s.ReadInt();
        }

		#endregion

        public Paraboloid()
		{
			FocalLength = 1.0;
			Length = 1.0;
		}
		public Paraboloid(Paraboloid source)
		{
			Set(source);
		}

		public void Set(Paraboloid source)
		{
			Frame = source.Frame.MakeCopy();
			FocalLength = source.FocalLength;
			Length = source.Length;
			InwardPositiveNormals = source.InwardPositiveNormals;
		}

		public void Set(NVector3 focalPoint, NVector3 direction, double focalLength)
		{
			// Length and InwardPositiveNormals are left unchanged.
			FocalLength = focalLength;
			Frame.SetOriginAndZAxis(focalPoint, direction);
		}

        #region GeometryBase overrides

        public override double? GetSize() => Length;

        public override bool ValidateGeometry() => (FocalLength > 0.0);

		public override double GetDifferenceScore(GeometryBase other)
		{
			// Takes the largest of three values: focal-point distance, focal-length difference
			// (signed, made absolute by MaxAbs) and axis angle converted to a distance over
			// Length. Unlike Line, direction sign counts here, and Length and normal orientation
			// are not compared.
			if (other is not Paraboloid otherPara) return double.MaxValue;
			var list = new List<double>();
            list.Add(GetOrigin().Distance(otherPara.GetOrigin()));
			list.Add(FocalLength - otherPara.FocalLength);
            var angErr = GetAxis().AngleBetween(otherPara.GetAxis());
			list.Add(WeightingTools.GetAngularErrorAsDistance(angErr, GetSize().GetValueOrDefault(1.0)));
			return list.MaxAbs();
		}

        public override string ToString() => $"Origin: {GetOrigin()}, Direction: {GetDirection()}, FocalLength: {FocalLength}, Length: {Length}, InwardPositiveNormals: {InwardPositiveNormals}";

        #endregion

        #region IPointReducible implementation

        public NVector3 GetReduciblePoint() => GetOrigin();

        #endregion IPointReducible implementation

        public override bool Merge(GeometryBase other,
                                   double linearEqualityTolerance,
                                   double angleEqualityTolerance)
        {
            // Only reports equality within tolerance and never modifies this instance. Reversed
            // axes are not accepted because the default flag is false.
            return IsEqualWithinTolerance(other, linearEqualityTolerance, angleEqualityTolerance);
        }

        #region IRay

        public NVector3 GetDirection()
        {
            return GetAxis();
        }

        public void ReverseDirection()
        {
            // Flipping Z about the fixed focal point makes the paraboloid open the other way;
            // keeping X leaves the azimuth reference in place.
            Frame.FlipZAxisWhilePreservingXAxis();
        }

        public Ray GetRay()
        {
            // The ray starts at the focal point, not the vertex, and carries Length; GetMidPoint
            // is taken along this ray.
            return new Ray(GetOrigin(), GetAxis(), Length);
        }

        public NVector3 GetMidPoint()
        {
            return GetRay().GetMidPoint();
        }
        #endregion IRay

        public override void ScaleLength(double s)
        {
            // Both dimensions scale together, so the shape stays similar.
            FocalLength *= s;
            Length *= s;
        }

        public override void ScaleAngle(double s) { }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            FocalLength = Globals.Rand.GetDouble(1.0, 2.0);
            Length = Globals.Rand.GetDouble(1.0, 6.0);
        }

        public override bool IsEqualWithinTolerance(GeometryBase geom,
                                                    double linearTolerance = 1e-14,
                                                    double angleToleranceDeg = 1e-14,
                                                    bool treatOppositeDirectionAsEqual = false)
        {
            if (geom is not Paraboloid otherParaboloid) return false;
            // Compares focal point, axis and focal length only; Length and InwardPositiveNormals
            // are ignored.
            if (false == GetOrigin().IsEqualWithinTolerance(otherParaboloid.GetOrigin(), linearTolerance))
                return false;
            if (false == GetAxis().IsEqualWithinToleranceDegrees(otherParaboloid.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
                return false;
            if (false == FocalLength.IsEqualWithinTolerance(otherParaboloid.FocalLength, linearTolerance))
                return false;
            //otherwise they're equal
            return true;
        }

        public override PointAndNormal ProjectPoint(NVector3 measuredPt, NVector3f measuredDirPartToInst)
        {
            var ptInParab = measuredPt.MapPointFromWorld(Frame);
            return ProjectPointInternal(ptInParab, NVector3f.Invalid);
        }

        public override IList<PointAndNormal> ProjectPoints(
            List<NVector3> measuredPts,
            List<NVector3f> measuredDirsPartToInst,
            System.Threading.CancellationToken cancelToken = default)
        {
            var ret = new PointAndNormal[measuredPts.Count];

            // The inverse frame is computed once and shared, and each iteration writes only its
            // own slot.
            NTransform worldToGeom = !Frame;
            Parallel.For(0, measuredPts.Count, i => ret[i] = ProjectPointInternal(worldToGeom * measuredPts[i], NVector3f.Invalid));
            return ret;
        }

        private PointAndNormal ProjectPointInternal(NVector3 ptInParab, NVector3f dirInParabPartToInst)
        {
            // theta is the point's azimuth and r its distance from the axis, so the problem
            // becomes finding the nearest point to (r, z) on the 2D profile.
            var theta = Math.Atan2(ptInParab.y, ptInParab.x);
            var r = (ptInParab.x * ptInParab.x) + (ptInParab.y * ptInParab.y);
            r = r.SafeSqrt();
            var ptInParabSharedPlane = new NVector3(r, 0, ptInParab.z);
            // Setting the derivative of the squared distance from (R, R²/(4f) − f) to (r, z) to
            // zero gives R³/(4f) + (f − z)R − 2fr = 0, whose coefficients are a, b, c and d. For
            // example, f = 1 and (r, z) = (2, 0) give R³/4 + R − 4 = 0 with root R = 2, returning
            // the input itself since it lies on the surface.
            var a = 1.0 / (4.0 * FocalLength);
            var b = 0;
            var c = FocalLength - ptInParabSharedPlane.z;
            var d = -2.0 * FocalLength * ptInParabSharedPlane.x;
            GarsaliaCoreMathProviderFactoryInstance.Instance.RootCubicPolynomial(a, b, c, d, out var res);
            // With no real root there is no projection, and null is returned.
            if (res == null || res.Length == 0) return null;
			double closestR;
            switch (res.Length)
            {
                case 1:
                    closestR = res[0];
                    break;
                default:
                    {
                        // With several real roots, the one whose profile point lies closest to the
                        // 2D input is kept.
                        var mindist = double.MaxValue;
                        closestR = double.MaxValue;
                        foreach (var root in res)
                        {
                            var rootPt = new NVector3(root, 0, (1.0 / (4.0 * FocalLength) * root * root) - FocalLength);
                            var dist = rootPt.Distance(ptInParabSharedPlane);
                            if (dist < mindist)
                            {
                                closestR = root;
                                mindist = dist;
                            }
                        }

                        break;
                    }
            }
            var ptInParabSolution = new NVector3(closestR, 0, (1.0 / (4.0 * FocalLength) * closestR * closestR) - FocalLength);
            // The profile tangent at R is (1, R/(2f)); the normal built below is perpendicular to
            // it and equals local −Z at R = 0.
            var normalInParabSolutionPartToMod =
                new NVector3(1.0, 0, (1.0 / (2.0 * FocalLength) * ptInParabSolution.x)).Normalize();
            NVector3 ptInParabSolutionPartToMod = new NVector3(
                (ptInParabSolution.x * Math.Cos(theta)),
                (ptInParabSolution.x * Math.Sin(theta)),
                ptInParabSolution.z);
            // Rotating by theta carries the 2D solution back around the axis; the normal is
            // (R/(2f)·cosθ, R/(2f)·sinθ, −1) up to scale.
            NVector3 projNormal = new NVector3(
                normalInParabSolutionPartToMod.z * Math.Cos(theta),
                normalInParabSolutionPartToMod.z * Math.Sin(theta),
                -normalInParabSolutionPartToMod.x).Normalize();
			if(InwardPositiveNormals)
				projNormal = projNormal.Reverse();
			return new PointAndNormal(
                ptInParabSolutionPartToMod.MapPointToWorld(Frame),
                projNormal.MapDirectionToWorld(Frame).Normalize());
        }

        public override PointAndNormal ProjectPointBounded(NVector3 measuredPt)
        {
            var ptInParab = measuredPt.MapPointFromWorld(Frame);
            // Accepts local z from the vertex plane up to the rim plane; for example, f = 1 and
            // Length = 3 allow z in [−1, 2]. Radius is not limited, and points outside this range
            // get null.
            if (ptInParab.z < -FocalLength || ptInParab.z > (Length - FocalLength))
                return null;

            return ProjectPoint(measuredPt, NVector3f.Invalid);
        }

        public PointAndNormal ProjectPointBoundedSnapToRim(NVector3 measuredPt)
        {
            // Points beyond the rim plane snap to the rim circle at the same azimuth, with
            // edgeProjection set. All others, including points below the vertex, get the ordinary
            // projection.
            var zMax = Length - FocalLength;
            var ptInParab = measuredPt.MapPointFromWorld(Frame);
            if (ptInParab.z > zMax)
            {
                PointAndNormal ret = new PointAndNormal();
                var theta = Math.Atan2(ptInParab.y, ptInParab.x);
                // From Length − f = R²/(4f) − f, R² = 4f·Length; for example, f = 1 and Length = 4
                // give R = 4 at z = 3.
                var maxR = (4.0 * FocalLength * Length).SafeSqrt();
                // theta is converted from radians to degrees before building the cylindrical
                // vector.
                var ptInParabSolution = new NVectorCylindric(maxR, theta / (Math.PI / 180.0), zMax).GetCartesian();
                // This is the same direction ProjectPointInternal produces at that radius, so
                // snapped and unsnapped normals agree.
                var normalInParabSolutionPartToMod = new NVector3(ptInParabSolution.x / (2.0 * FocalLength), ptInParabSolution.y / (2.0 * FocalLength), -1.0).Normalize();
                ret.normal = normalInParabSolutionPartToMod.MapDirectionToWorld(Frame).Normalize();
                if (InwardPositiveNormals)
                    ret.normal = ret.normal.Reverse();
                ret.point =ptInParabSolution.MapPointToWorld(Frame);
                ret.edgeProjection = true;
                return ret;
            }
            return ProjectPoint(measuredPt, NVector3f.Invalid);
        }
    }
}
