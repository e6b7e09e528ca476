/*
 * Temperature units a UnitsProfile can hold; C, value zero, is the default.
 */
namespace GARSALIA.Core
{
    public static class UnitOfTemperature
    {
        [Blur("UnitOfTemperatureUnits")]
        public enum UnitType
        {
            C,
            F,
            K
        }
    }
}
