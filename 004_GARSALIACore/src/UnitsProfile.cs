using System;

namespace GARSALIA.Core
{
    /// <summary>
    /// The units a set of values is given in. A new profile holds the first unit of each kind
    /// (inches, degrees, mmHg, Celsius). Two profiles are equal when all their units are.
    /// </summary>
    [Blur("UnitsProfile")]
    public class UnitsProfile : IBlurSerializable
    {
        public UnitOfLength.UnitType LengthUnits { get; set; }
        public UnitOfAngle.UnitType AngleUnits { get; set; }
        public UnitOfPressure.UnitType PressureUnits { get; set; }
        public UnitOfTemperature.UnitType TemperatureUnits { get; set; }

        public UnitsProfile()
        {
        }

        protected UnitsProfile(BlurSerializer s)
        {
            LengthUnits = s.Read<UnitOfLength.UnitType>();
            AngleUnits = s.Read<UnitOfAngle.UnitType>();
            PressureUnits = s.Read<UnitOfPressure.UnitType>();
            TemperatureUnits = s.Read<UnitOfTemperature.UnitType>();
        }

        public void Serialize(BlurSerializer s)
        {
            s.Write(LengthUnits);
            s.Write(AngleUnits);
            s.Write(PressureUnits);
            s.Write(TemperatureUnits);
        }

        public override bool Equals(object obj)
        {
            return obj is UnitsProfile u
                && LengthUnits == u.LengthUnits
                && AngleUnits == u.AngleUnits
                && PressureUnits == u.PressureUnits
                && TemperatureUnits == u.TemperatureUnits;
        }

        public override int GetHashCode() => HashCode.Combine(LengthUnits, AngleUnits, PressureUnits, TemperatureUnits);

        public override string ToString() => $"{LengthUnits}, {AngleUnits}, {PressureUnits}, {TemperatureUnits}";
    }
}
