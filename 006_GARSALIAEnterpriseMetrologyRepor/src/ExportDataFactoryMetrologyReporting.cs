/*
 * Hands callers a new ExportToMetrologyReporting object, typed as IExportData, on every
 * GetNewInstance call.
 */
using GARSALIA.Enterprise;
using GARSALIA.Enterprise.MetrologyReporting;

namespace GARSALIA.Enterprise.MetrologyReporting
{
    public static class ExportDataFactoryMetrologyReporting
    {
        public static IExportData GetNewInstance()
        {
            return new ExportToMetrologyReporting();
        }
    }
}
