/*
 * A shared tolerance with both flags off, so IsActive is false and OutsideDeviation always returns
 * InBounds, whatever its extreme bounds.
 */
namespace GARSALIA.Core.Tolerance.Entities
{
    public class UnsetToleranceDeviation : IToleranceDeviation
    {
        static UnsetToleranceDeviation()
        {
            Instance = new UnsetToleranceDeviation();
        }

        private UnsetToleranceDeviation() { }

        public static readonly UnsetToleranceDeviation Instance;

        public double Upper => double.MaxValue;
        public double Lower => double.MinValue;
        public bool UseUpper => false;
        public bool UseLower => false;
    }
}
