/*
 * Older single-precision point with settable components, kept for the obsolete scan classes and
 * NTransform.MultiplyRot(NPointFloat). New code uses the readonly NVector3f.
 */
namespace GARSALIA.Core;

public struct NPointFloat
{
    public float x, y, z;
}
