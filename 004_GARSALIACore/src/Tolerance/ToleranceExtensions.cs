/*
 * Tolerance checks and edits shared by every tolerance type. IsOutsideTolerance dispatches on the
 * runtime type: deviations go to OutsideDeviation, which honours the enable flags, and plain upper
 * bounds go to OutsideTolerance, which has no flags. Set, Scale and the NewSet helpers mutate
 * settable tolerances. SubscribeToChanges hands back an action that removes exactly the handlers
 * it added.
 */
using System;
using GARSALIA.Core.Tolerance.ChangeProviders;
using GARSALIA.Core.Tolerance.Entities;
using GARSALIA.Core.Tolerance.Equality;

namespace GARSALIA.Core.Tolerance
{
	public static class ToleranceExtensions
	{
		/// <summary>
		/// Builds the band ±|tolerance|, so 1.3 against 0.25 is OutHigh and returns true.
		/// </summary>
		public static bool IsOutsideTolerance(this double value, double tolerance)
		{
			tolerance = Math.Abs(tolerance);
			var t = new ToleranceDeviation(-tolerance, tolerance, true, true);
			return t.IsOutsideTolerance(value);
		}

		public static bool IsOutsideTolerance(this IToleranceProvider<IHighTolerance> toleranceProvider, double value) => IsOutsideTolerance(toleranceProvider.GetTolerance(), value);

		/// <summary>
		/// amountOut is set on every path, so this returns 0 when the value is in bounds and never
		/// returns null.
		/// </summary>
		public static double? EvaluateAmountOut(this IHighTolerance t, double value)
		{
			TolResult result;
			double amountOut;
			result = t.IsOutsideTolerance(value, out amountOut);
			return amountOut;
		}

		public static ToleranceDeviationResult EvaluateTolerance(this IHighTolerance t, double value)
		{
			TolResult result;
			double amountOut;
			result = t.IsOutsideTolerance(value, out amountOut);
			return new ToleranceDeviationResult
			{
				Result = result,
				AmountOut = amountOut
			};
		}

		public static bool IsOutsideTolerance(this IHighTolerance t, double value)
		{
			double amountOut;
			return t.IsOutsideTolerance(value, out amountOut) != TolResult.InBounds;
		}

		public static TolResult IsOutsideTolerance(this IHighTolerance t, double value, out double amountOut)
		{
			var tolDev = t as IToleranceDeviation;
			return tolDev != null
				? tolDev.OutsideDeviation(value, out amountOut)
				: t.OutsideTolerance(value, out amountOut);
		}

		/// <summary>
		/// Comparisons are strict, so a value equal to a bound is in bounds. The upper bound is
		/// tested first. amountOut is signed: with Lower -0.1 and value -0.3 it is -0.2.
		/// </summary>
		public static TolResult OutsideDeviation(this IToleranceDeviation t, double value, out double amountOut)
		{
			amountOut = 0;

			if (!t.IsActive())
				return TolResult.InBounds;

			if (t.UseUpper)
				if (value > t.Upper)
				{
					amountOut = value - t.Upper;
					return TolResult.OutHigh;
				}

			if (t.UseLower)
				if (value < t.Lower)
				{
					amountOut = value - t.Lower;
					return TolResult.OutLow;
				}

			return TolResult.InBounds;
		}

		/// <summary>
		/// No enable flag is consulted; only the upper bound is tested.
		/// </summary>
		public static TolResult OutsideTolerance(this IHighTolerance t, double value, out double amountOut)
		{
			amountOut = 0;
			if (value > t.Upper)
			{
				amountOut = value - t.Upper;
				return TolResult.OutHigh;
			}

			return TolResult.InBounds;
		}

		public static bool ToleranceValuesAreEqual(this IHighTolerance t, IHighTolerance o) => ToleranceValuesEqualityComparer.Instance.Equals(t, o);

		public static void Set(this ISetToleranceProvider provider, IHighTolerance newValue)
		{
			var t = provider.GetTolerance();
			t.Set(newValue);
		}

		/// <summary>
		/// Upper is always copied. The lower bound and both flags are copied only when both objects
		/// are deviations, so a plain high tolerance leaves the target's flags unchanged.
		/// </summary>
		public static void Set<TTolerance>(this ISetHighTolerance tolerance, TTolerance newValue) where TTolerance : IHighTolerance
		{
			tolerance.Upper = newValue.Upper;

			var deviation = tolerance as ISetToleranceDeviation;
			if (deviation != null)
			{
				var newDeviation = newValue as IToleranceDeviation;
				if (newDeviation != null)
				{
					deviation.Lower = newDeviation.Lower;
					deviation.UseLower = newDeviation.UseLower;
					deviation.UseUpper = newDeviation.UseUpper;
				}
			}
		}

		public static bool IsReadonly(this IHighTolerance tolerance) => !(tolerance is ISetHighTolerance);

		/// <summary>
		/// A tolerance that is not a deviation has no flags, so it counts as always active.
		/// </summary>
		public static bool IsActive<TTolerance>(this TTolerance tolerance) where TTolerance : IHighTolerance
		{
			var t = tolerance as IToleranceDeviation;
			if (t == null) return true;
			return t.IsActive();
		}

		public static bool IsActive(this IToleranceDeviation t) => t.UseUpper || t.UseLower;

		/// <summary>
		/// Returns the assigned value, which is always true.
		/// </summary>
		public static bool SetActive(this ISetToleranceDeviation t)
		{
			return t.UseUpper = t.UseLower = true;
		}

		public static void Scale(this ISetToleranceDeviation t, double s)
		{
			t.Upper *= s;
			t.Lower *= s;
		}

		public static void SetSymmetric(this ISetToleranceDeviation t, double tolPlusMinus)
		{
			var sym = new SymmetricDeviation(tolPlusMinus);
			t.Set(sym);
		}

		public static void SetInactive(this ISetToleranceDeviation t)
		{
			t.UseLower = t.UseUpper = false;
		}

		/// <summary>
		/// When t is a settings object, the handler is attached to the user-defined tolerance, the
		/// general settings and the settings themselves. The unsubscribe action reads the two child
		/// properties again when it runs, so it detaches from whatever objects they hold at that
		/// time.
		/// </summary>
		public static void SubscribeToChanges(this ISetToleranceDeviation t, System.ComponentModel.PropertyChangedEventHandler toleranceOnPropertyChanged, out Action unsubscribe)
		{
			var toleranceSettings = t as IToleranceSettings;
			if (toleranceSettings != null)
			{
				// change events for each tolerance setting
				toleranceSettings.UserDefinedTolerance.PropertyChanged += toleranceOnPropertyChanged;
				toleranceSettings.GeneralToleranceSettings.PropertyChanged += toleranceOnPropertyChanged;
				toleranceSettings.PropertyChanged += toleranceOnPropertyChanged;
				unsubscribe = () =>
				{
					toleranceSettings.UserDefinedTolerance.PropertyChanged -= toleranceOnPropertyChanged;
					toleranceSettings.GeneralToleranceSettings.PropertyChanged -= toleranceOnPropertyChanged;
					toleranceSettings.PropertyChanged -= toleranceOnPropertyChanged;
				};
			}
			else
			{
				t.PropertyChanged += toleranceOnPropertyChanged;
				unsubscribe = () => { t.PropertyChanged -= toleranceOnPropertyChanged; };
			}
		}

		/// <summary>
		/// Throws unless both bounds are enabled. Upper 0.2 and Lower -0.1 give 0.3.
		/// </summary>
		public static double GetRange(this IToleranceDeviation deviation)
		{
			if (!deviation.CanGetDeviationRange()) throw new CannotDetermineToleranceRangeException(deviation);
			return Math.Abs(deviation.Upper - deviation.Lower);
		}

		public static bool CanGetDeviationRange(this IToleranceDeviation deviation)
		{
			if (deviation == null || !deviation.UseLower || !deviation.UseUpper)
				return false;
			return true;
		}

		/// <summary>
		/// Creates a new tolerance object that is an exact copy of this tolerance except the high tolerance is set to the given highTolerance.
		/// </summary>
		public static T NewSetHigh<T>(this T toleranceToCopy, double highTolerance) where T : class, ISetToleranceDeviation
		{
			var t = toleranceToCopy.MakeCopy();
			// Setting a bound also enables it, unlike NewSetUseHigh, which only changes the flag.
			t.Upper = highTolerance;
			t.UseUpper = true;
			return t;
		}

		/// <summary>
		/// Creates a new tolerance object that is an exact copy of this tolerance except UseHigh is set to the given bool.
		/// </summary>
		public static T NewSetUseHigh<T>(this T toleranceToCopy, bool useHigh) where T : class, ISetToleranceDeviation
		{
			var t = toleranceToCopy.MakeCopy();
			t.UseUpper = useHigh;
			return t;
		}

		/// <summary>
		/// Creates a new tolerance object that is an exact copy of this tolerance except the low tolerance is set to the given lowTolerance.
		/// </summary>
		public static T NewSetLow<T>(this T toleranceToCopy, double lowTolerance) where T : class, ISetToleranceDeviation
		{
			var t = toleranceToCopy.MakeCopy();
			t.Lower = lowTolerance;
			t.UseLower = true;
			return t;
		}

		/// <summary>
		/// Creates a new tolerance object that is an exact copy of this tolerance except UseLow is set to the given bool.
		/// </summary>
		public static T NewSetUseLow<T>(this T toleranceToCopy, bool useLow) where T : class, ISetToleranceDeviation
		{
			var t = toleranceToCopy.MakeCopy();
			t.UseLower = useLow;
			return t;
		}


		/// <summary>
		/// Both bounds are multiplied and the flags kept, so 0.2/-0.1 scaled by 2 gives 0.4/-0.2.
		/// The result is always a new ToleranceDeviation or HighTolerance, not the input's own
		/// type.
		/// </summary>
		public static IHighTolerance CreateScaledTolerance<TTolerance>(this TTolerance t, double scaleValue) where TTolerance : class, IHighTolerance
		{
			var dev = t as IToleranceDeviation;
			if (dev != null)
				return new ToleranceDeviation
				(
					dev.Lower * scaleValue,
					t.Upper * scaleValue,
					dev.UseLower,
					dev.UseUpper);
			return new HighTolerance(t.Upper * scaleValue);
		}
	}
}
