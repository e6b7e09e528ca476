namespace GARSALIA.Core
{
    /// <summary>
    /// A 2D direction or size rather than a position (NRectangle keeps its size in one); the base
    /// of NUnitVector2D.
    /// </summary>
    [Blur("NFreeVector2D")]
    public class NFreeVector2D : NVector2D
    {
        public NFreeVector2D() { }

        public NFreeVector2D(double x, double y) : base(x, y) { }

        public NFreeVector2D(NFreeVector2D source) : base(source) { }

        protected NFreeVector2D(BlurSerializer s) : base(s) { }
    }
}
