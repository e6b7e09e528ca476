using System.Collections.Generic;

namespace GARSALIA.Core
{
    public static partial class NVectorListExtensions
    {
        /// <summary>
        /// Mean of the points, component by component; an empty list gives NaN components.
        /// </summary>
        public static NVector3 Avg(this IList<NVector3> vecs)
        {
            double x = 0, y = 0, z = 0;
            foreach (var v in vecs)
            {
                x += v.x;
                y += v.y;
                z += v.z;
            }
            return new NVector3(x, y, z) / vecs.Count;
        }

        /// <summary>
        /// Mean of the vectors, summed in double; not normalized, so the mean of directions is
        /// shorter than 1 unless they all agree.
        /// </summary>
        public static NVector3f Avg(this IList<NVector3f> vecs)
        {
            double x = 0, y = 0, z = 0;
            foreach (var v in vecs)
            {
                x += v.x;
                y += v.y;
                z += v.z;
            }
            return new NVector3f((float)(x / vecs.Count), (float)(y / vecs.Count), (float)(z / vecs.Count));
        }
    }
}
