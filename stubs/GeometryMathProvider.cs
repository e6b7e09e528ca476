// Stand-in for the geometry math provider that the host program hands to Geometry through
// GeometryMathProviderInstance.geomMathProvider (IGeometryMathProvider): the closest point on an ellipse,
// a slot, a cone and a torus, with the surface normal there, computed in the feature's own frame.
using System;
using GARSALIA.Core;
using GARSALIA.Geometry;

namespace GARSALIA.Stubs
{
	public class GeometryMathProvider : IGeometryMathProvider
	{
		/// <summary>
		/// Closest point on the ellipse curve (semi-axes MajorAxis along local X, MinorAxis along local Y, in the
		/// local XY plane); the normal lies in that plane, outward unless InwardPositiveNormals.
		/// </summary>
		public bool ProjectPointToEllipse(Ellipse ellipse, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal)
		{
			projPt = projNormal = NVector3.Invalid;
			double a = ellipse.MajorAxis, b = ellipse.MinorAxis;
			if (!(a > 0 && b > 0))
				return false;
			var local = ptIn.MapPointFromWorld(ellipse.Frame);
			double x, y;
			if (a >= b)
				(x, y) = ClosestOnEllipse(a, b, local.x, local.y);
			else
				(y, x) = ClosestOnEllipse(b, a, local.y, local.x);
			var normal = new NVector3(x / (a * a), y / (b * b), 0).Normalize();
			return Finish(ellipse.Frame, new NVector3(x, y, 0), normal, ellipse.InwardPositiveNormals, out projPt, out projNormal);
		}

		/// <summary>
		/// Closest point on the slot outline in the local XY plane: Length along X, Width along Y, centred on the
		/// origin; a round slot has half circles of diameter Width at its ends, a square slot is a rectangle.
		/// </summary>
		public bool ProjectPointToSlot(Slot slot, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal)
		{
			projPt = projNormal = NVector3.Invalid;
			double hx = slot.Length / 2, hy = slot.Width / 2;
			if (!(hx > 0 && hy > 0))
				return false;
			var p = ptIn.MapPointFromWorld(slot.Frame).ZeroZComponent();
			NVector3 point, normal;
			if (slot.SlotType == Slot.TypeOfSlot.Round)
			{
				// nearest point of the centre segment, then out by the end radius
				double straight = Math.Max(0, hx - hy);
				var c = new NVector3(Math.Clamp(p.x, -straight, straight), 0, 0);
				normal = (p - c).Normalize();
				if (!normal.IsValid())
					normal = new NVector3(0, 1, 0);
				point = c + normal * hy;
			}
			else
			{
				var q = new NVector3(Math.Clamp(p.x, -hx, hx), Math.Clamp(p.y, -hy, hy), 0);
				if (!q.IsEqualWithinTolerance(p, 1e-12))
				{
					point = q;
					normal = (p - q).Normalize();
				}
				else if (hx - Math.Abs(p.x) < hy - Math.Abs(p.y))
				{
					double sx = p.x < 0 ? -1 : 1;
					point = new NVector3(sx * hx, p.y, 0);
					normal = new NVector3(sx, 0, 0);
				}
				else
				{
					double sy = p.y < 0 ? -1 : 1;
					point = new NVector3(p.x, sy * hy, 0);
					normal = new NVector3(0, sy, 0);
				}
			}
			return Finish(slot.Frame, point, normal, slot.InwardPositiveNormals, out projPt, out projNormal);
		}

		/// <summary>
		/// Closest point on the cone surface: vertex at the local origin, opening along +Z with half angle
		/// IncludedAngle / 2; points below the vertex go to the vertex.
		/// </summary>
		public bool ProjectPointToCone(Cone cone, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal)
		{
			projPt = projNormal = NVector3.Invalid;
			double alpha = cone.IncludedAngle / 2 * Math.PI / 180;
			if (!(alpha > 0 && alpha < Math.PI / 2))
				return false;
			var p = ptIn.MapPointFromWorld(cone.Frame);
			double rho = Math.Sqrt(p.x * p.x + p.y * p.y);
			double theta = Math.Atan2(p.y, p.x);
			// distance along the generator in the half plane through the point
			double t = Math.Max(0, rho * Math.Sin(alpha) + p.z * Math.Cos(alpha));
			var radial = new NVector3(Math.Cos(theta), Math.Sin(theta), 0);
			var point = radial * (t * Math.Sin(alpha)) + new NVector3(0, 0, t * Math.Cos(alpha));
			var normal = radial * Math.Cos(alpha) + new NVector3(0, 0, -Math.Sin(alpha));
			return Finish(cone.Frame, point, normal, cone.InwardPositiveNormals, out projPt, out projNormal);
		}

		/// <summary>
		/// Closest point on the torus: tube of MinorRadius around the circle of MajorRadius in the local XY plane.
		/// </summary>
		public bool ProjectPointToTorus(Torus torus, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal)
		{
			projPt = projNormal = NVector3.Invalid;
			if (!torus.ValidateGeometry())
				return false;
			var p = ptIn.MapPointFromWorld(torus.Frame);
			var radial = p.ZeroZComponent().Normalize();
			if (!radial.IsValid())
				radial = new NVector3(1, 0, 0);
			var c = radial * torus.MajorRadius;
			var normal = (p - c).Normalize();
			if (!normal.IsValid())
				normal = radial;
			var point = c + normal * torus.MinorRadius;
			return Finish(torus.Frame, point, normal, torus.InwardPositiveNormals, out projPt, out projNormal);
		}

		static bool Finish(NTransform frame, NVector3 localPt, NVector3 localNormal, bool inward, out NVector3 projPt, out NVector3 projNormal)
		{
			if (inward)
				localNormal = localNormal.Reverse();
			projPt = localPt.MapPointToWorld(frame);
			projNormal = localNormal.MapDirectionToWorld(frame).Normalize();
			return projPt.IsValid() && projNormal.IsValid();
		}

		/// <summary>
		/// Closest point of the ellipse (x/e0)^2 + (y/e1)^2 = 1, e0 >= e1, to (y0, y1): worked in the first quadrant
		/// (the root of the distance condition found by bisection), then given the point's signs back.
		/// </summary>
		static (double x, double y) ClosestOnEllipse(double e0, double e1, double y0, double y1)
		{
			double a0 = Math.Abs(y0), a1 = Math.Abs(y1);
			double x0, x1;
			if (a1 > 0)
			{
				if (a0 > 0)
				{
					double z0 = a0 / e0, z1 = a1 / e1, g = z0 * z0 + z1 * z1 - 1;
					if (g != 0)
					{
						double r0 = (e0 / e1) * (e0 / e1);
						double n0 = r0 * z0;
						double s0 = z1 - 1, s1 = g < 0 ? 0 : Math.Sqrt(n0 * n0 + z1 * z1) - 1, s = 0;
						for (int i = 0; i < 200; i++)
						{
							s = (s0 + s1) / 2;
							if (s == s0 || s == s1)
								break;
							double ratio0 = n0 / (s + r0), ratio1 = z1 / (s + 1);
							double gs = ratio0 * ratio0 + ratio1 * ratio1 - 1;
							if (gs > 0)
								s0 = s;
							else if (gs < 0)
								s1 = s;
							else
								break;
						}
						x0 = r0 * a0 / (s + r0);
						x1 = a1 / (s + 1);
					}
					else
					{
						x0 = a0;
						x1 = a1;
					}
				}
				else
				{
					x0 = 0;
					x1 = e1;
				}
			}
			else
			{
				double numer0 = e0 * a0, denom0 = e0 * e0 - e1 * e1;
				if (numer0 < denom0)
				{
					double xde0 = numer0 / denom0;
					x0 = e0 * xde0;
					x1 = e1 * Math.Sqrt(1 - xde0 * xde0);
				}
				else
				{
					x0 = e0;
					x1 = 0;
				}
			}
			return (y0 < 0 ? -x0 : x0, y1 < 0 ? -x1 : x1);
		}
	}
}
