/*
 * Stores a point cloud as an octree over a cube centered at the origin, with optional per-point
 * channels (directions, intensities, errors, qualities, boundary flags) kept as lists that share
 * indices with the point list. Node codes start at 1 for the root and gain three octant bits per
 * level, so a child is (parent << 3) | octant. _nodes maps each internal code to a bitmask of its
 * existing children, while codes with bit 63 set are 21-level buckets whose point indices come
 * from the abstract GetIndicesInBucket. Insertion helpers compute bucket codes, and
 * AddParentsAsNeeded links those buckets up to the root; removal runs PrepForIndexRemoval and then
 * BuildDeletionMap, which compacts the lists and reports which points moved. The spatial queries
 * (box, sphere, half-spaces, plane slab, closest to a ray) recurse from code 1 and prune nodes by
 * their bounds, then scan _outerIndices linearly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GARSALIA.Core.ExtensionMethods;

// ReSharper disable LoopCanBeConvertedToQuery

namespace GARSALIA.Core
{
    /// <summary>
    /// The BlurSerializer constructor compares the saved schema with this number. Schema 2 data
    /// carries every field, schema 1 data lacks the voxel half size, and schema 0 data also lacks
    /// the outer indices.
    /// </summary>
    [Blur("OctreeBase", 2)]
    public abstract class OctreeBase : IBlurSerializable, IOctree
    {
        /// <summary>
        /// Maps each internal node's code to a byte whose bit i is set when child octant i exists;
        /// the root is code 1. AddParentsAsNeeded only adds parent codes, never bucket codes (bit
        /// 63 set), so every query checks IsBucket before it indexes this dictionary.
        /// </summary>
        protected readonly Dictionary<ulong, byte> _nodes;
        protected double _voxelHalfSize;    // keep around because doubles are required for our build precision

        /// <summary>
        /// Point positions. _directions, _intensities, _errors and _qualities, when non-null, hold
        /// one entry per point at the same index, and BuildDeletionMap moves every list in step to
        /// keep that alignment.
        /// </summary>
        protected List<NVector3> _points;
        /// <summary>
        /// Indices into _points of the points flagged as boundary, or null when the cloud has no
        /// boundary channel. During deletion it is remapped by value rather than by position.
        /// </summary>
        protected HashSet<int>? _boundaryIndices;
        protected List<NVector3f>? _directions;
        protected List<byte>? _intensities;
        protected List<double>? _errors;
        protected List<byte>? _qualities;
        /// <summary>
        /// Indices of points that the queries treat as lying outside the root cube. These points
        /// have no place in the tree, so each query scans them linearly after the tree walk.
        /// </summary>
        protected HashSet<int> _outerIndices;

        /// <summary>
        /// Computed lazily by GetBoundingBox and reset to null when points are cleared or removed,
        /// so the next call recomputes it.
        /// </summary>
        protected BoundingBox? _boundingBox;
        /// <summary>
        /// Half the edge length of the root cube, which is centered at the origin. It is derived
        /// from _voxelHalfSize by ComputeRootHalfSize and must be recomputed whenever that value
        /// changes.
        /// </summary>
        protected double _rootHalfSize;

        /// <summary>
        /// √3 times a cube's half size is the distance from its center to a corner, so the searches
        /// use it as the radius of a sphere that encloses a node.
        /// </summary>
        private const double Root3 = 1.7320508075688772;    // Math.Sqrt(3.0);

        // this enum is octant bits (see GetOctant)
        private const byte BottomSouthwest = 0b000;
        /// <summary>
        /// Bit 2 is set for x at or above the center (east), bit 1 for y at or above it (north),
        /// and bit 0 for z at or above it (top). BottomSouthwest is therefore the all-lower corner,
        /// 0b000.
        /// </summary>
        private const byte TopSouthwest = 0b001;
        private const byte BottomNorthwest = 0b010;
        private const byte TopNorthwest = 0b011;
        private const byte BottomSoutheast = 0b100;
        private const byte TopSoutheast = 0b101;
        private const byte BottomNortheast = 0b110;
        private const byte TopNortheast = 0b111;

        public abstract Dictionary<int, int> RemoveIndices(int[] indicesToRemove);

        public abstract List<int> AddData(IReadOnlyList<NVector3> pts,
            IReadOnlyList<NVector3f>? directions = null,
            IReadOnlyList<byte>? intensities = null,
            IReadOnlyList<double>? errors = null,
            IReadOnlyList<byte>? qualities = null,
            HashSet<int>? boundaryIndices = null,
            bool returnIndices = false);

        public abstract void MergeOctree(IOctree other);

        public abstract int[] GetIndicesFromPoints(List<NVector3> pts);


        /// <summary>
        /// Setting Metadata creates an empty list for each requested channel and leaves the others
        /// null. ComputeRootHalfSize has to run after _voxelHalfSize is assigned because it reads
        /// that field.
        /// </summary>
        protected OctreeBase(CloudMetadata metadata, double voxelSize)
        {
            _voxelHalfSize = voxelSize / 2;
            _nodes = new Dictionary<ulong, byte>();
            _points = new List<NVector3>();
            _outerIndices = new HashSet<int>();
            Metadata = metadata;
            ComputeRootHalfSize();
        }

        #region [Serialization]

        /// <summary>
        /// Reads fields in exactly the order Serialize writes them, so a change to either method
        /// must be mirrored in the other. Data older than schema 2 gets a voxel half size of 0.125,
        /// and data older than schema 1 gets an empty outer set. The root half size is recomputed
        /// here, and the bounding box is recomputed lazily on first use.
        /// </summary>
        protected OctreeBase(BlurSerializer s)
        {
            var schema = s.GetSavedSchema(typeof(OctreeBase));
            if (schema > 1)
                _voxelHalfSize = s.ReadDouble();
            else
                _voxelHalfSize = 0.125;
            _nodes = s.ReadDictionary<ulong, byte>();
            _points = s.ReadList<NVector3>();
            _directions = s.ReadList<NVector3f>();
            _intensities = s.ReadList<byte>();
            _errors = s.ReadList<double>();
            _qualities = s.ReadList<byte>();
            _boundaryIndices = s.ReadHashSet<int>();
            _outerIndices = schema > 0 ? s.ReadHashSet<int>() : new HashSet<int>();
            ComputeRootHalfSize();
        }

        /// <summary>
        /// Copy constructor: every collection gets its own instance, so later edits to one octree
        /// do not show in the other, and the boundary set keeps the source's comparer. The Metadata
        /// flags follow automatically because they are derived from which lists are non-null.
        /// </summary>
        protected OctreeBase(OctreeBase other)
        {
            _voxelHalfSize = other._voxelHalfSize;
            _nodes = new Dictionary<ulong, byte>(other._nodes);
            _points = other._points.ToList();
            _directions = other._directions?.ToList();
            _intensities = other._intensities?.ToList();
            _errors = other._errors?.ToList();
            _qualities = other._qualities?.ToList();
            if (other._boundaryIndices != null)
                _boundaryIndices = new HashSet<int>(other._boundaryIndices, other._boundaryIndices.Comparer);
            _outerIndices = new HashSet<int>(other._outerIndices);
            _boundingBox = other._boundingBox;
            _rootHalfSize = other._rootHalfSize;
        }

        /// <summary>
        /// Writes the schema 2 layout in the same order the BlurSerializer constructor reads it.
        /// Metadata lists that are null are passed to the serializer as they are.
        /// </summary>
        public virtual void Serialize(BlurSerializer s)
        {
            s.Write(_voxelHalfSize);
            s.Write(_nodes);
            s.Write(_points);
            s.Write(_directions);
            s.Write(_intensities);
            s.Write(_errors);
            s.Write(_qualities);
            s.Write(_boundaryIndices);
            s.Write(_outerIndices);
        }

        #endregion [Serialization]


        /// <summary>
        /// 26 halvings separate the root from a voxel: 21 levels down to a bucket and 5 more inside
        /// it. Example: voxelSize 0.25 gives _voxelHalfSize 0.125 and a root half size of 0.125 ×
        /// 2^26 = 8,388,608, so points must lie in [-8388608, 8388608) on each axis to enter the
        /// tree.
        /// </summary>
        protected void ComputeRootHalfSize()
        {
            _rootHalfSize = _voxelHalfSize * Math.Pow(2, 21 + 5);
        }




        #region [ Get All Data and Metadata ]

        public int PointCount => _points.Count;

        /// <summary>
        /// The AsReference getters return the live collections, so changing them changes this
        /// octree and can break its alignment with _points or the tree. The AsCopy variants return
        /// independent collections.
        /// </summary>
        public HashSet<int>? GetAllBoundaryIndicesAsReference() => _boundaryIndices;
        public List<NVector3> GetAllPointsAsReference() => _points;
        public HashSet<int> GetOuterIndicesAsReference() => _outerIndices;
        public List<NVector3f>? GetAllDirectionsAsReference() => _directions;
        public List<byte>? GetAllIntensitiesAsReference() => _intensities;
        public List<double>? GetAllErrorsAsReference() => _errors;
        /// <summary>
        /// GetRange copies count entries starting at idx and throws if the range runs past the end;
        /// a cloud without errors gives null.
        /// </summary>
        public List<double>? GetErrorsStartingFromIndex(int idx, int count) => _errors?.GetRange(idx, count);
        public List<byte>? GetAllQualitiesAsReference() => _qualities;

        /// <summary>
        /// The copy keeps the source set's comparer; the result is null when the boundary channel
        /// is absent.
        /// </summary>
        public HashSet<int>? GetAllBoundaryIndicesAsCopy() =>
            _boundaryIndices == null ? null : new HashSet<int>(_boundaryIndices, _boundaryIndices.Comparer);

        /// <summary>
        /// Returns a new array sorted ascending, or null when there is no boundary channel; the set
        /// itself stays unordered.
        /// </summary>
        public int[]? GetSortedBoundaryIndices()
        {
            if (_boundaryIndices == null)
                return null;

            var indices = _boundaryIndices.ToArray();
            Array.Sort(indices);
            return indices;
        }

        public List<NVector3> GetAllPointsAsCopy() => _points.ToList();
        public List<NVector3> GetAllBoundaryPointsAsCopy() => _boundaryIndices.Select(idx => _points[idx]).ToList();
        /// <summary>
        /// Returns a new list of every point from index to the end, so index equal to PointCount
        /// gives an empty list.
        /// </summary>
        public List<NVector3> GetPointsStartingFromIndex(int index) => _points.GetRange(index, _points.Count - index);
        public List<NVector3f>? GetAllDirectionsAsCopy() => _directions?.ToList();
        /// <summary>
        /// The count is taken from _points, so this relies on _directions being the same length as
        /// _points.
        /// </summary>
        public List<NVector3f>? GetDirectionsStartingFromIndex(int index) => _directions?.GetRange(index, _points.Count - index);
        public List<byte>? GetAllIntensitiesAsCopy() => _intensities?.ToList();
        public List<byte>? GetIntensitiesStartingFromIndex(int index, int count) => _intensities?.GetRange(index, count);
        public List<double>? GetAllErrorsAsCopy() => _errors?.ToList();
        public List<byte>? GetAllQualitiesAsCopy() => _qualities?.ToList();
        public List<byte>? GetQualitiesStartingFromIndex(int idx, int count) => _qualities?.GetRange(idx, count);

        public NVector3 GetPointAtIndex(int idx) => _points[idx];
        public NVector3f GetDirectionAtIndex(int idx) => _directions[idx];

        /// <summary>
        /// Output follows the enumeration order of indices, a repeated index gives a repeated
        /// entry, and an out-of-range index throws from the list indexer.
        /// </summary>
        public List<NVector3> GetPointsForIndices(ICollection<int> indices)
        {
            return indices
                .Select(i => _points[i])
                .ToList();
        }

        /// <summary>
        /// Returns null rather than an empty list when the cloud has no directions, which lets
        /// callers tell a missing channel from an empty selection.
        /// </summary>
        public List<NVector3f>? GetDirectionsForIndices(ICollection<int> indices)
        {
            return _directions == null
                ? null
                : indices
                    .Select(i => _directions[i])
                    .ToList();
        }

        public List<byte>? GetIntensitiesForIndices(IEnumerable<int> indices)
        {
            return _intensities == null
                ? null
                : indices
                    .Select(i => _intensities[i])
                    .ToList();
        }

        public List<byte>? GetQualitiesForIndices(IEnumerable<int> indices)
        {
            return _qualities == null ? null : indices.Select(i => _qualities[i]).ToList();
        }

        public double GetError(int index) => _errors[index];

        public List<double>? GetErrorsForIndices(IEnumerable<int> indices)
        {
            return _errors == null
                ? null
                : indices
                    .Select(i => _errors[i])
                    .ToList();
        }

        #endregion [ Get All Data ]




        /// <summary>
        /// Reduces the incoming channels and this octree's channels to those present on both sides.
        /// If this octree lacks a channel, the incoming list is dropped. If this octree has it but
        /// the incoming list is null, the flag is cleared and TrimMetadata deletes this octree's
        /// list. Example: this octree holds Directions and Errors, and the incoming data has
        /// Directions and Intensities. Intensities becomes null and Errors is cleared, so
        /// afterwards both sides carry only Directions.
        /// </summary>
        protected void TrimToCommonMetadata(ref IReadOnlyList<NVector3f>? directions,
            ref IReadOnlyList<byte>? intensities,
            ref IReadOnlyList<double>? errors,
            ref IReadOnlyList<byte>? qualities,
            ref HashSet<int>? boundaries)
        {
            var existingMetadata = Metadata;

            if (!existingMetadata.HasFlag(CloudMetadata.Directions))
                directions = null;
            else if (directions == null)
                existingMetadata &= ~CloudMetadata.Directions;

            if (!existingMetadata.HasFlag(CloudMetadata.Intensities))
                intensities = null;
            else if (intensities == null)
                existingMetadata &= ~CloudMetadata.Intensities;

            if (!existingMetadata.HasFlag(CloudMetadata.Errors))
                errors = null;
            else if (errors == null)
                existingMetadata &= ~CloudMetadata.Errors;

            if (!existingMetadata.HasFlag(CloudMetadata.Qualities))
                qualities = null;
            else if (qualities == null)
                existingMetadata &= ~CloudMetadata.Qualities;

            if (!existingMetadata.HasFlag(CloudMetadata.Boundaries))
                boundaries = null;
            else if (boundaries == null)
                existingMetadata &= ~CloudMetadata.Boundaries;

            // Only removes channels and never creates one, so the data in the channels that remain
            // stays aligned with _points.
            TrimMetadata(existingMetadata);
        }

        /// <summary>
        /// Applies the same trimming to a whole octree being merged in. Its lists are fetched by
        /// reference, so the out values share storage with the incoming octree, and editing them
        /// edits that octree.
        /// </summary>
        protected void TrimToCommonMetadata(IOctree incoming,
            out IReadOnlyList<NVector3f>? directions,
            out IReadOnlyList<byte>? intensities,
            out IReadOnlyList<double>? errors,
            out IReadOnlyList<byte>? qualities,
            out HashSet<int>? boundaries)
        {
            directions = incoming.GetAllDirectionsAsReference();
            intensities = incoming.GetAllIntensitiesAsReference();
            errors = incoming.GetAllErrorsAsReference();
            qualities = incoming.GetAllQualitiesAsReference();
            boundaries = incoming.GetAllBoundaryIndicesAsReference();

            TrimToCommonMetadata(ref directions, ref intensities, ref errors, ref qualities, ref boundaries);
        }




        #region [ Morton & Bucket Codes ]

        /// <summary>
        /// Flags are derived on each read from which channel lists are non-null, so there is no
        /// separate flags field to keep in sync.
        /// </summary>
        public CloudMetadata Metadata
        {
            get
            {
                var metadata = CloudMetadata.None;

                if (_directions != null)
                    metadata |= CloudMetadata.Directions;
                if (_intensities != null)
                    metadata |= CloudMetadata.Intensities;
                if (_errors != null)
                    metadata |= CloudMetadata.Errors;
                if (_qualities != null)
                    metadata |= CloudMetadata.Qualities;
                if (_boundaryIndices != null)
                    metadata |= CloudMetadata.Boundaries;

                return metadata;
            }

            // Assigning replaces every channel: requested ones get fresh empty lists, discarding
            // any existing data, and the rest become null. In this class only the constructor sets
            // it, while the cloud is still empty, so the new lists match _points in length.
            set
            {
                _directions = value.HasFlag(CloudMetadata.Directions) ? new List<NVector3f>() : null;
                _intensities = value.HasFlag(CloudMetadata.Intensities) ? new List<byte>() : null;
                _errors = value.HasFlag(CloudMetadata.Errors) ? new List<double>() : null;
                _qualities = value.HasFlag(CloudMetadata.Qualities) ? new List<byte>() : null;
                _boundaryIndices = value.HasFlag(CloudMetadata.Boundaries) ? new HashSet<int>() : null;
            }
        }

        /// <summary>
        /// Nulls each channel whose flag is missing from metadata; a flag for a channel that is
        /// already null has no effect.
        /// </summary>
        public void TrimMetadata(CloudMetadata metadata)
        {
            if (!metadata.HasFlag(CloudMetadata.Directions))
                _directions = null;
            if (!metadata.HasFlag(CloudMetadata.Intensities))
                _intensities = null;
            if (!metadata.HasFlag(CloudMetadata.Qualities))
                _qualities = null;
            if (!metadata.HasFlag(CloudMetadata.Errors))
                _errors = null;
            if (!metadata.HasFlag(CloudMetadata.Boundaries))
                _boundaryIndices = null;
        }

        /// <summary>
        /// Computes each point's full Morton code and its 21-level bucket code in parallel. Each
        /// iteration writes only its own slot, so no locking is needed. A point outside
        /// [-_rootHalfSize, _rootHalfSize) on any axis gets bucket code 0, and its Morton code
        /// stays at the array's default value. 0 differs from the codes ComputeBucketCodes
        /// produces, which have bit 63 set.
        /// </summary>
        public MortonCode[] ComputeMortonAndBucketCodes(IReadOnlyList<NVector3> pts, out ulong[] bucketCodes)
        {
            var mortonCodes = new MortonCode[pts.Count];
            var buckets = new ulong[pts.Count];
            var startingChildHalfSize = _rootHalfSize / 2;
            var origin = new NVector3();
            Parallel.For(0, pts.Count, i =>
            {
                var point = pts[i];
                // Cells are half-open: GetOctant puts a coordinate equal to a center into the
                // upper half. The root therefore covers [-_rootHalfSize, _rootHalfSize), and a
                // coordinate exactly on the upper edge is rejected.
                if (point.x >= _rootHalfSize || point.y >= _rootHalfSize || point.z >= _rootHalfSize ||
                    point.x < -_rootHalfSize || point.y < -_rootHalfSize || point.z < -_rootHalfSize)
                {
                    buckets[i] = 0;
                    return;
                }

                // NOTE - we are assuming no truly duplicate points (exact x,y,z match). Once 2x always == x and 6n+2 = 2(3n+1),
                // we run into tons of collisions. An exhuastive combination test of doubles exactly halved to zero (including
                // negatives), I found that exactly halving 2 returns 0 for all x,y,z, giving our root bucket 100% collisions
                var locationCode = MortonCode.Root;
                var parentCenter = origin;
                var childHalfSize = startingChildHalfSize;

                // Descends while the child is at least voxel-sized. Child half sizes run from
                // _rootHalfSize / 2 = _voxelHalfSize × 2^25 down to _voxelHalfSize, which is 26
                // levels with one octant appended per level.
                while (childHalfSize >= _voxelHalfSize)
                {
                    var desiredOctant = GetOctant(point, parentCenter);
                    locationCode = locationCode.GetChildMortonCode(desiredOctant);
                    parentCenter = FindNewChildCenterInOctant(parentCenter, desiredOctant, childHalfSize);
                    childHalfSize /= 2;
                }
                mortonCodes[i] = locationCode;
                buckets[i] = locationCode.GetBucketCode();
            });

            bucketCodes = buckets;
            return mortonCodes;
        }

        /// <summary>
        /// Parallel form of ComputeMortonCode. Unlike ComputeMortonAndBucketCodes, out-of-root
        /// points get MortonCode.Invalid here instead of a default value.
        /// </summary>
        public MortonCode[] ComputeMortonCodes(IReadOnlyList<NVector3> pts)
        {
            MortonCode[] mortonCodes = new MortonCode[pts.Count];

            Parallel.For(0, pts.Count, i =>
            {
                mortonCodes[i] = ComputeMortonCode(pts[i]);
            });

            return mortonCodes;
        }

        /// <summary>
        /// Walks the same 26 levels as ComputeMortonAndBucketCodes, starting from the origin with
        /// the root's children at half the root size.
        /// </summary>
        public MortonCode ComputeMortonCode(NVector3 pt)
        {
            if (pt.x >= _rootHalfSize || pt.y >= _rootHalfSize || pt.z >= _rootHalfSize ||
                pt.x < -_rootHalfSize || pt.y < -_rootHalfSize || pt.z < -_rootHalfSize)
            {
                return MortonCode.Invalid;
            }

            var parentCenter = new NVector3();
            var mortonCode = MortonCode.Root;
            var childHalfSize = _rootHalfSize / 2;

            while (childHalfSize >= _voxelHalfSize)
            {
                var desiredOctant = GetOctant(pt, parentCenter);
                mortonCode = mortonCode.GetChildMortonCode(desiredOctant);
                parentCenter = FindNewChildCenterInOctant(parentCenter, desiredOctant, childHalfSize);
                childHalfSize /= 2;
            }

            return mortonCode;
        }
        /// <summary>
        /// Builds only the bucket part of the code. Starting from 1, each level shifts in three
        /// octant bits until the leading 1 reaches bit 63, which takes exactly 21 levels (1 + 21 ×
        /// 3 = 64 bits). Out-of-root points get 0.
        /// </summary>
        protected ulong[] ComputeBucketCodes(IReadOnlyList<NVector3> pts)
        {
            var bucketCodes = new ulong[pts.Count];
            var startingChildHalfSize = _rootHalfSize / 2;

            Parallel.For(0, pts.Count, i =>
            {
                var point = pts[i];
                if (point.x >= _rootHalfSize || point.y >= _rootHalfSize || point.z >= _rootHalfSize ||
                    point.x < -_rootHalfSize || point.y < -_rootHalfSize || point.z < -_rootHalfSize)
                {
                    bucketCodes[i] = 0;
                    return;
                }

                // NOTE - we are assuming no truly duplicate points (exact x,y,z match). Once 2x always == x and 6n+2 = 2(3n+1),
                // we run into tons of collisions. An exhuastive combination test of doubles exactly halved to zero (including
                // negatives), I found that exactly halving 2 returns 0 for all x,y,z, giving our root bucket 100% collisions

                var parentCenter = new NVector3();
                // Example: if the first-level octant is 5 (x and z upper, y lower), the code goes
                // from 1 to (1 << 3) | 5 = 0b1101 = 13. After 21 levels the code is the leading 1
                // followed by 63 octant bits.
                var bucketCode = 1ul;
                var childHalfSize = startingChildHalfSize;
                while ((bucketCode >> 63) == 0)
                {
                    var desiredOctant = GetOctant(point, parentCenter);
                    parentCenter = FindNewChildCenterInOctant(parentCenter, desiredOctant, childHalfSize);
                    childHalfSize /= 2;
                    bucketCode = (bucketCode << 3) | desiredOctant;
                }

                bucketCodes[i] = bucketCode;
            });

            return bucketCodes;
        }

        /// <summary>
        /// Reverses ComputeBucketCodes by replaying the 21 stored octants from the root center,
        /// which arrives at the bucket's center.
        /// </summary>
        public NVector3 GetCenterOfBucket(ulong bucketCode)
        {
            var parentCenter = new NVector3();
            bucketCode <<= 1;       // discard the 1-code; pretend the space is filled from the start
            var childHalfSize = _rootHalfSize / 2;
            // Example: after the initial shift by 1, the first octant moves from bits 62..60 to
            // bits 63..61, where >> 61 reads it. Each later << 3 brings the next octant into the
            // same position.
            for (var i = 0; i < 21; ++i)
            {
                var desiredOctant = (byte) (bucketCode >> 61);      // the child octant desired is always the first 3 bits of the bucket code
                parentCenter = FindNewChildCenterInOctant(parentCenter, desiredOctant, childHalfSize);
                childHalfSize = childHalfSize / 2;
                bucketCode <<= 3;
            }

            return parentCenter;
        }

        /// <summary>
        /// Half the edge length of a bucket, which is 21 halvings of the root, or 32 ×
        /// _voxelHalfSize. With voxelSize 0.25 this is 4, so a bucket is 8 units across.
        /// </summary>
        public double BucketHalfSize => _rootHalfSize / Math.Pow(2, 21);

        /// <summary>
        /// Offsets the parent's center by childHalfSize on each axis: positive where the octant's
        /// bit is set (x is bit 2, y bit 1, z bit 0) and negative otherwise. Any value above 7
        /// throws. The searches pass the loop counter i as the octant, relying on child bit i
        /// meaning this octant.
        /// </summary>
        private static NVector3 FindNewChildCenterInOctant(in NVector3 parentCenter, byte desiredOctant, double childHalfSize)
        {
            return desiredOctant switch
            {
                TopNorthwest =>
                new NVector3(
                    parentCenter.x - childHalfSize,
                    parentCenter.y + childHalfSize,
                    parentCenter.z + childHalfSize),
                TopNortheast =>
                new NVector3(
                    parentCenter.x + childHalfSize,
                    parentCenter.y + childHalfSize,
                    parentCenter.z + childHalfSize),
                TopSouthwest =>
                new NVector3(
                    parentCenter.x - childHalfSize,
                    parentCenter.y - childHalfSize,
                    parentCenter.z + childHalfSize),
                TopSoutheast =>
                new NVector3(
                    parentCenter.x + childHalfSize,
                    parentCenter.y - childHalfSize,
                    parentCenter.z + childHalfSize),
                BottomNorthwest =>
                new NVector3(
                    parentCenter.x - childHalfSize,
                    parentCenter.y + childHalfSize,
                    parentCenter.z - childHalfSize),
                BottomNortheast =>
                new NVector3(
                    parentCenter.x + childHalfSize,
                    parentCenter.y + childHalfSize,
                    parentCenter.z - childHalfSize),
                BottomSouthwest =>
                new NVector3(
                    parentCenter.x - childHalfSize,
                    parentCenter.y - childHalfSize,
                    parentCenter.z - childHalfSize),
                BottomSoutheast =>
                new NVector3(
                    parentCenter.x + childHalfSize,
                    parentCenter.y - childHalfSize,
                    parentCenter.z - childHalfSize),
                _ => throw new InvalidOperationException()
            };
        }

        /// <summary>
        /// Returns pt's octant bits relative to parentCenter. A coordinate equal to the center
        /// counts as the upper side, so every point lands in exactly one child.
        /// </summary>
        private static byte GetOctant(in NVector3 pt, in NVector3 parentCenter)
        {
            if (pt.x < parentCenter.x)
            {
                if (pt.y < parentCenter.y)
                {
                    return pt.z < parentCenter.z ? BottomSouthwest : TopSouthwest;
                }

                return pt.z < parentCenter.z ? BottomNorthwest : TopNorthwest;
            }

            if (pt.y < parentCenter.y)
            {
                return pt.z < parentCenter.z ? BottomSoutheast : TopSoutheast;
            }

            return pt.z < parentCenter.z ? BottomNortheast : TopNortheast;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static bool IsBucket(ulong locationCode)
        {
            // Only a code that has gone through all 21 levels reaches bit 63. An internal node at
            // depth d uses 1 + 3d bits, which is at most 61 bits at depth 20.
            return ((1ul << 63) & locationCode) != 0;
        }

        #endregion [ Morton & Bucket Codes ]

        #region [Data Redistribution]

        /// <summary>
        /// Stores the given set itself, not a copy. It replaces the channel even when it was null,
        /// which turns the Boundaries flag on.
        /// </summary>
        public void SetBoundaryIndices(HashSet<int> indices) => _boundaryIndices = indices;

        /// <summary>
        /// Empties every collection but leaves the channel lists allocated, so Metadata is
        /// unchanged after clearing.
        /// </summary>
        public virtual void Clear()
        {
            _boundingBox = null;
            _points.Clear();
            _directions?.Clear();
            _intensities?.Clear();
            _errors?.Clear();
            _qualities?.Clear();
            _boundaryIndices?.Clear();
            _nodes.Clear();
            _outerIndices.Clear();
        }

        /// <summary>
        /// Averages the directions, converts the result to NVector3 and normalizes it.
        /// NVector3.Invalid is returned when the cloud has no direction channel.
        /// </summary>
        public NVector3 GetAverageDirection()
        {
            return _directions == null
                ? NVector3.Invalid
                : _directions.Avg().ToNVector3().Normalize();
        }

        /// <summary>
        /// Caches the box on first call. Clear and PrepForIndexRemoval reset the cache, and any
        /// other code that changes _points must also reset _boundingBox or a stale box is returned.
        /// </summary>
        public BoundingBox GetBoundingBox() => _boundingBox ?? (_boundingBox = ComputeBounds(_points));

        /// <summary>
        /// An empty cloud yields a degenerate box at the origin rather than an error.
        /// </summary>
        private static BoundingBox ComputeBounds(IList<NVector3> pts)
        {
            if (pts.Count < 1)
                return new BoundingBox(new NVector3(), new NVector3());

            pts.GetMinMaxComponents(out var min, out var max);
            return new BoundingBox(min, max);
        }

        /// <summary>
        /// Links new bucket codes into _nodes by climbing from each one: the parent is code
        /// &gt;&gt; 3 and the child bit is 1 &lt;&lt; (code &amp; 7). If the parent already exists,
        /// only its bit is set and the climb stops, relying on every node already in _nodes being
        /// linked to the root. Otherwise the parent is created and becomes the next code to climb,
        /// until the root is created. The list works as a queue and is overwritten in place.
        /// </summary>
        protected void AddParentsAsNeeded(List<ulong> addedBuckets)
        {
            // SUPER IMPORTANT - doing the following foreach in parallel absolutely screws up the octree (we verified by shuffling
            // the deeperParents array before adding partitions serially, and it built correctly).
            // Also useful to note that it's critical we add parents FIRST, and then objects. Switching the parents & objects add
            // step causes the iteration over our _buckets dictionary to accidentally fracture a user's child list when resizing.
            //
            // DO NOT change this or try to make multithreaded

            var remainingCount = addedBuckets.Count;
            while (remainingCount > 0)
            {
                // remainingCount counts the codes still climbing. A finished entry is replaced
                // with the last active one, and i steps back so the swapped-in code is handled in
                // the same pass.
                for (var i = 0; i < remainingCount; ++i)
                {
                    var node = addedBuckets[i];
                    // Example: the depth-2 code 107 (0b1_101_011) has parent 13 and child bit 1 <<
                    // 3 = 8. Parent 13 has parent 1, the root, with child bit 1 << 5 = 32.
                    var parentCode = node >> 3;
                    var childBitMask = (byte) (1 << (byte) (node & 7));

                    // if the parent already exists, set the child bit and replace the added bucket with a different one to scan on the next loop; 
                    // otherwise, create the parent; if the parent is the root, we're done, otherwise add it to be scanned in the next loop
                    if (_nodes.TryGetValue(parentCode, out var childBits))
                    {
                        _nodes[parentCode] = (byte) (childBitMask | childBits);

                        --remainingCount;
                        addedBuckets[i] = addedBuckets[remainingCount];
                        --i;
                    }
                    else
                    {
                        _nodes.Add(parentCode, childBitMask);
                        // Creating the root ends the climb because code 1 has no parent; 1 >> 3
                        // would give 0.
                        if (parentCode == 1)
                        {
                            --remainingCount;
                            addedBuckets[i] = addedBuckets[remainingCount];
                            --i;
                        }
                        else
                        {
                            addedBuckets[i] = parentCode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Supplied by the derived class: the point indices stored in one bucket.
        /// </summary>
        protected abstract IEnumerable<int> GetIndicesInBucket(ulong bucketCode);

        /// <summary>
        /// Returns the new indices of the data that was removed. Return value will be INT.MaxValue if nothing is removed,
        /// -1 if indices aren't remapped (points removed from end of list)
        /// </summary>
        protected int PrepForIndexRemoval(int[] indicesToRemove, out List<NVector3>? pointsToRemove)
        {
            // The caller's array is sorted in place, and BuildDeletionMap relies on that order
            // because it walks the indices from largest to smallest.
            pointsToRemove = null;
            if (!indicesToRemove.Any())
                return int.MaxValue;

            // must sort ascending
            Array.Sort(indicesToRemove);

            // After sorting, the last element is the largest index, so a single comparison checks
            // every index against the point count.
            if(indicesToRemove[indicesToRemove.Length - 1] >= _points.Count)
                throw new InvalidOperationException("Attempted to delete an index that does not exist in the cloud!");

            // When the count of indices equals the point count, everything is removed: the cloud
            // is cleared and 0 is returned with pointsToRemove left null.
            if (indicesToRemove.Length == _points.Count)
            {
                Clear();
                return 0;
            }

            _boundingBox = null;    // invalidate it since we're deleting a set of points
            // The positions are copied before any list changes, because BuildDeletionMap later
            // moves other points into these slots.
            pointsToRemove = indicesToRemove.Select(i => _points[i]).ToList();
            return -1;
        }

        /// <summary>
        /// Resolves positions to indices through the derived class and then removes them.
        /// removedIndices is the same array object that is passed to RemoveIndices.
        /// </summary>
        public Dictionary<int, int> DeleteDataByPoints(List<NVector3> pts, out int[] removedIndices)
        {
            var indices = GetIndicesFromPoints(pts);
            removedIndices = indices;
            return RemoveIndices(indices);
        }

        protected Task BuildDeletionMap(int[] indicesToRemove, Dictionary<int, int> oldToNewIndexMap)
        {
            // Compacts every per-point list from the largest index down. Trailing indices are
            // removed outright, and every other deleted slot is filled with the current last
            // element. oldToNewIndexMap receives old → new entries only for points that moved. The
            // work runs on a pool thread, so the lists must not be read or written until the
            // returned task completes.
            return Task.Run(() =>
            {
                // Maps a current slot to the original index of the point now in it, so a point
                // that moves twice still gets a single map entry keyed by its original index.
                var altDict = new Dictionary<int, int>();
                var lastIdxToDelete = _points.Count - 1;
                var removeIdx = indicesToRemove.Length - 1;

                // remove as many items from the end of the list as possible while doing the shenanigans below
                while (removeIdx >= 0)
                {
                    // Phase one: while the largest remaining index is also the last slot of the
                    // list, it is removed outright and no element moves.
                    var idxToDelete = indicesToRemove[removeIdx];
                    if (idxToDelete == lastIdxToDelete)
                    {
                        _points.RemoveAt(idxToDelete);
                        _directions?.RemoveAt(idxToDelete);
                        _intensities?.RemoveAt(idxToDelete);
                        _errors?.RemoveAt(idxToDelete);
                        _qualities?.RemoveAt(idxToDelete);

                        _boundaryIndices?.Remove(idxToDelete);

                        --removeIdx;
                        --lastIdxToDelete;
                    }
                    else
                    {
                        break;
                    }
                }

                // remap the list by removing the deletion candidates and replacing them with the final
                // points in the list
                while (removeIdx >= 0)
                {
                    // Example: delete {3, 4} from six points. Phase one stops because 4 is not 5.
                    // Slot 4 gets point 5, giving map 5→4 and altDict {4:5}. Then last is 4, and
                    // slot 3 gets the point now in slot 4, which altDict records as original 5, so
                    // map[5] becomes 3. The result is points 0, 1, 2, 5.
                    var idxToDelete = indicesToRemove[removeIdx];

                    // FastRemove receives the deleted slot and the current last index. The
                    // bookkeeping below treats the element at lastIdxToDelete as moved into
                    // idxToDelete and the list as one shorter.
                    _points.FastRemove(idxToDelete, lastIdxToDelete);
                    _directions?.FastRemove(idxToDelete, lastIdxToDelete);
                    _intensities?.FastRemove(idxToDelete, lastIdxToDelete);
                    _errors?.FastRemove(idxToDelete, lastIdxToDelete);
                    _qualities?.FastRemove(idxToDelete, lastIdxToDelete);

                    // remap boundary indices since we know the old indices that got replaced with what
                    if (_boundaryIndices != null)
                    {
                        // The boundary flag follows the moved point. If that point was flagged,
                        // its new slot is marked; otherwise any flag the deleted point left on the
                        // slot is cleared.
                        if (_boundaryIndices.Remove(lastIdxToDelete))
                            _boundaryIndices.Add(idxToDelete);
                        else
                            _boundaryIndices.Remove(idxToDelete);
                    }

                    // we don't need to test if this fits in the index map since we already have an explicit idx->new idx relationship for it in our oldToNew index map
                    if (altDict.TryGetValue(lastIdxToDelete, out var realOldIdx))
                    {
                        oldToNewIndexMap[realOldIdx] = idxToDelete;
                        altDict.Remove(lastIdxToDelete);
                        altDict.Add(idxToDelete, realOldIdx);
                    }
                    else
                    {
                        oldToNewIndexMap.Add(lastIdxToDelete, idxToDelete);
                        altDict.Add(idxToDelete, lastIdxToDelete);
                    }

                    // lastIdxToDelete falls by one per removal because each removal shortens the
                    // list by one.
                    --lastIdxToDelete;
                    --removeIdx;
                }

                _points.TrimExcess();
                _directions?.TrimExcess();
                _intensities?.TrimExcess();
                _errors?.TrimExcess();
                _qualities?.TrimExcess();
                _boundaryIndices?.TrimExcess();
            });
        }

        #endregion [Data Redistribution]

        #region [ Search Queries ]

        private void GetAllIndicesInNode(ulong searchCode, List<int> indices)
        {
            // Collects every point index under a node without checking positions; it is used once
            // a node is known to lie wholly inside a search region. The code passed in must be a
            // bucket or a key in _nodes.
            if (IsBucket(searchCode))
            {
                indices.AddRange(GetIndicesInBucket(searchCode));
                return;
            }

            // Child codes are (code << 3) | octant, the inverse of how AddParentsAsNeeded derives
            // a parent.
            var parentCode = searchCode << 3;
            var childMask = _nodes[searchCode];

            for (byte i = 0; i < 8; ++i)
            {
                if ((childMask & (1 << i)) == 0)
                    continue;

                var nextChildCode = parentCode | i;
                GetAllIndicesInNode(nextChildCode, indices);
            }
        }

        public int[] GetIndicesMatchingMask(IOctree maskOctree,
            HashSet<MortonCode> maskMortonCodes,
            NTransform candidateTransform,
            NTransform maskTransform)
        {
            // fromTo is built from the two transforms and applied to each point before it is
            // coded; it stays null, leaving points unchanged, when the transforms are equal within
            // tolerance.
            NTransform? fromTo;
            if (!candidateTransform.IsEqualWithinTolerance(maskTransform))
            {
                fromTo = !(maskTransform) * candidateTransform;
                fromTo.Normalize();
            }
            else fromTo = null;

            var outerIndices = maskOctree.GetOuterIndicesAsReference();
            var maskPts = maskOctree.GetAllPointsAsReference();

            // Chunks run in parallel, each with its own result list. Each point is coded with the
            // mask octree's root and voxel size and kept when its code is in maskMortonCodes.
            var results = GarsaliaParallelProcessing.SubdivideListIntoChunks(_points, (a, b) =>
            {
                var chunkResults = new List<int>(b - a);
                for (; a < b; ++a)
                {
                    var pt = fromTo == null ? _points[a] : fromTo * _points[a];
                    var pointCode = maskOctree.ComputeMortonCode(pt);

                    // point isn't masked; skip it
                    if (!maskMortonCodes.Contains(pointCode)) continue;
                    // A point outside the mask's root cube gets MortonCode.Invalid. It is accepted
                    // only if Invalid is in the mask set, which the check above requires, and it
                    // equals one of the mask's outer points within tolerance.
                    if (pointCode == MortonCode.Invalid)
                    {
                        foreach (var outerIdx in outerIndices)
                        {
                            if (maskPts[outerIdx].IsEqualWithinTolerance(pt))
                            {
                                chunkResults.Add(a);
                                break;
                            }
                        }
                    }
                    else
                    {
                        chunkResults.Add(a);
                    }
                }

                return chunkResults;
            });

            // sum up all results from all threads
            var resultSize = results.Sum(one => one.Count);
            var finalResults = new List<int>(resultSize);
            foreach (var one in results)
                finalResults.AddRange(one);

            return finalResults.GetInternalArray();
        }

        /// <summary>
        /// Walks the tree from the root cube, then checks outer points if the box can reach outside
        /// the root. An empty cloud returns an empty list, and the _nodes check avoids indexing a
        /// missing root when every point is outer.
        /// </summary>
        public List<int> GetIndicesInBoundingBox(BoundingBox box)
        {
            var results = new List<int>();
            if (PointCount == 0)
                return results;

            if (_nodes.Any())
                GetIndicesInBoundingBox(1, new NVector3(), _rootHalfSize, box, ref results);

            // check the outer indices
            if (_outerIndices.Any())
            {
                var rootBox = new BoundingBox(new NVector3(), _rootHalfSize);

                // if the search box lies entirely inside the root, no outer point can be in it
                if (rootBox.IsPointInBox(box.MinPt) && rootBox.IsPointInBox(box.MaxPt))
                    return results;

                // do a lame linear search through the data
                results.AddRange(_outerIndices.Where(index => box.IsPointInBox(_points[index])));
            }
            
            return results;
        }

        /// <summary>
        /// Each node is the cube searchCenter ± searchHalfSize. A node is skipped if box misses it
        /// on any axis and taken whole if it lies inside box. Otherwise it is split: a bucket tests
        /// each point, and an internal node recurses into its existing children at half the size.
        /// </summary>
        private void GetIndicesInBoundingBox(ulong searchCode, in NVector3 searchCenter, double searchHalfSize, BoundingBox box, ref List<int> indices)
        {
            var nodeMin = new
            {
                x = searchCenter.x - searchHalfSize,
                y = searchCenter.y - searchHalfSize,
                z = searchCenter.z - searchHalfSize
            };

            // The min side is tested first, so the max corner is only computed for nodes that
            // might still overlap.
            if (nodeMin.x > box.MaxPt.x) return;
            if (nodeMin.y > box.MaxPt.y) return;
            if (nodeMin.z > box.MaxPt.z) return;

            var nodeMax = new
            {
                x = searchCenter.x + searchHalfSize,
                y = searchCenter.y + searchHalfSize,
                z = searchCenter.z + searchHalfSize
            };

            if (nodeMax.x < box.MinPt.x) return;
            if (nodeMax.y < box.MinPt.y) return;
            if (nodeMax.z < box.MinPt.z) return;
            // Example: for box [0,10]³, a node centered at (4,4,4) with half size 2 spans [2,6]³.
            // It lies inside the box, so all its points are added without a per-point test.
            if (nodeMax.x <= box.MaxPt.x && nodeMax.y <= box.MaxPt.y && nodeMax.z <= box.MaxPt.z &&
                nodeMin.x >= box.MinPt.x && nodeMin.y >= box.MinPt.y && nodeMin.z >= box.MinPt.z)
            {
                GetAllIndicesInNode(searchCode, indices);
                return;
            }

            if (IsBucket(searchCode))
            {
                foreach (var idx in GetIndicesInBucket(searchCode))
                {
                    if (box.IsPointInBox(_points[idx]))
                        indices.Add(idx);
                }
                return;
            }

            var node = _nodes[searchCode];
            var nodeChildHalfSize = searchHalfSize / 2;

            var nodeChild = searchCode << 3;
            for (byte i = 0; i < 8; ++i)
            {
                if ((node & (1 << i)) == 0)
                    continue;

                var searchNode = nodeChild | i;
                var newSearchCenter = FindNewChildCenterInOctant(searchCenter, i, nodeChildHalfSize);
                GetIndicesInBoundingBox(searchNode, newSearchCenter, nodeChildHalfSize, box, ref indices);
            }
        }

        public List<int> GetIndicesInRadius(NVector3 center, double searchRadius)
        {
            // A point qualifies when its distance from center is at most searchRadius. s = r / √3
            // is the half size of the largest axis-aligned cube centered on center that fits
            // inside the sphere, and the recursion uses it to take whole nodes.
            Debug.Assert(searchRadius > 0);
            var results = new List<int>();
            if (PointCount == 0)
                return results;

            var searchRadiusSquared = searchRadius * searchRadius;
            var s = searchRadius / Root3;

            if (_nodes.Any())
                GetIndicesInRadius(1, new NVector3(), _rootHalfSize, center, searchRadius, searchRadiusSquared, s, results);

            // The sphere can reach past the root cube only if center's largest absolute coordinate
            // plus the radius exceeds the root half size; otherwise the outer points are skipped.
            var rootCornerDist = center.AbsoluteValue().GetLargestComponent() + searchRadius;
            if (rootCornerDist > _rootHalfSize)
            {
                foreach (var idx in _outerIndices)
                {
                    if (_points[idx].SquaredDistance(center) <= searchRadiusSquared)
                        results.Add(idx);
                }
            }

            return results;
        }

        private void GetIndicesInRadius(
            ulong locationCode,         // the index of the node we're looking at; for things like determining it's part of a deletion mask, accessing data
            in NVector3 nodeCenter,     // position in space of this node
            double nodeHalfSize,        // half size of the node; distance to travel on an axis from center from -halfSize to halfSize on each edge
            in NVector3 sphereCenter,   // position of the search sphere for early-out (if node bounds are smaller than radius) or comparison if this is a leaf node
            double searchRadius,        // radius of the search sphere
            double searchRadiusSquared, // squared radius of the search sphere, as repeatedly comparing squared distances is less work for the CPU
            double s,                   // (r/sqrt(3)); simplifies some vector math for early-outs
            List<int> indices           // list of indices that exist within the radius of the search sphere
        )
        {
            // Rejects the node when the center distance on some axis exceeds radius plus half
            // size, meaning the sphere's bounding cube misses the node. Nodes that pass can still
            // miss the sphere near its corners, and those are filtered point by point.
            var searchRadiusPlusNodeHalfSize = searchRadius + nodeHalfSize;

            var xDist = Math.Abs(nodeCenter.x - sphereCenter.x);
            if (xDist > searchRadiusPlusNodeHalfSize) return;

            var yDist = Math.Abs(nodeCenter.y - sphereCenter.y);
            if (yDist > searchRadiusPlusNodeHalfSize) return;

            var zDist = Math.Abs(nodeCenter.z - sphereCenter.z);
            if (zDist > searchRadiusPlusNodeHalfSize) return;

            // If every axis distance is at most s − halfSize, each corner lies within s per axis
            // and so within √3·s = r. Example: r = 17.32 gives s ≈ 10. A node with half size 2
            // whose center is 8 away on each axis has corners at most 10 away per axis, so it is
            // taken whole. When halfSize exceeds s, hole is negative and the node is never taken
            // whole.
            var hole = s - nodeHalfSize;
            if (xDist <= hole && yDist <= hole && zDist <= hole)
            {
                GetAllIndicesInNode(locationCode, indices);
                return;
            }

            if (IsBucket(locationCode))
            {
                foreach (var idx in GetIndicesInBucket(locationCode))
                {
                    if (sphereCenter.SquaredDistance(_points[idx]) <= searchRadiusSquared)
                        indices.Add(idx);
                }
                return;
            }
            else
            {
                var node = _nodes[locationCode];
                var nodeChildHalfSize = nodeHalfSize / 2;
                var nodeChild = locationCode << 3;
                for (byte i = 0; i < 8; ++i)
                {
                    if ((node & (1 << i)) == 0)
                        continue;

                    var searchNode = nodeChild | i;
                    var newSearchCenter = FindNewChildCenterInOctant(nodeCenter, i, nodeChildHalfSize);
                    GetIndicesInRadius( searchNode,
                                        newSearchCenter,
                                        nodeChildHalfSize,
                                        sphereCenter,
                                        searchRadius,
                                        searchRadiusSquared,
                                        s,
                                        indices);
                }
            }
        }

        /// <summary> Requires a, b, c, and d are the same length </summary>
        public List<int> GetIndicesAbovePlanes(IReadOnlyList<double> a, IReadOnlyList<double> b, IReadOnlyList<double> c, IReadOnlyList<double> d)
        {
            // A point qualifies when a[j]·x + b[j]·y + c[j]·z + d[j] > 0 for every plane j; the
            // test is strict, so points on a plane are excluded. With zero planes every point
            // qualifies, both here and in the recursion.
            var results = new List<int>();
            if (PointCount == 0)
                return results;

            if (_nodes.Any())
                GetIndicesAbovePlanes(1, new NVector3(), _rootHalfSize, a, b, c, d, results);

            foreach (var i in _outerIndices)
            {
                var pt = _points[i];
                var allAbove = true;
                for (var j = 0; j < a.Count; ++j)
                {
                    if (a[j]*pt.x + b[j]*pt.y + c[j]*pt.z + d[j] > 0)
                        continue;

                    allAbove = false;
                    break;
                }
                if (allAbove)
                    results.Add(i);
            }

            return results;
        }

        private void GetIndicesAbovePlanes(
            ulong searchCode,                   // the index of the node we're looking at; for things like determining it's part of a deletion mask, accessing data
            in NVector3 searchCenter,           // position in space of this node
            double searchHalfSize,              // half size of the node; distance to travel on an axis from center from -halfSize to halfSize on each edge
            IReadOnlyList<double> a,            // x coefficient of the plane (other points must have a positive value)
            IReadOnlyList<double> b,            // y coefficient of the plane (other points must have a positive value)
            IReadOnlyList<double> c,            // z coefficient of the plane (other points must have a positive value)
            IReadOnlyList<double> d,            // absolute value for plane equation (other points must have a positive value) x * a + y * b + z * c + d
            List<int> indices                   // list of indices that lie above all planes
        )
        {
            // √3·halfSize bounds how far the plane expression can change between a node's center
            // and its corners when (a, b, c) is a unit vector. Under that condition, a center
            // value below −bound puts the whole node below that plane, and a value above +bound
            // for every plane means the whole node qualifies.
            var nodeCenterToCorner = Root3 * searchHalfSize;
            // Each call allocates its own array, so the values at this node's center are not
            // shared with other recursive calls.
            var sdfs = new double[a.Count];

            for (var i = 0; i < a.Count; ++i)
            {
                sdfs[i] = a[i] * searchCenter.x + b[i] * searchCenter.y + c[i] * searchCenter.z + d[i];
                if (sdfs[i] < -nodeCenterToCorner) return;
            }

            if (sdfs.All(ncp => ncp > nodeCenterToCorner))
            {
                GetAllIndicesInNode(searchCode, indices);
                return;
            }

            if (IsBucket(searchCode))
            {
                foreach (var pointIdx in GetIndicesInBucket(searchCode))
                {
                    var pt = _points[pointIdx];
                    var allAbove = true;
                    for (var i = 0; i < a.Count; ++i)
                    {
                        if (pt.x * a[i] + b[i] * pt.y + c[i] * pt.z + d[i] > 0)
                            continue;

                        allAbove = false;
                        break;
                    }

                    if (allAbove)
                        indices.Add(pointIdx);
                }

                return;
            }

            var childMask = _nodes[searchCode];
            var childHalfSize = searchHalfSize / 2;
            var childCode = searchCode << 3;
            for (byte i = 0; i < 8; ++i)
            {
                if ((childMask & (1 << i)) == 0)
                    continue;

                var nextChildCode = childCode | i;
                var newSearchCenter = FindNewChildCenterInOctant(searchCenter, i, childHalfSize);
                GetIndicesAbovePlanes(  nextChildCode,
                                        newSearchCenter,
                                        childHalfSize,
                                        a,
                                        b,
                                        c,
                                        d,
                                        indices);
            }
        }

        /// <summary>
        /// Returns the indices of points with |a·x + b·y + c·z + d| ≤ distance, a slab around the
        /// plane. The value is a true distance when (a, b, c) is a unit vector.
        /// </summary>
        public List<int> GetIndicesWithinDistanceOfPlane(double a, double b, double c, double d, double distance)
        {
            var results = new List<int>();
            if (PointCount == 0)
                return results;

            if (_nodes.Any())
                GetIndicesWithinDistanceOfPlane(1, a, b, c, d, new NVector3(), _rootHalfSize, distance, results);

            foreach (var i in _outerIndices)
            {
                var pt = _points[i];
                var ptDistFromPlane = Math.Abs(a * pt.x + b * pt.y + c * pt.z + d);
                if (ptDistFromPlane <= distance)
                    results.Add(i);
            }

            return results;
        }

        private void GetIndicesWithinDistanceOfPlane(ulong parentCode, double a, double b, double c, double d, in NVector3 parentCenter, double parentHalfSize, double distance, List<int> indices)
        {
            var distFromCenterOfNodeToPlane = Math.Abs(a * parentCenter.x + b * parentCenter.y + c * parentCenter.z + d);
            // Subtracting √3·halfSize gives a lower bound on the expression's magnitude anywhere
            // in the node, given a unit normal; if even that exceeds distance, the node is
            // skipped. There is no whole-node shortcut, so every bucket that survives tests its
            // points.
            distFromCenterOfNodeToPlane -= Root3 * parentHalfSize;
            if (distFromCenterOfNodeToPlane > distance)
                return;

            if (IsBucket(parentCode))
            {
                foreach (var i in GetIndicesInBucket(parentCode))
                {
                    var pt = _points[i];
                    var ptDistFromPlane = Math.Abs(a * pt.x + b * pt.y + c * pt.z + d);
                    if (ptDistFromPlane <= distance)
                        indices.Add(i);
                }

                return;
            }

            var node = _nodes[parentCode];
            var nodeChild = parentCode << 3;
            var nodeChildHalfSize = parentHalfSize / 2;

            for (byte i = 0; i < 8; ++i)
            {
                if ((node & (1 << i)) == 0)
                    continue;

                var searchNode = nodeChild | i;
                var newSearchCenter = FindNewChildCenterInOctant(parentCenter, i, nodeChildHalfSize);
                GetIndicesWithinDistanceOfPlane(searchNode, a, b, c, d, newSearchCenter, nodeChildHalfSize, distance, indices);
            }
        }

        /// <summary>
        /// Finds the point with the smallest DistanceFromRayToPoint, or returns -1 for an empty
        /// cloud. The tree walk sets the best distance first, and the outer points are then
        /// compared against it; ties keep the point found first.
        /// </summary>
        public int GetClosestIndexToRay(Ray rayInCloud)
        {
            if (PointCount == 0)
                return -1;

            var searchInfo = new RaySearchInfo();
            if (_nodes.Any())
                GetClosestIndexToRay(1, new NVector3(), rayInCloud, _rootHalfSize, searchInfo);

            foreach (var idx in _outerIndices)
            {
                var pt = _points[idx];
                var dist = rayInCloud.DistanceFromRayToPoint(pt);
                if (dist >= searchInfo.WinningDistance)
                    continue;

                searchInfo.WinningIndex = idx;
                searchInfo.WinningDistance = dist;
            }

            return searchInfo.WinningIndex;
        }

        private class CandidateInfo
        {
            public readonly double ClosestCornerDistance;
            public readonly double FarthestCornerDistance;

            public CandidateInfo(double closestCornerDist, double farthestCornerDist)
            {
                ClosestCornerDistance = closestCornerDist;
                FarthestCornerDistance = farthestCornerDist;
            }
        }

        /// <summary>
        /// Mutable state for one search: the best index and distance so far, updated in place by
        /// every recursive call.
        /// </summary>
        private class RaySearchInfo
        {
            public readonly Dictionary<ulong, CandidateInfo> Candidates = new Dictionary<ulong, CandidateInfo>();
            public double WinningDistance = double.MaxValue;
            public int WinningIndex = -1;
        }

        /// <summary>
        /// Visits children in octant order 0..7, not nearest first. A child node is skipped only
        /// when its enclosing sphere is farther from the ray than the best point found so far, so
        /// pruning improves once a close point is found. Buckets are scanned directly with no
        /// distance test.
        /// </summary>
        private void GetClosestIndexToRay(ulong parentCode, in NVector3 parentCenter, Ray ray, double parentHalfSize, RaySearchInfo searchInfo)
        {
            var childMask = _nodes[parentCode];
            var nodeChild = parentCode << 3;

            for (byte i = 0; i < 8; ++i)
            {
                if ((childMask & (1 << i)) <= 0)
                    continue;

                var searchCode = nodeChild | i;

                if (IsBucket(searchCode))
                {
                    foreach (var idx in GetIndicesInBucket(searchCode))
                    {
                        var minDist = searchInfo.WinningDistance;
                        var distToPt = ray.DistanceFromRayToPoint(_points[idx]);
                        if (distToPt < minDist)
                        {
                            searchInfo.WinningIndex = idx;
                            searchInfo.WinningDistance = distToPt;
                        }
                    }

                    continue;
                }

                var searchHalfSize = parentHalfSize / 2;
                var searchCenter = FindNewChildCenterInOctant(parentCenter, i, searchHalfSize);

                var distToNodeCenter = ray.DistanceFromRayToPoint(searchCenter);
                // The distance from the ray to the node center, minus the node's center-to-corner
                // radius and clamped at 0, is a lower bound for every point in the node. Example:
                // a center 10 from the ray with half size 2 gives 10 − 3.46 = 6.54.
                var distToCorner = Math.Max(0, distToNodeCenter - Root3 * searchHalfSize);
                if (distToCorner > searchInfo.WinningDistance)  // then the ray is not near the node (and we'll never search this node!)
                    continue;

                GetClosestIndexToRay(searchCode, searchCenter, ray, searchHalfSize, searchInfo);
            }
        }

        /// <summary>
        /// Considers only the given indices and returns the one with the smallest
        /// DistanceAlongRayToPoint, or -1 when indices is empty. Among equal values the first one
        /// wins.
        /// </summary>
        public int GetClosestIndexToStartOfRay(Ray rayInCloud, IReadOnlyCollection<int> indices)
        {
            var minDist = double.MaxValue;
            var idxOfMin = -1;
            foreach (var idx in indices)
            {
                var pt = _points[idx];

                var distFromRay = rayInCloud.DistanceAlongRayToPoint(pt);
                if (distFromRay >= minDist) continue;

                minDist = distFromRay;
                idxOfMin = idx;
            }

            return idxOfMin;
        }

        #endregion [ Search Queries ]
    }
}
