/*
 * Maps a legacy Colorizer's working style and tolerance settings onto a DynamicColorizerSettings.
 * Colors come from StopColorSettingsFactory, looked up by the style's type. Stop values start from
 * StopValueSettings defaults and are overwritten only for the limit stops the style actually has,
 * plus the two warning offsets. Each limit stop's ValType decides its behavior, and only the
 * UserSpecified and PercentOfTolerance behaviors copy a number across.
 */
using System;
using GARSALIA.Optimization;

namespace GARSALIA.Core
{
    public class ColorizerStyleToColorizerSettingsConverter
    {
        public static DynamicColorizerSettings Convert(Colorizer colorizer)
        {
            ColorizerStyle currentStyle = colorizer.WorkingStyle;
            var styleTypeFromColorizerStyle = currentStyle.StyleType;
            StopColorSettings colorSettings = StopColorSettingsFactory.GetStyleFromStyleType(styleTypeFromColorizerStyle);

            StopValueSettings stopValueSettings = StopValueSettings.CreateDefault();

            ColorizerStop highLimit = currentStyle.GetStopFromStopType(ColorizerStopType.HighLimit);
            // A style without a high limit stop keeps the default high-limit settings, and the
            // same holds for the low side below.
            if (highLimit != null)
                ConvertLegacyStopsToStopValueSettings(highLimit, stopValueSettings.HighLimitSettings, colorizer.PercentOfHighTolerance);

            ColorizerStop lowLimit = currentStyle.GetStopFromStopType(ColorizerStopType.LowLimit);
            if (lowLimit != null)
                ConvertLegacyStopsToStopValueSettings(lowLimit, stopValueSettings.LowLimitSettings, colorizer.PercentOfLowTolerance);

            stopValueSettings.WarningSettings.UpperOffset = colorizer.HighWarningOffset;
            stopValueSettings.WarningSettings.LowerOffset = colorizer.LowWarningOffset;

            return new DynamicColorizerSettings(colorSettings, stopValueSettings);
        }

        private static void ConvertLegacyStopsToStopValueSettings(ColorizerStop limitStop, LimitStopValueSettings limitStopValueSettings, double percentOfTolerance)
        {
            StopLimitValueBehavior stopValueBehavior = GetBehavior(limitStop);
            limitStopValueSettings.Behavior = stopValueBehavior;

            // For UserSpecified, the stop's own Val becomes the value. For PercentOfTolerance, the
            // number comes from the colorizer's percentage for that side.
            if (stopValueBehavior == StopLimitValueBehavior.UserSpecified)
                limitStopValueSettings.UserSpecifiedValue = limitStop.Val;

            if (stopValueBehavior == StopLimitValueBehavior.PercentOfTolerance)
                limitStopValueSettings.PercentOfTolerance = percentOfTolerance;
        }

        /// <summary>
        /// Percentage and PercentWithinRange map to Limit, PercentOfTolerance maps to
        /// PercentOfTolerance, both sigma types map to ThreeSigma and UserSpecifiedVal maps to
        /// UserSpecified. Any other type, such as ToleranceVal, throws InvalidOperationException
        /// and ends the whole Convert call.
        /// </summary>
        private static StopLimitValueBehavior GetBehavior(ColorizerStop stop)
        {
            if (stop.ValType == StopValDataType.Percentage || stop.ValType == StopValDataType.PercentWithinRange)
                return StopLimitValueBehavior.Limit;
            if (stop.ValType == StopValDataType.PercentOfTolerance)
                return StopLimitValueBehavior.PercentOfTolerance;
            if (stop.ValType == StopValDataType.NumberOfSigmaFromLimit || stop.ValType == StopValDataType.NumberOfSigmaFromTargetVal)
                return StopLimitValueBehavior.ThreeSigma;
            if (stop.ValType == StopValDataType.UserSpecifiedVal)
                return StopLimitValueBehavior.UserSpecified;
            throw new InvalidOperationException($"{stop.ValType} is not valid for high/low limit.");
        }
    }
}
