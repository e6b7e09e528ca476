namespace GARSALIA.Core;

[Obsolete]
public class CloudSpatialQuery {
    private class ComponentCache {
        private readonly int _pointCount;
        private readonly Func<int, double> _accessorFunc;
        private readonly List<int> _sortedIndices;

        public ComponentCache(int pointCount, Func<int, double> accessorFunc) {
            _pointCount = pointCount;
            _accessorFunc = accessorFunc;

            _sortedIndices = new List<int>(pointCount);
            for (int i = 0; i < pointCount; ++i) {
                _sortedIndices.Add(i);
            }

            _sortedIndices.Sort((a, b) =>
                _accessorFunc(a).CompareTo(_accessorFunc(b)));
        }

        public ComponentBand? ComputeBand(double minVal, double maxVal) {
            if (_pointCount == 0)
                return null;

            int minBandIdx = -1, maxBandIdx = -1;
            if (_accessorFunc(_sortedIndices[0]) > maxVal || _accessorFunc(_sortedIndices[_pointCount - 1]) < minVal)
                return null;

            if (minVal <= _accessorFunc(_sortedIndices[0]))
                minBandIdx = 0;
            else
                FindMinPt(minVal, out minBandIdx);

            if (maxVal >= _accessorFunc(_sortedIndices[_pointCount - 1]))
                maxBandIdx = _pointCount - 1;
            else
                FindMaxPt(maxVal, out maxBandIdx);

            if (minBandIdx < 0 || maxBandIdx < 0 || maxBandIdx < minBandIdx) {
                return null;
            }

            var bandIndices = new List<int>(maxBandIdx - minBandIdx + 1);
            for (int i = minBandIdx; i <= maxBandIdx; i++) {
                bandIndices.Add(_sortedIndices[i]);
            }
            return new ComponentBand(bandIndices);
        }

        private void FindMinPt(double val, out int idx) {
            idx = -1;

            //// Split the search space into two halves, then split those into two halves repeatedly until l == r.
            //// At this point, l should be the first index in the band. However, that may not be the case if some elements
            //// in the band are closer to each other than some error less than one int.
            int l = 0;
            int r = _pointCount - 1;

            int m = (l + r) / 2;
            while (l < r) {
                if (_accessorFunc(_sortedIndices[m]) < val)
                    l = m + 1;
                else {
                    if (m == 0) {
                        // This can happen when your element isn't in the band, so l will be 0 and r will be -1.
                        // Ideally, this function should never be called when this happens; however, all that
                        // happens without the check is l = m + 1 = 1 and r = m - 1 = -1, so l = r + 2 and the
                        // loop never iterates again. So, this is basically a fail-safe against unexpected behavior.
                        l = 1;
                        r = 0;
                        break;
                    }
                    r = m - 1;
                }

                m = (l + r) / 2;
            }

            idx = Math.Min(l, r);

            while (idx < _sortedIndices.Count - 1 && _accessorFunc(_sortedIndices[idx]) < val)
                idx += 1;
            while (idx > 0 && _accessorFunc(_sortedIndices[idx - 1]) >= val)
                idx -= 1;
        }

        private void FindMaxPt(double val, out int idx) {
            idx = -1;

            //// Split the search space into two halves, then split those into two halves repeatedly until l == r.
            //// At this point, l should be the last index in the band. However, that may not be the case if some elements
            //// in the band are closer to each other than some error less than one int.
            int l = 0;
            int r = _pointCount - 1;

            int m = (l + r) / 2;
            while (l < r) {
                if (_accessorFunc(_sortedIndices[m]) > val) {
                    if (m == 0) {
                        // This can happen when your element isn't in the band, so l will be 0 and r will be -1.
                        // Ideally, this function should never be called when this happens; however, all that
                        // happens without the check is l = m + 1 = 1 and r = m - 1 = -1, so l = r + 2 and the
                        // loop never iterates again. So, this is basically a fail-safe against unexpected behavior.
                        l = 1;
                        r = 0;
                        break;
                    }
                    r = m - 1;
                } else
                    l = m + 1;

                m = (l + r) / 2;
            }

            idx = Math.Max(l, r);

            while (idx > 0 && _accessorFunc(_sortedIndices[idx]) > val)
                idx -= 1;
            while (idx < _sortedIndices.Count - 1 && _accessorFunc(_sortedIndices[idx + 1]) <= val)
                idx += 1;
        }
    }

    private class ComponentBand {
        private readonly List<int> _bandIndices;
        public int Count { get { return _bandIndices.Count; } }
        public int this[int key] => _bandIndices[key];

        public ComponentBand(List<int> bandIndices) {
            _bandIndices = bandIndices;
        }

        public void Sort() {
            _bandIndices.Sort();
        }

        public IEnumerable<int> Indices() {
            foreach (int idx in _bandIndices) {
                yield return idx;
            }
        }

        public bool ContainsIndex(int idx) {
            if (_bandIndices.Count == 0)
                return false;

            int l = 0;
            int r = _bandIndices.Count - 1;

            int m = (l + r) / 2;
            while (l <= r) {
                if (_bandIndices[m] == idx)
                    break;

                if (idx < _bandIndices[m]) {
                    //// in this case, if m == 0 and it didn't break, then the element is not in the list
                    //// but l should be 0 so that this while loop fails
                    if (m == 0) {
                        r = 0;
                        l = 1;
                        break;
                    }

                    r = m - 1;
                } else
                    l = m + 1;

                m = (l + r) / 2;
            }

            return l <= r;
        }
    }

    private readonly List<NVector3> _cloudPoints;
    private readonly ComponentCache _cacheX;
    private readonly ComponentCache _cacheY;
    private readonly ComponentCache _cacheZ;

    private ParallelOptions _parallelOpts {
        get {
            return new ParallelOptions() {
                MaxDegreeOfParallelism = GarsaliaParallelProcessing.GetNumComputationThreads()
            };
        }
    }

    public CloudSpatialQuery(IEnumerable<NVector3> cloudPoints) {
        if (cloudPoints == null || !cloudPoints.Any())
            cloudPoints = new List<NVector3>();

        _cloudPoints = cloudPoints.ToList();

        // sorted index caches
        var caches = new ComponentCache[3];
        Parallel.For(0, 3, _parallelOpts, i => {
            if (i == 0) caches[i] = new ComponentCache(_cloudPoints.Count, j => _cloudPoints[j].x);
            else if (i == 1) caches[i] = new ComponentCache(_cloudPoints.Count, j => _cloudPoints[j].y);
            else if (i == 2) caches[i] = new ComponentCache(_cloudPoints.Count, j => _cloudPoints[j].z);
        });

        _cacheX = caches[0];
        _cacheY = caches[1];
        _cacheZ = caches[2];
    }

    /// <summary>
    /// Returns the points of the cloud that are in the specified bounding box
    /// </summary>
    /// <param name="bounds">			- bounding box(min/max values)
    /// </param>
    /// <param name="indices">			- Results variable passed by reference
    /// </param>
    /// <returns> List of 3d points in the bounding box
    /// </returns>
    public List<NVector3> GetPointsInBoundingBox(BoundingBox bounds, out List<int> indices) {
        indices = new List<int>();
        if (_cloudPoints.Count == 0)
            return new List<NVector3>();

        if (bounds?.IsEmpty() ?? true)
            return new List<NVector3>();

        Func<NVector3, double>[] compAccessors = new Func<NVector3, double>[] {
            pt => pt.x, pt => pt.y, pt => pt.z
        };
        ComponentCache[] caches = new ComponentCache[] { _cacheX, _cacheY, _cacheZ };
        List<ComponentBand?> bands = new List<ComponentBand?>() { null, null, null };
        Parallel.For(0, 3, _parallelOpts, i => {
            double minVal = Math.Min(compAccessors[i](bounds.MinPt), compAccessors[i](bounds.MaxPt));
            double maxVal = Math.Max(compAccessors[i](bounds.MinPt), compAccessors[i](bounds.MaxPt));
            bands[i] = caches[i].ComputeBand(minVal, maxVal);
        });

        var bandX = bands[0];
        var bandY = bands[1];
        var bandZ = bands[2];
        if (bandX == null || bandY == null || bandZ == null)
            return new List<NVector3>();

        // Sort by count of bands because that will determine how many sorts, index searches we will need to perform.
        bands = new List<ComponentBand?>() { bandX, bandY, bandZ };
        bands.Sort((a, b) => a!.Count.CompareTo(b!.Count));
        Parallel.For(0, 2, _parallelOpts, i => {
            // sorting is unnecessary for the shortest band
            bands[i + 1]!.Sort();
        });

        var ptMatchFlags = new bool[bands[0]!.Count];
        Parallel.For(0, bands[0]!.Count, _parallelOpts, i => {
            var cloudIdx = bands[0]![i];
            if (bands[1]!.ContainsIndex(cloudIdx) && bands[2]!.ContainsIndex(cloudIdx)) {
                ptMatchFlags[i] = true;
            }
        });

        var rtn = new List<NVector3>();
        for (int i = 0; i < ptMatchFlags.Length; ++i) {
            if (!ptMatchFlags[i])
                continue;
            rtn.Add(_cloudPoints[bands[0]![i]]);
            indices.Add(bands[0]![i]);
        }

        return rtn;
    }
}
