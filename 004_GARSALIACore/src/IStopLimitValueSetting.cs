using System.Collections.Generic;

namespace GARSALIA.Core {
    /// <summary>
    /// How the value of a limit stop is found; StopLimitValueSettingExtensions.GetLimit picks the
    /// calculation by Behavior.
    /// </summary>
    public interface IStopLimitValueSetting {
        StopLimitValueBehavior Behavior { get; set; }
        double UserSpecifiedValue { get; set; }
        double PercentOfTolerance { get; set; }
        double GetLimit(List<double> values);
        double Get3Sigma(List<double> values);
        double GetPercentOfTolerance(IToleranceDeviation deviation);
    }
}
