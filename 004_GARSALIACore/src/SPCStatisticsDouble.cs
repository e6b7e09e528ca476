/*
 * Computes summary statistics and process capability indices of a data set against lower and upper
 * specification limits; the list passed in is kept as DataSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	public class SPCStatisticsDouble
	{
		public readonly double Max;
		public readonly double Min;
		public readonly double Mean;
		public readonly double Median;
		public readonly double StdDev;
		public readonly double Cp;
		public readonly double Cpk;
		public readonly List<double> DataSet;

		public SPCStatisticsDouble(List<double> data, double lsl, double usl)
		{
			DataSet = data;
			Min = data.Min();
			Max = data.Max();
			Median = data.Median();
			StdDev = data.StandardDeviationMeanZero(out Mean);
			// Example: limits 4 and 10, StdDev 1 and Mean 8 give Cp = 6 / 6 = 1 and Cpk = min(2,
			// 4) / 3, about 0.67.
			Cp = (usl - lsl) / (6 * StdDev);
			Cpk = Math.Min((usl - Mean), (Mean - lsl)) / (3 * StdDev);
		}
	}
}
