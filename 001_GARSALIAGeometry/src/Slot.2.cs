/*
 * Models a slot in the XY plane of its Frame, centred on the frame origin with its long side along
 * local X, with either rounded (half-circle) or square ends; the paired property setters keep
 * Length no smaller than Width. Outline points are built in local coordinates and mapped to world
 * through Frame. These outlines feed representative points, boundary polygons for line
 * intersection, and simulated measurements, which offset each outline point along its normal and
 * are written into pre-sized lists by parallel tasks. Comparison, merging and difference scoring
 * work from type, size, origin and axes, and point projection goes to the shared geometry math
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GARSALIA.Core;
using GARSALIA.Core.ExtensionMethods;
using GARSALIA.Core.Interfaces;
using GARSALIA.Geometry.Interfaces;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
    [Blur("Slot", 1)]
    public partial class Slot : GeometryBase, IDirection, IPlanar, IPointReducible, IInwardNormal, ILength,
        INominalLengthProvider, ISimulateMeasurements, IFindLineIntersection
    {
        /// <summary>
        /// Backing fields. The serializer constructor and ScaleLength write them directly, so they
        /// skip the clamping in the setters below.
        /// </summary>
        private double _length;
        private double _width;

        public double Length
        {
            get => _length;
            set
            {
                // Shrinking Length below the current Width pulls Width down with it, so Length >=
                // Width holds; for example, with Length 2 and Width 1, setting Length = 0.5 leaves
                // both at 0.5.
                if (value < Width)
                    _width = value;
                _length = value;
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                // Growing Width past Length pushes Length up to match, so Length 2 followed by
                // Width = 3 makes both 3; either assignment order keeps Length >= Width.
                if (value > Length)
                    _length = value;
                _width = value;
            }
        }

        /// <summary>
        /// When true, the normals produced in SimulateMeasurements point into the slot rather than
        /// out of it.
        /// </summary>
        public bool InwardPositiveNormals { get; set; }
        public TypeOfSlot SlotType { get; set; }
        public enum TypeOfSlot { Round, Square };

        /// <summary>
        /// Write order must match the read order in the serializer constructor: base data, Length,
        /// Width, InwardPositiveNormals, SlotType.
        /// </summary>
        public override void Serialize(BlurSerializer s)
        {
            base.Serialize(s);
            s.Write(Length);
            s.Write(Width);
            s.Write(InwardPositiveNormals);
            s.Write(SlotType);
        }

        protected Slot(BlurSerializer s) : base(s)
        {
            var schema = s.GetSavedSchema<Slot>(this);
            _length = s.ReadDouble();
            _width = s.ReadDouble();
            InwardPositiveNormals = s.ReadBool();
            // Data saved with a schema below 1 holds one extra integer at this position; it is
            // read and discarded so that SlotType is read from the right place.
            if (schema < 1)
                s.ReadInt();
            SlotType = s.Read<TypeOfSlot>();
        }

        public Slot()
        {
            Length = 2;
            Width = 1;
            InwardPositiveNormals = true;
            SlotType = TypeOfSlot.Round;
        }

        public Slot(Slot source) => Set(source);

        public override bool ValidateGeometry() => Length > 0 && Width > 0 && Length >= Width;

        /// <summary>
        /// Mean of the two dimensions, so 10 by 4 gives 7. GetDifferenceScore uses it as the length
        /// for turning an axis angle error into a distance.
        /// </summary>
        public override double? GetSize() => (Length + Width) / 2.0;

        public (List<NVector3>, List<NVector3>) SimulateMeasurements(double measurementSpacing, double noiseMagnitude, double planarOffset, double radialOffset)
        {
            // With inward normals, an offset of half the width or more would carry the points past
            // the centre line, so no measurements are produced.
            if (InwardPositiveNormals && radialOffset >= Width / 2.0)
                return (null, null);

            var l = Length / 2.0;
            var w = Width / 2.0;
            List<NVector3> simPts;
            List<NVector3> simDirs;

            if (SlotType == TypeOfSlot.Square)
            {
                // Points start at least one spacing in from each corner, or the radial offset if
                // that is larger.
                var offset = Math.Max(measurementSpacing, radialOffset);
                var xStart = -l + offset;
                var xEnd = l - offset;
                var yStart = -w + offset;
                var yEnd = w - offset;

                var xDivisions = (xEnd - xStart) / measurementSpacing;
                // The division count is rounded to nearest rather than truncated. Example: Length
                // 10, Width 4, spacing 1 and radial offset 0 give xStart -4, xEnd 4, 8 divisions
                // and 8 points per long side, while each short side gets 3 points (truncated plus
                // one), 22 in all.
                var numPtsX = (int)xDivisions + (xDivisions - Math.Truncate(xDivisions) < 0.5 ? 0 : 1);
                var numPtsY = (int)((yEnd - yStart) / measurementSpacing) + 1;
                var totalPts = (numPtsX * 2) + (numPtsY * 2);
                // Lists are created at their final size so each task can write its own index range
                // by position: top edge [0, nx), bottom edge [nx, 2nx), left end [2nx, 2nx+ny),
                // right end after that.
                simPts = totalPts.CreateListWithSize<NVector3>();
                simDirs = totalPts.CreateListWithSize<NVector3>();

                (NVector3 norm, NVector3 worldNorm) GetNormals(double x, double y, double z)
                {
                    // Takes the inward-pointing local direction of a side, flips it when normals
                    // point outward, and returns it together with its unit world direction through
                    // Frame.
                    var norm = new NVector3(x, y, z).Normalize();
                    if (InwardPositiveNormals == false)
                        norm = norm.Reverse();
                    var worldNorm = norm.MapDirectionToWorld(Frame).Normalize();
                    return (norm, worldNorm);
                }

                var tasks = new[]
                {
                    Task.Run(() =>
                    {
                        // Long edge at y = +w, whose inward direction is -Y.
                        var (norm, worldNorm) = GetNormals(0, -1, 0);
                        var y = w;
                        var idx = 0;
                        for (int px = 0; px < numPtsX; px++)
                        {
                            var x = xStart + (px * measurementSpacing);
                            SimulateMeasurementsPt(x, y, norm, worldNorm, idx + px);
                        }
                    }),
                    Task.Run(() =>
                    {
                        var (norm, worldNorm) = GetNormals(0, 1, 0);
                        var y = -w;
                        var idx = numPtsX;
                        for (int px = 0; px < numPtsX; px++)
                        {
                            var x = xStart + (px * measurementSpacing);
                            SimulateMeasurementsPt(x, y, norm, worldNorm, idx + px);
                        }
                    }),
                    Task.Run(() =>
                    {
                        // Short edge at x = -l, whose inward direction is +X; its points run along
                        // y from yStart.
                        var (norm, worldNorm) = GetNormals(1, 0, 0);
                        var x = -l;
                        var idx = numPtsX * 2;
                        for (int py = 0; py < numPtsY; py++)
                        {
                            var y = yStart + (py * measurementSpacing);
                            SimulateMeasurementsPt(x, y, norm, worldNorm, idx + py);
                        }
                    }),
                    Task.Run(() =>
                    {
                        var (norm, worldNorm) = GetNormals(-1, 0, 0);
                        var x = l;
                        var idx = (numPtsX * 2) + numPtsY;
                        for (int py = 0; py < numPtsY; py++)
                        {
                            var y = yStart + (py * measurementSpacing);
                            SimulateMeasurementsPt(x, y, norm, worldNorm, idx + py);
                        }
                    })
                };
                // All four edges must be written before the lists are returned.
                Task.WaitAll(tasks);
            }
            else
            {
                // Each end is a half circle of radius w, so its arc length is pi*w. With w = 2 and
                // spacing 1 this gives 6.28 divisions, an angle step of about 28.6 degrees and 7
                // points per arc.
                var totalWidthPixels = Math.PI * w;
                var totalDivisions = totalWidthPixels / measurementSpacing;
                var angleDelta = 180 / totalDivisions;
                var totalDivisionsInt = (int)totalDivisions + 1;
                // Distance from the slot centre to each arc centre. The straight edges keep one
                // spacing clear of the tangent points at both ends.
                var lineDist = l - w;
                var lineStart = -lineDist + measurementSpacing;
                var lineEnd = lineDist - measurementSpacing;

                var numStraightDivisions = (int)((lineEnd - lineStart) / measurementSpacing) + 1;
                // Index layout: right arc [0, n), left arc [n, 2n), top edge [2n, 2n+m), bottom
                // edge after that.
                var totalPts = (totalDivisionsInt * 2) + (numStraightDivisions * 2);
                simPts = totalPts.CreateListWithSize<NVector3>();
                simDirs = totalPts.CreateListWithSize<NVector3>();

                var tasks = new[]
                {
                    Task.Run(() =>
                    {
                        for (int i = 0; i < totalDivisionsInt; i++)
                        {
                            // The right arc sweeps with decreasing angle from its top tangent
                            // point at 90 degrees, about the centre (lineDist, 0).
                            var phi = 90 - i * angleDelta;
                            var x = lineDist + w * phi.ToRadians().Cos();
                            var y = w * phi.ToRadians().Sin();
                            var norm = GetArcNormal(phi);
                            SimulateMeasurementsPt(x, y, norm, norm.MapDirectionToWorld(Frame).Normalize(), i);
                        }
                    }),
                    Task.Run(() =>
                    {
                        for (int i = 0; i < totalDivisionsInt; i++)
                        {
                            // The left arc starts at its bottom tangent point, 270 degrees, about
                            // the centre (-lineDist, 0).
                            var phi = 270 - i * angleDelta;
                            var x = -lineDist + w * phi.ToRadians().Cos();
                            var y = w * phi.ToRadians().Sin();
                            var idx = totalDivisionsInt + i;
                            var norm = GetArcNormal(phi);
                            SimulateMeasurementsPt(x, y, norm, norm.MapDirectionToWorld(Frame).Normalize(), idx);
                        }
                    }),
                    Task.Run(() =>
                    {
                        // The radial direction at 90 degrees is +Y, which is the outward normal of
                        // the top straight edge, so the arc helper also serves the straight sides.
                        var norm = GetArcNormal(90);
                        for (int i = 0; i < numStraightDivisions; i++)
                        {
                            var x = lineStart + (i * measurementSpacing);
                            SimulateMeasurementsPt(x, w, norm, norm.MapDirectionToWorld(Frame).Normalize(), (totalDivisionsInt * 2) + i);
                        }
                    }),
                    Task.Run(() =>
                    {
                        var norm = GetArcNormal(270);
                        for (int i = 0; i < numStraightDivisions; i++)
                        {
                            var x = lineStart + (i * measurementSpacing);
                            SimulateMeasurementsPt(x, -w, norm, norm.MapDirectionToWorld(Frame).Normalize(), (totalDivisionsInt * 2) + numStraightDivisions + i);
                        }
                    })
                };
                Task.WaitAll(tasks);
            }
            return (simPts, simDirs);

            // normal of the round slot's outline at the angle phi (degrees) about an arc centre
            NVector3 GetArcNormal(double phi)
            {
                // Outward radial direction from the arc centre, reversed for inward normals, which
                // matches the convention used for the square sides.
                var norm = new NVector3(phi.ToRadians().Cos(), phi.ToRadians().Sin(), 0);
                return InwardPositiveNormals ? norm.Reverse() : norm;
            }

            // writes point idx: the outline point (x, y) moved by the planar offset along the slot axis and by
            // the radial offset (plus noise) along its normal
            void SimulateMeasurementsPt(double x, double y, NVector3 norm, NVector3 worldNorm, int idx)
            {
                // When noiseMagnitude is positive, noise is drawn from Globals.Rand between minus
                // and plus half of it and added to the radial offset along the local normal;
                // planarOffset becomes the local Z before mapping to world.
                var noise = noiseMagnitude > 0 ? Globals.Rand.GetDouble(-noiseMagnitude / 2, noiseMagnitude / 2) : 0;
                var localPt = new NVector3(x, y, planarOffset) + norm * (radialOffset + noise);
                simPts[idx] = localPt.MapPointToWorld(Frame);
                simDirs[idx] = worldNorm;
            }
        }

        public override IList<NVector3> GetRepresentativePoints()
        {
            var halfLength = Length / 2.0;
            var halfWidth = Width / 2.0;
            List<NVector3> representativePts;
            // Square slots get their four corners and four edge midpoints, in order around the
            // outline starting at the (+X, +Y) corner.
            if (SlotType == TypeOfSlot.Square)
            {
                representativePts = new List<NVector3>()
                {
                    Frame * new NVector3(halfLength, halfWidth, 0.0),
                    Frame * new NVector3(0, halfWidth, 0),
                    Frame * new NVector3(-halfLength, halfWidth, 0),
                    Frame * new NVector3(-halfLength, 0, 0),
                    Frame * new NVector3(-halfLength, -halfWidth, 0),
                    Frame * new NVector3(0, -halfWidth, 0),
                    Frame * new NVector3(halfLength, -halfWidth, 0),
                    Frame * new NVector3(halfLength, 0, 0)
                };
            }
            else
            {
                // Round slots get the two straight-edge midpoints, then five points on each end
                // arc in 45-degree steps (angles in degrees), twelve points in all.
                representativePts = new List<NVector3>()
                {
                    Frame * new NVector3(0, halfWidth, 0),
                    Frame * new NVector3(0, -halfWidth, 0),
                };
                double th = -90;
                // right end of the slot
                for (int i = 0; i < 5; i++, th += 45.0)
                {
                    // Pins the last angle exactly to 90 degrees so the sweep from -90 ends on the
                    // top tangent point.
                    if (i == 4)
                        th = 90.0;
                    var pt = new NVectorCylindric(halfWidth, th, 0).GetCartesian();
                    representativePts.Add(Frame * (pt + new NVector3(halfLength - halfWidth, 0, 0)));
                }
                th = 90.0;
                // left end of the slot
                for (int i = 0; i < 5; i++, th += 45.0)
                {
                    if (i == 4)
                        th = 270.0;
                    var pt = new NVectorCylindric(halfWidth, th, 0).GetCartesian();
                    representativePts.Add(Frame * (pt + new NVector3(-(halfLength - halfWidth), 0, 0)));
                }
            }
            return representativePts;
        }

        public override double GetDifferenceScore(GeometryBase other)
        {
            if (other is not Slot oOther)
                return double.MaxValue;

            // The score is the largest absolute value among origin distance, width difference,
            // length difference and axis angle converted to a distance at this slot's size. Any
            // other geometry type scores double.MaxValue.
            var diffs = new List<double>()
            {
                GetOrigin().Distance(oOther.GetOrigin()),
                oOther.Width - Width,
                oOther.Length - Length,
            };

            diffs.Add(WeightingTools.GetAngularErrorAsDistance(GetAxis().AngleBetweenIgnoreSign(oOther.GetAxis()),
                GetSize() ?? 1));
            return diffs.MaxAbs();
        }

        public NVector3 GetReduciblePoint() => GetOrigin();

        /// <summary>
        /// Only reports whether the two slots are equal within the tolerances; this slot is not
        /// changed here.
        /// </summary>
        public override bool Merge(GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance)
            => IsEqualWithinTolerance(other, linearEqualityTolerance, angleEqualityTolerance);

        public Plane GetPlane() => new Plane() { Frame = new NTransform(Frame) };
        public NVector3 GetMidPoint() => GetOrigin();

        public void GetEndPoints(out NVector3 startPoint, out NVector3 endPoint)
        {
            // Start and end are the extreme points of the slot on its local X axis, for example ±5
            // for Length 10.
            startPoint = Frame * new NVector3(Length / 2, 0, 0);
            endPoint = Frame * new NVector3(-Length / 2, 0, 0);
        }

        public void GetCardinalPoints(out NVector3 positiveAxesPt, out NVector3 negativeAxesPt)
        {
            var halfLength = Length / 2;
            var halfWidth = Width / 2;
            // Points on the axis inset by half the width, which are the arc centres for a round
            // slot; the same formula is used for both types. Length 10 and Width 4 give ±3 along
            // local X.
            var effectiveHalfLength = halfLength - halfWidth;
            positiveAxesPt = Frame * new NVector3(effectiveHalfLength, 0, 0);
            negativeAxesPt = Frame * new NVector3(-effectiveHalfLength, 0, 0);
        }

        /// <summary>
        /// ReverseDirection delegates here, so reversing the normal and reversing the direction
        /// both use this same frame flip.
        /// </summary>
        public void ReverseNormalDirection() => Frame.FlipZAxisWhilePreservingXAxis();
        public NVector3 GetDirection() => GetAxis();
        public void ReverseDirection() => ReverseNormalDirection();

        public void Set(Slot source)
        {
            // The frame is copied so the two slots do not share one.
            Frame = source.Frame.MakeCopy();
            Length = source.Length;
            Width = source.Width;
            SlotType = source.SlotType;
            InwardPositiveNormals = source.InwardPositiveNormals;
        }

        public override void ScaleLength(double s)
        {
            // Both fields are scaled together, bypassing the setters. A common positive factor
            // keeps their ratio, and so keeps Length >= Width.
            _length *= s;
            _width *= s;
        }

        public override void ScaleAngle(double s) { }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            var length = Globals.Rand.GetDouble(4, 10);
            var width = Globals.Rand.GetDouble(1, 5);
            // Length is drawn between 4 and 10 and width between 1 and 5. Whichever is larger
            // becomes Length and is set first, so the setters keep both values unchanged.
            if (length > width)
            {
                Length = length;
                Width = width;
            }
            else
            {
                Length = width;
                Width = length;
            }
        }

        public override string ToString()
            => $"{base.ToString()}, Length: {Length}, Width: {Width}, SlotType: {SlotType}, InwardPositiveNormals: {InwardPositiveNormals}";

        public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1e-14,
            double angleToleranceDeg = 1e-14, bool treatOppositeDirectionAsEqual = false)
        {
            // Slots match only if type, length, width and origin agree within linearTolerance and
            // both the Z and X frame axes agree within the angle tolerance. InwardPositiveNormals
            // is not compared.
            if (geom is not Slot oSlot)
                return false;

            if (SlotType != oSlot.SlotType)
                return false;

            if (!Length.IsEqualWithinTolerance(oSlot.Length, linearTolerance))
                return false;

            if (!Width.IsEqualWithinTolerance(oSlot.Width, linearTolerance))
                return false;

            if (!GetOrigin().IsEqualWithinTolerance(oSlot.GetOrigin(), linearTolerance))
                return false;

            if (!Frame.GetZAxis().IsEqualWithinToleranceDegrees(oSlot.Frame.GetZAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
                return false;

            if (!Frame.GetXAxis().IsEqualWithinToleranceDegrees(oSlot.Frame.GetXAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
                return false;

            return true;
        }

        /// <summary>
        /// If the math provider reports a failed projection, the result is null rather than a
        /// point.
        /// </summary>
        public override PointAndNormal ProjectPoint(NVector3 measuredPt, NVector3f measuredDirPartToInst)
            => GeometryMathProviderInstance.geomMathProvider.ProjectPointToSlot(this, measuredPt, null, out var projPt, out var projNorm)
                ? new PointAndNormal(projPt, projNorm)
                : null;

        public override IList<PointAndNormal> ProjectPoints(List<NVector3> measuredPts,
            List<NVector3f> measuredDirsPartToInst, CancellationToken cancelToken = default)
        {
            var results = new PointAndNormal[measuredPts.Count];
            // Each index writes only its own result slot, so the parallel loop needs no locking.
            // Entries may be null where projection failed.
            Parallel.For(0, measuredPts.Count, i =>
            {
                results[i] = ProjectPoint(measuredPts[i], NVector3f.Invalid);
            });
            return results;
        }

        protected override List<double?> GetLengthCharacteristics()
        {
            var charRes = base.GetLengthCharacteristics();
            // Width is appended after the base class's length characteristics.
            charRes.Add(Width);
            return charRes;
        }

        public bool TryGetLineThatIntersectsWithinGeom(Line extensionLine, out Line lineThroughGeom)
        {
            // Bounds the slot's plane by its outline polygon and lets the bounded plane find the
            // line segment that crosses it.
            var boundingPoints = GetBoundaryPoints();
            var boundPlane = new BoundedPlane(GetPlane());
            boundPlane.SetBoundingPoints(boundingPoints, false);
            return boundPlane.TryGetLineThatIntersectsWithinGeom(extensionLine, out lineThroughGeom);
        }

        public IList<NVector3> GetBoundaryPoints()
        {
            List<NVector3> points = new List<NVector3>();
            var radius = Width / 2;
            if (SlotType == TypeOfSlot.Square)
            {
                var l = Length / 2;
                points.Add(Frame * new NVector3(l, radius, 0));
                points.Add(Frame * new NVector3(l, -radius, 0));
                points.Add(Frame * new NVector3(0, -radius, 0));
                points.Add(Frame * new NVector3(-l, -radius, 0));
                points.Add(Frame * new NVector3(-l, radius, 0));
                points.Add(Frame * new NVector3(0, radius, 0));
            }
            else if (SlotType == TypeOfSlot.Round)
            {
                var boundaryDivs = 20;
                var r = radius;
                // This value is Length - Width, the whole straight length. Halved below, it gives
                // the arc centres, so Length 10 and Width 4 put them at x = ±3.
                var straightSectionHalfLength = Length - 2 * r;
                // Each arc gets 21 points, sweeping from pi/2 down to -pi/2 about the right centre
                // and from 3pi/2 down to pi/2 about the left one. With the bottom and top edge
                // midpoints added after each arc, the outline has 44 points.
                for (int i = 0; i <= boundaryDivs; ++i)
                {
                    var angle = (Math.PI / 2) - (Math.PI * i / boundaryDivs);
                    var x = straightSectionHalfLength / 2 + r * Math.Cos(angle);
                    var y = r * Math.Sin(angle);
                    points.Add(Frame * new NVector3(x, y, 0));
                }
                points.Add(Frame * new NVector3(0, -r, 0));
                for (int i = 0; i <= boundaryDivs; ++i)
                {
                    var angle = (Math.PI * 1.5) - (Math.PI * i / boundaryDivs);
                    var x = -straightSectionHalfLength / 2 + r * Math.Cos(angle);
                    var y = r * Math.Sin(angle);
                    points.Add(Frame * new NVector3(x, y, 0));
                }
                points.Add(Frame * new NVector3(0, r, 0));
            }
            return points;
        }
    }
}
