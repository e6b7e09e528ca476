using System.Collections.Generic;

namespace GARSALIA.Core
{
    /// <summary>
    /// What one octree reads from another when it merges it or uses it as a mask: its own lists,
    /// not copies, and the Morton code it gives a point.
    /// </summary>
    public interface IOctree
    {
        List<NVector3> GetAllPointsAsReference();
        HashSet<int> GetOuterIndicesAsReference();
        List<NVector3f> GetAllDirectionsAsReference();
        List<byte> GetAllIntensitiesAsReference();
        List<double> GetAllErrorsAsReference();
        List<byte> GetAllQualitiesAsReference();
        HashSet<int> GetAllBoundaryIndicesAsReference();
        MortonCode ComputeMortonCode(NVector3 pt);
    }
}
