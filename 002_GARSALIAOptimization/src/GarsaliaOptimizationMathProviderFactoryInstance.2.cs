/*
 * Holds the process-wide IMathProviderFactory, which starts as MathProviderFactoryTestDouble; each
 * SystemSolver takes its SVD engine from it when constructed, so later changes leave existing
 * solvers untouched.
 */
namespace GARSALIA.Optimization
{
    public static class GarsaliaOptimizationMathProviderFactoryInstance
    {
        private static IMathProviderFactory mathFactory;

        public static IMathProviderFactory Instance
        { 
            get { return mathFactory; }
            set { mathFactory = value; }
        }

        static GarsaliaOptimizationMathProviderFactoryInstance()
        {
            mathFactory = new MathProviderFactoryTestDouble();
        }
    }
}
