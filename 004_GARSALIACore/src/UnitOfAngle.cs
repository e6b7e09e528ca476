using System;
using System.Collections.Generic;
using System.ComponentModel;
using GARSALIA.Optimization;

namespace GARSALIA.Core
{
    public static class UnitOfAngle
    {
        //UPDATE(angle) for any unit changes
        [Blur("UnitOfAngleUnits")]
        public enum UnitType
        {
            Degrees,
            Radians,
            Gons,
            Milliradians,
            Arcseconds
        }

        // note index equals enum position, per above
        private static readonly double[] DegreesToUnit = { 1, 0.017453292519943295, 1.1111111111111112, 17.453292519943297, 3600 };

        /// <summary>
        /// Returns the result of converting a value from one unit to another.
        /// Both units must be be of the same type, eg both of Length, or both of WindSpeed.
        /// </summary>
        public static double Convert(double value, UnitType from, UnitType to)
        {
            return from == to ? value : value * GetConversionFactor(from, to);
        }
        public static double Convert(double value, UnitsProfile from, UnitsProfile to)
        {
            return Convert(value, from.AngleUnits, to.AngleUnits);
        }
        public static double GetConversionFactor(UnitType from, UnitType to)
        {
            return DegreesToUnit[(int)to] / DegreesToUnit[(int)from];
        }
        public static double GetConversionFactor(UnitsProfile from, UnitsProfile to)
        {
            return GetConversionFactor(from.AngleUnits, to.AngleUnits);
        }

        public static IEnumerable<string> GetAdditionalRepresentationsForUnit(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Degrees:
                    return new List<string> { "°", "degree", "d" };
                case UnitType.Radians:
                    return new List<string>();
                case UnitType.Gons:
                    return new List<string>();
                case UnitType.Milliradians:
                    return new List<string>();
                case UnitType.Arcseconds:
                    return new List<string>();
                default:
                    throw new InvalidEnumArgumentException();
            }
        }
    }
}
