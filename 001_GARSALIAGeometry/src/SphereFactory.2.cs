/*
 * Finds the sphere through four points by writing the perpendicular bisector plane of three
 * consecutive pairs as one row each of a 3x3 system, whose solution is equidistant from all four.
 */
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
    public static class SphereFactory
    {
        public static bool MakeSphere(NVector3 pt1, NVector3 pt2, NVector3 pt3, NVector3 pt4, out Sphere resultingSphere, out string resultStr)
        {
            resultingSphere = null;
            resultStr = "";

            EquationSystem3x4 solver = new EquationSystem3x4();
            // Coincident consecutive points fail here with resultStr still empty.
            if (!GetMidPlane(pt1, pt2, out NVector3 coefficients, out double kOffset))
                return false;
            solver.A[0, 0] = coefficients.x;
            solver.A[0, 1] = coefficients.y;
            solver.A[0, 2] = coefficients.z;
            solver.b[0] = -kOffset;

            if (!GetMidPlane(pt2, pt3, out coefficients, out kOffset))
                return false;
            solver.A[1, 0] = coefficients.x;
            solver.A[1, 1] = coefficients.y;
            solver.A[1, 2] = coefficients.z;
            solver.b[1] = -kOffset;

            if (!GetMidPlane(pt3, pt4, out coefficients, out kOffset))
                return false;
            solver.A[2, 0] = coefficients.x;
            solver.A[2, 1] = coefficients.y;
            solver.A[2, 2] = coefficients.z;
            solver.b[2] = -kOffset;

            // A singular system, such as four coplanar points, gives no solution.
            if (!solver.SolveCramersRule(out NVector3 ptSolution))
            {
                resultStr = "Error making a sphere from 4 points.  Are they planar?";
                return false;
            }
            resultingSphere = new Sphere(ptSolution, ptSolution.Distance(ref pt1));
            return true;
        }

        // this is the perpendicular bisector for two points
        static bool GetMidPlane(NVector3 p1, NVector3 p2, out NVector3 norm, out double d)
        {
            norm = NVector3.Invalid;
            d = 0;
            NVector3 vector = p2 - p1;
            if (vector.Length() < 1e-12)
                return false;
            norm = vector.Normalize();
            NVector3 midPt = (p1 + p2) / 2;
            // The plane is norm·x + d = 0. Example: p1 (0,0,0) and p2 (2,0,0) give norm (1,0,0),
            // mid (1,0,0), d -1, so the plane is x = 1.
            d = -norm.Dot(midPt);
            return true;
        }
    }
}
