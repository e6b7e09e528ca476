/*
 * Holds a point, its normal and an edge-projection flag, with copying, printing and versioned
 * serialization. The serializer writes these three values in a fixed order, and the protected
 * constructor reads them back in that same order.
 */
namespace GARSALIA.Core
{
    [Blur("PointAndNormal", 1)]
    public class PointAndNormal: IBlurSerializable
    {
        public NVector3 point;
        public NVector3 normal;
        public bool edgeProjection = false;

        /// <summary>
        /// Fields are written as point, normal, then edgeProjection, and the protected constructor
        /// must read them in exactly this order.
        /// </summary>
        public virtual void Serialize(BlurSerializer s)
        {
            s.Write<NVector3>(point);
            s.Write<NVector3>(normal);
            s.Write(edgeProjection);
        }

        protected PointAndNormal(BlurSerializer s)
        {
            var schema = s.GetSavedSchema<PointAndNormal>(this);
            // Data saved under a schema below 1 uses the legacy vector layout, while
            // edgeProjection is read the same way in both cases.
            if (schema < 1)
            {
                point = NVector3.ReadLegacyVector(s);
                normal = NVector3.ReadLegacyVector(s);
            }
            else
            {
                point = s.Read<NVector3>();
                normal = s.Read<NVector3>();
            }
            edgeProjection = s.ReadBool();
        }

        public PointAndNormal()
        {
            // Both vectors start as Invalid to mark them unset.
            point = NVector3.Invalid;
            normal = NVector3.Invalid;
        }

        public PointAndNormal(PointAndNormal source)
        {
            Set(source);
        }

        public PointAndNormal(NVector3 pt, NVector3 norm)
        {
            // edgeProjection keeps its false initializer here, unlike the copy constructor, which
            // copies it through Set.
            point = pt;
            normal = norm;
        }

        public void Set(PointAndNormal source)
        {
            point = source.point;
            normal = source.normal;
            edgeProjection = source.edgeProjection;
        }

        public override string ToString()
        {
            return $"{point}, {normal}, edgeProjection={edgeProjection}";
        }
    }
}
