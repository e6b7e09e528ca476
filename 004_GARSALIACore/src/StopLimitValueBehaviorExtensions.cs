namespace GARSALIA.Core
{
  public static class StopLimitValueBehaviorExtensions
  {
    public static bool DependsOnValues(this StopLimitValueBehavior behavior)
    {
      switch (behavior)
      {
        case StopLimitValueBehavior.Sigma3:
        case StopLimitValueBehavior.MinMaxValue:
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
