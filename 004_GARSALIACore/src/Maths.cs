using System;

namespace GARSALIA.Core
{
    public record struct PercentStopBounds : IEquatable<PercentStopBounds>
    {
        public double Upper { get; private init; }
        public double Lower { get; private init; }

        // The minimum and maximum value a hill can have as a stop. If both bounds are NaN or Infinity,
        // we'll construct a dummy object with small bounds around zero. If only one is infinity or NaN, we'll
        // derive it from the other value, spanning abs(value * 2) away from it.
        public static PercentStopBounds Create(double lower, double upper)
        {
            bool lowerNeeds = NeedToCreateRealValue(lower);
            bool upperNeeds = NeedToCreateRealValue(upper);

            if (lowerNeeds && upperNeeds)
            {
                return new PercentStopBounds { Lower = -0.01, Upper = 0.01 };
            }

            if (upperNeeds)
            {
                // A lower bound within tolerance of zero cannot be doubled into a span, so a fixed
                // 0.01 is used. Example: lower 3 gives upper 3 + 6 = 9.
                if (lower.IsZeroWithinTolerance())
                    upper = 0.01;
                else
                    upper = lower + Math.Abs(lower * 2);
            }
            else if (lowerNeeds)
            {
                // Mirrors the upper case. Example: upper -2 gives lower -2 - 4 = -6; an upper near
                // zero gives -0.01.
                if (upper.IsZeroWithinTolerance())
                    lower = -0.01;
                else
                    lower = upper - Math.Abs(upper * 2);
            }

            return new PercentStopBounds { Lower = lower, Upper = upper };
        }

        /// <summary>
        /// Only infinities and NaN are replaced; any finite value, even a reversed pair, passes
        /// through unchanged.
        /// </summary>
        private static bool NeedToCreateRealValue(double value)
        {
            return double.IsInfinity(value) || double.IsNaN(value);
        }
    }
}
