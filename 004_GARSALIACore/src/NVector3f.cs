/*
 * Single-precision twin of NVector3, used where many directions are stored (one per point), so
 * half the memory matters more than the precision. Like NVector3 it never changes after
 * construction and marks an unset value with NaN components.
 */
using System.Runtime.InteropServices;

namespace GARSALIA.Core;

/// <summary>
/// Sequential layout with Pack = 1 keeps the three floats in declaration order with no padding, 12
/// bytes in all.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public readonly struct NVector3f(float x, float y, float z)
{
    public readonly float x = x, y = y, z = z;

    /// <summary>
    /// Every component is NaN, so IsValid is false.
    /// </summary>
    public static NVector3f Invalid { get; } = new NVector3f(float.NaN, float.NaN, float.NaN);

    public bool IsValid() => !float.IsNaN(x) && !float.IsNaN(y) && !float.IsNaN(z);

    public NVector3f Reverse() => new(x: -x, y: -y, z: -z);

    public NVector3 ToNVector3() => new(x, y, z);
}
