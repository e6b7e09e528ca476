using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
    public static class QuadrantHelper
    {
        static QuadrantHelper()
        {
            Options = Enum.GetValues(typeof(Quadrant)).Cast<Quadrant>().ToList();
            Namer = quad =>
            {
                switch (quad)
                {
                    case Quadrant.I:
                        return "I";
                    case Quadrant.II:
                        return "II";
                    case Quadrant.III:
                        return "III";
                    case Quadrant.IV:
                        return "IV";
                    default:
                        throw new ArgumentException();
               }
            };
        }

        public static List<Quadrant> Options { get; }
        public static Func<Quadrant, string> Namer { get; }
        /// <summary>
        /// Cycles through the quadrants, wrapping IV back to I.
        /// </summary>
        public static Quadrant Next(Quadrant current)
        {
            switch (current)
            {
                case Quadrant.I:
                    return Quadrant.II;
                case Quadrant.II:
                    return Quadrant.III;
                case Quadrant.III:
                    return Quadrant.IV;
                case Quadrant.IV:
                    return Quadrant.I;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
