/*
 * Axis-aligned 3D box stored as a min and a max corner, used for containment tests, for growing
 * around points and other boxes, for transforming, and for sampling its corners and faces. The
 * min/max constructor reorders components so that each min is no larger than its max. The copy,
 * center/radius and default constructors store the corners as given. A box can be started empty
 * with SetMinHighAndMaxLow and then grown with the Expand methods. CanCreate builds a box from
 * several point lists, and Map replaces the box with the bounds of its transformed corners.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
namespace GARSALIA.Core;

public class BoundingBox {
    private NVector3 _minPt;
    public NVector3 MinPt => _minPt;
    private NVector3 _maxPt;
    public NVector3 MaxPt => _maxPt;

    private void EnsureValid() {
        // Component-wise min and max repair swapped input, so min (3,0,0) and max (1,2,2) become
        // (1,0,0) and (3,2,2). The lows are kept in a local because taking the min against the
        // already updated max would just give back the old min.
        NVector3 lows = NVector3.GetMinComponents(MinPt, MaxPt) ;
        _maxPt = NVector3.GetMaxComponents(MinPt, MaxPt);
        _minPt = lows;
    }

    public BoundingBox() { }
    public BoundingBox(BoundingBox other) {
        _minPt = other.MinPt; _maxPt = other.MaxPt;
    }
    public BoundingBox(in NVector3 minPt, in NVector3 maxPt) {
        _minPt = minPt; _maxPt = maxPt;
        EnsureValid();
    }
    /// <summary>
    /// Cube with half-width radius around center with no reordering, so a negative radius leaves
    /// min above max and IsEmpty true.
    /// </summary>
    public BoundingBox(in NVector3 center, double radius) {
        _minPt = new NVector3(center.x - radius, center.y - radius, center.z - radius);
        _maxPt = new NVector3(center.x + radius, center.y + radius, center.z + radius);
    }

    public static bool CanCreate(List<List<NVector3>> boundingPointLists, [NotNullWhen(returnValue: true)] out BoundingBox? boundingBox) {
        boundingBox = null;
        if (boundingPointLists == null || !boundingPointLists.Any()) return false;

        // Invalid means no point has been seen yet, and the first point of the first nonempty list
        // seeds both extremes.
        NVector3 low = NVector3.Invalid;
        NVector3 high = NVector3.Invalid;

        foreach (List<NVector3> pointList in boundingPointLists) {
            if (pointList.HasElements()) {
                if (!low.IsValid()) {
                    low = pointList[0];
                    high = pointList[0];
                }

                for (int i = 0; i < pointList.Count; i++) {
                    NVector3 pt = pointList[i];
                    low = NVector3.GetMinComponents(low, pt);
                    high = NVector3.GetMaxComponents(high, pt);
                }
            }
        }

        // No box is made when no list had points, or when the extremes coincide within tolerance,
        // as with a single point.
        if (low.IsValid() && !low.IsEqualWithinTolerance(high))
            boundingBox = new BoundingBox(low, high);
        return boundingBox != null;
    }

    /// <summary>
    /// Comparisons are inclusive on every face, so boundary points count as inside.
    /// </summary>
    public bool IsPointInBox(in NVector3 testPt) {
        return MinPt.x <= testPt.x && testPt.x <= MaxPt.x &&
               MinPt.y <= testPt.y && testPt.y <= MaxPt.y &&
               MinPt.z <= testPt.z && testPt.z <= MaxPt.z;
    }

    /// <summary>
    /// True when no point can be inside: a minimum above its maximum on some axis (as after
    /// SetMinHighAndMaxLow), or an unset corner.
    /// </summary>
    public bool IsEmpty() => !(MinPt.x <= MaxPt.x && MinPt.y <= MaxPt.y && MinPt.z <= MaxPt.z);

    /// <summary>
    /// The largest extent of the box along X, Y or Z.
    /// </summary>
    public double GetLargestDimension() => (MaxPt - MinPt).GetLargestComponent();

    /// <summary>
    /// Z is ignored, so the test covers an unbounded column along z.
    /// </summary>
    public bool IsPointInXYBox(NVector3 testPt) {
        return MinPt.x <= testPt.x && testPt.x <= MaxPt.x &&
               MinPt.y <= testPt.y && testPt.y <= MaxPt.y;
    }

    /// <summary>
    /// Min is set to the largest double and max to the smallest, so the first ExpandToIncludePoint
    /// sets both corners to that point.
    /// </summary>
    public void SetMinHighAndMaxLow() {
        _maxPt = new NVector3(double.MinValue);
        _minPt = new NVector3(double.MaxValue);
    }
    public void ExpandToIncludePoint(in NVector3 pt) {
        _minPt = NVector3.GetMinComponents(_minPt, pt);
        _maxPt = NVector3.GetMaxComponents(_maxPt, pt);
    }
    /// <summary>
    /// Including both corners of other is enough, because the box is a component-wise min/max.
    /// </summary>
    public void ExpandToIncludeBoundingBox(BoundingBox other) {
        ExpandToIncludePoint(other.MinPt);
        ExpandToIncludePoint(other.MaxPt);
    }

    /// <summary>
    /// All eight corners are transformed because a rotation can carry any corner to an extreme. The
    /// result is the axis-aligned bounds of the transformed box, which can be larger than that box.
    /// </summary>
    public void Map(NTransform trans) {
        NVector3 pt1 = trans * new NVector3(MinPt.x, MinPt.y, MinPt.z);
        NVector3 pt2 = trans * new NVector3(MaxPt.x, MinPt.y, MinPt.z);
        NVector3 pt3 = trans * new NVector3(MaxPt.x, MaxPt.y, MinPt.z);
        NVector3 pt4 = trans * new NVector3(MinPt.x, MaxPt.y, MinPt.z);

        NVector3 pt5 = trans * new NVector3(MinPt.x, MinPt.y, MaxPt.z);
        NVector3 pt6 = trans * new NVector3(MaxPt.x, MinPt.y, MaxPt.z);
        NVector3 pt7 = trans * new NVector3(MaxPt.x, MaxPt.y, MaxPt.z);
        NVector3 pt8 = trans * new NVector3(MinPt.x, MaxPt.y, MaxPt.z);

        var points = new List<NVector3>() { pt1, pt2, pt3, pt4, pt5, pt6, pt7, pt8 };
        points.GetMinMaxComponents(out _minPt, out _maxPt);
    }

    /// <summary>
    /// Min corner first, then the other min-z corners varying y before x, then the max-z face in
    /// the same order, ending with the max corner.
    /// </summary>
    public List<NVector3> GetCornerPoints() {
        return new List<NVector3>() {
            _minPt,
            new NVector3(_minPt.x, _maxPt.y, _minPt.z),
            new NVector3(_maxPt.x, _minPt.y, _minPt.z),
            new NVector3(_maxPt.x, _maxPt.y, _minPt.z),
            new NVector3(_minPt.x, _minPt.y, _maxPt.z),
            new NVector3(_minPt.x, _maxPt.y, _maxPt.z),
            new NVector3(_maxPt.x, _minPt.y, _maxPt.z),
            _maxPt
        };
    }

    /// <param name="numPointsAlongEachAxis">
    /// Must be greater than or equal to 2
    /// </param>
    public List<NVector3> GetSurfacePoints(int numPointsAlongEachAxis) {
        var pts = new List<NVector3>();

        // N points per axis leave n-1 gaps: x from 0 to 10 with n=3 gives xInc 5 and x values 0, 5
        // and 10.
        double xInc = (_maxPt.x - _minPt.x) / (numPointsAlongEachAxis - 1);
        double yInc = (_maxPt.y - _minPt.y) / (numPointsAlongEachAxis - 1);
        double zInc = (_maxPt.z - _minPt.z) / (numPointsAlongEachAxis - 1);
        double x = 0, y = 0, z = 0;

        x = _minPt.x;
        for (int i = 0; i < numPointsAlongEachAxis; ++i, x += xInc) {
            // The last step snaps to the exact max, so accumulated floating-point increments
            // cannot fall short of the far face or overshoot it.
            if (i == numPointsAlongEachAxis - 1) x = _maxPt.x;
            y = _minPt.y;
            for (int j = 0; j < numPointsAlongEachAxis; ++j, y += yInc) {
                if (j == numPointsAlongEachAxis - 1) y = _maxPt.y;

                // Each pass samples one pair of opposite faces, giving 2·n·n points per pass and
                // 6·n·n in total. Edge and corner points shared by faces appear more than once.
                pts.Add(new NVector3(x, y, _minPt.z));
                pts.Add(new NVector3(x, y, _maxPt.z));
            }
        }

        // This pass uses a y–z grid on the two x faces.
        y = _minPt.y;
        for (int i = 0; i < numPointsAlongEachAxis; ++i, y += yInc) {
            if (i == numPointsAlongEachAxis - 1) y = _maxPt.y;
            z = _minPt.z;
            for (int j = 0; j < numPointsAlongEachAxis; ++j, z += zInc) {
                if (j == numPointsAlongEachAxis - 1) z = _maxPt.z;

                pts.Add(new NVector3(_minPt.x, y, z));
                pts.Add(new NVector3(_maxPt.x, y, z));
            }
        }

        // This pass uses an x–z grid on the two y faces.
        x = _minPt.x;
        for (int i = 0; i < numPointsAlongEachAxis; ++i, x += xInc) {
            if (i == numPointsAlongEachAxis - 1) x = _maxPt.x;
            z = _minPt.z;
            for (int j = 0; j < numPointsAlongEachAxis; ++j, z += zInc) {
                if (j == numPointsAlongEachAxis - 1) z = _maxPt.z;

                pts.Add(new NVector3(x, _minPt.y, z));
                pts.Add(new NVector3(x, _maxPt.y, z));
            }
        }

        return pts;
    }

    public override string ToString() => $"Min: {MinPt}, Max: {MaxPt}";
}
