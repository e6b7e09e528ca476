/*
 * Keeps a 2D direction: the default points along positive y, values given to SetUnit are passed
 * through Normalize, and Set copies another unit vector's components unchanged.
 */
namespace GARSALIA.Core
{
    [Blur("NUnitVector2D", 0)]
    public class NUnitVector2D : NFreeVector2D
    {
        public NUnitVector2D()
        {
            x = 0;
            y = 1;
        }

        protected NUnitVector2D(BlurSerializer s) : base(s)
        { }

        public NUnitVector2D(NVector2D vec)
        {
            SetUnit(vec);
        }

        public NUnitVector2D(NUnitVector2D source)
        {
            Set(source);
        }

        public NUnitVector2D(double x, double y)
        {
            SetUnit(new NVector2D(x, y));
        }

        public void SetUnit(NVector2D vec)
        {
            // The components are copied first so that Normalize rescales this object and not the
            // argument.
            x = vec.x;
            y = vec.y;
            Normalize();
        }

        public void Set(NUnitVector2D vec)

        {
            // A null source leaves the current components as they are.
            if (vec == null) return;
            x = vec.x;
            y = vec.y;
        }
    }
}
