/*
 * Holds a list of planes, each reduced to its coefficients a, b, c, d, and tests points against
 * them. A point counts as clipped when it lies on the negative side of any plane. Planes are added
 * from Plane objects or copied from another set, and the list stays null until the first one
 * arrives, so an empty set clips nothing. Transform moves every stored plane in place, and
 * CombineSets merges two sets into a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
    [Serializable]
    public class ClippingPlaneSet:IClippingSet
    {
        /// <summary>
        /// Stays null until a plane is added, and every reader checks for null before using it.
        /// </summary>
        private List<SimplePlane> clipPlanes = null;

        public ClippingPlaneSet()
        {
        }

        public ClippingPlaneSet(ClippingPlaneSet source)
        {
            if (source.clipPlanes?.Any() == true)
            {
                foreach (var plane in source.clipPlanes)
                {
                    AddPlane(plane);
                }
            }
        }

        public ClippingPlaneSet(IEnumerable<Plane> planes)
        {
            AddPlanes(planes);
        }

        [Serializable]
        private struct SimplePlane
        {
            private readonly double a;
            private readonly double b;
            private readonly double c;
            private readonly double d;

            public SimplePlane(SimplePlane source)
            {
                a = source.a;
                b = source.b;
                c = source.c;
                d = source.d;
            }

            public SimplePlane(NUnitVector abcNormal, double D)
            {
                a = abcNormal.x;
                b = abcNormal.y;
                c = abcNormal.z;
                d = D;
            }

            public double EvaluatePoint(NPoint pt)
            {
                return (a * pt.x) + (b * pt.y) + (c * pt.z) + d;
            }

            public double EvaluatePoint(NVector vec)
            {
                return (a * vec.x) + (b * vec.y) + (c * vec.z) + d;
            }

            public SimplePlane Transform(NTransform trans)
            {
                var abc = new NUnitVector(a, b, c);
                // With a unit normal, -d times the normal is the plane's point nearest the origin;
                // for example, normal (0,0,1) with d = -5 gives (0,0,5). That point and the normal
                // are transformed separately, and d is rebuilt as minus their dot product, so the
                // moved point stays on the moved plane.
                var def = (abc * -d);
                var abcTrans = (trans * abc).ToUnitVector();
                var defTrans = (trans * def);
                return new SimplePlane(abcTrans, -abcTrans.Dot(defTrans));
            }

            public bool IsEqualWithinTolerance(SimplePlane other)
            {
                if (!a.IsEqualWithinTolerance(other.a))
                {
                    return false;
                }

                if (!b.IsEqualWithinTolerance(other.b))
                {
                    return false;
                }

                if (!c.IsEqualWithinTolerance(other.c))
                {
                    return false;
                }

                if (!d.IsEqualWithinTolerance(other.d))
                {
                    return false;
                }

                return true;
            }
        }

        public static ClippingPlaneSet CombineSets(ClippingPlaneSet a, ClippingPlaneSet b)
        {
            var rtn = new ClippingPlaneSet();
            if (a?.clipPlanes != null)
            {
                foreach (var plane in a.clipPlanes)
                {
                    rtn.AddPlane(plane);
                }
            }

            if (b?.clipPlanes != null)
            {
                foreach (var plane in b.clipPlanes)
                {
                    rtn.AddPlane(plane);
                }
            }

            // Returns null rather than an empty set when neither input contributes a plane.
            if (rtn.clipPlanes?.Any() != true)
            {
                return null;
            }

            return rtn;
        }

        public void AddPlane(Plane pl)
        {
            if (clipPlanes == null)
            {
                clipPlanes = new List<SimplePlane>();
            }

            pl.GetCoefficients(out var abc, out var D);
            var simplePl = new SimplePlane(abc, D);
            clipPlanes.Add(simplePl);
        }

        private void AddPlane(SimplePlane plSource)
        {
            if (clipPlanes == null)
            {
                clipPlanes = new List<SimplePlane>();
            }

            clipPlanes.Add(new SimplePlane(plSource));
        }

        public void AddPlanes(IEnumerable<Plane> planes)
        {
            if (planes == null)
            {
                return;
            }

            foreach (var pl in planes)
            {
                AddPlane(pl);
            }
        }

        public void Transform(NTransform trans)
        {
            if (clipPlanes?.Any() == true && trans != null)
            {
                for (int ix = 0; ix < clipPlanes.Count; ix++)
                {
                    clipPlanes[ix] = clipPlanes[ix].Transform(trans);
                }
            }
        }

        public bool IsEqualWithinTolerance(ClippingPlaneSet other, double tolerance = 1e-14)
        {
            // Planes are compared in list order, so the same planes added in another order don't
            // match. A null list and an empty list also differ here, because their counts read as
            // null and 0.
            if (clipPlanes?.Count != other?.clipPlanes?.Count)
            {
                return false;
            }

            if (clipPlanes?.Any() != true)
            {
                return true;
            }

            for (int ix = 0; ix < clipPlanes.Count; ix++)
            {
                if (!clipPlanes[ix].IsEqualWithinTolerance(other.clipPlanes[ix]))
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsPointClipped(NPoint pt)
        {
            // Clipped when any plane gives a negative value. For example, normal (0,0,1) with d =
            // -5 clips (0,0,3), which evaluates to -2, and keeps points on z = 5 itself.
            return clipPlanes != null && clipPlanes.Any(simplePlane => simplePlane.EvaluatePoint(pt) < 0);
        }

        public bool IsPointClipped(NVector vec)
        {
            return clipPlanes != null && clipPlanes.Any(simplePlane => simplePlane.EvaluatePoint(vec) < 0);
        }
    }
}
