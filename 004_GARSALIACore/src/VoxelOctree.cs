using Blur;
using GARSALIA.Core.Exceptions;
using GARSALIA.Core.ExtensionMethods;
using GARSALIA.Optimization;
using GARSALIA.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
    [Blur("VoxelOctree", 2)]
    public class VoxelOctree : OctreeBase
    {
        private readonly Dictionary<ulong, Dictionary<MortonCode, int>> _buckets;

        public double VoxelSize => _voxelHalfSize * 2;

        public VoxelOctree(double voxelSize, CloudMetadata metadata)
            : base(metadata, voxelSize)
        {
            Debug.Assert(voxelSize > 0);

            // use a dictionary so as to be able to use side loading
            _buckets = new Dictionary<ulong, Dictionary<MortonCode, int>>();

        }



        /// <summary>
        /// Create a copy an existing octree.
        /// </summary>
        /// <param name="other">The <see cref="VoxelOctree"/> to copy.</param>
        public VoxelOctree(VoxelOctree other) : base(other)
        {
            _buckets = new Dictionary<ulong, Dictionary<MortonCode, int>>(other._buckets.Count);
            foreach (var b in other._buckets) { var d = b.Value; _buckets[b.Key] = new Dictionary<MortonCode, int>(d, d.Comparer); }
        }


        protected VoxelOctree(BlurSerializer s) : base(s)
        {
            var blurSchema = s.GetSavedSchema(typeof(VoxelOctree));

            if (blurSchema < 2)
            {
                // we are upgrading. This is set after base type is constructed.
                _voxelHalfSize = s.ReadDouble();
                ComputeRootHalfSize();
            }


            _buckets = s.ReadDictionaryValueDictionaryValueValue<ulong, MortonCode, int>();

            if(blurSchema < 1)
                _outerIndices = s.ReadHashSet<int>();

            if (blurSchema < 2)
            {
                _buckets.Clear();
                _nodes.Clear();
                _outerIndices.Clear();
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
            s.WriteDictionaryValueDictionaryValueValue(_buckets);
        }

        public override void Clear()
        {
            base.Clear();
            _buckets.Clear();
        }

        protected override IEnumerable<int> GetIndicesInBucket(ulong bucketCode) => _buckets[bucketCode].Values;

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

            var mortonCodes = ComputeMortonCodes(pts);

            var indices = returnIndices ? new List<int>() : null;

            var hasSingleDir = directions != null && directions.Count == 1;

            var newBuckets = new List<ulong>();
            for (var i = 0; i < pts.Count; i++)
            {

                var mortonCode = mortonCodes[i];
                var pointIndex = _points.Count;
                if (mortonCode.Low == 0)
                {
                    // this point is outside the bounds of the octree
                    _outerIndices.Add(pointIndex);
                }
                else
                {
                    // add the point to the bucket
                    var bucketCode = mortonCode.GetBucketCode();

                    if (_buckets.TryGetValue(bucketCode, out var bucket))
                    {
                        // check if we have this point already
                        if (bucket.TryGetValue(mortonCode, out var similarIndex))
                        {
                            // we have another point there
                            // this makes me iffy about using voxels as oct-trees
                            if (boundaryIndices != null && boundaryIndices.Contains(i))
                                _boundaryIndices.Add(similarIndex);
                            continue;
                        }
                        else
                            bucket.Add(mortonCode, pointIndex);
                    }
                    else
                    {
                        bucket = new Dictionary<MortonCode, int>{{ mortonCode, pointIndex }};
                        _buckets.Add(bucketCode, bucket);
                        newBuckets.Add(bucketCode);
                    }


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
        /// <param name="octreeToMerge">The other octree.</param>
        public override void MergeOctree(IOctree octreeToMerge)
        {
            _boundingBox = null;

            //because we decided its okay to not have an octree that contains duplicate points with a different fine system,
            //we can just iterate over other's known buckets (which necessarily supports being able to merge)
            //iterate over other's buckets
            //for every one of the other's bucket
            //  - if we don't have the bucket, add the entirety of the other's bucket to our octree
            //  - Else we have the bucket, so for every voxel in the other's bucket
            //      - if we don't have the voxel in our corresponding bucket then
            //          - add a deep copy of the voxel to our octree and it's morton code to our bucket
            //      - else we already have that voxel

            if (octreeToMerge is VoxelOctree other && other._voxelHalfSize == _voxelHalfSize)
            {
                TrimToCommonMetadata(octreeToMerge, out var otherDirs, out var otherIntens, out var otherErrs, out var otherQuas, out var otherBnds);
                var newBuckets = new List<ulong>();

                foreach (var otherBucket in other._buckets)
                {
                    var bucketCode = otherBucket.Key;
                    if (_buckets.TryGetValue(bucketCode, out var bucket))
                    {
                        foreach (var pair in otherBucket.Value)
                        {
                            //if we don't have the voxel in our corresponding bucket then
                            // - add a deep copy of the voxel to our octree and it's morton code to our bucket
                            // else we already have that voxel
                            var mortonCode = pair.Key;
                            var pointIndex = pair.Value;
                            if (bucket.TryGetValue(mortonCode, out var existingIndex))
                            {
                                if (otherBnds != null && other._boundaryIndices.Contains(pointIndex))
                                    _boundaryIndices.Add(existingIndex);
                            }
                            else
                            {
                                bucket.Add(mortonCode, _points.Count);
                                if (otherBnds != null && other._boundaryIndices.Contains(pointIndex))
                                    _boundaryIndices.Add(_points.Count);
                                _points.Add(other._points[pointIndex]);
                                if (otherDirs != null)
                                    _directions.Add(other._directions[pointIndex]);
                                if (otherIntens != null)
                                    _intensities.Add(other._intensities[pointIndex]);
                                if (otherErrs != null)
                                    _errors.Add(other._errors[pointIndex]);
                                if (otherQuas != null)
                                    _qualities.Add(other._qualities[pointIndex]);
                            }
                        }
                    }
                    else
                    {
                        var newBucket = new Dictionary<MortonCode, int>();
                        _buckets.Add(bucketCode, newBucket);
                        newBuckets.Add(bucketCode);
                        foreach (var pair in otherBucket.Value)
                        {
                            var pointIndex = pair.Value;
                            newBucket.Add(pair.Key, _points.Count);
                            if(otherBnds != null && other._boundaryIndices.Contains(pointIndex))
                                _boundaryIndices.Add(_points.Count);
                            _points.Add(other._points[pointIndex]);
                            if (otherDirs != null)
                                _directions.Add(other._directions[pointIndex]);
                            if (otherIntens != null)
                                _intensities.Add(other._intensities[pointIndex]);
                            if (otherErrs != null)
                                _errors.Add(other._errors[pointIndex]);
                            if (otherQuas != null)
                                _qualities.Add(other._qualities[pointIndex]);
                        }
                    }
                }
                AddParentsAsNeeded(newBuckets);

                //for each point in the other's "outer" points container
                // -add it to our "outer" container
                //Note this necessarily would be causing unsorted feelings if we assume that we fed it sorted octrees.
                //However by the nature of the TMC algorithm, there will never be outer points. There would only
                //instead potentially way too many voxels defining a plane since way too many points are "planar".
                //Its kind of an easy way to tell if something is wrong with the sorting so this psuedo check can be kept.
                var nextId = _points.Count;
                foreach (var otherPointIndex in other._outerIndices)
                {
                    _points.Add(other._points[otherPointIndex]);
                    if (otherDirs != null)
                        _directions.Add(other._directions[otherPointIndex]);
                    if (otherIntens != null)
                        _intensities.Add(other._intensities[otherPointIndex]);
                    if (otherErrs != null)
                        _errors.Add(other._errors[otherPointIndex]);
                    if (otherQuas != null)
                        _qualities.Add(other._qualities[otherPointIndex]);
                    if (otherBnds != null && other._boundaryIndices.Contains(otherPointIndex))
                        _boundaryIndices.Add(nextId);
                    _outerIndices.Add(nextId++);
                }
            }
            else
            {
                AddData(octreeToMerge.GetAllPointsAsReference(), octreeToMerge.GetAllDirectionsAsReference(),
                    octreeToMerge.GetAllIntensitiesAsReference(), octreeToMerge.GetAllErrorsAsReference(),
                    octreeToMerge.GetAllQualitiesAsReference(), octreeToMerge.GetAllBoundaryIndicesAsReference());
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


                // validate all the points in the bucket

                foreach (var point in bucket.Value)
                {
                    var mocode = point.Key;


                    if (mocode.Low == 0 || mocode.High == 0)
                        throw new Exception();
                    // make sure the high word has the sentinel bit
                    if ((mocode.High & 32768) == 0)
                        throw new Exception();
                }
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
                var outputString = new OctreeInfo(2 * _voxelHalfSize, _points.Count, totalPoints, _buckets.Count,
                    maxVoxels, minVoxels, (double)totalPoints / _buckets.Count, _nodes.Count,
                    _rootHalfSize * 2);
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
                            {
                                indexes.Add(validIndex);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // get the voxel bucket
                        var bucketCode = code.GetBucketCode();

                        if (_buckets.TryGetValue(bucketCode, out var bucket) &&
                            bucket.TryGetValue(code, out var validIndex) && _points[validIndex].IsEqualWithinTolerance(point))
                            indexes.Add(validIndex);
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

            var removingCodes = ComputeMortonAndBucketCodes(removingPositions, out var bucketCodes);

            var indexMap = new Dictionary<int, int>();

            // The index map building is synchronous to be thread safe in the deletion stage
            var deletionMapWaiter = BuildDeletionMap(indicesToRemove, indexMap);


            var numCodes = removingCodes.Length;

            // Perform deletion loop on the main thread
            for (var i = 0; i < numCodes; ++i)
            {
                var bucket = bucketCodes[i];
                //removing outer voxels
                if (bucket == 0)
                    _outerIndices.Remove(indicesToRemove[i]);
                else
                {
                    var code = removingCodes[i];
                    _buckets[bucket].Remove(code);
                }
            }

            var uniqueBucketCodes = new HashSet<ulong>(bucketCodes);
            foreach (var code in uniqueBucketCodes)
            {
                // Don't remove it if we didn't have a bucket in the first place
                if (code == 0) continue;

                // still has code
                if (_buckets[code].Count > 0) continue;

                _buckets.Remove(code);
                var toDestroyCode = code;

                while (toDestroyCode > 1)
                {
                    // Get this voxel's child mask via last 3 bits of its morton code
                    var childMaskIndex = (byte)(toDestroyCode & 0b111);

                    // move up a parent layer
                    toDestroyCode >>= 3;


                    // I think I can safely assume that there's no chance of the hash not being there
                    var childMask = _nodes[toDestroyCode];

                    var newChildMask = (byte)(~(1 << childMaskIndex) & childMask);


                    if (newChildMask == 0)
                    {
                        // no more children are found
                        _nodes.Remove(toDestroyCode);
                        // go up a parent level
                    }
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
            var newPtMorCodes = ComputeMortonAndBucketCodes(newPointsWeCareAbout, out var newBktCodes);


            for (var i = 0; i < newIndicesWeAreGoingToOverwrite.Count; ++i)
            {
                var bucketId = newBktCodes[i];
                if (bucketId == 0)
                {
                    // this is an outer voxel. The old one needs to be removed and the new one added.
                    _outerIndices.Remove(oldIndicesWeCareAbout[i]);
                    _outerIndices.Add(newIndicesWeAreGoingToOverwrite[i]);
                }
                else
                {
                    var newMorCode = newPtMorCodes[i];
                    var bucket = _buckets[bucketId];
                    bucket[newMorCode] = newIndicesWeAreGoingToOverwrite[i];
                }

            }


            return indexMap;
        }

        public readonly struct OctreeInfo
        {
            private readonly double VoxelSize;
            private readonly int NumberOfPoints;
            private readonly int NumberOfVoxels;
            private readonly int NumberOfBuckets;
            private readonly int MaximumVoxelsInABucket;
            private readonly int MinimumVoxelsInABucket;
            private readonly double AverageVoxelsInABucket;
            private readonly int NumberOfNodes;
            private readonly double MaxOctreeSize;


            public OctreeInfo(double voxSize, int numPts, int numVox, int numBuck, int maxVox, int minVox, double avgVox,
                int numNodes, double maxSize)
            {
                VoxelSize = voxSize;
                NumberOfPoints = numPts;
                NumberOfVoxels = numVox;
                NumberOfBuckets = numBuck;
                MaximumVoxelsInABucket = maxVox;
                MinimumVoxelsInABucket = minVox;
                AverageVoxelsInABucket = avgVox;
                NumberOfNodes = numNodes;
                MaxOctreeSize = maxSize;
            }

            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.AppendLine(string.Format("Voxel Size: {0}", VoxelSize));
                sb.AppendLine(string.Format("Number of Points: {0}", NumberOfPoints));
                sb.AppendLine(string.Format("Number of Voxels: {0}", NumberOfVoxels));
                sb.AppendLine(string.Format("Number Of Buckets: {0}", NumberOfBuckets));
                sb.AppendLine(string.Format("Max Voxels in a bucket: {0}", MaximumVoxelsInABucket));
                sb.AppendLine(string.Format("Min Voxels in a bucket: {0}", MinimumVoxelsInABucket));
                sb.AppendLine(string.Format("Avg Voxels per bucket: {0}", AverageVoxelsInABucket));
                sb.AppendLine(string.Format("Number of Nodes: {0}", NumberOfNodes));
                sb.AppendLine(string.Format("Max Sorted Octree Size: {0}", MaxOctreeSize));

                return sb.ToString();
            }
        }
    }
}
