/*
 * Classifies stop limit behaviors: ThreeSigma and Limit depend on values, PercentOfTolerance
 * depends on tolerance, and any other behavior answers false to both.
 */
namespace GARSALIA.Core
{
  public static class StopLimitValueBehaviorExtensions
  {
    public static bool DependsOnValues(this StopLimitValueBehavior behavior)
    {
      switch (behavior)
      {
        case StopLimitValueBehavior.ThreeSigma:
        case StopLimitValueBehavior.Limit:
          return true;
      }
      return false;
    }
    public static bool DependsOnTolerance(this StopLimitValueBehavior behavior)
    {
      return (behavior == StopLimitValueBehavior.PercentOfTolerance);
    }

  }
}
