/*
 * Holds one scan line: ordered points, an optional per-point value list and an optional scanner
 * frame. Values count as usable only while their count matches the point count, and most editing
 * methods drop them to null otherwise, so the two lists stay aligned by index. Removal, thinning,
 * clipping and outlier filtering either rebuild the lists in place or return a new line built
 * through MakeClone or GetClippedLine. For .NET serialization the points and values are packed
 * into a byte buffer before writing and unpacked after reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace GARSALIA.Core
{
    [System.Obsolete]
    [Blur("NScanLine")]
    [Serializable]
    public class NScanLine : IRegionalValues, IBlurSerializable
    {
        /// <summary>
        /// Packed form of points and values, filled just before .NET serialization and cleared
        /// after writing or after unpacking.
        /// </summary>
        private byte[] _serBuf;

        /// <summary>
        /// Points and values are excluded from field serialization and travel inside _serBuf
        /// instead.
        /// </summary>
        [NonSerialized]
        public List<NVector3> points = new List<NVector3>();
        [NonSerialized]
        public List<double> values = null;

        public NTransform scannerFrame = null;


        //
        //	constructors
        //
        public NScanLine()
        {
            points = new List<NVector3>();
            values = null;
        }
        /// <summary>
        /// Reads points, values and scanner frame in that order, so the stream must hold them in
        /// that order.
        /// </summary>
        protected NScanLine(BlurSerializer s)
        {
            points = s.ReadList<NVector3>();
            values = s.ReadList<double>();
            scannerFrame = (NTransform)s.ReadObject();
        }

        public void Serialize(BlurSerializer s) => throw new System.InvalidOperationException();

        /// <summary>
        /// Points and values go into new lists and the frame is copied through the NTransform
        /// constructor, so edits to the clone's lists do not reach this line.
        /// </summary>
        public NScanLine MakeClone()
        {
            var clone = new NScanLine();
            clone.points.AddRange(points);
            if (values != null)
            {
                clone.values = new List<double>();
                clone.values.AddRange(values);
            }
            if (scannerFrame != null)
                clone.scannerFrame = new NTransform(scannerFrame);
            return clone;
        }


        //
        //	scan line related functions
        //
        public bool HasData()
        {
            return points.Count > 0;
        }

        /// <summary>
        /// Builds the shorter lists lazily: nothing is allocated until the first point lies within
        /// 1e-14 of some entry of ptsToRemove, and if none matches, 0 is returned with the lists
        /// untouched. Example: points A, B, C, D with B removed: at i = 1 the new list gets A, then
        /// C and D follow, and 4 - 3 = 1 is returned.
        /// </summary>
        public ulong RemovePoints(List<NVector3> ptsToRemove)
        {
            // Values whose count differs from the points cannot be kept aligned, so they are
            // dropped.
            if (values?.Count != points.Count) values = null;
            List<NVector3> newPoints = null;
            List<double> newValues = null;
            for (int i = 0; (i < points.Count); i++)
            {
                if (ptsToRemove.Any(nPoint => points[i].IsEqualWithinTolerance(in nPoint, 1e-14)))
                {
                    if (newPoints == null)
                    {
                        newPoints = new List<NVector3>(i + 1);
                        for (int j = 0; (j < i); j++)
                        {
                            newPoints.Add(points[j]);
                        }

                        // Values before the first removed point are copied alongside so both lists
                        // stay aligned by index.
                        if (values != null)
                        {
                            newValues = new List<double>(i + 1);
                            for (int k = 0; k < i; k++) newValues.Add(values[k]);
                        }
                    }
                }
                else if (newPoints != null)
                {
                    newPoints.Add(points[i]);
                    if (values != null) newValues.Add(values[i]);
                }
            }
            if (newPoints == null) return 0;
            var removeCount = (ulong)(points.Count - newPoints.Count);
            points = newPoints;
            values = newValues;
            return removeCount;
        }

        /// <summary>
        /// Passes this line's fields by reference so the static helper can replace both lists.
        /// </summary>
        public ulong RemovePoints(NVoxelCloud deletionMask, NTransform cloudToDeletionMask)
        {
            return RemovePointsUsingVoxelMask(deletionMask, cloudToDeletionMask, ref points, ref values);
        }

        /// <summary>
        /// Same lazy rebuild as the point-list overload, but a point is removed when it falls
        /// inside a voxel of deletionMask. Only the tested positions are mapped into mask space,
        /// and kept points stay in their original coordinates.
        /// </summary>
        public static ulong RemovePointsUsingVoxelMask(NVoxelCloud deletionMask, NTransform cloudToDeletionMask,
                                                       ref List<NVector3> points, ref List<double> values)
        {
            if (values?.Count != points.Count) values = null;
            List<NVector3> newPoints = null;
            List<double> newValues = null;
            // With no transform the points are tested as they are; otherwise all are transformed
            // once up front so index i matches points[i].
            var cloudInDeletionSpace = cloudToDeletionMask == null
                ? points
                : points.Select(pt => cloudToDeletionMask * pt).ToList();
            for (int i = 0; i < points.Count; i++)
            {
                if (deletionMask.IsPointInVoxels(cloudInDeletionSpace[i]))
                {
                    if (newPoints == null)
                    {
                        newPoints = new List<NVector3>(points.Count - 1);
                        for (int j = 0; j < i; j++)
                            newPoints.Add(points[j]);

                        if (values != null)
                        {
                            newValues = new List<double>(i + 1);
                            for (int k = 0; k < i; k++) newValues.Add(values[k]);
                        }
                    }
                }
                else if (newPoints != null)
                {
                    newPoints.Add(points[i]);
                    if (values != null) newValues.Add(values[i]);
                }
            }
            if (newPoints == null) return 0;
            var removeCount = (ulong)(points.Count - newPoints.Count);
            points = newPoints;
            values = newValues;
            return removeCount;
        }

        /// <summary>
        /// Applies trans to every point and composes it onto the scanner frame so the frame moves
        /// with the points; a null transform does nothing.
        /// </summary>
        public void Transform(NTransform trans)
        {
            if (trans == null) return;
            for (int i = 0; i < points.Count; i++)
                points[i] = trans * points[i];
            if (scannerFrame != null)
                scannerFrame = trans * scannerFrame;
        }

        /// <summary>
        /// Keeps every skipFactor-th point from index 0: 7 points with skipFactor 3 keep indices 0,
        /// 3 and 6. Values follow the same indices when their count matches.
        /// </summary>
        public void ThinData(int skipFactor)
        {
            if (skipFactor <= 1) return;
            var oldPoints = points;
            points = new List<NVector3>();
            var oldValues = values;
            values = values?.Count == oldPoints.Count ? new List<double>() : null;
            for (int i = 0; i < oldPoints.Count; i += skipFactor)
            {
                points.Add(oldPoints[i]);
                if (values != null) values.Add(oldValues[i]);
            }
        }
        /// <summary>
        /// A null clip keeps every point. The result shares this line's scannerFrame object rather
        /// than copying it.
        /// </summary>
        public NScanLine GetClippedLine(IClippingSet clip)
        {
            var returnLine = new NScanLine { scannerFrame = scannerFrame };
            if (points.Count < 1) return returnLine;
            if (values?.Count == points.Count) returnLine.values = new List<double>();
            for (int i = 0; i < points.Count; i++)
            {
                var pt = points[i];
                if (clip?.IsPointClipped(pt) ?? false)
                    continue;
                    returnLine.points.Add(pt);
                    returnLine.values?.Add(values[i]);
            }
            return returnLine;
        }

        public NScanLine GetSpatiallyThinnedAndClippedLine(double linearSpacing, IClippingSet clip)
        {
            if (clip == null)
                return GetSpatiallyThinnedLine(linearSpacing);
            var returnLine = GetClippedLine(clip);
            return returnLine.GetSpatiallyThinnedLine(linearSpacing);
        }

        /// <summary>
        /// Works on a clone and removes a middle point whenever its two neighbours are no more than
        /// linearSpacing apart, compared as squared distances. Example with spacing 2.5 and points
        /// at 0, 1, 2, 3 along a line: point 1 goes since 0 and 2 are 2 apart, then 0 and 3 are 3
        /// apart so point 2 stays, giving 0, 2, 3.
        /// </summary>
        public NScanLine GetSpatiallyThinnedLine(double linearSpacing)
        {
            var newline = MakeClone();
            if (linearSpacing <= 0.0) return newline;
            if (newline.points.Count < 3) return newline;
            var spacingSquared = linearSpacing * linearSpacing;
            if (newline.values?.Count != newline.points.Count) newline.values = null;

            for (int i = 1; (i < newline.points.Count - 1); i++)
            {
                var pt1 = newline.points[i - 1];
                var pt2 = newline.points[i + 1];
                if (pt1.SquaredDistance(in pt2) <= spacingSquared)
                {
                    newline.points.RemoveAt(i);
                    newline.values?.RemoveAt(i);
                    // Stays on the same index so the new middle point is tested against the same
                    // left neighbour.
                    i--;
                }
            }
            return newline;
        }

        public enum IdealPointMethod
        {
            Average = 0,
            Median = 1,
            WeightedAverage = 2
        }

        /// <summary>
        /// Each point starts marked for removal and is kept only when at least 3 neighbours within
        /// maxNeighborDistance yield an ideal point closer than tolerance, so points with too few
        /// neighbours are removed too. The parallel pass reads the unchanged list and writes only
        /// its own trashList slot; removal happens afterwards.
        /// </summary>
        public void FilterDataUsingNeighborsIdealPoint(double maxNeighborDistance, double tolerance, IdealPointMethod method)
        {
            if (points.Count < 3)
                return;
            bool[] trashList = new bool[points.Count];
            var options = new ParallelOptions { MaxDegreeOfParallelism = GarsaliaParallelProcessing.GetNumComputationThreads() };
            var res = Parallel.For(0, points.Count, options,
                                   i =>
                                   {
                                       trashList[i] = true;
                                       List<NVector3> nPts = GetPointsOnEitherSideWithinRadius(i, maxNeighborDistance);
                                       if (nPts.Count <= 0) return;
                                       var idealPoint = ComputeIdealPoint(nPts, method);
                                       if (idealPoint == null) return;
                                       var pt = idealPoint.Value;
                                       var myPt = points[i];
                                       if (pt.Distance(myPt) < tolerance)
                                           trashList[i] = false;
                                   });
            if (values?.Count != points.Count) values = null;
            // j walks the original indices while i is stepped back after each removal; with flags
            // false, true, false only the middle point goes.
            int j = 0;
            for (int i = 0; i < points.Count; i++)
                if (trashList[j++])
                {
                    points.RemoveAt(i);
                    values?.RemoveAt(i);
                    i--;
                }
        }

        /// <summary>
        /// Walks backwards from currentIdx, then forwards, collecting points within maxDistance
        /// (compared squared) and excluding the point itself. Each direction stops after the third
        /// point found outside the radius; points inside do not reset that count, so short gaps are
        /// bridged.
        /// </summary>
        private List<NVector3> GetPointsOnEitherSideWithinRadius(int currentIdx, double maxDistance)
        {
            var nPts = new List<NVector3>();
            var maxDistanceSquare = maxDistance * maxDistance;
            int diffCount = 0;
            for (int i = currentIdx - 1; (i >= 0); i--)
            {
                var nPt = points[i];
                var pt = points[currentIdx];
                if (nPt.SquaredDistance(in pt) <= maxDistanceSquare)
                {
                    nPts.Add(points[i]);
                    continue;
                }
                if (++diffCount >= 3)
                    break;
            }

            diffCount = 0;
            for (int i = currentIdx + 1; (i < points.Count); i++)
            {
                var pt = points[i];
                var myPt = points[currentIdx];
                if (pt.SquaredDistance(in myPt) <= maxDistanceSquare)
                {
                    nPts.Add(points[i]);
                    continue;
                }
                if (++diffCount >= 3)
                    break;
            }

            return nPts;
        }

        /// <summary>
        /// Returns null for fewer than 3 neighbours, which the filter treats as a point to remove;
        /// otherwise the average or median of the neighbours.
        /// </summary>
        private NVector3? ComputeIdealPoint(List<NVector3> neighbors, IdealPointMethod method)
        {
            if (neighbors.Count < 1) return null;
            if (neighbors.Count < 3) return null;
            if (method == IdealPointMethod.Average)
                return neighbors.Avg();
            if (method == IdealPointMethod.Median)
                return neighbors.Median();
            if (method == IdealPointMethod.WeightedAverage)
                throw new NotImplementedException();
            return null;
        }

        //
        //	regional values
        //
        public bool CanHaveRegionalValues()
        {
            return values != null;
        }

        /// <summary>
        /// Compares squared distances and skips indices values lacks and NaN values; returns null
        /// when the line has no values.
        /// </summary>
        public List<double> GetRegionalValues(NVector3 center, double radius)
        {
            if (!CanHaveRegionalValues() || values == null) return null;
            var radiusSquare = radius * radius;
            var returnValues = new List<double>();
            for (int i = 0; (i < points.Count); i++)
            {
                if (!values.HasIndex(i))
                {
                    continue;
                }
                if (double.IsNaN(values[i]))
                    continue;
                if (points[i].SquaredDistance(in center) <= radiusSquare)
                    returnValues.Add(values[i]);
            }
            return returnValues;
        }

        public List<NVector3> GetRegionalDeltaVectors(NVector3 center, double radius) => throw new NotImplementedException();

        public (bool, bool, bool) GetComponentsInUse() => throw new NotImplementedException();

        public StatisticsDouble ComputeRegionalValueStatistics()
        {
            if (!CanHaveRegionalValues()) return null;
            return new StatisticsDouble(values);
        }

        /// <summary>
        /// Layout: int32 version 1, int32 point count, 24 bytes per point, int32 value count, 8
        /// bytes per value. Example: 2 points and 2 values need 4 + 4 + 48 + 4 + 16 = 76 bytes.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            int numPts = points.Count;
            int numVals = values?.Count ?? 0;
            int size = 4 + 4 +
                       numPts * 3 * 8 +
                       4 + numVals * 8;
            _serBuf = new byte[size];
            int loc = 0;
            var versionBuf = BitConverter.GetBytes(1);
            Buffer.BlockCopy(versionBuf, 0, _serBuf, loc, 4);
            loc += 4;
            var numPtsBuf = BitConverter.GetBytes(numPts);
            Buffer.BlockCopy(numPtsBuf, 0, _serBuf, loc, 4);
            loc += 4;
            var ptBuf = new byte[24];
            for (int i = 0; i < numPts; i++)
            {
                var pt = points[i];
                // Pins the boxed point and copies its 24 raw bytes, which OnDeserialized reads
                // back as three doubles x, y, z.
                var handle = System.Runtime.InteropServices.GCHandle.Alloc(pt, System.Runtime.InteropServices.GCHandleType.Pinned);
                System.Runtime.InteropServices.Marshal.Copy(handle.AddrOfPinnedObject(), _serBuf, loc, 24);
                handle.Free();
                loc += 24;
            }
            var numValBuf = BitConverter.GetBytes(numVals);
            Buffer.BlockCopy(numValBuf, 0, _serBuf, loc, 4);
            loc += 4;
            for (int i = 0; i < numVals; i++)
            {
                var valBuf = BitConverter.GetBytes(values[i]);
                Buffer.BlockCopy(valBuf, 0, _serBuf, loc, 8);
                loc += 8;
            }
        }


        [OnSerialized]
        private void OnSerialized(StreamingContext context) => _serBuf = null;

        /// <summary>
        /// Unpacks _serBuf in the order OnSerializing wrote it. The value block is read only for
        /// version 1 or later, and a value count of 0 leaves values unassigned here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            int loc = 0;
            int version = BitConverter.ToInt32(_serBuf, loc);
            loc += 4;
            int numPts = BitConverter.ToInt32(_serBuf, loc);
            loc += 4;
            points = new List<NVector3>(numPts);
            for (int i = 0; i < numPts; i++)
            {
                double x = BitConverter.ToDouble(_serBuf, loc);
                loc += 8;
                double y = BitConverter.ToDouble(_serBuf, loc);
                loc += 8;
                double z = BitConverter.ToDouble(_serBuf, loc);
                loc += 8;
                points.Add(new NVector3(x, y, z));
            }
            if (version >= 1)
            {
                int numVals = BitConverter.ToInt32(_serBuf, loc);
                loc += 4;
                if (numVals > 0)
                {
                    values = new List<double>(numVals);
                    for (int i = 0; i < numVals; i++)
                    {
                        double val = BitConverter.ToDouble(_serBuf, loc);
                        loc += 8;
                        values.Add(val);
                    }
                }
            }
            _serBuf = null;
        }
    }
}
