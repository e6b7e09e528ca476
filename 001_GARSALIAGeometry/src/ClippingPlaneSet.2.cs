using GARSALIA.Core;

namespace GARSALIA.Geometry;

using System.Collections.Generic;
using System.Linq;

[Blur("ClippingPlaneSet", 0)]
public partial class ClippingPlaneSet :  IClippingSet, IBlurSerializable
{
    #region blurability
    public void Serialize(BlurSerializer s)
    {
        s.Write(clipPlanes);
    }

    #endregion blurability

    /// The need for the transform: 
    /// we can flip the coefficients of a plane, or offset them, or scale them.  However, we can't do
    /// all the fancy transforms as we can do with a plane, because the result might not be a set of planes
    /// that allows for mathmatical checks (because we store the planes independently, the intersections will 
    /// not be included).

    #region private ivars, fields

    private List<SimplePlane> clipPlanes = null;
    #endregion private ivars, fields

    #region constructor, factory


    #region blurability
    protected ClippingPlaneSet(BlurSerializer s)
    {
        clipPlanes = s.ReadList<SimplePlane>();
    }
    #endregion blurability
    private readonly partial struct SimplePlane
    {
        // we keep up with a,b,c,d for comparing floating point equality.  Otherwise, two
        // inputs from the generated A -Bs might triangle differntly and vastly overcount the number 
        // of vector comparison permutations we have, based upon small (within tolerance) differences in
        // A and B.  I know of no way to have A & B be symmetrical.  So we will store the original coefficients
        // and using them for tolerance comparisons.

        readonly double a;
        readonly double b;
        readonly double c;
        readonly double d;
        public SimplePlane(SimplePlane source)
        {
            a = source.a;
            b = source.b;
            c = source.c;
            d = source.d;
        }
        public SimplePlane(NVector3 abcNormal, double D)
        {
            abcNormal.VerifyNormalized();
            a = abcNormal.x;
            b = abcNormal.y;
            c = abcNormal.z;
            d = D;
        }

        public double EvaluatePoint(NVector3 pt) => a * pt.x + b * pt.y + c * pt.z + d;
        public bool IsEqualWithinTolerance(SimplePlane other, double tolerance = 1e-14)
        {
            if (!a.IsEqualWithinTolerance(other.a, tolerance)) return false;
            if (!b.IsEqualWithinTolerance(other.b, tolerance)) return false;
            if (!c.IsEqualWithinTolerance(other.c, tolerance)) return false;
            if (!d.IsEqualWithinTolerance(other.d, tolerance)) return false;
            return true;
        }

        public SimplePlane Transform(NTransform trans)
        {
            var abc = new NVector3(a, b, c);
            var def = abc * -d;
            var abcTrans = trans.MultiplyRot(abc).Normalize(); // a direction: rotation only
            var defTrans = trans * def;
            return new SimplePlane(abcTrans, -abcTrans.Dot(defTrans));
        }

    }
    public ClippingPlaneSet()
    {

    }
    public ClippingPlaneSet(ClippingPlaneSet source)
    {
        if (source.clipPlanes?.Any() == true)
            foreach (var simplePlane in source.clipPlanes)
                AddPlane(simplePlane);
    }
    public ClippingPlaneSet(IEnumerable<Plane> planes) => AddPlanes(planes);

    /// <summary>
    /// A clipping plane has a normal that points inside the material. 
    /// every point that is inside the material is validly measurable
    /// every point outside the material should be considered to be clipped
    /// </summary>
    public static ClippingPlaneSet CombineSets(ClippingPlaneSet a, ClippingPlaneSet b)
    {
        ClippingPlaneSet ret = new ClippingPlaneSet();
        if (a?.clipPlanes != null)
        {
            foreach (SimplePlane pl in a.clipPlanes)
                ret.AddPlane(pl);
        }
        if (b?.clipPlanes != null)
        {
            foreach (SimplePlane pl in b.clipPlanes)
                ret.AddPlane(pl);
        }
        return ret.clipPlanes?.Any()==true ? ret : null;
    }

    #endregion constructor, factory
    public void AddPlane(Plane pl)
    {
        if (clipPlanes == null)
            clipPlanes = new List<SimplePlane>();
        pl.GetCoefficients(out NVector3 abcNormal, out double d);
        SimplePlane simplePlane = new SimplePlane(abcNormal, d);
        clipPlanes.Add(simplePlane);
    }
    private void AddPlane(SimplePlane plSource)
    {
        if (clipPlanes == null)
            clipPlanes = new List<SimplePlane>();
        clipPlanes.Add(new SimplePlane(plSource));
    }

    public void AddPlanes(IEnumerable<Plane> planes)
    {
        if (planes == null) return;
        foreach (Plane pl in planes)
            AddPlane(pl);
    }
    public void Transform(NTransform trans)
    {
        if ((clipPlanes?.Any()==true) && (trans != null))
        {
            for (int i = 0; i < clipPlanes.Count; i++)
            {
                clipPlanes[i] = clipPlanes[i].Transform(trans);
            }
        }
    }

    public bool IsEqualWithinTolerance(ClippingPlaneSet other, double tolerance = 1e-14)
    {
        if (clipPlanes?.Count != other?.clipPlanes?.Count) return false;
        if (!(clipPlanes?.Any() == true)) return true;
        for(int i=0;i<clipPlanes.Count;i++)
        {
            if (!clipPlanes[i].IsEqualWithinTolerance(other.clipPlanes[i], tolerance)) return false;
        }
        return true;
    }

    public bool IsPointClipped(NVector3 pt) => clipPlanes?.Any(simplePlane =>simplePlane.EvaluatePoint(pt) < 0) == true; // any simple plane says its clipped

}
