/*
 * Models a sphere as a radius around the origin of its Frame, so only the frame's translation
 * affects its surface. Measurements are simulated as rings of points at equal polar steps, each
 * ring sized from its own circumference. A sequential pass turns the ring sizes into start indices
 * so that parallel loops can fill pre-sized lists without overlapping. Projection, comparison and
 * difference scoring all work from the centre and radius alone.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GARSALIA.Core;
using GARSALIA.Core.ExtensionMethods;
using GARSALIA.Core.Interfaces;
using GARSALIA.Geometry.Interfaces;

namespace GARSALIA.Geometry
{
    [Blur("Sphere", 1)]
    public class Sphere : GeometryBase, IPointReducible, IRadius, IInwardNormal, INominalLengthProvider, ISimulateMeasurements, IFindLineIntersection
    {
        public double Radius { get; set; }
        public bool InwardPositiveNormals { get; set; }

        /// <summary>
        /// Write order must match the serializer constructor: base data, Radius,
        /// InwardPositiveNormals.
        /// </summary>
        public override void Serialize(BlurSerializer s)
        {
            base.Serialize(s);
            s.Write(Radius);
            s.Write(InwardPositiveNormals);
        }

        protected Sphere(BlurSerializer s) : base(s)
        {
            var schema = s.GetSavedSchema<Sphere>(this);
            Radius = s.ReadDouble();
            InwardPositiveNormals = s.ReadBool();
            // Data saved with a schema below 1 holds one extra integer at the end, which is read
            // and discarded.
            if (schema < 1)
                s.ReadInt();
        }

        public Sphere() { Radius = 1; }

        public Sphere(Sphere source) => Set(source);
        public Sphere(NVector3 center, double radius) => Set(center, radius);

        public void Set(Sphere source)
        {
            Frame = source.Frame.MakeCopy();
            Radius = source.Radius;
            InwardPositiveNormals = source.InwardPositiveNormals;
        }

        public void Set(NVector3 center, double radius)
        {
            // Moves the existing frame's origin to center, keeping its orientation and the current
            // InwardPositiveNormals.
            Frame.SetTranslation(ref center);
            Radius = radius;
        }

        public override bool ValidateGeometry() => Radius > 0;

        public override double? GetSize() => Radius;

        public override IList<NVector3> GetRepresentativePoints()
        {
            var points = new List<NVector3>();
            var theta = 0d;
            // A 10 by 10 grid of spherical angles in 36-degree steps, giving 100 points mapped
            // through Frame.
            for (int i = 0; i < 10; i++, theta += 36)
            {
                var phi = 0d;
                for (int j = 0; j < 10; j++, phi += 36)
                {
                    var spher = new NVectorSpheric(Radius, theta, phi);
                    var localPt = spher.GetCartesian();
                    var worldPt = Frame * localPt;
                    points.Add(worldPt);
                }
            }
            return points;
        }

        public override double GetDifferenceScore(GeometryBase other)
        {
            if (other is not Sphere oOther)
                return double.MaxValue;

            // The score is the larger of the centre distance and the absolute radius difference.
            // Any other geometry type scores double.MaxValue.
            var diffs = new List<double>()
            {
                GetOrigin().Distance(oOther.GetOrigin()),
                oOther.Radius - Radius,
            };
            return diffs.MaxAbs();
        }

        public NVector3 GetReduciblePoint() => GetOrigin();

        public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1e-14,
            double angleToleranceDeg = 1e-14, bool treatOppositeDirectionAsEqual = false)
        {
            if (geom is not Sphere oSphere)
                return false;

            // Frame orientation is not compared, since it does not change a sphere's surface.
            if (!GetOrigin().IsEqualWithinTolerance(oSphere.GetOrigin(), linearTolerance))
                return false;

            if (!Radius.IsEqualWithinTolerance(oSphere.Radius, linearTolerance))
                return false;

            return true;
        }

        public override void ScaleLength(double s) => Radius *= s;
        public override void ScaleAngle(double s) { }

        public override bool Merge(GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance)
            => IsEqualWithinTolerance(other, linearEqualityTolerance, angleEqualityTolerance);

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            Radius = Globals.Rand.GetDouble(0.25, 4);
        }

        public override string ToString()
            => base.ToString() + $", Radius: {Radius}, InwardPositiveNormals: {InwardPositiveNormals}";

        public override PointAndNormal ProjectPoint(NVector3 measuredPt, NVector3f measuredDirPartToInst)
        {
            var center = GetOrigin();
            // Projects radially: the surface point lies on the ray from the centre through the
            // measured point, and the outward normal is reversed for inward normals.
            var normal = (measuredPt - center).Normalize();
            var point = center + normal * Radius;
            if (InwardPositiveNormals)
                normal = normal.Reverse();
            return new PointAndNormal(point, normal);
        }

        public override IList<PointAndNormal> ProjectPoints(List<NVector3> measuredPts,
            List<NVector3f> measuredDirsPartToInst, CancellationToken cancelToken = default)
        {
            var results = new PointAndNormal[measuredPts.Count];
            var origin = GetOrigin();
            // Each index writes only its own result slot, so the parallel loop needs no locking.
            Parallel.For(0, measuredPts.Count, i =>
            {
                var pt = measuredPts[i];
                results[i] = ProjectPoint(pt, NVector3f.Invalid);
            });
            return results;
        }

        public (List<NVector3>, List<NVector3>) SimulateMeasurements(double measurementSpacing, double noiseMagnitude, double planarOffset, double radialOffset)
        {
            // With inward normals, an offset of a full radius or more would collapse the points
            // through the centre, so nothing is produced.
            if (InwardPositiveNormals && radialOffset >= Radius)
                return (null, null);

            var r = Radius;
            if (r <= 0)
                return (null, null);

            // Angle in degrees subtended by one spacing on the sphere. For r 10 and spacing 1 this
            // is about 5.73 degrees, giving 30 rings.
            var deltaAng = 180 / Math.PI * measurementSpacing / r;

            var numPhiDivisions = (int)((180 - deltaAng / 2) / deltaAng);
            // The list is pre-filled so the parallel loop can assign by index, because a List
            // indexer cannot append.
            var sectionInfo = new List<Tuple<double, int, int>>(numPhiDivisions);
            for (int j = 0; j < numPhiDivisions; j++)
                sectionInfo.Add(new Tuple<double, int, int>(0, 0, 0));

            Parallel.For(0, numPhiDivisions, phiIdx =>
            {
                // Rings sit half a step away from each pole. A ring's radius is its point's
                // distance from the Z axis, and its point count comes from its circumference; in
                // the example above, the first ring (phi about 2.86 degrees, radius about 0.5)
                // gets 3 points.
                var phi = (deltaAng / 2) + (phiIdx * deltaAng);
                var nSpher = new NVectorSpheric(r, 0, phi);
                var n = nSpher.GetCartesian();
                var n2 = new NVector3(n.x, n.y, 0);
                var rad = n2.Length();
                var deltaTheta = (180 / Math.PI * measurementSpacing / rad);
                var numPtsInSect = (int)(360 / deltaTheta);
                sectionInfo[phiIdx] = new Tuple<double, int, int>(deltaTheta, numPtsInSect, 0);
            });

            int totalMeasurements = 0;
            // Running sum that turns each ring's count into its start index; it must run
            // sequentially, after the first parallel pass.
            for (int phiIdx = 0; phiIdx < numPhiDivisions; ++phiIdx)
            {
                sectionInfo[phiIdx] = new Tuple<double, int, int>(sectionInfo[phiIdx].Item1, sectionInfo[phiIdx].Item2, totalMeasurements);
                totalMeasurements += sectionInfo[phiIdx].Item2;
            }

            var simPts = totalMeasurements.CreateListWithSize<NVector3>();
            var simDirs = totalMeasurements.CreateListWithSize<NVector3>();
            // Ring counts were sized on the nominal radius; the points are then placed on the
            // radius shifted inward or outward by the offset.
            if (InwardPositiveNormals)
                r = r - radialOffset;
            else r = r + radialOffset;

            Parallel.For(0, numPhiDivisions, phiIdx =>
            {
                var phi = (deltaAng / 2) + (phiIdx * deltaAng);
                var deltaTheta = sectionInfo[phiIdx].Item1;
                var numPtsInSect = sectionInfo[phiIdx].Item2;
                var startIdx = sectionInfo[phiIdx].Item3;
                Parallel.For(0, numPtsInSect, thetaIdx =>
                {
                    var theta = thetaIdx * deltaTheta;
                    var spher = new NVectorSpheric(r, theta, phi);
                    var cart = spher.GetCartesian();
                    var worldPt = Frame * cart;

                    // The normal is the unit direction from the world centre to the point,
                    // reversed for inward normals, and the noise is applied along it.
                    var mNorm = worldPt - GetOrigin();
                    if (InwardPositiveNormals)
                        mNorm = mNorm.Reverse();
                    mNorm = mNorm.Normalize();

                    var measNoise = (noiseMagnitude > 0 ? Globals.Rand.GetDouble(-noiseMagnitude / 2, noiseMagnitude / 2) : 0) * mNorm;
                    var measPt = worldPt + measNoise;

                    // Each ring writes its own index range from its start index, so the nested
                    // parallel loops never write the same entry.
                    var idx = thetaIdx + startIdx;
                    simPts[idx] = measPt;
                    simDirs[idx] = mNorm;
                });
            });
            return (simPts, simDirs);
        }
    }
}
