/*
 * Groups points into an ordered list of scan lines and runs cloud-wide operations by delegating to
 * each line, often through Parallel.For where every iteration touches only its own line and its
 * own result slot. Operations that can empty lines finish by dropping lines without points. A
 * point's global index is its position when lines are walked in order, which ties together
 * index-based removal, GetPointsByIndex, GetDirectionsByIndex and stepping with a
 * ScannedCloudIndexer through GetNextPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARSALIA.Core
{
    [System.Obsolete]
    [Blur("NScannedPointCloud")]
    [Serializable]
    public class NScannedPointCloud : IRegionalValues, IBlurSerializable
    {
        /// <summary>
        /// Returns and replaces the list itself, not a copy.
        /// </summary>
        public List<NScanLine> Lines
        {
            get => lines;
            set => lines = value;
        }

        #region variables

        private List<NScanLine> lines = new List<NScanLine>();
        #endregion

        #region constructors

        public NScannedPointCloud()
        {
            lines = new List<NScanLine>();
        }

        protected NScannedPointCloud(BlurSerializer s)
        {
            lines = s.ReadObjectList<NScanLine>();
        }

        #endregion

        public void Serialize(BlurSerializer s) => throw new InvalidOperationException();

        #region points
        /// <summary>
        /// True when any line has at least one point.
        /// </summary>
        public bool HasData()
        {
            if (lines == null || (lines.Count < 1)) return false;
            return lines.Any(nScanLine => nScanLine.HasData());
        }

        /// <summary>
        /// True only when the cloud has points and every line carries a scanner frame.
        /// </summary>
        public bool HasStripeData()
        {
            if (!HasData()) return false;
            return lines.All(nScanLine => nScanLine.scannerFrame != null);
        }

        public void Clear()
        {
            lines.Clear();
        }

        public void AddScanLine(NScanLine newLine)
        {
            lines.Add(newLine);
        }

        /// <summary>
        /// Splits pts into new lines of at most 2000 points; the second argument is not read.
        /// Values are then poured into the same lines from the first new one onward, 2000 per line,
        /// with any surplus landing on the last line. Example: 4500 points and 4500 values give
        /// lines of 2000, 2000 and 500 with matching value lists. With no points no values are
        /// added.
        /// </summary>
        public void AddPoints(IEnumerable<NVector3> pts, IEnumerable<NPointFloat> _, IEnumerable<double> values)
        {
            int numInLine = 0;
            const int maxPerLine = 2000;
            var line = new NScanLine();
            NScanLine firstLine = line;
            foreach (var pt in pts)
            {
                line.points.Add(pt);
                if (++numInLine >= maxPerLine)
                {
                    AddScanLine(line);
                    line = new NScanLine();
                    numInLine = 0;
                }
            }
            // Only a trailing partial line needs adding here; each full line was added inside the
            // loop.
            if (line.points.Count > 0)
            {
                AddScanLine(line);
            }
            if (values != null && firstLine.points.Count > 0)
            {
                // The first new line was added to lines because it has points, so its index marks
                // where the new lines begin.
                int lineIdx = lines.IndexOf(firstLine);
                numInLine = 0;
                line = lines[lineIdx];
                line.values ??= new List<double>();
                foreach (var val in values)
                {
                    line.values.Add(val);
                    if (++numInLine >= maxPerLine && lineIdx + 1 < lines.Count)
                    {
                        lineIdx++;
                        line = lines[lineIdx];
                        line.values ??= new List<double>();
                        numInLine = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Adds clones, so the two clouds can be edited independently.
        /// </summary>
        public void AppendCopy(NScannedPointCloud sourceCloud)
        {
            foreach (var line in sourceCloud.lines)
            {
                lines.Add(line.MakeClone());
            }
        }

        /// <summary>
        /// Adds the same line objects, so later edits to a line show up in both clouds.
        /// </summary>
        public void Append(NScannedPointCloud sourceCloud)
        {
            foreach (var line in sourceCloud.lines)
            {
                lines.Add(line);
            }
        }

        /// <summary>
        /// Each line removes its matches in parallel and writes its count into its own slot of
        /// totals; the sum is taken after the loop, then emptied lines are dropped.
        /// </summary>
        public ulong RemovePoints(List<NVector3> ptsToRemove)
        {
            var totals = new ulong[lines.Count];
            var options = new ParallelOptions { MaxDegreeOfParallelism = GarsaliaParallelProcessing.GetNumComputationThreads() };
            Parallel.For(0, lines.Count, options,
                         i =>
                         {
                             totals[i] = lines[i].RemovePoints(ptsToRemove);
                         });
            ulong totalRemoved = totals.Aggregate(0UL, (current, count) => current + count);
            RemoveEmptyScanLines();
            return totalRemoved;
        }

        public void TransformPoints(NTransform trans)
        {
            // A null or identity transform would leave points unchanged, so the parallel pass is
            // skipped.
            if (trans == null || trans.IsIdentity()) return;
            var options = new ParallelOptions { MaxDegreeOfParallelism = GarsaliaParallelProcessing.GetNumComputationThreads() };
            var res =
           Parallel.For(0, lines.Count, options,
                        i =>
                        {
                            lines[i].Transform(trans);
                        });
        }

        /// <summary>
        /// Rebuilds every line, dropping points whose global index appears in idxToRemove; sorting
        /// lets one cursor advance through the indices as the global counter rises. Example: two
        /// lines of 3 points and indices 4, 1 become 1, 4, removing the second point of each line.
        /// Rebuilt lines share the old scanner frame, and when a line has values a kept point
        /// without a matching value gets 0.
        /// </summary>
        public ulong RemovePoints(IList<ulong> idxToRemove)
        {
            ulong removeCount = 0;
            var newLines = new List<NScanLine>();
            var indicesToRemove = idxToRemove.OrderBy(v => v).ToList();
            int indexToRemoveIndex = 0;
            ulong indexCounter = 0;
            foreach (var line in Lines)
            {
                var newLine = new NScanLine { scannerFrame = line.scannerFrame };
                if (line.values != null) newLine.values = new List<double>();
                newLines.Add(newLine);
                for (int i = 0; i < line.points.Count; i++)
                {
                    var pt = line.points[i];
                    if (indexToRemoveIndex >= indicesToRemove.Count || indexCounter != indicesToRemove[indexToRemoveIndex])
                    {
                        newLine.points.Add(pt);
                        newLine.values?.Add(line.values?.HasIndex(i) == true ? line.values[i] : 0);
                    }
                    else
                    {
                        if (indexToRemoveIndex < indicesToRemove.Count)
                        {
                            removeCount++;
                            indexToRemoveIndex++;
                        }
                    }
                    indexCounter++;
                }
            }
            Lines = newLines;
            RemoveEmptyScanLines();
            return removeCount;
        }

        /// <summary>
        /// Flattens all lines and picks by global index; indices are cast to int.
        /// </summary>
        public List<NVector3> GetPointsByIndex(IEnumerable<ulong> indices)
        {
            var pts = GetAllPoints();
            return indices.Select(t => pts[(int)t]).ToList();
        }

        /// <summary>
        /// Returns null when the cloud has no directions.
        /// </summary>
        public List<NPointFloat> GetDirectionsByIndex(IEnumerable<ulong> indices)
        {
            var pts = GetAllDirections();
            if (pts == null) return null;
            return indices.Select(t => pts[(int)t]).ToList();
        }

        public ulong RemovePoints(NVoxelCloud deletionMask, NTransform cloudToDeletionMask)
        {
            var counts = new ulong[Lines.Count];
            var options = new ParallelOptions { MaxDegreeOfParallelism = GarsaliaParallelProcessing.GetNumComputationThreads() };
            Parallel.For(0, lines.Count, options,
                         i =>
                         {
                             counts[i] = lines[i].RemovePoints(deletionMask, cloudToDeletionMask);
                         });
            RemoveEmptyScanLines();
            return counts.Aggregate(0UL, (current, count) => current + count);
        }

        #endregion

        #region GeneralFunctions

        public NScannedPointCloud MakeClone()
        {
            var cloud = new NScannedPointCloud();
            cloud.AppendCopy(this);
            return cloud;
        }

        public NScannedPointCloud GetClippedCloud(IClippingSet clip)
        {
            // Slots are filled with null first so parallel iterations can assign by index, since
            // List<T> does not support concurrent Add.
            var cloud = new NScannedPointCloud { lines = new List<NScanLine>(lines.Count) };
            for (int i = 0; i < lines.Count; i++)
                cloud.lines.Add(null);
            var options = new ParallelOptions { MaxDegreeOfParallelism = GarsaliaParallelProcessing.GetNumComputationThreads() };
            var res = Parallel.For(0, lines.Count, options,
                                   i =>
                                   {
                                       cloud.lines[i] = lines[i].GetClippedLine(clip);
                                   });
            cloud.RemoveEmptyScanLines();
            return cloud;
        }

        public NScannedPointCloud GetSpatiallyThinnedCloud(double linearSpacing)
        {
            var cloud = new NScannedPointCloud { lines = new List<NScanLine>(lines.Count) };
            for (int i = 0; i < lines.Count; i++)
                cloud.lines.Add(null);
            var res =
                Parallel.For(0, lines.Count, i =>
                                             {
                                                 cloud.lines[i] = lines[i].GetSpatiallyThinnedLine(linearSpacing);
                                             });
            cloud.RemoveEmptyScanLines();
            return cloud;
        }

        /// <summary>
        /// Replaces each line in place with its thinned copy; each iteration writes only its own
        /// slot.
        /// </summary>
        public void SpatiallyThinThisCloud(double linearSpacing)
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = GarsaliaParallelProcessing.GetNumComputationThreads() };
            var res =
                Parallel.For(0, lines.Count, options,
                             i =>
                             {
                                 lines[i] = lines[i].GetSpatiallyThinnedLine(linearSpacing);
                             });
            RemoveEmptyScanLines();
        }

        public NScannedPointCloud GetSpatiallyThinnedAndClippedCloud(double linearSpacing, IClippingSet clip)
        {
            var cloud = new NScannedPointCloud { lines = new List<NScanLine>(lines.Count) };
            for (int i = 0; i < lines.Count; i++)
                cloud.lines.Add(null);
            var options = new ParallelOptions { MaxDegreeOfParallelism = GarsaliaParallelProcessing.GetNumComputationThreads() };
            var res =
                Parallel.For(0, lines.Count, options,
                             i =>
                             {
                                 cloud.lines[i] = lines[i].GetSpatiallyThinnedAndClippedLine(linearSpacing, clip);
                             });
            cloud.RemoveEmptyScanLines();
            return cloud;
        }

        public ulong ComputePointCount()
        {
            var total = lines.Aggregate(0UL, ((current, nScanLine) => current + (ulong)nScanLine.points.Count));
            return total;
        }
        public bool GetNextPoint(ScannedCloudIndexer idx, out NVector3 pt)
        {
            if (!lines.HasIndex(idx.lineIdx))
            {
                pt = default;
                return false;
            }
            var line = lines[idx.lineIdx];
            if (idx.firstPoint)
                idx.firstPoint = false;
            else
                idx.pointIdx += idx.skipFactor;
            while (idx.pointIdx >= line.points.Count)
            {
                idx.pointIdx -= line.points.Count;
                if (lines.HasIndex(++idx.lineIdx) == false)
                {
                    pt = default;
                    return false;
                }
                line = lines[idx.lineIdx];
            }
            pt = line.points[idx.pointIdx];
            return true;
        }

        public List<NVector3> GetAllPoints()
        {
            var pts = new List<NVector3>();
            foreach (var line in lines)
            {
                pts.AddRange(line.points);
            }
            return pts;
        }

        /// <summary>
        /// Gives every point its line's scanner Z axis as direction, so the list lines up with
        /// GetAllPoints. Returns null when there are no lines or the first line has no frame.
        /// </summary>
        public List<NPointFloat> GetAllDirections()
        {
            if (!lines.Any() || lines[0].scannerFrame == null) return null;
            var dirs = new List<NPointFloat>();
            foreach (var line in lines)
            {
                var zAxis = line.scannerFrame.GetZAxis();
                var dir = zAxis.ToNPointFloat();
                // Grows capacity once per line instead of per added point.
                dirs.Capacity = dirs.Count + line.points.Count;
                for (int i = 0; i < line.points.Count; i++)
                    dirs.Add(dir);
            }
            return dirs;
        }

        /// <summary>
        /// Gives lines without values an empty list; existing values are left as they are.
        /// </summary>
        public void EnableRegionalValues()
        {
            foreach (var line in lines.Where(line => line.values == null))
                line.values = new List<double>();
        }

        /// <summary>
        /// Concatenates value lists in line order; returns null rather than an empty list when
        /// there are no values.
        /// </summary>
        public List<double> GetAllValues()
        {
            var vals = new List<double>();
            foreach (var line in lines)
            {
                if (line.values != null) vals.AddRange(line.values);
            }
            if (vals.Count == 0) vals = null;
            return vals;
        }
        #endregion

        #region descriptive functions

        public void Scale(double s)
        {
            foreach (var line in lines)
                line.Scale(s);
        }

        /// <summary>
        /// Steps i back after each removal so the line that moved into slot i is checked too.
        /// Returns how many lines were dropped.
        /// </summary>
        private int RemoveEmptyScanLines()
        {
            int countRemoved = 0;
            for (int i = 0; i < lines.Count; i++)
                if (lines[i].points.Count < 1)
                {
                    lines.RemoveAt(i--);
                    countRemoved++;
                }
            return countRemoved;
        }
        #endregion

        #region Regional values
        /// <summary>
        /// Requires at least one line and values on every line.
        /// </summary>
        public bool CanHaveRegionalValues()
        {
            if (lines.Count < 1) return false;
            return lines.All(l => l.CanHaveRegionalValues());
        }

        /// <summary>
        /// Concatenates each line's matches; returns an empty list, not null, when nothing matches.
        /// </summary>
        public List<double> GetRegionalValues(NVector3 center, double radius)
        {
            var returnValues = new List<double>();
            foreach (var line in lines)
            {
                var nValues = line.GetRegionalValues(center, radius);
                if (nValues != null)
                    returnValues.AddRange(nValues);
            }
            return returnValues;
        }

        public List<NVector3> GetRegionalDeltaVectors(NVector3 center, double radius) => throw new NotImplementedException();

        public (bool, bool, bool) GetComponentsInUse() => throw new NotImplementedException();

        /// <summary>
        /// Pools values from all lines into one statistics object, or null unless every line has
        /// values.
        /// </summary>
        public StatisticsDouble ComputeRegionalValueStatistics()
        {
            if (!CanHaveRegionalValues()) return null;
            var values = new List<double>();
            foreach (var line in lines.Where(nScanLine => nScanLine.values != null))
            {
                values.AddRange(line.values);
            }
            return new StatisticsDouble(values);
        }
        #endregion
    }
}
