using GARSALIA.Core;

namespace GARSALIA.Geometry
{
	public static class SphereFactory
	{
		public static bool MakeSphere(NVector pt1, NVector pt2, NVector pt3, NVector pt4, out Sphere resultingSphere, out string resultStr)
		{
			resultingSphere = null;
			resultStr = "";

			// find perpendicular planes formed by points and construct equations for intersection

			var es = new EquationSystem3x4();

			NUnitVector normal;
			double d = 0;

			if (!GetMidPlane(pt1, pt2, out normal, out d)) { return false; }

			es.A[0, 0] = normal.x;
			es.A[0, 1] = normal.y;
			es.A[0, 2] = normal.z;
			es.b[0] = -d;

			if (!GetMidPlane(pt2, pt3, out normal, out d)) { return false; }

			es.A[1, 0] = normal.x;
			es.A[1, 1] = normal.y;
			es.A[1, 2] = normal.z;
			es.b[1] = -d;

			if (!GetMidPlane(pt3, pt4, out normal, out d)) { return false; }

			es.A[2, 0] = normal.x;
			es.A[2, 1] = normal.y;
			es.A[2, 2] = normal.z;
			es.b[2] = -d;

			// had to get clever here.  First got the mid point between p0 and p1 and pts 1 and 3 (pt2 and pt4)
			// this resulted in the shadow effect on the output points...
			// So then I got equations for plane perpendicular to the line between each pair of points and the equation collapsed into nicely

			if(!es.SolveCramersRule(out var outpt)) { resultStr = "Error making a sphere from 4 points.  Are they planar?"; return false; }

			resultingSphere = new Sphere(outpt, outpt.Distance(pt1));
			return true;
		}

		// this is the perpendicular bisector for two points
		static bool GetMidPlane(NVector P1, NVector P2, out NUnitVector Norm, out double D)
		{
			Norm = new NUnitVector();
			D = 0;

			var vector = P2 - P1;
			if (vector.Length() < 1e-12)
			{
				return false;
			}
			Norm.Set(vector);

			NVector midPt = (P1 + P2) / 2;
			D = -Norm.Dot(midPt);

			return true;
		}
	}
} // ns
