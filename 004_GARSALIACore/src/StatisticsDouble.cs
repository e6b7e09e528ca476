/*
 * Computes and stores the count, minimum, maximum, largest absolute value, RMS and average of a
 * sequence of doubles. The six results are serialized in a fixed order that the protected
 * constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	[Blur("StatisticsDouble", 0)]
	public class StatisticsDouble: IBlurSerializable
	{
		public int Count => count;
		public double Min => min;
		public double Max => max;
		public double MaxAbs => maxAbs;
		public double Rms => rms;
		public double Avg => avg;

		#region =============== Blur ==============

		public void Serialize(BlurSerializer s)
		{
			s.Write(count);
			s.Write(min);
			s.Write(max);
			s.Write(maxAbs);
			s.Write(rms);
			s.Write(avg);
		}

		protected StatisticsDouble(BlurSerializer s)
		{
			count = s.ReadInt();
			min = s.ReadDouble();
			max = s.ReadDouble();
			maxAbs = s.ReadDouble();
			rms = s.ReadDouble();
			avg = s.ReadDouble();
		}

		#endregion ============ Blur ==============

		#region =============== Member variables ==============

		double avg;
		int count;
		double min;
		double max;
		double maxAbs;
		double rms;

		#endregion

		#region ===========  Constructors  ===========
		public StatisticsDouble()
		{ }

		public StatisticsDouble(IEnumerable<double> data)
		{
			Compute(data);
		}
		#endregion

		#region ===========  methods  ===========

		public void Compute(IEnumerable<double> data)
		{
			// All results are reset first, so null input, or input holding only NaN, leaves every
			// value at zero with Count 0. Example: {1, NaN, -3} keeps two values, giving Count 2,
			// Min -3 and Max 1.
			count = 0;
			max = min = maxAbs = rms = avg = 0;
			if (data == null)
				return;

			var reals = data.Where(d => !double.IsNaN(d)).ToList();
			if (reals.Any())
			{
				count = reals.Count();
				min = reals.Min();
				max = reals.Max();
				maxAbs = reals.MaxAbs();
				avg = reals.Avg();
				rms = reals.RMS();
			}
		}
		#endregion
	}
}
