using GARSALIA.Core;
using System.Collections.Generic;
using System.Diagnostics;

namespace GARSALIA.Geometry
{
    public static class LineFactory
    {
        public static bool MakeLine(Plane plane1, Plane plane2, out Line resultingLine, out string resultStr)
        {
            // In this case, we know that two planes will have a mutual perpendicular.  
            // However back off.  We do need to do some sanity checking.  If the planes
            // are parallel, we have no business going on.  Similarly, if the planes are equal,
            // we also have no business going forward.


            NVector3 zAxis2 = plane2.Frame.GetZAxis();
            NVector3 axis = plane1.Frame.GetZAxis().Cross(ref zAxis2).Normalize();

            // Evaluate any three planes, given a = cross of plane1 & plane2[it will meet both planes at 90]
            // we just need to evaluate the equation:  a.dot(pt) + d == 0; where a is as stated and d is the component
            // of the origin of the other planes along dir
            Plane[] planes = new[] {plane1, plane2};
            NVector3 origin1 = plane1.Frame.GetTranslation();
            double d = -axis.Dot(ref origin1);

            // the first two rows are the planes themselves; the third is the plane through plane1's origin, normal to the axis
            EquationSystem3x4 equations = new EquationSystem3x4();
            for (int i = 0; i < 2; i++) // only set the first two, so the third row is zeroed out.
            {
                planes[i].GetCoefficients(out NVector3 normal, out double planeD);
                equations.A[i, 0] = normal.x;
                equations.A[i, 1] = normal.y;
                equations.A[i, 2] = normal.z;
                equations.b[i] = -planeD;
            }
            equations.A[2, 0] = axis.x;
            equations.A[2, 1] = axis.y;
            equations.A[2, 2] = axis.z;
            equations.b[2] = -d;
            
 
            if (!axis.IsValid() || !equations.SolveCramersRule(out NVector3 x))
            {
                resultStr = "Error intersecting planes.  Are they parallel?";
                resultingLine = null;
                return false;
            }
            resultStr = "";
            resultingLine = new Line();
            resultingLine.Set(x, axis);
            return true;
        }

        public static bool MakeLine(Line line1, Line line2, out Line mutualPerp, out string resultStr)
        {
            Ray ray1 = new Ray(line1.Frame);
            Ray ray2 = new Ray(line2.Frame);
            Ray.RayCompare(ray1, ray2, out NVector3 pt1, out NVector3 pt2, out bool isLine);
            mutualPerp = new Line();
            mutualPerp.SetFromEndpoints(pt1, pt2);
            resultStr = "";
            return true;
        }

        public static bool MakeLineForDimension(Line line1, Line line2, out Line dimLine, out string resultStr)
        {
            //To be used only for dimensions, with at least one defining features must have an angular measurement
            NVector3 pt1 = line1.GetMidPoint();
            Plane tempPlane = new Plane();
            tempPlane.Frame.SetOriginAndZAxis(pt1, line1.GetDirection());
            if (!PointFactory.TryToMakePoint(line2, tempPlane, out NVector3 pt2, out _, out _)) 
            { 
                pt2 = line2.GetMidPoint();
            }
            dimLine = new Line();
            dimLine.SetFromEndpoints(pt1, pt2);
            resultStr = "";
            return true;
        }

        public static bool MakeLineBetweenLines(Line line1, Line line2, out Line midLine, out string resultStr)
        {
            var line1Copy = new Line(line1);
            var line2Copy = new Line(line2);

            line1Copy.GetEndPoints(out NVector3 pt1End1, out NVector3 pt1End2);
            line2Copy.GetEndPoints(out NVector3 pt2End1, out NVector3 pt2End2);

            var dist11 = pt1End1.Distance(pt2End1);
            var dist12 = pt1End1.Distance(pt2End2);
            var dist21 = pt1End2.Distance(pt2End1);
            var dist22 = pt1End2.Distance(pt2End2);

            if (!(dist11 < dist12 && dist11 < dist21 && dist11 < dist22))
            {
                if (dist12 < dist11 && dist12 < dist21 && dist12 < dist22)
                {
                    line2Copy.Reverse();
                }
                else if (dist21 < dist11 && dist21 < dist12 && dist21 < dist22)
                {
                    line1Copy.Reverse();
                }
                else if (dist22 < dist11 && dist22 < dist12 && dist22 < dist21)
                {
                    line1Copy.Reverse();
                    line2Copy.Reverse();
                }
            }

            if (!PointFactory.TryToMakePoint(line1Copy, line2Copy, out NVector3 origin, out _))
            {
                origin = (line1Copy.GetOrigin() + line2Copy.GetOrigin()) / 2;
            }

            NVector3 norm = line1Copy.GetDirection();
            NVector3 norm2 = line2Copy.GetDirection();

            if (norm.Dot(norm2) <= -.99999999999999)
            {
                line2Copy.Reverse();
                norm2 = line2Copy.GetDirection();
                line2Copy.GetEndPoints(out pt2End1, out pt2End2);
                resultStr = "Opposite line direction - reversed second line.";
            }
            else
            {
                resultStr = "";
            }

            var norm3 = ((norm + norm2) / 2).Normalize();
            var length = (line1Copy.Length + line2Copy.Length) / 2;

            midLine = new Line();
            midLine.Set(origin, norm3);
            midLine.Length = length;
            midLine.AdjustEndsToMatchExtrema(new List<NVector3> { pt1End1, pt1End2, pt2End1, pt2End2 }, false);
            return true;
        }

        /// <summary>
        /// The perpendicular from the point to the line.
        /// </summary>
        public static bool MakeLine(NVector3 point, Line line, out Line resultingLine, out string resultStr)
        {
            NVector3 projectedPt = line.ProjectPointToLine(point);
            resultingLine = new Line();
            resultingLine.SetFromEndpoints(point, projectedPt);
            resultStr = "";
            return true;
        }

        public static bool MakeLine(Line line, Plane plane, out Line projectedLine, out string resultStr)
        {
            line.GetEndPoints(out NVector3 pt1, out NVector3 pt2);
            NVector3 newPt1 = plane.ProjectPointToPlane(pt1);
            NVector3 newPt2 = plane.ProjectPointToPlane(pt2);
            Debug.Assert(!newPt1.IsEqualWithinTolerance(ref newPt2, 1e-14), "We are trying to project a line to a plane that is perpendicular to that line! This probably should never be valid.");
            projectedLine = new Line();
            projectedLine.SetFromEndpoints(newPt1, newPt2);
            resultStr = "";
            return true;
        }

        public static bool MakeLineParallelThroughPoint(Line line, NVector3 point, out Line resultingLine, out string resultStr)
        {
            line.GetEndPoints(out NVector3 pt1, out NVector3 pt2);

            resultingLine = new Line(line);
            resultingLine.SetOrigin(point);
            resultingLine.AdjustEndsToMatchExtrema(pts: new List<NVector3> { pt1, pt2 });

            resultStr = "";
            return true;
        }


        public static bool MakeLine(NVector3 point, Plane plane, out Line resultingLine, out string resultStr, bool isPointOrigin = true)
        {
            NVector3 point2 = plane.ProjectPointToPlane(point);
            resultingLine = new Line();
            double dist = point.Distance(point2);
            if (dist < 0.001)
            {
                // the point is on the plane: start there, along the plane normal
                resultingLine.Set(point2, plane.GetDirection());
                resultingLine.Length = dist;
            }
            else if (isPointOrigin)
                resultingLine.SetFromEndpoints(point, point2);
            else
                resultingLine.SetFromEndpoints(point2, point);
            resultStr = "";
            return true;
        }
    }
}
