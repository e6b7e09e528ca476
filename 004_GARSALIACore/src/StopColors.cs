/*
 * Holds one colorizer color set: optional high and low limit, warning and tolerance stops plus a
 * list of percent stops, all fixed at construction. Instances are persisted through
 * BlurSerializer, and the reading constructor must follow the exact order that Serialize writes.
 * Equals accepts any IStopColors implementation and compares every stop, including the percent
 * stop sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace GARSALIA.Core
{
  [Blur("StopColors", 0)]
  public class StopColors : IStopColors, IStops<IStopColor, IPercentStopColor>, IBlurSerializable
  {
    /// <summary>
    /// This is a shallow copy: the stop objects and the PercentStops list are shared by reference
    /// with the source.
    /// </summary>
    public StopColors(StopColors s)
    {
      HighLimit = s.HighLimit;
      HighWarning = s.HighWarning;
      HighTolerance = s.HighTolerance;
      PercentStops = s.PercentStops;
      LowTolerance = s.LowTolerance;
      LowWarning = s.LowWarning;
      LowLimit = s.LowLimit;
      
    }

    protected StopColors(BlurSerializer s)
    {
      // The read order matches Serialize: the six single stops from high limit to low limit, then
      // the percent stops last, unlike the property order; changing either side requires the same
      // change in the other.
      HighLimit = (IStopColor)s.ReadObject();
      HighWarning = (IStopColor)s.ReadObject();
      HighTolerance = (IStopColor)s.ReadObject();
      LowTolerance = (IStopColor)s.ReadObject();
      LowWarning = (IStopColor)s.ReadObject();
      LowLimit = (IStopColor)s.ReadObject();
      PercentStops = s.ReadObjectList<IPercentStopColor>();

    }
    public void Serialize(BlurSerializer s)
    {
      s.Write(HighLimit);
      s.Write(HighWarning);
      s.Write(HighTolerance);
      s.Write(LowTolerance);
      s.Write(LowWarning);
      s.Write(LowLimit);
      s.WriteObjects(PercentStops);
    }

    public StopColors()
    {
    }

    /// <inheritdoc />
    [CanBeNull]
    public IStopColor HighLimit { get; init; }

    /// <inheritdoc />
    [CanBeNull]
    public IStopColor HighWarning { get; init; }

    /// <inheritdoc />
    [CanBeNull]
    public IStopColor HighTolerance { get; init; }

    /// <inheritdoc />
    [CanBeNull]
    public List<IPercentStopColor> PercentStops { get; init; }

    /// <inheritdoc />
    [CanBeNull]
    public IStopColor LowTolerance { get; init; }

    /// <inheritdoc />
    [CanBeNull]
    public IStopColor LowWarning { get; init; }

    /// <inheritdoc />
    [CanBeNull]
    public IStopColor LowLimit { get; init; }

    private bool PercentStopsAreEqual(IStopColors other)
    {
      // Two null lists count as equal, a null and a non-null list do not, and non-null lists must
      // match element by element in order.
      if (PercentStops == null)
        return (other.PercentStops == null);
      return (other.PercentStops != null) && PercentStops.SequenceEqual(other.PercentStops);
    }
    private bool Equals(IStopColors other)
    {
      return Equals(HighLimit, other.HighLimit) &&
             Equals(HighWarning, other.HighWarning) &&
             Equals(HighTolerance, other.HighTolerance) &&
             PercentStopsAreEqual(other) &&
             Equals(LowTolerance, other.LowTolerance) &&
             Equals(LowWarning, other.LowWarning) &&
             Equals(LowLimit, other.LowLimit);
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (!(obj is IStopColors s)) return false;
      return Equals(s);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      // PercentStops is left out of the hash, so sets differing only in percent stops share a hash
      // code, while equal sets still hash alike.
      return (HighLimit, HighWarning, HighTolerance, LowTolerance, LowWarning, LowLimit).GetHashCode();
    }
  }
}
