using System;
using GARSALIA.Optimization;

namespace GARSALIA.Core
{
    public static class UnitOfPressure
    {
        //UPDATE(pressure) for any unit changes
        [Blur("UnitOfPressureUnits")]
        public enum UnitType
        {
            MillimetersofMercury,
            InchesOfWater,
            InchesOfMercury,
            PsiAbsolute,
            Millibar
        }

        // note index equals enum position, per above
        private static readonly double[] MmHgToUnit = { 1, 0.5354330708661418, 1/25.4, 0.019342105263157893, 1.3332236842105263 };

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
            return Convert(value, from.PressureUnits, to.PressureUnits);
        }

        public static double GetConversionFactor(UnitType from, UnitType to)
        {
            return MmHgToUnit[(int)to] / MmHgToUnit[(int)from];
        }
        public static double GetConversionFactor(UnitsProfile from, UnitsProfile to)
        {
            return GetConversionFactor(from.PressureUnits, to.PressureUnits);
        }
    }
}
