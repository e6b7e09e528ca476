/*
 * Builds a point from pairs or triples of geometries. Each method returns false with a message
 * when no point exists. The cases covered are line–plane by interpolating signed distances, three
 * planes by Cramer's rule, a point projected onto a line, two lines through the midpoint of their
 * mutual perpendicular, and line–cylinder through a quadratic solved in the cylinder's frame.
 */
using GARSALIA.Core;
using System;

namespace GARSALIA.Geometry
{
  
	public static class PointFactory
	{
		public static bool MakePoint(Line line, Plane plane, out NVector resultingPoint, out string resultStr)
		{
			line.GetEndPoints(out NVector lp1Result, out NVector lp2Result);
			double startDist = plane.EvaluatePoint(lp1Result);
			double endDist = plane.EvaluatePoint(lp2Result);
			var axis = line.GetAxis();
			double len = line.Length;

			double denom = endDist - startDist;

			// Endpoints at equal plane distance mean the line is parallel to the plane.
			if (Math.Abs(denom) < 1e-14)
			{
				resultingPoint = new NVector(lp1Result);
				resultStr = "No intersection found.";
				return false;
			}

			// The signed distance varies linearly along the line. For example, start 2 and end −2
			// on length 10 give 5. The result is not clamped, so the point may lie beyond the
			// endpoints.
			var distAlongLine = -1 * len * startDist / denom;

			resultingPoint = lp1Result + axis * distAlongLine;
			resultStr = "";

			return true;
		}

		public static bool MakePoint(Plane plane1, Plane plane2, Plane plane3, out NVector resultingPoint, out string resultStr)
		{
			EquationSystem3x4 es = new EquationSystem3x4();
			var planes = new[] { plane1, plane2, plane3 };

			for (int i = 0; i < 3; i++)
			{
				NUnitVector axis;
				double D = 0;
				planes[i].GetCoefficients(out axis, out D);
				es.A[i, 0] = axis.x;
				es.A[i, 1] = axis.y;
				es.A[i, 2] = axis.z;
				// Each row encodes n·x + D = 0, so the solution lies on all three planes.
				es.b[i] = -D;
			}

			if (!es.SolveCramersRule(out resultingPoint)) { resultStr = "Error intersecting planes.  Are they parallel?"; return false; }

			resultStr = "";
			return true;
		}

		public static bool MakePoint(NVector point, Line line, out NVector resultingPoint, out string resultStr)
		{
			resultingPoint = line.ProjectPointToLine(point);
			resultStr = "";
			return true;
		}
		

		public static bool MakePoint(Line line1, Line line2, out NVector resultingPoint, out string resultStr)
		{
			resultStr = "";

			if (LineFactory.MakeLine(line1, line2, out var newLine, out var newLineDebug))
			{
				resultingPoint = new NVector(newLine.GetMidPoint());
				return true;
			}

			resultingPoint = new NVector();
			resultStr = "Failed to make mutual perpendicular from lines";
			return false;
		}

		public static bool MakePoint(Line line, Cylinder cylinder, out NVector resultingPoint, out string resultStr)
		{
			resultingPoint = null;
			resultStr = null;

			var meas = new Line(line);
			// The line is expressed relative to the cylinder frame, so the cylinder becomes x²+y²
			// = r² with its axis on z.
			var xform = !cylinder.Transform * line.Transform;
			meas.Transform = xform;

			var p0 = meas.GetOrigin();
			var v = meas.GetDirection();

			//using p(t) = l0 + l*t for the line and x^2+y^2 = r^2 for the cylinder
			//need to simultaneously solve:
			//(x0,y0,z0) + (lx,ly,lz)*t = x^2+y^2
			var a = v.x.Square() + v.y.Square();
			var b = 2 * (p0.x * v.x + p0.y * v.y);
			var c = p0.x.Square() + p0.y.Square() - cylinder.Radius.Square();

			double t = 0;
			const double tol = 1e-6;
			// Near-zero a means the line runs parallel to the cylinder axis. The equation is then
			// linear, and it fails if b is also near zero.
			if (a.Abs() < tol)
			{
				if (b.Abs() < tol) { return false; }
				t = -c / b;
			}
			else
			{
				var discr = b.Square() - (4 * a * c);
				if (discr < 0) { return false; }

				discr = discr.SafeSqrt();
				var t1 = (-b + discr) / (2 * a);
				var t2 = (-b - discr) / (2 * a);

				// Takes the nearest root with t ≥ 0. For example, p0 = (−5,0,0), v = (1,0,0) and r
				// = 2 give roots 7 and 3, so t = 3 and the point is (−2,0,0).
				t = System.Math.Min(t1, t2);
				if (t < 0) { t = System.Math.Max(t1, t2); }
				if (t < 0) { return false; }
			}
			p0 += v * t;

			// Maps the local hit back through the cylinder transform.
			resultingPoint = cylinder.Transform * p0;
			return true;
		}
	}

} // ns
