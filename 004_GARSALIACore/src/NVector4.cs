/*
 * Holds four doubles that never change after construction, so every operation that alters a
 * component (SetComponent, ZeroSmallComponents, the arithmetic operators, Reverse) returns a new
 * value. The Component enum ties the axis helpers together: GetAxisVector, GetComponent and
 * SetComponent map x, y, z and w to fields and throw for None, which GetDominantComponent returns
 * when no axis strictly wins. Exact equality backs ==, != and hashing, while the tolerance methods
 * give approximate comparison. NaN in a component marks a vector as invalid, as used by Invalid
 * and IsValid.
 */
using System;
using System.Runtime.InteropServices;

namespace GARSALIA.Core;

/// <summary>
/// Sequential layout with Pack = 1 keeps the four doubles in declaration order with no padding, 32
/// bytes in all.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public readonly struct NVector4(double x, double y, double z, double w) : IEquatable<NVector4>
{
    /// <summary>
    /// Readonly fields make each instance immutable, which is why the in parameters below can pass
    /// by reference without defensive copies.
    /// </summary>
    public readonly double x = x, y = y, z = z, w = w;

    public NVector4(double val) : this(x: val, y: val, z: val, w: val) { }
    public NVector4(NVector3 vec, double w) : this(vec.x, vec.y, vec.z, w) { }
    public NVector4(NVector4 other) : this(other.x, other.y, other.z, other.w) { }

    public static NVector4 MakeRandom(double range)
    {
        // The x, y and z values come from one three-value call and w from a separate call, in that
        // order.
        var (randX, randY, randZ) = Globals.Rand.Get3Doubles(range, range, range);
        return new NVector4(randX, randY, randZ, Globals.Rand.GetDouble(range));
    }
    public static NVector4 MakeRandom(double rangeX, double rangeY, double rangeZ, double rangeW)
    {
        var (randX, randY, randZ) = Globals.Rand.Get3Doubles(rangeX, rangeY, rangeZ);
        return new NVector4(randX, randY, randZ, Globals.Rand.GetDouble(rangeW));
    }

    // The two instances where we're breaking style for this truncated enum. Consistency isn't always the best
    // choice.
    public enum Component { x, y, z, w, None }
    /// <summary>
    /// Every component is NaN, so IsValid is false, and Invalid == Invalid is also false because
    /// NaN never compares equal.
    /// </summary>
    public static NVector4 Invalid { get; } = new NVector4(double.NaN);

    /// <summary>
    /// Component.None and any out-of-range cast value both throw rather than return a vector.
    /// </summary>
    public static NVector4 GetAxisVector(Component axis) => axis switch
    {
        Component.x => new NVector4(x: 1, y: 0, 0, 0),
        Component.y => new NVector4(x: 0, y: 1, 0, 0),
        Component.z => new NVector4(x: 0, y: 0, 1, 0),
        Component.w => new NVector4(x: 0, y: 0, 0, 1),
        Component.None => throw new InvalidOperationException("Calling GetAxisVector with component.None is not useful."),
        _ => throw new InvalidOperationException("Calling GetAxisVector with component.None is not useful.")
    };

    public double[] ToArray() => [x, y, z, w];

    public NVector3 GetVec3Component => new(x, y, z);

    public NVector4 SetComponent(Component component, double value) => component switch
    {
        Component.x => new NVector4(value, y, z, w),
        Component.y => new NVector4(x, value, z, w),
        Component.z => new NVector4(x, y, value, w),
        Component.w => new NVector4(x, y, z, value),
        Component.None => throw new InvalidOperationException("Call with Component.None is not useful."),
        _ => throw new InvalidOperationException("Call with Component.None is not useful.")
    };

    public double GetComponent(Component component) => component switch
    {
        Component.x => x,
        Component.y => y,
        Component.z => z,
        Component.w => w,
        Component.None => throw new InvalidOperationException("Call with Component.None is not useful."),
        _ => throw new InvalidOperationException("Call with Component.None is not useful.")
    };

    /// <summary>
    /// Each test uses strict greater-than, so ties and NaN fall through to None: (1, -5, 2, 0)
    /// gives y, but (3, -3, 1, 0) gives None.
    /// </summary>
    public Component GetDominantComponent()
    {
        NVector4 absVec = new NVector4(Math.Abs(x), Math.Abs(y), Math.Abs(z), Math.Abs(w));
        if (absVec.x > absVec.y && absVec.x > absVec.z && absVec.x > absVec.w) return Component.x;
        if (absVec.y > absVec.x && absVec.y > absVec.z && absVec.y > absVec.w) return Component.y;
        if (absVec.z > absVec.x && absVec.z > absVec.y && absVec.z > absVec.w) return Component.z;
        if (absVec.w > absVec.x && absVec.w > absVec.y && absVec.w > absVec.z) return Component.w;

        return Component.None;
    }

    public NVector4 ZeroZComponent() => new(x, y, 0, w);

    /// <summary>
    /// Always assigns modifiedVector, and returns true whenever any magnitude is below tolerance,
    /// even a component that was already zero: (0, 2, 0, 3) returns true with an unchanged vector.
    /// </summary>
    public bool ZeroSmallComponents(out NVector4 modifiedVector, double tolerance = 1e-14)
    {
        double newX = x, newY = y, newZ = z, newW = w;
        bool changed = false;
        if (Math.Abs(x) < tolerance) { newX = 0; changed = true;  }
        if (Math.Abs(y) < tolerance) { newY = 0; changed = true; }
        if (Math.Abs(z) < tolerance) { newZ = 0; changed = true; }
        if (Math.Abs(w) < tolerance) { newW = 0; changed = true; }
        modifiedVector = new NVector4(newX, newY, newZ, newW);
        return changed;
    }

    #region Equals and HashCode Implementation

    // Compares vector to other. The Equality Operator (==) calls this one.
    public bool Equals(NVector4 other) => this.x == other.x && this.y == other.y && this.z == other.z && this.w == other.w;

    // Compare vector to other object. If both are vectors it'll use the Vector4 overload above.
    public override bool Equals(object obj)
    {
        if (obj is NVector4 v)
        {
            // Exact component comparison, so 0.0 and -0.0 match but NaN components never do.
            return Equals(other: v);
        }

        return false;
    }

    // Use this for direct comparison
    public static bool operator ==(NVector4 lhs, NVector4 rhs) => lhs.Equals(other: rhs);

    // Use this for direct comparison
    public static bool operator !=(NVector4 lhs, NVector4 rhs) => !lhs.Equals(other: rhs);

    // 397 is a prime number that helps spread out the hash results.
    public override int GetHashCode() => ((x.GetHashCode() * 397 ^ y.GetHashCode()) * 397 ^ z.GetHashCode()) * 397 ^ w.GetHashCode();

    #endregion

    //
    // The methods from this point on don't feed into normal things too much so they can be compared with tolerances
    // overloaded if tolerance needed.
    //

    public bool IsEqualWithinTolerance(in NVector4 vec,
        double tolerance = 1e-14)
    {
        // Strict per-component test: a tolerance of zero or a NaN on either side always gives
        // false.
        return Math.Abs(x - vec.x) < tolerance &&
               Math.Abs(y - vec.y) < tolerance &&
               Math.Abs(z - vec.z) < tolerance &&
               Math.Abs(w - vec.w) < tolerance;
    }

    public bool IsZero() => x == 0 && y == 0 && z == 0 && w == 0;
    public bool IsOne() => x == 1 && y == 1 && z == 1 && w == 1;

    /// <summary>
    /// Only NaN counts as invalid; infinite components still pass, unlike ComponentIsInfinityOrNaN
    /// below.
    /// </summary>
    public bool IsValid() => !double.IsNaN(x) && !double.IsNaN(y) && !double.IsNaN(z) && !double.IsNaN(w);

    public bool ComponentIsInfinityOrNaN()
    {
        bool InfinityOrNaN(double value) => double.IsNaN(value) || double.IsInfinity(value);
        return InfinityOrNaN(x) || InfinityOrNaN(y) || InfinityOrNaN(z) || InfinityOrNaN(w);
    }

    public bool IsZeroWithinTolerance(double tolerance = 1e-14)
    {
        return Math.Abs(x) < tolerance && Math.Abs(y) < tolerance && Math.Abs(z) < tolerance && Math.Abs(w) < tolerance;
    }

    public static NVector4 operator +(in NVector4 lhs, double scalar) => new(lhs.x + scalar, lhs.y + scalar, lhs.z + scalar, lhs.w + scalar);
    public static NVector4 operator -(in NVector4 lhs, double scalar) => new(lhs.x - scalar, lhs.y - scalar, lhs.z - scalar, lhs.w - scalar);
    public static NVector4 operator *(in NVector4 lhs, double scalar) => new(lhs.x * scalar, lhs.y * scalar, lhs.z * scalar, lhs.w * scalar);
    public static NVector4 operator /(in NVector4 lhs, double dividend)
    {
        // Multiplies by the reciprocal, so dividing by zero gives an infinite recip, and then 0 *
        // infinity makes that component NaN: (2, 0, 0, 0) / 0 gives (infinity, NaN, NaN, NaN).
        var recip = 1 / dividend;
        return new NVector4(lhs.x * recip, lhs.y * recip, lhs.z * recip, lhs.w * recip);
    }

    public static NVector4 operator +(in NVector4 lhs, in NVector4 rhs) => new(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z, lhs.w + rhs.w);
    public static NVector4 operator -(in NVector4 lhs, in NVector4 rhs) => new(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z, lhs.w - rhs.w);

    /// <summary>
    /// Sum of component products: (1, 2, 3, 4) dot (2, 0, 1, 1) is 2 + 0 + 3 + 4 = 9.
    /// </summary>
    public double Dot(in NVector4 b) => (b.x * x) + (b.y * y) + (b.z * z) + (b.w * w);

    /// <summary>
    /// Each component is passed separately to the double Quantize extension with the same step.
    /// </summary>
    public NVector4 Quantize(double nearestValue) => new(x.Quantize(nearestValue), y.Quantize(nearestValue),
        z.Quantize(nearestValue), w.Quantize(nearestValue));

    public NVector4 MultiplyComponents(in NVector4 other) => new(x * other.x, y * other.y, z * other.z, w * other.w);

    /// <summary>
    /// NaN is not equal to zero, so it maps to 1, while -0.0 maps to 0.
    /// </summary>
    public NVector4 GetComponentsZeroOrOne() => new(x != 0 ? 1 : 0, y != 0 ? 1 : 0, z != 0 ? 1 : 0, w != 0 ? 1 : 0);

    /// <summary>
    /// A zero component becomes -0.0, which still compares equal to zero and keeps IsZero true.
    /// </summary>
    public NVector4 Reverse() => new(x: -x, y: -y, z: -z, w: -w);

    /// <summary>
    /// Interpolation formats with the current culture, so where the decimal separator is a comma
    /// the output's separators can look like part of a number.
    /// </summary>
    public override string ToString() => $"{x}, {y}, {z}, {w}";
}
