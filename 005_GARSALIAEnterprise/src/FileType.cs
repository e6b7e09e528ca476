/*
 * Distinguishes the two kinds of file attached to an upload.
 */
namespace GARSALIA.Enterprise
{
    public enum FileType
    {
        CAD,
        Report
    }
}
