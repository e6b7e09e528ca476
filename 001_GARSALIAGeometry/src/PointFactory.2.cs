using GARSALIA.Core;
using System;

namespace GARSALIA.Geometry
{
    public static class PointFactory
    {
        private const double toleranceEquals = 1e-6;

        // This only has relevance if the planes are neither parallel nor equal. 
        // so a plain intersection from planes still has to honor the ridiculous
        // equation systems that must resolve from the system.
        public static bool TryToMakePoint(Plane plane1, Plane plane2, Plane plane3, out NVector3 resultingPoint, out string resultStr)
        {
            EquationSystem3x4 equations = new EquationSystem3x4();
            Plane[] planes = new[] { plane1, plane2, plane3 };
            for (int i = 0; i < 3; i++)
            {
                planes[i].GetCoefficients(out NVector3 coeffs, out double kOffset);
                equations.A[i, 0] = coeffs.x;
                equations.A[i, 1] = coeffs.y;
                equations.A[i, 2] = coeffs.z;
                equations.b[i] = -kOffset;
            }
            if (!equations.SolveCramersRule(out resultingPoint))
            {
                resultingPoint = NVector3.Invalid;
                resultStr = "Error intersecting planes.  Are they parallel?";
                return false;
            }
            else
                resultStr = "";
            return true;
        }

        /// <summary>
        /// Where the line (taken as infinite) meets the plane; distAlongLine is the signed distance from the line start.
        /// </summary>
        public static bool TryToMakePoint(Line line, Plane plane, out NVector3 resultingPoint, out string resultStr, out double distAlongLine)
        {
            line.GetEndPoints(out NVector3 lp1Result, out NVector3 lp2Result);
            double startDist = plane.EvaluatePoint(lp1Result);
            double endDist = plane.EvaluatePoint(lp2Result);
            NVector3 axis = line.GetAxis();
            double len = line.Length;

            double denom = endDist - startDist;
            distAlongLine = 0;
            if (Math.Abs(denom) < 1e-14)
            {
                resultingPoint = lp1Result;
                resultStr = "No intersection found.";
                return false;
            }

            distAlongLine = -1 * len * startDist / denom;
            resultingPoint = lp1Result + axis * distAlongLine;
            resultStr = "";
            return true;
        }

        public static bool TryToMakePoint(NVector3 point, Line line, out NVector3 resultingPoint, out string resultStr)
        {
            resultingPoint = line.ProjectPointToLine(point);
            resultStr = "";
            return true;
        }

        /// <summary>
        /// 3D lines are special.  In 3 dimensions, two lines never have a computable
        /// intersection *unless* they are BOTH on the SAME PLANE.  If they are not
        /// both on the same plane, they are "skew".  In such a case, we have to compute
        /// a static point that is the arithmetic mean of the points on both lines that
        /// are closest to each other.
        /// </summary>

        public static bool TryToMakePoint(Line line1, Line line2, out NVector3 resultingPoint, out string resultStr)
        {
            resultStr = "";
            if (LineFactory.MakeLine(line1, line2, out Line mutualPerp, out string mutualPerpResult))
            {
                resultingPoint = mutualPerp.GetMidPoint();
                return true;
            }
            else
            {
                resultingPoint = NVector3.Invalid;
                resultStr = "Failed to make mutual perpendicular from lines";
                return false;
            }
        }

        public static bool TryToMakePoints(Plane plane, Circle circle, out NVector3 resultingPoint1, out NVector3 resultingPoint2, out string resultStr)
        {
            resultingPoint1 = NVector3.Invalid;
            resultingPoint2 = NVector3.Invalid;
            resultStr = null;
            Plane circlePlane = circle.GetPlane();
            if (LineFactory.MakeLine(circlePlane, plane, out Line line, out _))
            {
                return TryToMakePoints(line, circle, out resultingPoint1, out resultingPoint2, out resultStr);
            }
            return false;
        }

        public static bool TryToMakePoints(Line line, Circle circle, out NVector3 resultingPoint1, out NVector3 resultingPoint2, out string resultStr)
        {
            // a line in the circle's plane meets the circle where it meets the cylinder of the circle's radius along its axis
            var cylinder = new Cylinder { Frame = circle.Frame.MakeCopy(), Radius = circle.Radius };
            return TryToMakePoints(line, cylinder, out resultingPoint1, out resultingPoint2, out resultStr);
        }

        /// <summary>
        /// Where the line meets the cone (vertex at the cone origin, on the side the cone axis points to).
        /// </summary>
        public static bool TryToMakePoint(Line line, Cone cone, out NVector3 resultingPoint, out string resultStr)
        {
            resultingPoint = NVector3.Invalid;
            resultStr = null;
            // in the cone's frame the surface is x^2 + y^2 = (z tan(half angle))^2
            var newLine = new Line(line) { Transform = !cone.Transform * line.Transform };
            NVector3 p = newLine.GetOrigin();
            NVector3 d = newLine.GetDirection();
            double k = Math.Tan(cone.IncludedAngle / 2 * Math.PI / 180).Square();
            double a = d.x.Square() + d.y.Square() - k * d.z.Square();
            double b = 2 * (p.x * d.x + p.y * d.y - k * p.z * d.z);
            double c = p.x.Square() + p.y.Square() - k * p.z.Square();

            (double, double) t = (double.NaN, double.NaN);
            if (a.Abs() < toleranceEquals)
            {
                if (b.Abs() < toleranceEquals)
                    return false;
                t.Item1 = -c / b;
            }
            else
            {
                double determinant = b.Square() - 4 * a * c;
                if (determinant < 0)
                    return false;
                determinant = determinant.SafeSqrt();
                t = OrderCoefficients(((-b - determinant) / (2 * a), (-b + determinant) / (2 * a)));
            }
            foreach (double tCandidate in new[] { t.Item1, t.Item2 })
            {
                if (!double.IsNaN(tCandidate) && p.z + tCandidate * d.z >= 0)
                {
                    resultingPoint = line.GetOrigin() + line.GetDirection() * tCandidate;
                    return true;
                }
            }
            return false;
        }

        public static bool TryToMakePoint(Line line, Cylinder cylinder, out NVector3 resultingPoint, out string resultStr)
        {
            resultingPoint = NVector3.Invalid;
            resultStr = null;
            if (!GetLineCylinderCoefficients(line, cylinder, out (double, double) tMultiplier))
                return false;
            resultingPoint = GetLineCylinderPointFromCoefficient(line, cylinder, tMultiplier.Item1);
            return true;
        }

        public static bool TryToMakePoints(Line line, Cylinder cylinder, out NVector3 resultingPoint1, out NVector3 resultingPoint2, out string resultStr)
        {
            resultingPoint1 = NVector3.Invalid;
            resultingPoint2 = NVector3.Invalid;
            resultStr = null;
            if (!GetLineCylinderCoefficients(line, cylinder, out (double,double) tMultiplier))
                return false;
            resultingPoint1 = GetLineCylinderPointFromCoefficient(line, cylinder, tMultiplier.Item1);
            if (!double.IsNaN(tMultiplier.Item2))
                resultingPoint2 = GetLineCylinderPointFromCoefficient(line, cylinder, tMultiplier.Item2);
            return true;
        }


        private static bool GetLineCylinderCoefficients(Line line, Cylinder cylinder, out (double, double) t)
        {
            t.Item1 = t.Item2 = double.NaN;
            // The cylinder sits at 0, 0, 0 - and has a patch at the radius.
            // so we project the line onto the cylinder's coordinate system, so that the
            // "cylinder" becomes axis aligned.  Then we solve for line-cylinder intersection.
            var newLine = new Line(line) { Transform = !cylinder.Transform * line.Transform};
            NVector3 p = newLine.GetOrigin();
            NVector3 d = newLine.GetDirection();


            // plug in components and slog through all the math:
            double a = d.x.Square() + d.y.Square();
            double b = 2 * (p.x * d.x + p.y * d.y);
            double c = p.x.Square() + p.y.Square() - cylinder.Radius.Square();

            // now we have a quadratic in t for the equation of the cylinder parameterized to our line:
            // a t^2 + b t + c= 0 --> t = (-b ± sqrt([b^2 - 4ac]))/(2a)
            // we can safely skip any non-real answer: just treat it as an empty set.
            if (a.Abs() < toleranceEquals)
            {
                if (b.Abs() < toleranceEquals)
                    return false;
                else
                    t.Item1 = -c / b;
            }
            else
            {
                double determinant = b.Square() - 4 * a * c;
                if (determinant < 0)
                    return false;
                determinant = determinant.SafeSqrt();
                t.Item1 = (-b - determinant) / (2 * a);
                t.Item2 = (-b + determinant) / (2 * a);
                t = OrderCoefficients(t);
            }
       
            return true;
        }


        private static NVector3 GetLineCylinderPointFromCoefficient(Line line, Cylinder cylinder, double t)
        {
            return line.GetOrigin() + line.GetDirection() * t;
        }

        static (double, double) OrderCoefficients((double,double) t)
        {

            (double, double) ret = (double.NaN, double.NaN);
            if(double.IsNaN(t.Item1) && double.IsNaN(t.Item2))
                return ret;
            if(double.IsNaN(t.Item1))
                ret.Item1 = t.Item2;
            else if (double.IsNaN(t.Item2))
                ret.Item1 = t.Item1;
            else if (t.Item1 >= 0 && t.Item2 >= 0)
            {
                ret.Item1 = Math.Min(t.Item1, t.Item2);
                ret.Item2 = Math.Max(t.Item1, t.Item2);
            }
            else
            {
                ret.Item1 = Math.Max(t.Item1, t.Item2);
                ret.Item2 = Math.Min(t.Item1, t.Item2);

            }
            return ret;

        }
    }
}
