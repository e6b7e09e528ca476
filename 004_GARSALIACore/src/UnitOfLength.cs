/*
 * Converts lengths between eleven units by scaling with a per-unit table keyed on enum position,
 * and lists extra text spellings for each unit. Both the unit-type and the profile overloads route
 * through GetConversionFactor, which divides the target unit's table entry by the source unit's
 * entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GARSALIA.Logging;
using GARSALIA.Optimization;

namespace GARSALIA.Core
{
    public static class UnitOfLength
    {
        //UPDATE(length) for any unit changes
        [Blur("UnitOfLengthUnits")]
        public enum UnitType
        {
            Inches,
            Meters,
            Centimeters,
            Millimeters,
            Feet,
            Microns,
            Kilometers,
            Points,
            Picas,
            Yards,
            Miles // http://www.wbdg.org/references/mlu_metric.php
        }

        // note index equals enum position, per above
        private static readonly double[] InchesToUnit = { 1, 0.0254, 2.54, 25.4, 1.0 / 12.0, 25400.0, 2.54E-05, 72.0, 6.0, 1.0 / 36.0, 1.5782828282828283E-05 };

        /// <summary>
        /// Returns the result of converting a value from one unit to another.
        /// Both units must be be of the same type, eg both of Length, or both of WindSpeed.
        /// </summary>
        public static double Convert(double value, UnitType from, UnitType to)
        {
            // Equal units return the value untouched, skipping a division that could add rounding
            // error.
            return from == to ? value : value * GetConversionFactor(from, to);
        }
        public static double Convert(double value, UnitsProfile from, UnitsProfile to)
        {
            return Convert(value, from.LengthUnits, to.LengthUnits);
        }

        public static double GetConversionFactor(UnitType from, UnitType to)
        {
            // Each entry is how many of that unit make one inch, so this ratio gives units of "to"
            // per unit of "from"; Feet to Meters is 0.0254 / (1/12) = 0.3048. An enum value past
            // the table's end throws IndexOutOfRangeException.
            return InchesToUnit[(int)to] / InchesToUnit[(int)from];
        }
        /// <summary>
        /// If either profile is null the factor is 1, so a value scaled by it stays unchanged.
        /// </summary>
        public static double GetConversionFactor(UnitsProfile from, UnitsProfile to) => (from == null || to == null) 
            ? 1 : GetConversionFactor(from.LengthUnits, to.LengthUnits);
        
        public static IEnumerable<string> GetAdditionalRepresentationsForUnit(UnitType unitType)
        {
            // Each call builds a new list; units with no extra spellings get an empty one, and a
            // value outside the enum throws InvalidEnumArgumentException.
            switch (unitType)
            {
                case UnitType.Inches:
                    return new List<string> { "\"" };
                case UnitType.Meters:
                    return new List<string> { "meter" };
                case UnitType.Centimeters:
                    return new List<string> { "centimeter" };
                case UnitType.Millimeters:
                    return new List<string> { "millimeter" };
                case UnitType.Feet:
                    return new List<string> { "'" };
                case UnitType.Microns:
                    return new List<string> {"µm", "micron", "micrometer", "micrometers" };
                case UnitType.Kilometers:
                    return new List<string>();
                case UnitType.Points:
                    return new List<string>{ "pts" };
                case UnitType.Picas:
                    return new List<string>();
                case UnitType.Yards:
                    return new List<string> { "yds" };
                case UnitType.Miles:
                    return new List<string>();
                default:
                    throw new InvalidEnumArgumentException();
            }
        }
    }
}
