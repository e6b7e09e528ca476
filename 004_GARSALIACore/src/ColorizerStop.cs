/*
 * Both the copy constructor and MakeClone go through Set, which copies all six values, while
 * Serialize and the protected loading constructor move only five of them through the
 * BlurSerializer in one fixed order. Equivalent and Equals both compare colours channel by channel
 * but treat Val differently.
 */
using System;
using GARSALIA;
using System.Drawing;

namespace GARSALIA.Core
{
    [Obsolete("SA-10264")]
    [Blur("ColorizerStop")]
    public class ColorizerStop : IBlurSerializable
    {
        public ColorizerStop()
        {
            // A new stop starts with both type enums at their invalid member, a zero value, opaque
            // black colours and IgnoreStop false.
            StopType = ColorizerStopType.InvalidStopType;
            ValType  = StopValDataType.InvalidStopType;
            Val      = 0;
            AboveColor = Color.Black;
            BelowColor = Color.Black;
        }

        #region Blur Serialization
        public void Serialize(BlurSerializer s)
        {
            // The protected constructor reads these values back by position, so its read order
            // must match this write order exactly.
            s.Write(stopType);
            s.Write(valType);
            s.Write(val);
            s.Write(aboveColor);
            s.Write(belowColor);
        }

        /// <param name="s">BlurSerializer object to load in data from</param>
        protected ColorizerStop(BlurSerializer s)
        {
            // IgnoreStop is not in the stream, so a loaded stop always has it false.
            stopType = s.Read<ColorizerStopType>();
            valType = s.Read<StopValDataType>();
            val = s.ReadDouble();
            aboveColor = s.ReadColor();
            belowColor = s.ReadColor();
        }
        #endregion //Blur Serialization

        public ColorizerStop(ColorizerStop source) => Set(source);

        public void Set(ColorizerStop source)
        {
            StopType   = source.StopType;
            ValType    = source.ValType;
            Val        = source.Val;
            AboveColor = source.AboveColor;
            BelowColor = source.BelowColor;
            // IgnoreStop is copied here, so clones keep the flag, whereas a save and load through
            // the serializer does not.
            IgnoreStop = source.IgnoreStop;
        }

        public ColorizerStopType StopType
        {
            get => stopType;
            set => stopType = value;
        }

        public StopValDataType ValType
        {
            get => valType;
            set => valType = value;
        }

        public double Val
        {
            get => val;
            set => val = value;
        }

        public bool IgnoreStop
        {
            get => _ignoreStop;
            set => _ignoreStop = value;
        }

        public Color AboveColor
        {
            get => aboveColor;
            set => aboveColor = value;
        }

        public Color BelowColor
        {
            get => belowColor;
            set => belowColor = value;
        }

        public ColorizerStop MakeClone()
        {
            var clone = new ColorizerStop();
            clone.Set(this);
            return clone;
        }

        public bool Equivalent(ColorizerStop stop)
        {
            // Every value except Val must match first. If StopType is HighTolerance or
            // LowTolerance, the result is then true without looking at Val. For any other
            // StopType, Val must also be equal within tolerance, so otherwise identical stops with
            // Val 0.5 and 0.7 are equivalent only under a tolerance type.
            if (ValType    != stop.ValType
               || !ColorEquality(AboveColor, stop.AboveColor)
               || !ColorEquality(BelowColor, stop.BelowColor)
               || IgnoreStop != stop.IgnoreStop
               || StopType   != stop.StopType)
            { 
                return false;
            }

            // if the types are the same, we want to use the tolerance check
            // to see if we can skip double-checking the values
            return !(StopType  != ColorizerStopType.HighTolerance 
                 &&  stopType  != ColorizerStopType.LowTolerance) 
                ||  Val.IsEqualWithinTolerance(stop.Val);
        }

        public override bool Equals(object obj)
        {
            if (obj is not ColorizerStop them) return false;
            // Unlike Equivalent, this always checks Val within tolerance, whatever the StopType.
            return Val.IsEqualWithinTolerance(them.Val)
                && ValType == them.ValType 
                && StopType == them.StopType
                && ColorEquality(AboveColor, them.AboveColor)
                && ColorEquality(BelowColor, them.BelowColor)
                && IgnoreStop == them.IgnoreStop;
        }

        private bool ColorEquality(Color one, Color two)
        {
            // Only the four ARGB channels are compared, so a named colour and an unnamed one with
            // the same channel values count as equal.
            return one.A == two.A
                && one.B == two.B
                && one.G == two.G
                && one.R == two.R;
        }

        // Val is left out, as Equals compares it within a tolerance; colours by ARGB, as Equals.
        public override int GetHashCode() => ValType.GetHashCode()
            ^ StopType.GetHashCode()
            ^ AboveColor.ToArgb()
            ^ BelowColor.ToArgb()
            ^ IgnoreStop.GetHashCode();

        private ColorizerStopType stopType;
        private StopValDataType valType;
        private double val;
        private bool _ignoreStop;
        private Color aboveColor, belowColor;

    }
}
