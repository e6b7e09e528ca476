/*
 * Lists the possible outcomes reported for an enterprise upload attempt.
 */
namespace GARSALIA.Enterprise
{
    public enum EnterpriseUploadStatus
    {
        Success,
        ErrorAuth,
        ErrorDataFormat,
        ErrorServer,
        Cancelled,
        UnknownResponse

    }
}
