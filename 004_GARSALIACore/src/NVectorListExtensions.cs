/*
 * Computes statistics, extrema, farthest and closest points, and frame or scale mappings over
 * lists of NVector3 and NVector3f points and directions, mostly by splitting the work across
 * threads. Reductions such as bounds, z extrema and farthest or closest point hand index ranges to
 * GarsaliaParallelProcessing.SubdivideListIntoChunks, then fold the per-chunk results into one
 * answer on the calling thread. The farthest-point family builds on itself: two points come from
 * the average, a third from the axis through them, a fourth from the plane through three, and more
 * by repeated max-min distance picks. Mapping methods write each result into its own slot of a
 * preallocated array, so output order matches input order. When the transform leaves points
 * unchanged, they return the input list itself unless ensureCopy asks for a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARSALIA.Core
{
    public static partial class NVectorListExtensions
    {
        /// <summary>
        /// Returns the median of each coordinate taken on its own, so the result need not be one of
        /// the inputs: for (0,5,1), (2,1,1), (4,3,9) the sorted xs, ys, zs are [0,2,4], [1,3,5],
        /// [1,1,9], giving (2,3,1). The list needs at least one point, or the index into the sorted
        /// arrays is out of range.
        /// </summary>
        public static NVector3 Median(this IList<NVector3> vecs)
        {
            // Each axis is copied and sorted on its own task; the three tasks only read the shared
            // list and each writes to its own array.
            Task<double[]> xTask = Task.Run(() =>
            {
                double[] x = new double[vecs.Count];
                for (int i = 0; i < vecs.Count; i++) x[i] = vecs[i].x;
                Array.Sort(x);
                return x;
            });
            Task<double[]> yTask = Task.Run(() =>
            {
                double[] values = new double[vecs.Count];
                for (int i = 0; i < vecs.Count; i++) values[i] = vecs[i].y;
                Array.Sort(values);
                return values;
            });
            Task<double[]> zTask = Task.Run(() =>
            {
                double[] values = new double[vecs.Count];
                for (int i = 0; i < vecs.Count; i++) values[i] = vecs[i].z;
                Array.Sort(values);
                return values;
            });

            // All three sorted arrays must be complete before indexing, and all have the same
            // length as the input list.
            Task.WaitAll(xTask, yTask, zTask);
            double[] xs = xTask.Result;
            double[] ys = yTask.Result;
            double[] zs = zTask.Result;

            double mx, my, mz;
            // For an odd count the middle index is Length / 2, e.g. 5 values give index 2; for an
            // even count it is the upper of the two middle indices.
            int count = xs.Length / 2;
            // With an even count the median is the mean of the two middle values: 4 values give
            // count 2 and nextCount 1, so the result is (v[1] + v[2]) / 2.
            if (xs.Length % 2 == 0)
            {
                int nextCount = count - 1;
                mx = (xs[count] + xs[nextCount]) / 2.0;
                my = (ys[count] + ys[nextCount]) / 2.0;
                mz = (zs[count] + zs[nextCount]) / 2.0;
            }
            else
            {
                mx = xs[count];
                my = ys[count];
                mz = zs[count];
            }
            return new NVector3(mx, my, mz);
        }

        /// <summary>
        /// Reverses every direction in parallel; each index writes only its own array slot, so the
        /// returned list keeps the input order.
        /// </summary>
        public static List<NVector3f> ReverseDirections(this IList<NVector3f> directions)
        {
            NVector3f[] reversed = new NVector3f[directions.Count];
            Parallel.For(0, directions.Count, i =>
            {
                reversed[i] = directions[i].Reverse();
            });
            return reversed.ToList();
        }

        /// <summary>
        /// Finds the per-axis bounding box of the points: each chunk scans its own range, then the
        /// chunk boxes are merged.
        /// </summary>
        public static void GetMinMaxComponents(this IList<NVector3> pts, out NVector3 min, out NVector3 max)
        {
            (NVector3, NVector3)[] range = GarsaliaParallelProcessing.SubdivideListIntoChunks(pts, (start, end) =>
            {
                // Starting each maximum at double.MinValue and each minimum at double.MaxValue
                // lets the first point of the range replace both.
                double xMax = double.MinValue, xMin = double.MaxValue;
                double yMax = double.MinValue, yMin = double.MaxValue;
                double zMax = double.MinValue, zMin = double.MaxValue;
                while(start < end)
                {
                    NVector3 pt = pts[start];
                    if (pt.x > xMax) xMax = pt.x;
                    if (pt.x < xMin) xMin = pt.x;
                    if (pt.y > yMax) yMax = pt.y;
                    if (pt.y < yMin) yMin = pt.y;
                    if (pt.z > zMax) zMax = pt.z;
                    if (pt.z < zMin) zMin = pt.z;
                    start++;
                }
                return (new NVector3(xMin, yMin, zMin), new NVector3(xMax, yMax, zMax));
            });
            // Folds each remaining chunk's pair into the running pair with
            // NVector3.GetMinComponents and GetMaxComponents; the first chunk seeds the running
            // values.
            min = range[0].Item1;
            max = range[0].Item2;
            for(int i=1; i<range.Length; i++)
            {
                min = NVector3.GetMinComponents(in min, range[i].Item1);
                max = NVector3.GetMaxComponents(in max, range[i].Item2);
            }
        }

        /// <summary>
        /// Expresses every point in axisFrame's local coordinates and reports the smallest and
        /// largest local z, with the indices of the points that reach them. Returns false for fewer
        /// than two points, leaving minZ at double.MaxValue, maxZ at double.MinValue and both
        /// indices at 0.
        /// </summary>
        public static bool GetExtremaAlongZAxis(this IList<NVector3> pts, NTransform axisFrame, out double minZ, out double maxZ, out int minZIdx, out int maxZIdx)
        {
            minZ = double.MaxValue;
            maxZ = double.MinValue;
            minZIdx = 0;
            maxZIdx = 0;
            if (pts.Count < 2) return false;

            // axisFrame maps local coordinates to world, so its inverse takes world points into
            // the frame where z is measured along the frame's z axis.
            NTransform worldToAxis = !axisFrame;
            (double,double,int,int)[] results = GarsaliaParallelProcessing.SubdivideListIntoChunks(pts, (start, end) =>
            {
                double min = double.MaxValue, max = double.MinValue;
                // Indices start at the chunk's first element so that each chunk reports a valid
                // index inside its own range.
                int minIdx = start, maxIdx = start;
                while (start < end)
                {
                    NVector3 pt = worldToAxis * pts[start];
                    if (pt.z > max)
                    {
                        max = pt.z;
                        maxIdx = start;
                    }
                    if (pt.z < min)
                    {
                        min = pt.z;
                        minIdx = start;
                    }
                    start++;
                }
                return (min, max, minIdx, maxIdx);
            });
            // The first chunk seeds the result; a later chunk replaces it only on a strictly
            // smaller minimum or strictly larger maximum, so equal values keep the earlier chunk's
            // index.
            minZIdx = results[0].Item3;
            maxZIdx = results[0].Item4;
            minZ = results[0].Item1;
            maxZ = results[0].Item2;
            for (int i = 1; i < results.Length; i++)
            {
                double min = results[i].Item1;
                double max = results[i].Item2;
                if (min < minZ)
                {
                    minZ = min;
                    minZIdx = results[i].Item3;
                }
                if (max > maxZ)
                {
                    maxZ = max;
                    maxZIdx = results[i].Item4;
                }
            }
            return true;
        }

        // O(mMa) where m = desiredCount-4? and M=max points, and a = O(FindFarthestPoint) which is O(n)
        private static bool FindFarthestPoints(this IList<NVector3> pts, int desiredCount, out List<int> farthesetIndices)
        {
            // Picks desiredCount indices of mutually far-apart points and returns false when too
            // many are asked for, zero are asked for, or any step finds no candidate. Asking for
            // exactly pts.Count returns every index in order without any distance work.
            farthesetIndices = new List<int>();
            if (desiredCount > pts.Count) return false;
            if (desiredCount == pts.Count)
            {
                for (int i = 0; i < pts.Count; i++) farthesetIndices.Add(i);
                return true;
            }
            if (desiredCount == 0) return false;

            // A single point is the one farthest from the average of all points.
            if (desiredCount == 1)
            {
                if (!pts.FindFarthestPoint(pts.Avg(), out int f1)) return false;
                farthesetIndices.Add(f1);
            }
            else if (desiredCount == 2)
            {
                int[] f = new int[2];
                if (!pts.Find2FarthestPoints(out f[0], out f[1])) return false;
                farthesetIndices.Add(f[0]);
                farthesetIndices.Add(f[1]);
            }
            else if (desiredCount == 3)
            {
                int[] f = new int[3];
                if (!pts.Find3FarthestPoints(out f[0], out f[1], out f[2])) return false;
                farthesetIndices.Add(f[0]);
                farthesetIndices.Add(f[1]);
                farthesetIndices.Add(f[2]);
            }
            else if (desiredCount >= 4)
            {
                int[] f = new int[4];
                if (!pts.Find4FarthestPoints(out f[0], out f[1], out f[2], out f[3])) return false;
                for (int i = 0; i < 4; i++) farthesetIndices.Add(f[i]);

                // Beyond four, each extra index is the point whose nearest already chosen point is
                // farthest away, so each pick rescans the points against a growing reference list.
                if (desiredCount > 4)
                {
                    int difCount = desiredCount - 4;
                    for (int i = 0; i < difCount; i++)
                    {
                        if (!pts.FindFarthestPoint(farthesetIndices, out int f1)) return false;
                        farthesetIndices.Add(f1);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Turns the chosen indices into the points themselves, in the order they were picked; on
        /// failure the out list is left empty.
        /// </summary>
        public static bool FindFarthestPoints(this IList<NVector3> pts, int desiredCount, out List<NVector3> farthest)
        {
            farthest = new List<NVector3>();
            if (!pts.FindFarthestPoints(desiredCount, out List<int> farthestIndices)) return false;
            farthest = farthestIndices.Select(index => pts[index]).ToList();
            return true;
        }
        /// <summary>
        /// Falls back to a copy of every point whenever FindFarthestPoints fails, for example when
        /// desiredCount exceeds the number of points.
        /// </summary>
        public static List<NVector3> FindFarthestPointsOrAll(this IList<NVector3> pts, int desiredCount)
        {
            if (!pts.FindFarthestPoints(desiredCount, out List<NVector3> farthest))
                farthest = pts.ToList();
            return farthest;
        }

        /// <summary>
        /// Returns the index of the point with the greatest squared distance from input, comparing
        /// squares to avoid square roots. Only distances strictly above zero count, so if every
        /// point equals input the index stays -1 and the method returns false.
        /// </summary>
        public static bool FindFarthestPoint(this IList<NVector3> pts, NVector3 input, out int index)
        {
            (double,int)[] results = GarsaliaParallelProcessing.SubdivideListIntoChunks(pts, (start, end) =>
            {
                // Each chunk starts at distance 0 and index -1, so a chunk whose points all
                // coincide with input reports no candidate.
                double dist = 0.0;
                int idx = -1;
                while(start < end)
                {
                    double squaredDist = input.SquaredDistance(pts[start]);
                    if(squaredDist > dist)
                    {
                        dist = squaredDist;
                        idx = start;
                    }
                    start++;
                }
                return (dist, idx);
            });
            // A later chunk wins only with a strictly larger distance, so a chunk reporting -1
            // with distance 0 can never overwrite a real candidate.
            double maxDist = results[0].Item1;
            index = results[0].Item2;
            for(int i=1; i< results.Length; i++)
            {
                (double,int) res = results[i];
                if (res.Item1 > maxDist)
                {
                    maxDist = res.Item1;
                    index = results[i].Item2;
                }
            }
            return (index != -1);
        }

        /// <summary>
        /// Returns the Euclidean distance between the pair chosen by Find2FarthestPoints, or null
        /// when no such pair is found, for example when all points coincide.
        /// </summary>
        public static double? FindMaxDistanceBetweenPoints(this IList<NVector3> pts)
        {
            List<NVector3> extremum = pts.Find2FarthestPoints();
            if (extremum.Count < 2) return null;
            return extremum[0].Distance(extremum[1]);
        }

        public static List<NVector3> Find2FarthestPoints(this IList<NVector3> pts)
        {
            List<NVector3> pts2 = new List<NVector3>();
            if (pts.Find2FarthestPoints(out int f1, out int f2))
            {
                pts2.Add(pts[f1]);
                pts2.Add(pts[f2]);
            }
            return pts2;
        }
        /// <summary>
        /// The pair is a fast estimate: for points at 0, 1 and 10 on a line the average is near
        /// 3.67, the farthest from it is 10, and the farthest from 10 is 0.
        /// </summary>
        public static bool Find2FarthestPoints(this IList<NVector3> pts, out int f1, out int f2) // first find average point, find farthest point from average, then find farthest point from that
        {
            // f2 is set before the first search so that it has a defined value when the method
            // returns false early.
            f2 = -1;
            if (!pts.FindFarthestPoint(pts.Avg(), out f1)) return false;
            return pts.FindFarthestPoint(pts[f1], out f2);
        }

        public static List<NVector3> Find3FarthestPoints(this IList<NVector3> pts)
        {
            List<NVector3> pts2 = new List<NVector3>();
            if (pts.Find3FarthestPoints(out int f1, out int f2, out int f3))
            {
                pts2.Add(pts[f1]);
                pts2.Add(pts[f2]);
                pts2.Add(pts[f3]);
            }
            return pts2;
        }
        /// <summary>
        /// Chooses three spread-out points and needs at least three inputs. Starting from the pair
        /// f1, f2, it finds f3a farthest from the line through them, then keeps f1 and f3a and
        /// finds f3b farthest from the line through f1 and f3a. The result is f1, f3a, f3b; the
        /// first f2 is replaced and may come back as f3b.
        /// </summary>
        public static bool Find3FarthestPoints(this IList<NVector3> pts, out int f1, out int f2, out int f3)
        {
            // All three outputs are -1 whenever the method returns false before they are assigned.
            f3 = f2 = f1 = -1;
            int count = pts.Count;
            if (count < 3) return false;

            if (!pts.Find2FarthestPoints(out f1, out f2)) return false;
            NVector3 v1 = pts[f1];
            NVector3 v2 = pts[f2];

            // find third farthest point from the axis containing the two previous farthest points
            int f3a = -1;
            double maxDistance = 0.0;
            for(int i=0; i<pts.Count; i++)
            {
                NVector3 pt = pts[i];
                // The endpoints of the axis are skipped; a point with distance zero from the axis
                // can never be chosen because the comparison is strict.
                if (i == f1 || i == f2) continue;

                double dist = pt.DistanceFromAxisToPointGivenEndpoints(v1, v2);
                if(dist> maxDistance)
                {
                    maxDistance = dist;
                    f3a = i;
                }
            }
            // No index is found when every other point lies on the line through f1 and f2.
            if (f3a < 0) return false;

            // find the farthest point from the axis containing the first and the point just found
            f2 = f3a;
            v2 = pts[f2];
            int f3b = -1;
            maxDistance = 0.0;
            for (int i = 0; i < pts.Count; i++)
            {
                NVector3 pt = pts[i];
                if (i == f1 || i == f3a) continue;

                double dist = pt.DistanceFromAxisToPointGivenEndpoints(v1, v2);
                if (dist > maxDistance)
                {
                    maxDistance = dist;
                    f3b = i;
                }
            }
            // Fails when every remaining point lies on the line through f1 and f3a.
            if (f3b < 0) return false;
            f3 = f3b;

            return true;
        }

        /// <summary>
        /// Adds to the three points from Find3FarthestPoints the point farthest from the plane
        /// through them, and needs at least four inputs. After SetOrigPtXAxisPtXYPlanePt the three
        /// points lie in the frame's xy plane, so the absolute local z of any point is its distance
        /// from that plane.
        /// </summary>
        private static bool Find4FarthestPoints(this IList<NVector3> pts, out int f1, out int f2, out int f3, out int f4)
        {
            f4 = f3 = f2 = f1 = -1;
            if (pts.Count < 4) return false;

            if (!pts.Find3FarthestPoints(out f1, out f2, out f3)) return false;
            NTransform T = new NTransform();
            // rotate stream so that points f1, f2, and f3 are part of x-axis, and use this to find the farthest point from that xaxis
            T.SetOrigPtXAxisPtXYPlanePt(pts[f1], pts[f2], pts[f3]);
            // T*ptk would bring points back to world frame, but we need inverse T because we want to bring world points to point space of transformed ptk 
            NTransform Tinv = !T;
            // The start value lies below any absolute value, so the first point that is not one of
            // the three is always taken, even if it lies in the plane.
            double maxDistance = -1e6;
            for (int i = 0; i < pts.Count; i++)
            {
                if (i == f1 || i == f2 || i == f3) continue;
                NVector3 posii = Tinv * pts[i];
                if (Math.Abs(posii.z) > maxDistance)
                {
                    maxDistance = Math.Abs(posii.z);
                    f4 = i;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the point whose squared distance to its nearest reference point is largest,
        /// skipping points already in the list. The outer scan is serial and each candidate is
        /// checked against every reference, so the cost grows with points times references.
        /// </summary>
        private static bool FindFarthestPoint(this IList<NVector3> pts, List<int> referencePoints, out int farthest)
        {
            farthest = -1;
            bool ptFound = false;
            double maxDistance = 0.0;
            for (int i = 0; i < pts.Count; i++)
            {
                // IndexOf walks the whole reference list for each point to exclude points already
                // chosen.
                if (referencePoints.IndexOf(i) >= 0) continue;

                // minDist ends as the squared distance from this point to the closest chosen
                // point; only a strictly positive minimum can win, so points that duplicate a
                // reference never do.
                double minDist = double.MaxValue;
                NVector3 vecTwo = pts[i];
                foreach (int refPt in referencePoints)
                {
                    double squaredDist = vecTwo.SquaredDistance(pts[refPt]);
                    if (squaredDist < minDist) minDist = squaredDist;
                }
                if (minDist > maxDistance)
                {
                    maxDistance = minDist;
                    farthest = i;
                    ptFound = true;
                }
            }
            return ptFound;
        }

        /// <summary>
        /// Returns the index of the point nearest searchPt and its true distance, or -1 with
        /// distance -1.0 for an empty list.
        /// </summary>
        public static int FindClosestPoint(this IList<NVector3> pts, NVector3 searchPt, out double distance)
        {
            if (pts.Count < 1)
            {
                distance = -1.0;
                return -1;
            }

            (double,int)[] results = GarsaliaParallelProcessing.SubdivideListIntoChunks(pts, (start, end) =>
            {
                // The chunk seeds its minimum with its own first element and advances start past
                // it, so it always returns an index inside its range.
                double minSquaredDistance = searchPt.SquaredDistance(pts[start]);
                int closestIdx = start++;
                while (start < end)
                {
                    double dist = searchPt.SquaredDistance(pts[start]);
                    if (dist < minSquaredDistance)
                    {
                        minSquaredDistance = dist;
                        closestIdx = start;
                    }
                    start++;
                }
                return (minSquaredDistance, closestIdx);
            });
            double minDistance = results[0].Item1;
            int closestIndex = results[0].Item2;
            for (int i = 1; i < results.Length; i++)
            {
                (double,int) res = results[i];
                if (res.Item1 < minDistance)
                {
                    minDistance = res.Item1;
                    closestIndex = res.Item2;
                }
            }
            // Distances were compared as squares; SafeSqrt turns the winning squared distance into
            // the reported distance.
            distance = minDistance.SafeSqrt();
            return closestIndex;
        }

        /// <summary>
        /// Maps points from fromFrame's local coordinates into world by applying fromFrame to each
        /// point. A null or identity frame needs no work, so the input list itself comes back
        /// unless ensureCopy is true; in every other case a new list is built.
        /// </summary>
        public static List<NVector3> MapPointsToWorld(this List<NVector3> pts, NTransform fromFrame, bool ensureCopy)
        {
            if (fromFrame == null || fromFrame.IsIdentity())
                return ensureCopy ? pts.ToList() : pts;

            NVector3[] transformed = new NVector3[pts.Count];
            Parallel.For(0, pts.Count, i =>
            {
                transformed[i] = fromFrame * pts[i];
            });
            return transformed.ToList();
        }
        public static List<NVector3f> MapPointsToWorld(this List<NVector3f> pts, NTransform fromFrame, bool ensureCopy)
        {
            if (fromFrame == null || fromFrame.IsIdentity())
                return ensureCopy ? pts.ToList() : pts;

            NVector3f[] transformed = new NVector3f[pts.Count];
            Parallel.For(0, pts.Count, i =>
            {
                transformed[i] = fromFrame * pts[i];
            });
            return transformed.ToList();
        }

        public static List<NVector3> TransformPoints(this List<NVector3> pts, NScalingTransform transform, bool ensureCopy)
        {
            if (transform.IsIdentity())
                return ensureCopy ? pts.ToList() : pts;

            NVector3[] transformed = new NVector3[pts.Count];
            Parallel.For(0, pts.Count, i =>
            {
                // The scaling transform is converted to NTransform for each point so the point
                // product operator of NTransform does the mapping.
                transformed[i] = (NTransform)transform * pts[i];
            });
            return transformed.ToList();
        }
        /// <summary>
        /// Directions go through MultiplyRot instead of the full product used for points in
        /// TransformPoints.
        /// </summary>
        public static List<NVector3f> TransformDirections(this List<NVector3f> dirs, NScalingTransform transform, bool ensureCopy)
        {
            if (transform.IsIdentity())
                return ensureCopy ? dirs.ToList() : dirs;

            NVector3f[] transformed = new NVector3f[dirs.Count];
            Parallel.For(0, dirs.Count, i =>
            {
                transformed[i] = transform.MultiplyRot(dirs[i]);
            });
            return transformed.ToList();
        }

        /// <summary>
        /// Maps world points into toFrame's local coordinates by applying the inverse of toFrame,
        /// the opposite of MapPointsToWorld.
        /// </summary>
        public static List<NVector3> MapPointsFromWorld(this List<NVector3> pts, NTransform toFrame, bool ensureCopy)
        {
            if (toFrame.IsIdentity())
                return ensureCopy ? pts.ToList() : pts;

            NVector3[] transformed = new NVector3[pts.Count];
            // The inverse is computed once, before the loop, and shared read-only by all
            // iterations.
            NTransform inverse = !toFrame;
            Parallel.For(0, pts.Count, i =>
            {
                transformed[i] = inverse * pts[i];
            });
            return transformed.ToList();
        }
        public static List<NVector3f> MapPointsFromWorld(this List<NVector3f> pts, NTransform toFrame, bool ensureCopy)
        {
            if (toFrame.IsIdentity())
                return ensureCopy ? pts.ToList() : pts;

            NVector3f[] transformed = new NVector3f[pts.Count];
            NTransform inverse = !toFrame;
            Parallel.For(0, pts.Count, i =>
            {
                transformed[i] = inverse * pts[i];
            });
            return transformed.ToList();
        }

        /// <summary>
        /// Maps points expressed in sourceFrame into destinationFrame's coordinates; frames equal
        /// within 1e-14 are treated as the same and leave the points as they are.
        /// </summary>
        public static List<NVector3> MapPointsFromFrameToFrame(this List<NVector3> pts, NTransform sourceFrame, NTransform destinationFrame, bool ensureCopy)
        {
            if (sourceFrame.IsEqualWithinTolerance(destinationFrame, 1e-14))
                return ensureCopy ? pts.ToList() : pts;

            // sourceFrame takes a point from source-local to world and the inverse of
            // destinationFrame takes it from world to destination-local, so their product does
            // both steps in one multiply per point.
            NTransform fromTo = !destinationFrame * sourceFrame;
            fromTo.Normalize();

            NVector3[] transformed = new NVector3[pts.Count];
            Parallel.For(0, pts.Count, i =>
            {
                transformed[i] = fromTo * pts[i];
            });
            return transformed.ToList();
        }

        /// <summary>
        /// Multiplies every point by scaleFactor; only an exact factor of 1.0 takes the shortcut
        /// that may return the input list.
        /// </summary>
        public static List<NVector3> ScalePoints(this List<NVector3> pts, double scaleFactor, bool ensureCopy)
        {
            if (scaleFactor == 1.0)
                return ensureCopy ? pts.ToList() : pts;

            NVector3[] scaled = new NVector3[pts.Count];
            Parallel.For(0, pts.Count, np => { scaled[np] = pts[np] * scaleFactor; });
            return scaled.ToList();
        }

        /// <summary>
        /// Like MapPointsFromWorld, but applies only the inverse frame's MultiplyRot to each
        /// direction.
        /// </summary>
        public static List<NVector3f> MapDirectionsFromWorld(this List<NVector3f> directions, NTransform toFrame, bool ensureCopy)
        {
            if (toFrame.IsIdentity())
                return ensureCopy ? directions.ToList() : directions;

            NVector3f[] transformed = new NVector3f[directions.Count];
            NTransform inverse = !toFrame;
            Parallel.For(0, directions.Count, i =>
            {
                transformed[i] = inverse.MultiplyRot(directions[i]);
            });
            return transformed.ToList();
        }

        public static List<NVector3> MapDirectionsFromWorld(this List<NVector3> directions, NTransform toFrame, bool ensureCopy)
        {
            if (toFrame.IsIdentity())
                return ensureCopy ? directions.ToList() : directions;

            NVector3[] transformed = new NVector3[directions.Count];
            NTransform inverse = !toFrame;
            Parallel.For(0, directions.Count, i =>
            {
                transformed[i] = inverse.MultiplyRot(directions[i]);
            });
            return transformed.ToList();
        }

        /// <summary>
        /// Moves directions from fromFrame's local coordinates to world with MultiplyRot on
        /// fromFrame itself.
        /// </summary>
        public static List<NVector3f> MapDirectionsToWorld(this List<NVector3f> directions, NTransform fromFrame, bool ensureCopy)
        {
            if (fromFrame.IsIdentity())
                return ensureCopy ? directions.ToList() : directions;

            NVector3f[] transformed = new NVector3f[directions.Count];
            Parallel.For(0, directions.Count, i =>
            {
                transformed[i] = fromFrame.MultiplyRot(directions[i]);
            });
            return transformed.ToList();
        }

        public static List<NVector3> MapDirectionsToWorld(this List<NVector3> directions, NTransform fromFrame, bool ensureCopy)
        {
            if (fromFrame.IsIdentity())
                return ensureCopy ? directions.ToList() : directions;

            NVector3[] transformed = new NVector3[directions.Count];
            Parallel.For(0, directions.Count, i =>
            {
                transformed[i] = fromFrame.MultiplyRot(directions[i]);
            });
            return transformed.ToList();
        }

        /// <summary>
        /// Maps directions from fromFrame to toFrame through the same combined transform as
        /// MapPointsFromFrameToFrame, applied with MultiplyRot.
        /// </summary>
        public static List<NVector3f> MapDirectionsFromFrameToFrame(this List<NVector3f> directions, NTransform fromFrame, NTransform toFrame, bool ensureCopy)
        {
            if (fromFrame.IsEqualWithinTolerance(toFrame, 1e-14))
                return ensureCopy ? directions.ToList() : directions;

            NTransform fromTo = !toFrame * fromFrame;
            fromTo.Normalize();

            NVector3f[] transformed = new NVector3f[directions.Count];
            Parallel.For(0, directions.Count, i =>
            {
                transformed[i] = fromTo.MultiplyRot(directions[i]);
            });
            return transformed.ToList();
        }

        /// <summary>
        /// Returns true if at least one point fails IsValid; a null or empty list gives false.
        /// </summary>
        public static bool AnyInvalid(this List<NVector3> points)
        {
            if (points == null || points.Count == 0) return false;

            bool allValid = true;
            // Any invalid point found sets the flag, and every write stores false, so concurrent
            // writes agree. Break stops iterations above the current index from starting once one
            // is found.
            Parallel.For(0, points.Count, (i, state) =>
            {
                if (!points[i].IsValid())
                {
                    allValid = false;
                    state.Break();
                }
            });
            return !allValid;
        }
        public static bool AnyInvalid(this List<NVector3f> points)
        {
            if (points == null || points.Count == 0) return false;

            bool allValid = true;
            Parallel.For(0, points.Count, (i, state) =>
            {
                if (!points[i].IsValid())
                {
                    allValid = false;
                    state.Break();
                }
            });
            return !allValid;
        }

        /// <summary>
        /// For each lhs point returns the caller's index of a rhs point that matches it within
        /// tolerance on every axis, or -1 where none matches. Returns null when either list fails
        /// HasElements. Several lhs points may share one rhs index.
        /// </summary>
        public static int[] FindCorrespondingPointsByProximityWithinTolerance(this IList<NVector3> lhs, IList<NVector3> rhs, double tolerance = 1e-14)
        {
            if (!lhs.HasElements() || !rhs.HasElements()) return null;

            int[] results = new int[lhs.Count];
            double toleranceSquared = Math.Pow(tolerance, 2.0);
            // Orders points by x, then y, then z, exactly; this order drives both the sort of rhs
            // and the binary search.
            Comparer<NVector3> sortComparator = Comparer<NVector3>.Create((a, b) =>
            {
                if (a.x > b.x) return 1;
                if (a.x < b.x) return -1;
                if (a.y > b.y) return 1;
                if (a.y < b.y) return -1;
                if (a.z > b.z) return 1;
                if (a.z < b.z) return -1;
                return 0;
            });
            // Returns 0 when x, y and z each differ by at most tolerance, which tests a box around
            // the point rather than a Euclidean sphere.
            Comparer<NVector3> tolComparator = Comparer<NVector3>.Create((a, b) =>
            {
                double distX = Math.Abs(a.x - b.x);
                if (distX > tolerance)
                {
                    if (a.x > b.x) return 1;
                    return -1;
                }
                double distY = Math.Abs(a.y - b.y);
                if (distY > tolerance)
                {
                    if (a.y > b.y) return 1;
                    return -1;
                }
                double distZ = Math.Abs(a.z - b.z);
                if (distZ > tolerance)
                {
                    if (a.z > b.z) return 1;
                    return -1;
                }
                return 0;
            });
            // rhsOrder[j] is the caller's index of rhsSorted[j]
            int[] rhsOrder = Enumerable.Range(0, rhs.Count).OrderBy(j => rhs[j], sortComparator).ToArray();
            // rhsSorted holds the rhs points in sortComparator order for BinarySearch on a List.
            List<NVector3> rhsSorted = rhsOrder.Select(j => rhs[j]).ToList();

            Parallel.For(0, lhs.Count, i =>
            {
                // Points within tolerance in x need not be in y order, so the search finds the
                // first point not below x - tolerance and walks on through x + tolerance.
                int sortedIndex = rhsSorted.BinarySearch(new NVector3(lhs[i].x - tolerance, double.NegativeInfinity, double.NegativeInfinity), sortComparator);
                // A missing key yields the complement of the first larger element, so sortedIndex
                // becomes the first point not ordered before the key.
                if (sortedIndex < 0) sortedIndex = ~sortedIndex;
                // Walks forward through the x window until a point matches on all three axes. With
                // tolerance 0.1 and lhs (1,2,3), sorted rhs x values 0.85, 0.95, 1.05 start the
                // walk at 0.95; if that point has y 5 it is passed, and (1.05,2.05,3) matches.
                while (sortedIndex < rhsSorted.Count && rhsSorted[sortedIndex].x <= lhs[i].x + tolerance && tolComparator.Compare(rhsSorted[sortedIndex], lhs[i]) != 0)
                    sortedIndex++;
                // A match is accepted only if the walk stopped inside the list and inside the x
                // window; stopping on x beyond x + tolerance means no point matched.
                if (sortedIndex < rhsSorted.Count && rhsSorted[sortedIndex].x <= lhs[i].x + tolerance)
                {
                    results[i] = rhsOrder[sortedIndex];
                    return;
                }
                else
                {
                    // -1 marks an lhs point with no rhs point inside its tolerance box.
                    results[i] = -1;
                    return;
                }
            });

            return results;
        }
    }
}
