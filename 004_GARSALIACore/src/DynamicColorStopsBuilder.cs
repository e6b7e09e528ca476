/*
 * Builds a set of color stops from data values, a tolerance deviation and the stop settings. The
 * high and low limit evaluators go first: if neither can create a stop, the result is a gray
 * placeholder. Warning and tolerance stops are always computed, but they are kept only when the
 * colorization style asks for them. The assembled stops must rise in value and span a real range.
 * Otherwise they are wrapped in InvalidColorStops, which colors every value gray.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GARSALIA.Core.ExtensionMethods;

namespace GARSALIA.Core
{
	public static class DynamicColorStopsBuilder
	{
		public static IDynamicColorStops Create(List<double> values, IToleranceDeviation deviation, StopValueSettings valueSettings, StopColorSettings colorSettings)
		{
			var highLimitEvaluator = LimitEvaluator.HighLimitEvaluation(values, deviation, valueSettings.HighLimitSettings, colorSettings.HighLimit);
			var lowLimitEvaluator = LimitEvaluator.LowLimitEvaluation(values, deviation, valueSettings.LowLimitSettings, colorSettings.LowLimit);
			// With neither limit available, no range can be built, so both ends are replaced by
			// invalid gray end stops.
			if (!highLimitEvaluator.CanCreateStop && !lowLimitEvaluator.CanCreateStop)
			{
				return new InvalidColorStops(new DynamicColorStops
				{
					HighLimit = WorkingColorStop.CreateInvalidHighLimit(EndStopColor.CreateInvalidGrayEndStop),
					LowLimit = WorkingColorStop.CreateInvalidLowLimit(EndStopColor.CreateInvalidGrayEndStop)
				});
			}

			WarningStopsEvaluator.CanCreateStops(deviation,
				valueSettings.WarningSettings,
				colorSettings.LowWarning,
				colorSettings.HighWarning,
				out var lowWarningStop,
				out var highWarningStop);
			UpperToleranceStopEvaluator.CanCreateStop(deviation, colorSettings.HighTolerance, out var tolHighStop);
			LowerToleranceStopEvaluator.CanCreateStop(deviation, colorSettings.LowTolerance, out var tolLowStop);
			// Toleranced and TolerancedWithWarning both keep tolerance stops, but only
			// TolerancedWithWarning keeps warning stops.
			var hasTolerances = colorSettings.ColorizationStyle is ColorizationStyle.Toleranced or ColorizationStyle.TolerancedWithWarning;
			var hasWarnings = colorSettings.ColorizationStyle == ColorizationStyle.TolerancedWithWarning;
			var stops = new DynamicColorStops
			{
				HighLimit = highLimitEvaluator.Stop,
				HighTolerance = hasTolerances ? tolHighStop : null,
				HighWarning = hasWarnings ? highWarningStop : null,
				LowWarning = hasWarnings ? lowWarningStop : null,
				LowTolerance = hasTolerances ? tolLowStop : null,
				LowLimit = lowLimitEvaluator.Stop
			};

			var workingStops = stops.GetStopsAscendingOrder();
			// OrderBy is stable, so this holds only when values never decrease along the list; for
			// example 10, 8, 12 sorts to 8, 10, 12, differs, and is rejected.
			var areStopsInValueOrder = workingStops.SequenceEqual(workingStops.OrderBy(stop => stop.Value).ToList());
			if (!areStopsInValueOrder)
				return new InvalidColorStops(stops);
			// Stops that all sit at one value within tolerance (for example every stop at 5.0)
			// leave nothing to interpolate across.
			var hasValueRange = !workingStops.Min(c => c.Value).IsEqualWithinTolerance(workingStops.Max(c => c.Value));
			if (!hasValueRange)
				return new InvalidColorStops(stops);

			// Percent stops are added only in the plain style, where no tolerance or warning stops
			// occupy the range.
			if (!hasTolerances && !hasWarnings)
				stops.AddPercentStops(colorSettings.PercentStops);

			return stops;
		}
	}

	/// <summary>
	/// Keeps the rejected stops readable through the properties but paints every value gray; asking
	/// it for ordered stops or a value range throws.
	/// </summary>
	public class InvalidColorStops : IDynamicColorStops
	{
		private readonly DynamicColorStops _invalidColorStops;

		public InvalidColorStops(DynamicColorStops invalidColorStops)
		{
			_invalidColorStops = invalidColorStops;
		}

		public InvalidColorStops()
			: this(new DynamicColorStops())
		{
		}

		public WorkingColorStop HighLimit { get => _invalidColorStops.HighLimit; }
		public WorkingColorStop HighWarning { get => _invalidColorStops.HighWarning; }
		public WorkingColorStop HighTolerance { get => _invalidColorStops.HighTolerance; }
		public List<WorkingColorStop> PercentStops { get => _invalidColorStops.PercentStops; }
		public WorkingColorStop LowTolerance { get => _invalidColorStops.LowTolerance; }
		public WorkingColorStop LowWarning { get => _invalidColorStops.LowWarning; }
		public WorkingColorStop LowLimit { get => _invalidColorStops.LowLimit; }

		public List<WorkingColorStop> GetStopsAscendingOrder() => throw new InvalidOperationException();
		public Color GetColor(double val) => StopColorSettingsFactory.GrayNotBackgroundColor;

		public List<Color> GetColors(IReadOnlyList<double> values, int fromIndex = 0)
		{
			// One gray entry per value from fromIndex onward, for example 10 values with fromIndex
			// 3 give 7 entries.
			var ret = ListExtensions.CreateListWithSize<Color>(values.Count - fromIndex);
			for (var i = 0; i < ret.Count; i++)
				ret[i] = StopColorSettingsFactory.GrayNotBackgroundColor;
			return ret;
		}

		public double GetValueRange() => throw new InvalidOperationException();
	}
}
