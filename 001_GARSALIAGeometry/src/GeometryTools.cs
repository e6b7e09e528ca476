/*
 * Defines the contract that curved shapes call to project a point onto themselves, and
 * PropertySetter helpers that return the new value while adding to a caller-held change counter
 * when it differs from the current one. Callers assign the returned value back and check the
 * counter afterwards.
 */
using GARSALIA.Core;
using System;
using System.Collections.Generic;
using System.Linq;


namespace GARSALIA.Geometry
{
	public interface IGeometryMathProvider
	{
		/// <summary>
		/// A false return means no projection was found; Slot and Torus then return null from
		/// ProjectPoint.
		/// </summary>
		bool ProjectPointToEllipse(Ellipse ellipse, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal);
		bool ProjectPointToSlot(Slot slot, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal);
		bool ProjectPointToCone(Cone cone, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal);
		bool ProjectPointToTorus(Torus torus, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal);
	}

	public static class PropertySetter
	{
		public static T Set<T>(T curVal, T newVal, ref int changeCount) where T : struct
		{
			if (!EqualityComparer<T>.Default.Equals(curVal,newVal))
				++changeCount;
			return newVal;
		}

		public static NTransform Set(NTransform curVal, NTransform newVal, ref int changeCount)
		{
			// Two nulls count as unchanged, and exactly one null counts as a change.
			if (curVal == null && newVal == null)
				return null;
			if (curVal == null || newVal == null)
				++changeCount;
			else if (!curVal.IsEqualWithinTolerance(newVal, 1e-14))
				++changeCount;
			return newVal;
		}

		public static IList<Plane> Set(IList<Plane> curVal, IList<Plane> newVal, ref int changeCount)
		{
			if (curVal == null && newVal == null)
				return null;
			if (curVal == null || newVal == null)
				++changeCount;
			else if (curVal.Count != newVal.Count)
				++changeCount;
			else
			{
				// Breaking at the first mismatch keeps each call from adding more than one to the
				// counter.
				for (int i = 0; i < curVal.Count; i++)
				{
					if (!curVal[i].IsEqualWithinTolerance(newVal[i], 1e-14, 1e-14, false))
					{
						++changeCount;
						break;
					}
				}
			}
			return newVal;
		}
	}

}
