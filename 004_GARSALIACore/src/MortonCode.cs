/*
 * Location code of a voxel in the octrees: the path of octants from the root down to the voxel,
 * three bits per level, in a 128-bit value split into Low and High words. The layout, from bit 0
 * up:
 *   bit 0          always 1 in a valid code, so Low is never 0 except in Invalid (the octrees
 *                  read Low == 0 as "outside the octree");
 *   bits 1 ...     three bits per level, the deepest level lowest (octant bits as in
 *                  OctreeBase.GetOctant: bit 0 top, bit 1 north, bit 2 east);
 *   above them     a sentinel 1 that marks where the path starts.
 * Root holds only the sentinel (bit 1) and the valid bit. After the 26 levels the octrees descend
 * the sentinel sits at bit 79, bit 15 of High, which VoxelOctree.Validate checks. The bucket code
 * is the path of the top 21 levels with its own sentinel at bit 63, the form OctreeBase builds for
 * the bucket dictionaries, so it is the full code shifted right by 1 + 5 * 3 bits.
 */
using System;
using System.Runtime.InteropServices;

namespace GARSALIA.Core;

/// <summary>
/// Two ulongs, Low first, 16 bytes with no references, so dictionaries of codes can be saved with
/// BlurSerializer's unmanaged reads and writes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public readonly struct MortonCode(ulong low, ulong high) : IEquatable<MortonCode>
{
    public readonly ulong Low = low, High = high;

    /// <summary>
    /// Levels below the bucket level in a full code (26 levels in all, 21 in the bucket code).
    /// </summary>
    private const int LevelsBelowBucket = 5;

    /// <summary>
    /// All zero: the code of a point outside the octree.
    /// </summary>
    public static MortonCode Invalid { get; } = new MortonCode(0, 0);

    /// <summary>
    /// The sentinel (bit 1) and the valid bit (bit 0), with no levels yet.
    /// </summary>
    public static MortonCode Root { get; } = new MortonCode(0b11, 0);

    private UInt128 Value => new UInt128(High, Low);

    /// <summary>
    /// Appends one level: the path moves up three bits and the octant (0 to 7) takes the lowest
    /// level's place above the valid bit.
    /// </summary>
    public MortonCode GetChildMortonCode(byte octant)
    {
        UInt128 path = ((Value >> 1) << 3) | (UInt128)(octant & 0b111u);
        UInt128 child = (path << 1) | 1;
        return new MortonCode((ulong)child, (ulong)(child >> 64));
    }

    /// <summary>
    /// The top 21 levels of a full (26-level) code with the sentinel at bit 63, equal to the bucket
    /// code OctreeBase computes for the same point.
    /// </summary>
    public ulong GetBucketCode() => (ulong)(Value >> (1 + 3 * LevelsBelowBucket));

    public bool Equals(MortonCode other) => Low == other.Low && High == other.High;

    public override bool Equals(object obj) => obj is MortonCode m && Equals(m);

    public override int GetHashCode() => HashCode.Combine(Low, High);

    public static bool operator ==(MortonCode lhs, MortonCode rhs) => lhs.Equals(rhs);
    public static bool operator !=(MortonCode lhs, MortonCode rhs) => !lhs.Equals(rhs);
}
