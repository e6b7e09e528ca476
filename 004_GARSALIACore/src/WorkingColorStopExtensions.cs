/*
 * Turns numeric values into colors using an ascending list of color stops. A value below the first
 * stop takes that stop's Below color, and one above the last takes the last stop's Above color.
 * Values between two adjacent stops blend linearly from the lower stop's Above color to the upper
 * stop's Below color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GARSALIA.Core
{
	public static class WorkingColorStopExtensions
	{
		public static List<Color> GetColors(this IList<WorkingColorStop> stops, IReadOnlyList<double> values, int fromIndex = 0)
		{
			if (fromIndex == 0)
				return values.Select(val => GetColor(stops, val)).ToList();

			var ret = new List<Color>(values.Count - fromIndex);
			for (var i = fromIndex; i < values.Count; i++)
				ret.Add(GetColor(stops, values[i]));
			return ret;
		}

		public static Color GetColor(this IList<WorkingColorStop> stops, double val)
		{
			if (double.IsNaN(val))
				return StopColorSettingsFactory.GrayNotBackgroundColor;

			// Needs at least one stop.
			var first = stops[0];
			if (val < first.Value)
				return first.StopColor.Below;

			var last = stops[stops.Count - 1];
			if (val > last.Value)
				return last.StopColor.Above;

			for (var i = 0; i < stops.Count - 1; ++i)
			{
				var lower = stops[i];
				var upper = stops[i + 1];

				if ((val >= lower.Value) && (val <= upper.Value))
				{
					// For example, stops at 0 and 10 with val 5 give a factor of 0.5, halfway
					// between the two colors.
					var factor = (val - lower.Value) / (upper.Value - lower.Value);
					// A NaN factor arises when both stops share val's value (0/0); the loop then
					// stops and the value falls through to gray.
					if (double.IsNaN(factor))
						break;

					var red = ((upper.StopColor.Below.R - lower.StopColor.Above.R) * factor) + lower.StopColor.Above.R;
					var green = ((upper.StopColor.Below.G - lower.StopColor.Above.G) * factor) + lower.StopColor.Above.G;
					var blue = ((upper.StopColor.Below.B - lower.StopColor.Above.B) * factor) + lower.StopColor.Above.B;

					return Color.FromArgb((byte)red, (byte)green, (byte)blue);
				}
			}

			return StopColorSettingsFactory.GrayNotBackgroundColor;
		}

		public static double GetValueRange(this IList<WorkingColorStop> stops)
		{
			// Infinite and NaN stop values are dropped, so stops at -infinity and 20 give a range
			// of 20; a single finite value measures its distance from zero.
			var allStopValues = stops.Select(s => s.Value).Where(IsNotInfiniteOrNaN).ToList();
			var first = allStopValues[0];
			var last = allStopValues.Last();
			if (allStopValues.Count == 1)
				first = 0;
			return Math.Abs(first - last);
		}

		private static bool IsNotInfiniteOrNaN(double val) => !double.IsNaN(val) && !double.IsInfinity(val);
	}
}
