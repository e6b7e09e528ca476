using Blur;
using GARSALIA.Core.ExtensionMethods;
using GARSALIA.Optimization;
using GARSALIA.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GARSALIA.Core
{
    /// <summary>
    /// Represents a collection of 3D points stored in a hierarchical octree structure, optimized for spatial queries and efficient storage.
    /// Exploits the nature of morton codes to keep the memory foot-print low.
    /// The octree is ordered via its securely hashed morton keys such that the elements of each bucket can reside in
    /// consecutive areas in the sequential instance of the octree's _points list.
    /// This ordering means that traversal of each bucket will make reading from memory cache-friendly
    /// and should yield better performance than graph-based tree structures like a KD-Tree or slower herustic things like RTrees
    /// when doing many similar type of scans is needed. However bigger, bulkier and similar-check-refined
    /// acceleration structures may be a more suitable option.
    /// This octree by design allows for many duplicate entries, as voxels cannot be merged without causing order to be unpreserved.
    /// </summary>
    [Blur("Octree", 1)]
    public class Octree : OctreeBase
    {
        private readonly Dictionary<ulong, HashSet<int>> _buckets;


        public Octree(CloudMetadata metadata, double voxelSize = 0.125)
            : base(metadata, voxelSize)
            // use a dictionary so as to be able to use side loading
            => _buckets = new Dictionary<ulong, HashSet<int>>();


        /// <summary>
        /// Create a copy an existing octree.
        /// </summary>
        /// <param name="other">The <see cref="Octree"/> to copy.</param>
        public Octree(Octree other) : base(other)
        {
            _buckets = new Dictionary<ulong, HashSet<int>>(other._buckets.Count);
            foreach (var b in other._buckets) _buckets[b.Key] = new HashSet<int>(b.Value);
        }

        protected Octree(BlurSerializer s) : base(s)
        {
            var blurSchema = s.GetSavedSchema(typeof(Octree));

            _buckets = s.ReadDictionaryValueHashSetOfValue<ulong, int>();

            if (blurSchema < 1)
            {
                _buckets.Clear();
                _nodes.Clear();
                var pts = _points;
                var dirs = _directions;
                var its = _intensities;
                var errs = _errors;
                var quas = _qualities;
                var bnds = _boundaryIndices;
                _points = new List<NVector3>();
                _directions = dirs != null ? new List<NVector3f>() : null;
                _intensities = its != null ? new List<byte>() : null;
                _errors = errs != null ? new List<double>() : null;
                _qualities = quas != null ? new List<byte>() : null;
                _boundaryIndices = bnds != null ? new HashSet<int>() : null;
                AddData(pts, dirs, its, errs, quas, bnds);
            }
        }

        public override void Serialize(BlurSerializer s)
        {
            base.Serialize(s);
            s.WriteDictionaryValueHashSetOfValue(_buckets);
        }

        public override void Clear()
        {
            base.Clear();
            _buckets.Clear();
        }

        protected override IEnumerable<int> GetIndicesInBucket(ulong bucketCode) => _buckets[bucketCode];

        /// <summary>
        /// DO NOT MODIFY THIS UNLESS YOU HAVE A GOOD REASON AND KNOW WHAT YOU ARE DOING.
        /// Gets the buckets. This hashes morton keys to point indices.
        /// </summary>
        /// <remarks>Allowing setting of this property would probably break things so it is read only.</remarks>
        public Dictionary<ulong, HashSet<int>> GetBuckets() => _buckets;

        /// <summary>
        /// Adds the provided points to the octree.
        /// </summary>
        /// <param name="pts">points to add.</param>
        /// <param name="returnIndices">when set to <c>true</c> then the returned list of indices are valid.</param>
        /// <returns>The list of indices if returnIndices is set to <c>true</c>, otherwise returns null.</returns>
        public override List<int> AddData(IReadOnlyList<NVector3> pts, IReadOnlyList<NVector3f> directions = null, IReadOnlyList<byte> intensities = null, IReadOnlyList<double> errors = null, IReadOnlyList<byte> qualities = null, HashSet<int> boundaryIndices = null, bool returnIndices = false)
        {
            _boundingBox = null;
            TrimToCommonMetadata(ref directions, ref intensities, ref errors, ref qualities, ref boundaryIndices);
            var bucketCodes = ComputeBucketCodes(pts);
            var indices = returnIndices ? new List<int>(pts.Count) : null;
            var hasSingleDir = directions != null && directions.Count == 1;
            var newBuckets = new List<ulong>();
            for (var i = 0; i < pts.Count; i++)
            {
                var bucketCode = bucketCodes[i];
                var pointIndex = _points.Count;
                if (bucketCode == 0)
                {
                    // this point is outside the bounds of the octree
                    _outerIndices.Add(pointIndex);
                }
                else
                {
                    // add the point to the bucket
                    // we know no bucket exists obviously because the index is new and thus unique
                    if (!_buckets.TryGetValue(bucketCode, out var bucket))
                    {
                        bucket = new HashSet<int> { pointIndex };
                        _buckets.Add(bucketCode, bucket);
                        newBuckets.Add(bucketCode);
                    }
                    else
                        bucket.Add(pointIndex);
                }

                if (boundaryIndices != null && boundaryIndices.Contains(i))
                    _boundaryIndices.Add(pointIndex);

                indices?.Add(pointIndex);
                _points.Add(pts[i]);
                if (directions != null)
                    _directions.Add(hasSingleDir ? directions[0] : directions[i]);
                if (intensities != null)
                    _intensities.Add(intensities[i]);
                if (errors != null)
                    _errors.Add(errors[i]);
                if (qualities != null)
                    _qualities.Add(qualities[i]);
            }


            AddParentsAsNeeded(newBuckets);
            return indices;
        }


        /// <summary>
        /// Merges the octree into this one.
        /// </summary>
        /// <param name="other">The other octree.</param>
        public override void MergeOctree(IOctree other)
        {
            _boundingBox = null;
            if (other is VoxelOctree otherV)
            {
                AddData(otherV.GetAllPointsAsReference(), otherV.GetAllDirectionsAsReference(), otherV.GetAllIntensitiesAsReference(), otherV.GetAllErrorsAsReference(), otherV.GetAllQualitiesAsReference(), otherV.GetAllBoundaryIndicesAsReference());
                return;
            }

            TrimToCommonMetadata(other, out var otherDirs, out var otherIntens, out var otherErrs, out var otherQuas, out var otherBnds);
            var otherO = (Octree)other;

            //iterate over other's buckets
            //for every other's bucket
            //  - if we don't have the bucket, add it
            //  - For every point in the other's bucket
            //      - add the point to our corresponding bucket. We know this is not a duplicate since we started empty.
            //          however other's duplicats or "bad" voxels could be added.
            //      If the bucket was newly added also, then add our parents as needed.

            var newBuckets = new List<ulong>();
            int nextId;

            foreach (var otherBucket in otherO._buckets)
            {
                var bucketCode = otherBucket.Key;
                //if we don't have the bucket, add it
                //for every voxel in the other's bucket
                //  - add a deep copy of the voxel to our octree
                if (!_buckets.ContainsKey(bucketCode))
                {
                    _buckets[bucketCode] = new HashSet<int>();
                    newBuckets.Add(bucketCode);
                }

                nextId = _points.Count;
                foreach (var oneOtherPointIndex in otherBucket.Value)
                {
                    if (otherBnds != null && otherO._boundaryIndices.Contains(oneOtherPointIndex))
                        _boundaryIndices.Add(nextId);
                    _buckets[bucketCode].Add(nextId);
                    ++nextId;
                    _points.Add(otherO._points[oneOtherPointIndex]);
                    if (otherDirs != null)
                        _directions.Add(otherO._directions[oneOtherPointIndex]);
                    if (otherIntens != null)
                        _intensities.Add(otherO._intensities[oneOtherPointIndex]);
                    if (otherErrs != null)
                        _errors.Add(otherO._errors[oneOtherPointIndex]);
                    if (otherQuas != null)
                        _qualities.Add(otherO._qualities[oneOtherPointIndex]);
                }
            }
            AddParentsAsNeeded(newBuckets);

            //for each point in the other's "outer" points container
            // -add it to our "outer" container
            //Note this necessarily would be causing unsorted feelings if we assume that we fed it sorted octrees.
            //However by the nature of the TMC algorithm, there will never be outer points. There would only
            //instead potentially way too many voxels defining a plane since way too many points are "planar".
            //Its kind of an easy way to tell if something is wrong with the sorting so this pseudo check can be kept.
            nextId = _points.Count;
            foreach (var oneOtherPointIndex in otherO._outerIndices)
            {
                if (otherBnds != null && otherO._boundaryIndices.Contains(oneOtherPointIndex))
                    _boundaryIndices.Add(nextId);
                _outerIndices.Add(nextId++);
                _points.Add(otherO._points[oneOtherPointIndex]);
                if (otherDirs != null)
                    _directions.Add(otherO._directions[oneOtherPointIndex]);
                if (otherIntens != null)
                    _intensities.Add(otherO._intensities[oneOtherPointIndex]);
                if (otherErrs != null)
                    _errors.Add(otherO._errors[oneOtherPointIndex]);
                if (otherQuas != null)
                    _qualities.Add(otherO._qualities[oneOtherPointIndex]);
            }
        }


        /// <summary>
        /// Ensures the Octree Data is Valid.
        /// </summary>
        /// <param name="logToConsole">if set to <c>true</c> log to console.</param>
        public void Validate(bool logToConsole = false)
        {
            var totalPoints = 0;
            var maxVoxels = int.MinValue;
            var minVoxels = int.MaxValue;
            // validate buckets
            foreach (var bucket in _buckets)
            {
                if (bucket.Value.Count == 0)
                    throw new Exception();

                var bucketCount = bucket.Value.Count;

                totalPoints += bucketCount;

                // min voxels thing
                if (bucketCount < minVoxels)
                    minVoxels = bucketCount;

                // max voxels thing
                if (bucketCount > maxVoxels)
                    maxVoxels = bucketCount;

                //make sure that the parent full code isn't invalid
                var fullCode = bucket.Key;
                var parentFullCode = fullCode >> 3;
                if (!_nodes.ContainsKey(parentFullCode))
                    throw new Exception();
            }

            totalPoints += _outerIndices.Count;
            // validate voxel count
            if (_points.Count != totalPoints)
                throw new Exception();

            // validate nodes container
            var hasRoot = false;
            foreach (var node in _nodes)
            {
                var fullCode = node.Key;
                var childMask = node.Value;
                if (childMask == 0)
                    throw new Exception();

                // if this node has children, make sure them exist appropriately
                for (var i = 0; i < 8; i++)
                {
                    // check if this child bit is set
                    var byteMask = (byte)(1 << i);
                    if ((childMask & byteMask) != 0)
                    {
                        //this node has a child flagged as existing.
                        //Let's see if it is actually there
                        //if we don't find the child in the nodes, and we don't find it in the buckets, throw
                        var child = fullCode << 3 | (uint)i;
                        if (!_nodes.ContainsKey(child) && !_buckets.ContainsKey(child))
                        {
                            throw new Exception();
                        }
                    }
                }


                if (fullCode == 1)
                {
                    hasRoot = true;
                }
                else
                {
                    // make sure the parent exists
                    var parentFullCode = fullCode >> 3;
                    if (!_nodes.ContainsKey(parentFullCode))
                        throw new Exception();
                }
            }

            if (_points.Count - _outerIndices.Count > 0 && !hasRoot)
                throw new Exception();

            if (logToConsole)
            {
                var outputString = new OctreeInfo(_points.Count, _buckets.Count, maxVoxels,minVoxels,(double)_points.Count / _buckets.Count, _nodes.Count, _rootHalfSize * 2);
                Console.WriteLine(outputString);
            }
        }

        public override int[] GetIndicesFromPoints(List<NVector3> pts)
        {
            var parallelIndexes = pts.SubdivideListIntoChunks((a, b) =>
            {
                var indexes = new List<int>(b - a);

                while (a < b)
                {
                    var point = pts[a];
                    var code = ComputeMortonCode(point);
                    // check if this is an outer voxel
                    if (code == MortonCode.Invalid)
                    {
                        // search outer voxels for this point
                        foreach (var validIndex in _outerIndices)
                        {
                            var thatPoint = _points[validIndex];
                            if (thatPoint.IsEqualWithinTolerance(point))
                                indexes.Add(validIndex);
                        }
                    }
                    else
                    {
                        // get the point bucket
                        var bucketCode = code.GetBucketCode();


                        if (_buckets.TryGetValue(bucketCode, out var bucket))
                            // search this bucket
                            foreach (var validIndex in bucket)
                            {
                                var that = _points[validIndex];
                                if (that.IsEqualWithinTolerance(point))
                                    indexes.Add(validIndex);
                            }
                    }
                    ++a;
                }

                return indexes;
            });

            // total count
            var count = parallelIndexes.Sum(l => l.Count);

            var ret = new List<int>(count);
            foreach (var l in parallelIndexes)
                ret.AddRange(l);
            return ret.GetInternalArray();
        }

        /// <summary>
        /// Special case function which removes the data (by index) during merge sort refits
        /// to maintain a 1:1 mapping of refit voxel to original voxel.
        /// </summary>
        /// <param name="indicesToRemove">List of indices used by AddData to replace the data.</param>
        public override Dictionary<int, int> RemoveIndices(int[] indicesToRemove)
        {
            // for thread safety and hash codes, serialize this once for efficiency reasons
            // but also make sure we don't keep a reference to the caller-allocated object
            if (PrepForIndexRemoval(indicesToRemove, out var removingPositions) >= 0)
                return null;

            var bucketCodes = ComputeBucketCodes(removingPositions);

            var indexMap = new Dictionary<int, int>();

            // The index map building is synchronous to be thread safe in the deletion stage
            var deletionMapWaiter = BuildDeletionMap(indicesToRemove, indexMap);

            // Perform deletion loop on the main thread
            for (var i = 0; i < indicesToRemove.Length; ++i)
            {
                var removingIndex = indicesToRemove[i];

                var code = bucketCodes[i];

                if (code == 0)
                    _outerIndices.Remove(removingIndex);
                else
                    _buckets[code].Remove(removingIndex);
            }

            foreach (var removingCode in bucketCodes)
            {
                // Don't remove it if we didn't have a bucket in the first place. Checking because invalid code "0" never exists
                if (!_buckets.ContainsKey(removingCode)) continue;
                // we still have items left
                if (_buckets[removingCode].Count > 0) continue;
                
                _buckets.Remove(removingCode);
                var toDestroyCode = removingCode;

                while (toDestroyCode > 1)
                {
                    // Get this voxel's child mask via last 3 bits of its morton code
                    var childMaskIndex = (byte)(toDestroyCode & 0b111);

                    // move up a parent layer
                    toDestroyCode >>= 3;


                    // I think I can safely assume that there's no chance of the hash not being there
                    // since the whole point of this process, along with the point verification step,
                    // is to remove something valid.
                    var childMask = _nodes[toDestroyCode];

                    var newChildMask = (byte)(~(1 << childMaskIndex) & childMask);


                    if (newChildMask == 0)
                        _nodes.Remove(toDestroyCode);
                    else
                    {
                        // we don't care about this result because it will behave as we desire
                        // either will perfectly modify the parent, so logically its basically when it says 'do if...'
                        _nodes[toDestroyCode] = newChildMask;

                        // if we've just modified the parent, we stop going up. They're all set. 
                        break;
                    }
                }
            }

            // Wait for pack if necessary before modifying the IndexMap
            deletionMapWaiter.Wait();

            // Update the points of the pointlookup to query voxels

            var oldIndicesWeCareAbout = indexMap.Keys.ToList();
            var newIndicesWeAreGoingToOverwrite = indexMap.Values.ToList();


            var newPointsWeCareAbout = newIndicesWeAreGoingToOverwrite.Select(idx => _points[idx]).ToList();
            var newPointBucketCodes = ComputeBucketCodes(newPointsWeCareAbout);
            

            for (var i = 0; i < newIndicesWeAreGoingToOverwrite.Count; ++i)
            {
                var newBucketCode = newPointBucketCodes[i];
                if (newBucketCode == 0)
                {
                    // an outer point moved: the old index leaves the outer set and the new one joins it
                    _outerIndices.Remove(oldIndicesWeCareAbout[i]);
                    _outerIndices.Add(newIndicesWeAreGoingToOverwrite[i]);
                    continue;
                }

                var bucket = _buckets[newBucketCode];

                bucket.Remove(oldIndicesWeCareAbout[i]);
                bucket.Add(newIndicesWeAreGoingToOverwrite[i]);


            }

            return indexMap;
        }


        public readonly struct OctreeInfo
        {
            private readonly int NumberOfPoints;
            private readonly int NumberOfBuckets;
            private readonly int MaximumPtsInABucket;
            private readonly int MinimumPtsInABucket;
            private readonly double AveragePtsInABucket;
            private readonly int NumberOfNodes;
            private readonly double MaxOctreeSize;

            public OctreeInfo(int numPts, int numBuck, int maxVox, int minVox, double avgVox,
                int numNodes, double maxSize)
            {
                NumberOfPoints = numPts;
                NumberOfBuckets = numBuck;
                MaximumPtsInABucket = maxVox;
                MinimumPtsInABucket = minVox;
                AveragePtsInABucket = avgVox;
                NumberOfNodes = numNodes;
                MaxOctreeSize = maxSize;
            }


            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.AppendLine(string.Format("Number of Points: {0}", NumberOfPoints));
                sb.AppendLine(string.Format("Number Of Buckets: {0}", NumberOfBuckets));
                sb.AppendLine(string.Format("Max Voxels in a bucket: {0}", MaximumPtsInABucket));
                sb.AppendLine(string.Format("Min Voxels in a bucket: {0}", MinimumPtsInABucket));
                sb.AppendLine(string.Format("Avg Voxels per bucket: {0}", AveragePtsInABucket));
                sb.AppendLine(string.Format("Number of Nodes: {0}", NumberOfNodes));
                sb.AppendLine(string.Format("Max Sorted Octree Size: {0}", MaxOctreeSize));

                return sb.ToString();
            }
        }
    }
}
