using System.Collections.Generic;

namespace GARSALIA.Core
{
    /// <summary>
    /// A closed polygon in the plane, given by its vertices in order.
    /// </summary>
    public class NPolygon
    {
        public List<NVector2D> Vertices { get; }

        public NPolygon(List<NVector2D> vertices)
        {
            Vertices = vertices;
        }
    }
}
