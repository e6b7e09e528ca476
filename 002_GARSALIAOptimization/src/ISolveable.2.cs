/*
 * Problem contract used by both solvers: report sizes and perturbation steps, exchange the
 * variable vector, and fill residuals for the current variables.
 */
using System.Threading;

namespace GARSALIA.Optimization
{
    public interface ISolveable
    {
        void GetSystemSize(out int variablesX, out int numberOfEquations);

        void GetPerturbationValues(double[] dx);

        void GetXFromObject(double[] x);

        void SetObjectFromX(double[] x);

        void EvaluateSystem(double[] rhsResult, bool finalEvaluation = false, CancellationToken cancelToken = default);
    }
}
