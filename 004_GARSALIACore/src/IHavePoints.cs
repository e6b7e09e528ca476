/*
 * Anything that can hand out its points as a list of NVector3 positions.
 */
using System.Collections.Generic;

namespace GARSALIA.Core
{
    public interface IHavePoints
    {
        List<NVector3> GetPoints();
    }
}
