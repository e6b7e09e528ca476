/*
 * Builds Line objects from pairs of planes, lines, points and planes, returning the line in an out
 * parameter. Plane pairs are intersected by solving a 3×3 system, and this is the only overload
 * that can return false. Line pairs go through Ray.RayCompare or PointFactory, and the point, line
 * and plane cases project points to get the two ends.
 */
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
    public static class LineFactory
    {
        public static bool MakeLine(Plane plane1, Plane plane2, out Line resultingLine, out string resultStr)
        {       
            var lineDir = plane1.Frame.GetZAxis() * plane2.Frame.GetZAxis();


            var planes = new Plane[2] { plane1, plane2 };

            // The third equation fixes where on the line the solved point sits: lineDir · x =
            // lineDir · (plane1 origin), since b[2] is -d. The two plane rows alone leave the
            // point free to slide along the line.
            var d = -lineDir.Dot(plane1.Frame.GetTranslation());
            var system = new EquationSystem3x4();

            for (var iPlane = 0; iPlane < 2; iPlane++)
            {
                planes[iPlane].GetCoefficients(out var normal, out var planeD);

                system.A[iPlane, 0] = normal.x;
                system.A[iPlane, 1] = normal.y;
                system.A[iPlane, 2] = normal.z;
                system.b[iPlane] = -planeD;
            }
                    
            system.A[2, 0] = lineDir.x;
            system.A[2, 1] = lineDir.y;
            system.A[2, 2] = lineDir.z;
            system.b[2] = -d;

            // Cramer's rule needs a nonzero determinant. If the product of the normals has no
            // length, the third row is all zero, and the failure is reported as parallel planes.
            if (!system.SolveCramersRule(out var intPt))
            {
                resultStr = "Error intersecting planes.  Are they parallel?";
                resultingLine = null;
                return false;
            }

            resultStr = "";
            resultingLine = new Line();
            resultingLine.Set(intPt, lineDir);
            return true;
        }

        public static bool MakeLine(Line line1, Line line2, out Line mutualPerp, out string resultStr)
        {
            var rayL = new Ray(line1.Frame);
            var rayR = new Ray(line2.Frame);

            // The result runs from the point RayCompare reports for line1 to the one it reports
            // for line2; this overload never fails.
            Ray.RayCompare(rayL, rayR, out var ptLeft, out var ptRight, out var resultIsFromMinDist);

            mutualPerp = new Line();
            mutualPerp.Set(ptLeft, ptRight);
            resultStr = "";
            return true;
        }

        public static bool MakeLineForDimension(Line line1, Line line2, out Line dimLine, out string resultStr)
        {
            var ptMid = line1.GetMidPoint();
            var dimPlane = new Plane();
            dimPlane.Frame.SetOriginAndZAxis(ptMid, line1.GetDirection());
            var ptLine2 = new NVector();


            // line2 is cut by the plane that passes through line1's midpoint and is normal to
            // line1. When no such point is found, for example when line2 lies parallel to that
            // plane, line2's midpoint is used instead.
            if (!PointFactory.MakePoint(line2, dimPlane, out ptLine2, out var ptResult))
            {
                ptLine2 = line2.GetMidPoint();
            }

            dimLine = new Line();
            dimLine.Set(ptMid, ptLine2);

            resultStr = "";
            return true;
        }

        public static bool MakeLineBetweenLines(Line line1, Line line2, out Line midLine, out string resultStr)
        {
            var line1Copy = new Line(line1);
            var line2Copy = new Line(line2);

            line1Copy.GetEndPoints(out var pt1End1, out var pt1End2);
            line2Copy.GetEndPoints(out var pt2End1, out var pt2End2);

            var dist11 = pt1End1.Distance(pt2End1);
            var dist12 = pt1End1.Distance(pt2End2);
            var dist21 = pt1End2.Distance(pt2End1);
            var dist22 = pt1End2.Distance(pt2End2);


            // Reverses the copies so the closest pair of end points become their first ends, and
            // only a strict minimum triggers a reversal. For example, with (0,0,0)-(10,0,0)
            // against (10,1,0)-(0,1,0), dist12 and dist21 both equal 1, so there is no strict
            // minimum and neither copy is reversed here.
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

            if (!PointFactory.MakePoint(line1Copy, line2Copy, out var origin, out var ptResult))
            {
                // With no crossing point, the midpoint of the two origins becomes the new line's
                // origin.
                origin = (line1Copy.GetOrigin() + line2Copy.GetOrigin()) / 2;
            }

            var norm = (NVector)line1Copy.GetDirection();
            var norm2 = line2Copy.GetDirection();

            // Averaging two nearly opposite directions would give a vector of almost no length. So
            // the second line is reversed first, and resultStr tells the caller.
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

            var norm3 = ((norm + norm2) / 2).ToUnitVector();
            var length = (line1Copy.Length + line2Copy.Length) / 2;

            midLine = new Line();
            midLine.Set(origin, norm3);
         
           
            // The length is the mean of the two line lengths; the ends are then moved to the
            // extrema of all four original end points.
            midLine.Length = length;
            midLine.AdjustEndsToMatchExtrema(new List<NVector> { pt1End1, pt1End2, pt2End1, pt2End2 }, false);
        
            return true;
        }

        public static bool MakeLine(Line line, Plane plane, out Line projectedLine, out string resultStr)
        {
            line.GetEndPoints(out var p1, out var p2);
            var pt1 = plane.ProjectPointToPlane(p1);
            var pt2 = plane.ProjectPointToPlane(p2);

            projectedLine = new Line();
            projectedLine.Set(pt1, pt2);

            resultStr = "";
            return true;
        }

        public static bool MakeLine(NVector point, Line line, out Line resultingLine, out string resultStr)
        {
            var distFromOrigin = point.DistanceAlongAxisToPoint(line.GetOrigin(), line.GetAxis());

            var projectedPt = line.GetOrigin() + (NVector)line.GetAxis() * distFromOrigin;

            resultingLine = new Line();
            resultingLine.Set(point, projectedPt);
            resultStr = "";
            return true;
        }

        public static bool MakeLineParallelThroughPoint(Line line, NVector point, out Line resultingLine, out string resultStr)
        {
            line.GetEndPoints(out var pt1End1, out var pt1End2);

            resultingLine = new Line(line);
            resultingLine.SetOrigin(point);
            resultingLine.AdjustEndsToMatchExtrema(new List<NVector> { pt1End1, pt1End2 }, true);

            resultStr = "";
            return true;
        }

        public static bool MakeLine(NVector point, Plane plane, out Line resultingLine, out string resultStr)
        {
            var projectedPoint = plane.ProjectPointToPlane(point);
            var dist = (projectedPoint - point).Length();

            resultingLine = new Line();
            // When the point lies within 0.001 of the plane, the two ends would nearly coincide.
            // So the line is set along the plane normal at the projected point, with its length
            // set to that small distance.
            if (dist < 0.001)
            {
                resultingLine.Set(projectedPoint, plane.GetDirection());
                resultingLine.Length = dist;
            }
            else
            {
                resultingLine.Set(point, projectedPoint);
            }

            resultStr = "";
            return true;
        }
    }
}
