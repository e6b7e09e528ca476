/*
 * Stores a rigid 3D transform as a row-major 4x4 double array: the top three rows hold a 3x3
 * rotation block and a translation column, and the bottom row stays 0 0 0 1 because constructors
 * set it and most writers touch only the top rows. Rotations are set from degree Euler angles,
 * axis-angle, quaternions or frame axes, and GetRotation decodes them back. Normalize, and with it
 * SetAxes, round-trips through Euler angles to rebuild a pure rotation. Composition, point mapping
 * and inversion go through operator *, operator ! and Invert, which expect an orthonormal block;
 * LERP, Average, GetMotionInAltFrame and MirrorAboutPlane are built from them. Instances are
 * mutable, and the whole matrix is serialized and restored through BlurSerializer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using GARSALIA.Logging;

namespace GARSALIA.Core
{
    [Serializable, Blur("NTransform", 0)]
    public partial class NTransform : INTransform, IBlurSerializable, IEquatable<NTransform>
    {
        /// <summary>
        /// Writes the whole 4x4 array, bottom row included, so the deserializing constructor can
        /// restore it unchanged.
        /// </summary>
        public void Serialize(BlurSerializer s)
        {
            s.Write(T);
        }

        /// <summary>
        /// Storage of the matrix elements, T is row-major
        /// </summary>
        protected readonly double[,] T = new double[4, 4];

        // Deserialization
        protected NTransform(BlurSerializer s)
        {
            // Replaces the array allocated by the field initializer with the one read from the
            // stream. A readonly field can be reassigned only in a constructor, which is why this
            // happens here.
            this.T = s.Read2DArray<double>();
        }

        /// <summary>
        /// Shared by all instances; only DebugMatrix writes to it.
        /// </summary>
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("NTransform");

        /// <summary>
        /// Default constructor, returns identity transformation
        /// </summary>
        public NTransform()
        {
            // The array starts zero-filled, so setting just the diagonal yields the identity, with
            // zero translation and a bottom row of 0 0 0 1.
            for (int ii = 0; ii < 4; ii++)
                T[ii, ii] = 1.0;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="inTrans"></param>
        public NTransform(NTransform inTrans) : this()
        {
            // The chained default constructor supplies the bottom row, because Set copies only the
            // top three rows.
            this.Set(inTrans);
        }

        /// <summary>
        /// rotation constructor
        /// </summary>
        /// <param name="rx"></param>
        /// <param name="ry"></param>
        /// <param name="rz"></param>
        public NTransform(double rx, double ry, double rz) : this()
        {
            // Angles are in degrees and applied as in SetRotation(NAngleVector); translation stays
            // zero.
            this.SetRotation(new NAngleVector(rx, ry, rz));
        }
        /// <summary>
        /// Construct an NTransform from origin and Z axis. returns a matrix which will transform [0,0,0] into
        /// origin and [0,0,1] into zAxisNormalized (also a unit vector).  The x and y axes will be chosen so
        /// they form a right-hand coordinate system with the z axis.
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="zAxisNormalized"></param>
        /// <returns></returns>
        public NTransform(NVector3 origin, NVector3 zAxisNormalized) : this()
        {
            // The rotation is built by SetRotationZAxis, and the translation is written
            // afterwards.
            this.SetOriginAndZAxis(origin, zAxisNormalized);
        }

        /// <summary>
        /// create a new transform with the translation set.
        /// </summary>
        /// <param name="origin"></param>
        public NTransform(NVector3 origin) : this()
        {
            // Rotation stays identity; only the translation column is written.
            this.SetTranslation(origin);
        }


        /// <summary>
        /// Returns a new NScalingTransform filled from this one through its Set; this instance is
        /// not changed.
        /// </summary>
        public NScalingTransform ToScalingTransform()
        {
            NScalingTransform t = new NScalingTransform();
            t.Set(this);
            return t;
        }

        /// <summary>
        /// Allows transform to be used as a row-major OpenGL transform
        /// </summary>
        public double[] GetAsRowMajorArray()
        {
            // Flattens T row by row, so element [i,j] lands at index 4*i + j and the translation
            // sits at indices 3, 7 and 11.
            double[] val = new double[16];
            int ii = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    val[ii++] = this.T[i, j];
                }
            }
            return val;
        }


        /// <summary>
        /// Allows transform to be used as a column-major OpenGL transform
        /// </summary>
        /// <remarks>This appears to be used for OpenGL</remarks>
        public double[] GetAsColMajorArray()
        {
            double[] val = new double[16];
            int ii = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // Reads T[j, i], so element [i,j] lands at index 4*j + i, the transpose of the
                    // row-major layout; the translation ends up at indices 12, 13 and 14.
                    val[ii++] = this.T[j, i];
                }
            }
            return val;
        }

        /// <summary>
        /// Create a transform from an array of doubles where the array values are stored in row major order
        /// </summary>
        public static NTransform FromRowMajorArray(double[] arr)
        {
            // Starts from identity, but every element, bottom row included, is then overwritten.
            // arr must hold at least 16 values: any beyond 16 are ignored, and fewer raise
            // IndexOutOfRangeException.
            NTransform trans = new NTransform();
            int ii = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    trans.T[i, j] = arr[ii++];
                }
            }
            return trans;
        }

        /// <summary>
        /// Create a transform from an array of doubles where the array values are stored in col major order.
        /// This is OpenGL
        /// </summary>
        public static NTransform FromColMajorArray(double[] arr)
        {
            // Same rules as FromRowMajorArray, with arr[4*j + i] going to T[i, j]. An array
            // written by GetAsColMajorArray reads back unchanged.
            NTransform trans = new NTransform();
            int ii = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    trans.T[j, i] = arr[ii++];
                }
            }
            return trans;
        }

        #region Operators
        /// <summary>
        /// Composes right to left: the result maps a point through rhs first, then lhs. A fresh
        /// result keeps Multiply from writing into an operand it is still reading, and the result's
        /// bottom row stays 0 0 0 1 from the identity.
        /// </summary>
        public static NTransform operator *(NTransform lhs, NTransform rhs)
        {
            NTransform result = new NTransform();
            result.Multiply(lhs, rhs);
            return result;
        }

        /// <summary>
        /// Maps a point with an implied w of 1, so the translation column is added; directions
        /// belong in MultiplyRot. Example: identity rotation with translation (1,2,3) maps (1,0,0)
        /// to (2,2,3).
        /// </summary>
        public static NVector3 operator *(NTransform lhs, NVector3 rhs)
        {
            double x = (rhs.x * lhs.T[0, 0] +
                                  rhs.y * lhs.T[0, 1] +
                                  rhs.z * lhs.T[0, 2] +
                                  lhs.T[0, 3]);

            double y = (rhs.x * lhs.T[1, 0] +
                                  rhs.y * lhs.T[1, 1] +
                                  rhs.z * lhs.T[1, 2] +
                                  lhs.T[1, 3]);

            double z = (rhs.x * lhs.T[2, 0] +
                                  rhs.y * lhs.T[2, 1] +
                                  rhs.z * lhs.T[2, 2] +
                                  lhs.T[2, 3]);

            return new NVector3(x, y, z);
        }

        /// <summary>
        /// Transform a single-precision point.
        /// </summary>
        public static NVector3f operator *(NTransform lhs, NVector3f rhs)
        {
            // Sums are formed in double from the float inputs and cast back to float only at the
            // end.
            double x = (rhs.x * lhs.T[0, 0] +
                                  rhs.y * lhs.T[0, 1] +
                                  rhs.z * lhs.T[0, 2] +
                                  lhs.T[0, 3]);

            double y = (rhs.x * lhs.T[1, 0] +
                                  rhs.y * lhs.T[1, 1] +
                                  rhs.z * lhs.T[1, 2] +
                                  lhs.T[1, 3]);

            double z = (rhs.x * lhs.T[2, 0] +
                                  rhs.y * lhs.T[2, 1] +
                                  rhs.z * lhs.T[2, 2] +
                                  lhs.T[2, 3]);

            return new NVector3f((float)x, (float)y, (float)z);
        }

        /// <summary>
        /// Returns the rigid inverse through the virtual Invert, so a subclass override is used for
        /// derived instances; input itself is not changed.
        /// </summary>
        public static NTransform operator !(NTransform input)
        {
            NTransform result = new NTransform();
            input.Invert(result);
            return result;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not an NTransform, null included, becomes null here and so compares
            // unequal.
            return Equals(obj as NTransform);
        }

        public bool Equals(NTransform other)
        {
            // This goes through the overloaded ==, which casts to object before testing for null,
            // so it does not recurse back into Equals.
            if (other == null)
                return false;
            if ((object)this == (object)other)
                return true;

            // Exact comparison over all 16 entries: values that differ only by rounding are
            // unequal, so computed results are better compared with IsEqualWithinTolerance.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (this.T[i, j] != other.T[i, j])
                        return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Weights element [i,j] by (i+1)*(j+1) and truncates it toward zero before summing, so
            // equal transforms always hash equally, as Equals needs. The identity hashes to
            // 1+4+9+16 = 30, and entries strictly between -1 and 1 contribute nothing.
            int v = 0;
            for (int i = 1; i < 5; i++)
                for (int j = 1; j < 5; j++)
                    v += (i * j * (int)T[i - 1, j - 1]);
            return v;

        }

        /// <summary>
        /// Compare transform to another, returns true if each element is equal
        /// </summary>
        public static bool operator ==(NTransform lhs, NTransform rhs)
        {
            // Two null references are equal and a null lhs never equals a non-null rhs; otherwise
            // Equals handles a null rhs.
            if ((object)lhs == null)
                return (object)rhs == null;

            return lhs.Equals(rhs);
        }
        public static bool operator !=(NTransform lhs, NTransform rhs)
        {
            return !(lhs == rhs);
        }
        public bool IsEqualWithinTolerance(NTransform trans, double tolerance = 1e-14)
        {
            // Applies the same tolerance to each of the 16 elements through the double extension;
            // trans must not be null.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (!(T[i, j]).IsEqualWithinTolerance(trans.T[i, j], tolerance))
                        return false;
            return true;
        }
        /// <summary>
        /// returns true if rotation component is the same.
        /// </summary>
        /// <returns></returns>
        public bool IsRotationEqualWithinTolerance(NTransform trans, double tolerance = 1e-14)
        {
            // Only the upper-left 3x3 block is compared, so translations may differ freely.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (!(T[i, j]).IsEqualWithinTolerance(trans.T[i, j], tolerance))
                        return false;
            return true;
        }
        /// <summary>
        /// Exact comparison against 1 of the third column's length, as measured by GetScale.
        /// </summary>
        public bool IsScaleNotOne() => GetScale() != 1;
        #endregion Operators


        public void Set(NTransform inTrans)
        {
            // Copies only the top three rows; this transform's bottom row is left as it is, which
            // relies on both holding 0 0 0 1.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    this.T[i, j] = inTrans.T[i, j];
                }
            }
        }

        /// <summary>
        /// Set the upper (3 x 4) part of T
        /// </summary>
        /// <param name="mat">This is in row major order!!</param>
        public void Set(double[,] mat)
        {
            int nrows = mat.GetLength(0);
            int ncols = mat.GetLength(1);

            // The asserts run only in debug builds. Rows past the third are ignored, and fewer
            // than three rows or four columns make the loop throw IndexOutOfRangeException.
            Debug.Assert(nrows >= 3);
            Debug.Assert(ncols == 4);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 4; j++)
                    this.T[i, j] = mat[i, j];
        }

        /// <summary>
        /// Create a copy of the internal matrix.
        /// </summary>
        public double[,] GetMatrix()
        {
            // Returns a fresh copy, so callers can change it without touching this transform.
            double[,] matrix = new double[4, 4];

            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    matrix[i, j] = T[i, j];

            return matrix;
        }

        public void SetIdentity()
        {
            // Resets all 16 elements, clearing the translation as well as the rotation.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    this.T[i, j] = (i == j ? 1.0 : 0.0);
        }

        public void Multiply(NTransform a, NTransform b)
        {
            // Computes the top three rows of a*b with k running over all four rows of b, so the
            // translation column comes out as Ra·tb + ta through b's bottom-row 1. The bottom row
            // of this is not written. this must not be a or b, because later sums read elements
            // already overwritten.
            int i, j, k;
            for (i = 0; i < 3; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (k = 0; k < 4; k++)
                        sum += (a.T[i, k] * b.T[k, j]);
                    this.T[i, j] = sum;
                }
            }
        }

        /// <summary>
        /// Multiply only the rotation portion of the matrix.
        /// </summary>
        public void MultiplyRot(NTransform a, NTransform b)
        {
            // Only the 3x3 blocks are multiplied, so the translation and bottom row of this stay
            // as they were; as in Multiply, this must not be a or b.
            int i, j, k;
            for (i = 0; i < 3; i++)
            {
                for (j = 0; j < 3; j++)
                {
                    double sum = 0;
                    for (k = 0; k < 3; k++)
                        sum += (a.T[i, k] * b.T[k, j]);
                    this.T[i, j] = sum;
                }
            }
        }
        /// <summary>
        /// multiply rotation component of matrix only by a normal vector.  (for normal direction operations)
        /// </summary>
        public NVector3 MultiplyRot(NVector3 a)
        {
            // Applies only the 3x3 block, so the translation is ignored; any scale in the block
            // changes the result's length.
            var ret0 = (a.x * T[0, 0] +
                        a.y * T[0, 1] +
                        a.z * T[0, 2]);

            var ret1 = (a.x * T[1, 0] +
                        a.y * T[1, 1] +
                        a.z * T[1, 2]);

            var ret2 = (a.x * T[2, 0] +
                        a.y * T[2, 1] +
                        a.z * T[2, 2]);

            return new NVector3(ret0, ret1, ret2);
        }
        /// <summary>
        /// multiply rotation component of matrix only by a normal vector.  (for normal direction operations)
        /// </summary>
        public NVector3f MultiplyRot(NVector3f a)
        {
            // Same arithmetic as the double overload, done in double and cast to float per
            // component.
            float ret0 = (float)(a.x * T[0, 0] +
                                 a.y * T[0, 1] +
                                 a.z * T[0, 2]);

            float ret1 = (float)(a.x * T[1, 0] +
                                 a.y * T[1, 1] +
                                 a.z * T[1, 2]);

            float ret2 = (float)(a.x * T[2, 0] +
                                 a.y * T[2, 1] +
                                 a.z * T[2, 2]);

            return new NVector3f(ret0, ret1, ret2);
        }

        [Obsolete]
        public NPointFloat MultiplyRot(NPointFloat a)
        {
            // Same arithmetic as the NVector3f overload, returned as a new NPointFloat.
            return new NPointFloat()
            {
                x = (float)(a.x * T[0, 0] +
                            a.y * T[0, 1] +
                            a.z * T[0, 2]),

                y = (float)(a.x * T[1, 0] +
                            a.y * T[1, 1] +
                            a.z * T[1, 2]),

                z = (float)(a.x * T[2, 0] +
                            a.y * T[2, 1] +
                            a.z * T[2, 2]),
            };
        }

        /// <summary>
        /// inverse rotation and translation in place
        /// </summary>
        public virtual void Invert(NTransform inverse)
        {
            // Uses the transpose of the rotation block as its inverse, which holds only for an
            // orthonormal block; the translation becomes -Rᵀ·t. Example: a pure translation
            // (1,2,3) inverts to (-1,-2,-3). Every element of inverse is written, and inverse must
            // be a different object from this, since this is read after inverse's rotation block
            // is filled.
            int i, j;

            for (i = 0; i < 3; i++)
                for (j = 0; j < 3; j++)
                    inverse.T[i, j] = this.T[j, i];

            // Each translation term uses the already transposed entries of inverse, so the
            // rotation block must be filled first.
            inverse.T[0, 3] = -(this.T[0, 3] * inverse.T[0, 0] +
                                    this.T[1, 3] * inverse.T[0, 1] +
                                    this.T[2, 3] * inverse.T[0, 2]);

            inverse.T[1, 3] = -(this.T[0, 3] * inverse.T[1, 0] +
                                    this.T[1, 3] * inverse.T[1, 1] +
                                    this.T[2, 3] * inverse.T[1, 2]);

            inverse.T[2, 3] = -(this.T[0, 3] * inverse.T[2, 0] +
                                    this.T[1, 3] * inverse.T[2, 1] +
                                    this.T[2, 3] * inverse.T[2, 2]);
            // Written explicitly because inverse may hold any earlier contents.
            inverse.T[3, 2] = inverse.T[3, 1] = inverse.T[3, 0] = 0;
            inverse.T[3, 3] = 1;
        }
        /// <summary>
        /// Invert this transform in-place.
        /// </summary>
        public void Invert()
        {
            // Goes through a temporary because Invert cannot write into the transform it is
            // reading.
            NTransform newT = new NTransform();
            this.Invert(newT);
            this.Set(newT);
        }
        /// <summary>
        /// normalize so that X-axis is unit vector.  Since X and Y axis are orthogonal -- assumes all three axes are unit.
        /// </summary>
        public virtual void Normalize()
        {
            // Decodes Euler angles and rebuilds the 3x3 block from them, which yields a pure
            // rotation: scaling is dropped and small departures from orthonormality are replaced.
            // The translation is untouched.
            SetRotation(GetRotation());
        }

        /// <summary>
        /// return true if this transform is identity, within the tolerance.
        /// Basically checks the 3x3 rotation matrix part to see that diagonal elements are all 1.
        /// Checks translation portion to see if it's zero.
        ///</summary>
        public bool IsIdentity()
        {
            // Only the rotation diagonal (tolerance 1e-6) and the translation (tolerance 1e-8) are
            // checked; off-diagonal entries are not read.
            int i;
            for (i = 0; i < 3; i++)
            {
                if (Math.Abs(this.T[i, i] - 1) >= 0.000001)
                    return false;
            }
            for (i = 0; i < 3; i++)
            {
                if (Math.Abs(this.T[i, 3]) >= 0.00000001)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// set transform translation part
        /// </summary>
        /// <param name="translation"></param>
        public void SetTranslation(in NVector3 translation)
        {
            // The rotation block and bottom row are left as they are.
            T[0, 3] = translation.x;
            T[1, 3] = translation.y;
            T[2, 3] = translation.z;
        }
        /// <summary>
        /// get transform translation part
        /// </summary>
        public NVector3 GetTranslation() => new NVector3(T[0, 3], T[1, 3], T[2, 3]);

        /// <summary>
        /// Get the X component of the translation.
        /// </summary>
        public double GetTranslationX() => T[0, 3];
        /// <summary>
        /// Get the Y component of the translation.
        /// </summary>
        public double GetTranslationY() => T[1, 3];
        /// <summary>
        /// Get the Z component of the translation.
        /// </summary>
        public double GetTranslationZ() => T[2, 3];
        /// <summary>
        /// Set the X component of the translation without modifying the other components.
        /// </summary>
        public void SetTranslationX(double x) => T[0, 3] = x;
        /// <summary>
        /// Set the Y component of the translation without modifying the other components.
        /// </summary>
        public void SetTranslationY(double y) => T[1, 3] = y;
        /// <summary>
        /// Set the Z component of the translation without modifying the other components.
        /// </summary>
        public void SetTranslationZ(double z) => T[2, 3] = z;
        /// <summary>
        /// set rotation component from an NAngle (Euler angle)
        /// </summary>
        /// <param name="r"></param>
        public void SetRotation(NAngleVector r)
        {
            // Angles are in degrees, and the block built is Rz·Ry·Rx, so the rotation about fixed
            // X applies first, then Y, then Z. Example: rZ = 90 with the others 0 gives T[0,1] =
            // -1 and T[1,0] = 1, mapping X onto Y. The translation is untouched.
            double ctz, cty, ctx, stz, sty, stx;

            // store trig
            ctz = Math.Cos(r.rZ * Math.PI / 180);
            stz = Math.Sin(r.rZ * Math.PI / 180);

            cty = Math.Cos(r.rY * Math.PI / 180);
            sty = Math.Sin(r.rY * Math.PI / 180);

            ctx = Math.Cos(r.rX * Math.PI / 180);
            stx = Math.Sin(r.rX * Math.PI / 180);

            T[0, 0] = ctz * cty;
            T[0, 1] = ctz * sty * stx - stz * ctx;
            T[0, 2] = ctz * sty * ctx + stz * stx;

            T[1, 0] = stz * cty;
            T[1, 1] = stz * sty * stx + ctz * ctx;
            T[1, 2] = stz * sty * ctx - ctz * stx;

            T[2, 0] = -sty;
            T[2, 1] = cty * stx;
            T[2, 2] = cty * ctx;
        }

        /// <summary>
        /// Set the ZYX rotation based on the passed in angles.
        /// </summary>
        ///
        public void SetZYXRotation(NAngleVector r)
        {
            // Builds Rx·Ry·Rz from degree angles, the reverse order of SetRotation(NAngleVector).
            // GetRotation therefore does not give back the same angles unless only one of them is
            // non-zero.
            double ctx, cty, ctz, stx, sty, stz;

            // store trig
            ctz = Math.Cos(r.rZ * Math.PI / 180);
            stz = Math.Sin(r.rZ * Math.PI / 180);

            cty = Math.Cos(r.rY * Math.PI / 180);
            sty = Math.Sin(r.rY * Math.PI / 180);

            ctx = Math.Cos(r.rX * Math.PI / 180);
            stx = Math.Sin(r.rX * Math.PI / 180);

            T[0, 0] = cty * ctz;
            T[0, 1] = -1.0 * cty * stz;
            T[0, 2] = sty;

            T[1, 0] = (stx * sty * ctz) + (ctx * stz);
            T[1, 1] = (-stx * sty * stz) + (ctx * ctz);
            T[1, 2] = -stx * cty;

            T[2, 0] = (-ctx * sty * ctz) + (stx * stz);
            T[2, 1] = (ctx * sty * stz) + (stx * ctz);
            T[2, 2] = ctx * cty;
        }
        /// <summary>
        /// Set the ZXZ Euler Angle based rotation based on the passed in angles
        /// </summary>
        public void SetZXZEulerRotation(NAngleVector r)
        {
            // Builds Rz(rX)·Rx(rY)·Rz(rZ) from degree angles: rX and rZ are the two Z rotations
            // and rY is the X rotation. This gives T[2,2] = cos rY and T[0,2] = sin rX·sin rY.
            double ctx, cty, ctz, stx, sty, stz;

            // store trig
            ctx = Math.Cos(r.rX * System.Math.PI / 180);
            stx = Math.Sin(r.rX * System.Math.PI / 180);

            cty = Math.Cos(r.rY * System.Math.PI / 180);
            sty = Math.Sin(r.rY * System.Math.PI / 180);

            ctz = Math.Cos(r.rZ * System.Math.PI / 180);
            stz = Math.Sin(r.rZ * System.Math.PI / 180);

            T[0, 0] = (-stx * cty * stz) + (ctx * ctz);
            T[0, 1] = (-stx * cty * ctz) + -1 * (ctx * stz);
            T[0, 2] = stx * sty;

            T[1, 0] = (ctx * cty * stz) + (stx * ctz);
            T[1, 1] = (ctx * cty * ctz) - (stx * stz);
            T[1, 2] = -1 * ctx * sty;

            T[2, 0] = sty * stz;
            T[2, 1] = sty * ctz;
            T[2, 2] = cty;
        }
        /// <summary>
        /// decode rotation component into nice euler angles
        /// </summary>
        /// <param name="r"></param>
        public void GetRotation(NAngleVector r)
        {
            // Reverses SetRotation(NAngleVector): -T[2,0] is sin rY and the square root is a
            // non-negative cosine, so rY lies in [-90, 90] degrees. Values stay in radians until
            // the final Scale.
            r.rY = Math.Atan2(-T[2, 0], DoubleExtensionMethods.SafeSqrt(T[0, 0] * T[0, 0] + T[1, 0] * T[1, 0]));
            double c = Math.Cos(r.rY);
            // When cos rY is essentially zero, rX and rZ are coupled and only their difference or
            // sum is fixed, so rZ is set to 0 and rX carries the whole turn.
            if (Math.Abs(c) <= 1e-14)
            {
                // near singularity
                if (r.rY > 0)
                {
                    r.rZ = 0;
                    // At rY = +90 the block gives T[0,1] = sin(rX - rZ) and T[1,1] = cos(rX - rZ),
                    // so with rZ = 0 this recovers rX.
                    r.rX = Math.Atan2(T[0, 1], T[1, 1]);
                }
                else
                {
                    r.rZ = 0;
                    // At rY = -90 the same entries are -sin(rX + rZ) and cos(rX + rZ), hence the
                    // negation.
                    r.rX = -Math.Atan2(T[0, 1], T[1, 1]);
                }
            }
            else
            {
                // Only ratios of entries are used, so a uniform scale in the block does not change
                // the decoded angles.
                r.rZ = Math.Atan2(T[1, 0], T[0, 0]);
                r.rX = Math.Atan2(T[2, 1], T[2, 2]);
            }
            // Converts all three radian results to degrees.
            r.Scale(180.0 / Math.PI);
        }
        /// <summary>
        /// decode rotation component into nice euler angles
        /// </summary>
        public NAngleVector GetRotation()
        {
            // Returns a new vector filled by the overload above.
            var ret = new NAngleVector();
            GetRotation(ret);
            return ret;
        }
        /// <summary>
        /// get the matrix representing this transform as an axis-angle.  NOTE: DOES follow right-hand axis convention.
        /// </summary>
        public void GetRotation(out NVector3 axis, out double angle)
        {
            // The trace of a rotation is 1 + 2·cos(angle), so this recovers the angle in degrees,
            // always in [0, 180]. Example: 90 degrees about Z has trace 1, giving acos(0) = 90.
            angle = (MathUtils.SafeACos((this.T[0, 0] + T[1, 1] + T[2, 2] - 1) / 2.0) / (Math.PI / 180));
            // angle values close to 0 could cause discontinuity in axis
            if (Math.Abs(angle) < 0.00000000000001)
            {
                // With no rotation the skew differences below are all zero, so a fixed Z axis is
                // returned instead.
                axis = new NVector3(0, 0, 1);
            }
            else
            {
                // The skew-symmetric differences equal 2·sin(angle) times the axis. For 90 degrees
                // about Z they are (0, 0, 2), which normalizes to (0, 0, 1).
                axis = new NVector3(
                T[2, 1] - T[1, 2], T[0, 2] - T[2, 0], T[1, 0] - T[0, 1]);
                if (axis.Length() < 1e-6)
                {
                    // Near a half-turn they are lost in rounding, but R + Rᵀ + 2·I is then 4·n·nᵀ:
                    // its column with the largest diagonal lies along the axis, and what is left
                    // of the differences picks its direction.
                    int k = T[0, 0] >= T[1, 1] && T[0, 0] >= T[2, 2] ? 0 : T[1, 1] >= T[2, 2] ? 1 : 2;
                    var column = new NVector3(T[0, k] + T[k, 0] + (k == 0 ? 2 : 0), T[1, k] + T[k, 1] + (k == 1 ? 2 : 0), T[2, k] + T[k, 2] + (k == 2 ? 2 : 0));
                    axis = column.Dot(axis) < 0 ? column * -1 : column;
                }
                axis = axis.Normalize();
            }
        }
        /// <summary>
        /// Make this transform represent an axis-angle rotation.  NOTE: Input is right-hand axis convention
        /// </summary>
        public void SetRotation(NVector3 axis, double angle)
        {
            // Angle is in degrees and axis must be unit length. Only the 3x3 block is written; the
            // translation is untouched.
            axis.VerifyNormalized();
            angle *= Math.PI / 180;

            double ca = 1 - Math.Cos(angle);
            double sa = Math.Sin(angle);
            double c = Math.Cos(angle);

            NVector3 n = axis;
            // Rodrigues form: R = c·I + (1-c)·n·nᵀ + sin·[n]×. Example: axis Z at 90 degrees gives
            // T[0,0] = 0, T[0,1] = -1, T[1,0] = 1 and T[2,2] = 1.
            T[0, 0] = n.x * n.x * ca + c;
            T[0, 1] = n.x * n.y * ca - n.z * sa;
            T[0, 2] = n.x * n.z * ca + n.y * sa;

            T[1, 0] = n.x * n.y * ca + n.z * sa;
            T[1, 1] = n.y * n.y * ca + c;
            T[1, 2] = n.y * n.z * ca - n.x * sa;

            T[2, 0] = n.x * n.z * ca - n.y * sa;
            T[2, 1] = n.y * n.z * ca + n.x * sa;
            T[2, 2] = n.z * n.z * ca + c;
        }

        /// <summary>
        /// Copy an NAngle to part of the transform rotation angle.  Will leave the rest of the NAngle and the translation as is, unless "getFirst" is true
        /// then the current angle will be fetched as an NAngle and only the specified component changed.
        /// </summary>
        public void SetRotationComponent(NAngleVector.Component component, double newValue, bool getFirst = false)
        {
            // Without getFirst the other two angles start at zero, so setting rZ to 30 leaves a
            // pure 30-degree Z rotation. With getFirst the current angles are decoded first.
            // Either way the block is rebuilt as a pure rotation.
            var angles = new NAngleVector();
            if (getFirst) angles = GetRotation();
            angles.SetComponent(component, newValue);
            SetRotation(angles);
        }

        /// <summary>
        /// Makes a random rotation, with the max rotation in each component no larger than deg, default 180.
        /// </summary>
        public void SetRotationRandom(double deg = 180)
        {
            // Only the rotation block changes; the translation is kept.
            var angles = new NAngleVector();
            angles.SetRandom(deg);
            SetRotation(angles);
        }
        /// <summary>
        /// Set the translation component to a random vector no more than max length in length.
        /// </summary>
        public void SetTranslationRandom(double length = 10)
        {
            // Only the translation column changes.
            this.SetTranslation(NVector3.MakeRandom(length));
        }
        /// <summary>
        /// Replace the rotation component of the matrix with a random rotation <= 180 in magnitude.
        /// </summary>
        public virtual void SetRandom(double translationMag = 10, double rotationMag = 180)
        {
            // Translation and rotation write separate elements, so the order of these two calls
            // does not affect the result.
            SetTranslationRandom(translationMag);
            SetRotationRandom(rotationMag);
        }

        /// <summary>
        /// Create a transform with a random translation and rotation.
        /// </summary>
        public static NTransform MakeRandom(double translationMag = 10, double rotationMag = 180)
        {
            var t = new NTransform();
            t.SetRandom(translationMag, rotationMag);
            return t;
        }
        public void GetAxes(out NVector3 x, out NVector3 y, out NVector3 z)
        {
            // Each axis is normalized, so any scale in the columns is not reported.
            x = GetXAxis();
            y = GetYAxis();
            z = GetZAxis();
        }

        /// <summary>
        /// return the matrix's x axis as a 3-element vector
        /// </summary>
        public NVector3 GetXAxis() => new NVector3(T[0, 0], T[1, 0], T[2, 0]).Normalize();
        /// <summary>
        /// return the matrix's y axis as a 3-element vector
        /// </summary>
        public NVector3 GetYAxis() => new NVector3(T[0, 1], T[1, 1], T[2, 1]).Normalize();
        /// <summary>
        /// return the matrix's z axis as a 3-element vector
        /// </summary>
        public NVector3 GetZAxis() => new NVector3(T[0, 2], T[1, 2], T[2, 2]).Normalize();

        public NVector3 GetAxis(NVector3.Component axis)
        {
            // Component.None and any value outside x, y and z throw InvalidOperationException.
            switch (axis)
            {
                case NVector3.Component.x: return GetXAxis();
                case NVector3.Component.y: return GetYAxis();
                case NVector3.Component.z: return GetZAxis();
                default:
                case NVector3.Component.None: throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Replace the rotation component of the matrix which the passed-in axes (assumes the transform
        /// contains no scaling that needs to be retained).  the axes must be normalized, but this function
        /// will not renormalize them!  Use SetAxes() to normalize axes passed in here.
        /// </summary>
        public void SetAxesNoNormalize(NVector3 x, NVector3 y, NVector3 z)
        {
            // Axes are written as columns, so the transform maps local X onto x. Values are stored
            // exactly as given, scale and skew included.
            T[0, 0] = x.x;
            T[1, 0] = x.y;
            T[2, 0] = x.z;

            T[0, 1] = y.x;
            T[1, 1] = y.y;
            T[2, 1] = y.z;

            T[0, 2] = z.x;
            T[1, 2] = z.y;
            T[2, 2] = z.z;
        }

        /// <summary>
        /// Replace the rotation component of the matrix by overriding the current orientation of the box given the passed
        /// in axes, preserving the scaling (if any).
        /// </summary>
        ///
        public void SetAxes(NVector3 x, NVector3 y, NVector3 z)
        {
            // After the columns are written, Normalize rebuilds them from decoded Euler angles, so
            // the stored block is always a pure rotation and any scaling is dropped. The decode
            // reads the first column and the third row, so axes that are not orthogonal do not
            // come back as given.
            x.VerifyNormalized();
            y.VerifyNormalized();
            z.VerifyNormalized();
            SetAxesNoNormalize(x, y, z);
            Normalize();
        }

        /// <summary>
        /// Rotate the local Z axis to be the passed in normal, arbitrary choice of local X and Y.  Expects a
        /// unit vector.
        /// </summary>
        public void SetRotationZAxis(NVector3 zAxisNormalized)
        {
            // Example: z = (0,0,1) keeps the first helper (dot about 0.80), giving x = (-2,1,0)/√5
            // and y = z×x = (-1,-2,0)/√5. Since y = z × x, x × y = z and the frame is
            // right-handed. The translation is untouched.
            zAxisNormalized.VerifyNormalized();

            //Choose any direction that is not (nearly) parallel to zAxisNormalized from which to
            //create the first basis axis -- the X axis (xAxis gets assigned temporarily)
            NVector3 xAxis = new NVector3(1, 2, 3).Normalize();
            // Above 0.95 the helper is nearly parallel to z, and the cross product that follows
            // would be too short to normalize reliably.
            if (Math.Abs(zAxisNormalized.Dot(xAxis)) > 0.95)
            {
                // ok... try another axis that is less likely to collide...
                xAxis = new NVector3(1, -1, -1).Normalize();
            }

            //Create the X axis as perpendicular to the Z
            xAxis = zAxisNormalized.Cross(xAxis).Normalize();

            //Create the Y axis as perpendicular to both the X and Z
            NVector3 yAxis = zAxisNormalized.Cross(xAxis).Normalize();

            //Set the X, Y, and Z local axes in the transform (with the Z unchanged)
            SetAxes(xAxis, yAxis, zAxisNormalized);
        }

        /// <summary>
        /// Rotate the local Z axis to be the passed in normal, The +X axis of the matrix is used to determine
        /// the final rotation about the chosen Z axis.  This is different from the other functions that rotate
        /// one axis (with no additional constraints on the other two), and different from the box version
        /// that has a nice way to attribute rotations.  Works on unit vectors.
        /// </summary>
        /// <param name="zAxis"> new Z </param>
        /// <param name="xAxis"> should lie within the xy plane </param>
        public void SetRotationZAxisXAxis(NVector3 zAxis, NVector3 xAxis)
        {
            // y = z × x and then x' = y × z: the given x is projected onto the plane normal to z,
            // z is kept exactly, and the frame stays right-handed. x must not be parallel to z, or
            // the first cross product is zero.
            zAxis.VerifyNormalized();
            xAxis.VerifyNormalized();

            //Create the Y axis as perpendicular to the Z
            NVector3 yAxis = zAxis.Cross(xAxis).Normalize();

            //Create the new X axis as perpendicular to both the Y and Z
            xAxis = yAxis.Cross(zAxis).Normalize();

            //Set the X, Y, and Z local axes in the transform (with the Z unchanged)
            SetAxes(xAxis, yAxis, zAxis);
        }
        /// <summary>
        /// Rotate the local Z axis to be the passed in normal, The +Y axis of the matrix is used to determine
        /// the final rotation about the chosen Z axis.  Similar to other methods.  Input should be normalized.
        /// </summary>
        public void SetRotationZAxisYAxis(NVector3 zAxis, NVector3 yAxis)
        {
            // x = y × z and then y' = z × x, so z is kept exactly and y is replaced by its
            // projection onto the plane normal to z; y must not be parallel to z.
            zAxis.VerifyNormalized();
            yAxis.VerifyNormalized();

            //Create the X axis as perpendicular to the Z
            NVector3 xAxis = yAxis.Cross(zAxis).Normalize();

            //Create the new Y axis as perpendicular to both the X and Z
            yAxis = zAxis.Cross(xAxis).Normalize();

            //Set the X, Y, and Z local axes in the transform (with the Z unchanged)
            SetAxes(xAxis, yAxis, zAxis);
        }
        /// <summary>
        /// Rotate the local Z axis to be normal to the passed in X axis and Y axis
        /// </summary>
        public void SetRotationXAxisYAxis(NVector3 xAxis, NVector3 yAxisApprox)
        {
            // z = x × yApprox and then y = z × x, so x is kept exactly and y is corrected to be
            // perpendicular to it; yApprox must not be parallel to x.
            xAxis.VerifyNormalized();
            yAxisApprox.VerifyNormalized();

            //Create the Z axis as perpendicular to the X
            NVector3 zAxis = xAxis.Cross(yAxisApprox).Normalize();

            //Create the new Y axis as perpendicular to both the X and Z
            yAxisApprox = zAxis.Cross(xAxis).Normalize();

            //Set the X, Y, and Z local axes in the transform (with the X unchanged)
            SetAxes(xAxis, yAxisApprox, zAxis);
        }

        /// <summary>
        /// Set rotation and translation such that the original point becomes the origin, the new X direction
        /// is defined by the X direction between the two points, Y direction between the two points
        /// and the orientation in the plane of the third origin.  Z is computed to be right handed from the x and y directions.
        /// </summary>
        public void SetOrigPtXAxisPtXYPlanePt(NVector3[] pts)
        {
            // Only the first three points are used and any more are ignored. Fewer fail the assert
            // in debug builds, and otherwise the indexing throws IndexOutOfRangeException.
            Debug.Assert(pts.Length >= 3);
            SetOrigPtXAxisPtXYPlanePt(pts[0], pts[1], pts[2]);
        }
        /// <summary>
        /// Construct an NTransform from origin and Z axis. returns a matrix which will transform [0,0,0] into
        /// origin and [0,0,1] into zAxisNormalized (also a unit vector).  The x and y axes will be chosen so
        /// they form a right-hand coordinate system with the z axis.
        /// </summary>
        public void SetOriginAndZAxis(NVector3 origin, NVector3 zAxisNormalized)
        {
            // SetAxes leaves the translation column alone, so setting rotation then translation
            // gives the same result in either order.
            SetRotationZAxis(zAxisNormalized);
            SetTranslation(origin);
        }

        /// <summary>
        /// Construct an NTransform from origin, Z axis, and X clock direction.  Computes Y using right hand rule from X and Z.
        /// </summary>
        public void SetOriginZAxisAndClockX(NVector3 origin, NVector3 zAxis, NVector3 xClockDir)
        {
            // Same axis construction as SetRotationZAxisXAxis, followed by writing origin into the
            // translation column; xClockDir must not be parallel to zAxis.
            zAxis.VerifyNormalized();
            xClockDir.VerifyNormalized();
            //Create the Y axis as perpendicular to the Z
            NVector3 yAxis = zAxis.Cross(xClockDir).Normalize();

            //Create the new X axis as perpendicular to both the Y and Z
            NVector3 xAxis = yAxis.Cross(zAxis).Normalize();

            SetAxes(xAxis, yAxis, zAxis);
            SetTranslation(origin);
        }

        /// <summary>
        /// Flip the Z axis while preserving the X axis.
        /// Basically this method rotates about the X by 180 degrees
        /// but keeps the translation unchanged.
        /// </summary>
        public void FlipZAxisWhilePreservingXAxis()
        {
            // Negating both Y and Z keeps the frame right-handed, which amounts to a 180-degree
            // turn about local X; the translation is not touched.
            GetAxes(out var xAxis, out var yAxis, out var zAxis);
            zAxis = zAxis.Reverse();
            yAxis = yAxis.Reverse();
            SetAxes(xAxis, yAxis, zAxis);
        }
        /// <summary>
        /// rotate 90 degrees about X, rearranging Z,Y,X axes appropriately
        /// </summary>
        public void Flip90DegAboutX()
        {
            // New Y is old Z and new Z is old -Y, the right-handed result of a +90-degree turn
            // about local X.
            GetAxes(out var xAxis, out var yAxis, out var zAxis);
            yAxis = yAxis.Reverse();
            SetAxes(xAxis, zAxis, yAxis);
        }
        /// <summary>
        /// rotate 90 degrees about Y, rearranging Z,Y,X axes appropriately.
        /// </summary>
        public void Flip90DegAboutY()
        {
            // New X is old -Z and new Z is old X, the right-handed result of a +90-degree turn
            // about local Y.
            GetAxes(out var xAxis, out var yAxis, out var zAxis);
            zAxis = zAxis.Reverse();
            SetAxes(zAxis, yAxis, xAxis);
        }

        /// <summary>
        /// scale only the translational part of the transform by a constant factor -- does not
        /// affect rotational component.
        /// </summary>
        public void ScaleTranslation(double scale)
        {
            // Rotation entries are left alone, which is what Convert relies on when changing
            // length units.
            T[0, 3] *= scale;
            T[1, 3] *= scale;
            T[2, 3] *= scale;
        }

        /// <summary>
        /// Moves the origin by d along the transform's own Z axis; the rotation is unchanged.
        /// </summary>
        public void ShiftTranslationAlongZAxis(double d)
        {
            SetTranslation(GetTranslation() + GetZAxis() * d);
        }

        /// <summary>
        /// Rotation angle and translation are filtered such that they are rounded to the nearest
        /// increment in the arg. Useful so you have nice units on output, prior to calibrations,
        /// where the transforms are not in tune because the "camera" is not set up yet.
        /// Quantize (radians), .5 mm
        /// </summary>
        public void Quantize(double nearestValue)   // radians, .5 mm
        {
            // The same step is applied to the translation and to the Euler angles, which
            // GetRotation returns in degrees. SetRotation then rebuilds the block as a pure
            // rotation.
            NVector3 trans = GetTranslation().Quantize(nearestValue);
            var ea = GetRotation();
            ea.Quantize(nearestValue);
            SetRotation(ea);
            SetTranslation(trans);
        }
        /// <summary>
        /// Convert transform that has a translation component from one length unit to an other length unit
        /// </summary>
        public NTransform Convert(UnitOfLength.UnitType from, UnitOfLength.UnitType to)
        {
            // Always returns a new copy, even when the units match, so the result can be changed
            // freely; only the translation is scaled.
            var retVal = new NTransform(this);
            if (from == to) return retVal;
            double conversionFactor = UnitOfLength.GetConversionFactor(from, to);
            retVal.ScaleTranslation(conversionFactor);
            return retVal;
        }
        /// <summary>
        /// Convert transform that has a translation component from one length unit to an other length unit
        /// </summary>
        public NTransform Convert(UnitsProfile from, UnitsProfile to) => Convert(from.LengthUnits, to.LengthUnits);

        /// <summary>
        /// This is a helper function that you must use when you want to specify motion data as a motion about a
        /// frame that is not the motion data's reference frame (usually the patient).
        ///
        /// For example, say I want to do a rotation about the WEP (which is the TCP coordinate system).
        /// The motion data I want to specify is:
        ///   motionInMotionRef = motionInMotionRef.GetEquivalentMotion(TCPInMotionRef);
        ///
        /// For example, with the axis frame is {0} and the motion data's frame is {1}
        /// Set up a reference frame
        /// {1}_1 = {0}
        ///   You want the end position to be:    {1}_3 = {0}_2
        ///   So given this example, you need this motion:       {1}_1_{1}_3 = !({1}_1)*{0}_2
        ///
        /// which is equal to {1}_1^2 in motion
        ///   and is equal to !({0}*{1})*{0}_2, or
        ///
        /// With this example, {0} is the TCP Frame, {1} is the Motion Reference Frame (i.e. the patient or place where motion is described)
        ///
        ///                    TCP Origin    WEP
        ///                       WEP        TCP
        ///     Need This Motion? Y        N
        ///  Returns this motion: T x R     R x T              X means concatenate
        /// </summary>
        public NTransform GetMotionInAltFrame(NTransform altFrameInCurrentMotionReference)
        {
            // Computes A⁻¹·M·A, with A the given frame: the same motion expressed in that frame's
            // coordinates. Example: A a pure translation by t and M a rotation R gives R with
            // translation R·t − t, a rotation about the point −t. Normalize then rebuilds the
            // product's block as a pure rotation.
            Debug.Assert(!(altFrameInCurrentMotionReference is NScalingTransform));
            Debug.Assert(!(this is NScalingTransform));
            var T1_0 = !altFrameInCurrentMotionReference;
            var T2_0 = this * altFrameInCurrentMotionReference;

            var rv = T1_0 * T2_0;
            rv.Normalize();
            return rv;
        }
        public double GetScale()
        {
            // Measures the length of the third column: 1 for a pure rotation, while scale that
            // affects only the X or Y columns is not seen.
            var v = new NVector3(0, 0, 1); // z-axis
            return MultiplyRot(v).Length();
        }
        /// <summary>
        ///  Return (Rot, Trans, Z-Axis) formatted string containing this transform's
        ///  relative orientation and location.
        /// </summary>
        public override string ToString()
        {
            var scale = GetScale();
            // The scale note appears only when that length is not exactly 1; otherwise the string
            // starts with a space.
            var scaleString = scale != 1 ? "**Scale**: " + scale : "";
            return String.Format("{0} Rot: {1} Trans: {2} Z-Axis: {3}", scaleString, GetRotation(), GetTranslation(), GetZAxis());
        }
        public string ToStringMatrix()
        {
            // Rows end with the two characters backslash and n rather than a line break, so the
            // whole matrix comes out on a single line.
            string transformString = "";
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (j > 0) transformString += ", ";
                    transformString += T[i, j].ToString();
                }
                transformString += "\\n";
            }
            return transformString;
        }
        public void DebugMatrix()
        {
            // Logs one debug line per row, each element padded by two spaces on both sides.
            for (int i = 0; i < 4; i++)
            {
                StringBuilder rowText = new StringBuilder();
                for (int j = 0; j < 4; j++)
                {
                    rowText.Append("  " + T[i, j].ToString() + "  ");
                }
                logger.Debug(rowText.ToString());
            }
        }
        /// <summary>
        /// given two transforms, returns a (possibly extrapolated) transform
        /// which represents the motion between them, interpolated with percent parameter.
        /// 0 --> min, 1 --> max, .5 --> in-between, ...
        /// </summary>
        public static NTransform LERP(NTransform min, NTransform max, double value)
        {
            // Translation is interpolated linearly and written at the end, replacing the
            // translation that min brings into the product below.
            NVector3 trans = NVector3.Lerp(min.GetTranslation(), max.GetTranslation(), value);

            // Copies with zero translation isolate the two rotations, so the delta below has no
            // translation part.
            NTransform minRotOnly = new NTransform(min);
            NTransform maxRotOnly = new NTransform(max);
            minRotOnly.SetTranslation(default);
            maxRotOnly.SetTranslation(default);
            // For the rotation block, min·delta = max, so delta is the turn from min to max
            // expressed in min's local frame.
            NTransform deltaRotation = !minRotOnly * maxRotOnly;
            // The decoded angle is in [0, 180], so interpolation takes the shorter way round, and
            // values outside [0,1] extrapolate along the same axis. Example: min identity, max 90
            // degrees about Z and value 0.5 give 45 degrees about Z.
            deltaRotation.GetRotation(out var rotAxis, out double rotAngle);

            NTransform minToMax = new NTransform();
            minToMax.SetRotation(rotAxis, rotAngle * value);

            // Composing on the right applies the partial turn in min's local frame.
            NTransform lerp = min * minToMax;
            lerp.SetTranslation(trans);

            return lerp;
        }
        /// <summary>
        /// calculate from A transform to B transform (actual numeric difference of the four transforms involved)
        /// </summary>
        public static NTransform GetDeltaFromAToB(NTransform a, NTransform b) => b * !a;

        #region Quaternion
        public double[] GetQuaternionAsArray()
        {
            // Returns (x, y, z, w) with w last, built from the axis-angle decode. Since the angle
            // is in [0,180], w = cos(angle/2) is never negative. Example: 90 degrees about Z gives
            // (0, 0, 0.7071, 0.7071), and the identity gives (0, 0, 0, 1) through the fixed Z
            // axis.
            double[] val = new double[4];
            GetRotation(out var axis, out var angle);
            double thetaRad = (angle * Math.PI / 180 / 2);
            var sin = Math.Sin(thetaRad);
            val[0] = axis.x * sin;
            val[1] = axis.y * sin;
            val[2] = axis.z * sin;
            val[3] = Math.Cos(thetaRad);
            return val;
        }

        // Construct a transform using a quaternion where quat[0..2] are the vector components making up
        // the rotation axis and quat[3] is cosine of the angle of rotation assuming the axis is normalized.
        public void SetRotation(double[] quaternionAsArray)
        {
            // Expects the (x, y, z, w) order of GetQuaternionAsArray and a unit quaternion; a
            // non-unit one yields a block that is not a pure rotation. Only the 3x3 block is
            // written.
            double xx = 2.0 * quaternionAsArray[0] * quaternionAsArray[0];
            double yy = 2.0 * quaternionAsArray[1] * quaternionAsArray[1];
            double zz = 2.0 * quaternionAsArray[2] * quaternionAsArray[2];
            double xy = quaternionAsArray[0] * quaternionAsArray[1];
            double xz = quaternionAsArray[0] * quaternionAsArray[2];
            double xw = quaternionAsArray[0] * quaternionAsArray[3];
            double yz = quaternionAsArray[1] * quaternionAsArray[2];
            double yw = quaternionAsArray[1] * quaternionAsArray[3];
            double zw = quaternionAsArray[2] * quaternionAsArray[3];

            // Example: (0, 0, 0.7071, 0.7071) gives zz = 1, so T[0,0] = 0, T[0,1] = -1 and T[1,0]
            // = 1, a 90-degree turn about Z.
            T[0, 0] = 1.0 - yy - zz;
            T[0, 1] = 2.0 * (xy - zw);
            T[0, 2] = 2.0 * (xz + yw);
            T[1, 0] = 2.0 * (xy + zw);
            T[1, 1] = 1.0 - xx - zz;
            T[1, 2] = 2.0 * (yz - xw);
            T[2, 0] = 2.0 * (xz - yw);
            T[2, 1] = 2.0 * (yz + xw);
            T[2, 2] = 1.0 - xx - yy;
        }
        #endregion

        public static NTransform Average(IList<NTransform> transforms)
        {
            // An empty list throws; a single transform comes back with its own rotation and
            // translation.
            if (transforms.Count < 1) throw new InvalidOperationException("Can't average an empty list of transforms!");
            // The first quaternion is the reference against which every sign is chosen.
            var quatAvg = transforms[0].GetQuaternionAsArray();
            double[] q = new double[4];
            List<NVector3> translations = new List<NVector3>();
            foreach (var t in transforms)
            {
                translations.Add(t.GetTranslation());
                var quat = t.GetQuaternionAsArray();
                // q and -q describe the same rotation, so flipping those with a negative dot
                // against the reference keeps them from cancelling in the sum.
                double dot = (quatAvg[0] * quat[0]) + (quatAvg[1] * quat[1]) + (quatAvg[2] * quat[2]) + (quatAvg[3] * quat[3]);
                // if the two quaternions are further than 90 degrees from each other then use the -quaternion representation
                if (dot < 0)
                {
                    quat[0] *= -1;
                    quat[1] *= -1;
                    quat[2] *= -1;
                    quat[3] *= -1;
                }
                q[0] += quat[0];
                q[1] += quat[1];
                q[2] += quat[2];
                q[3] += quat[3];
            }
            // Rotation starts as identity here and is replaced by the averaged quaternion below.
            NTransform retVal = new NTransform(NVectorListExtensions.Avg(translations));
            q[0] /= transforms.Count;
            q[1] /= transforms.Count;
            q[2] /= transforms.Count;
            q[3] /= transforms.Count;

            // Every term has a non-negative dot with the reference, and the first has dot 1, so
            // the summed dot is at least 1 and len cannot be zero. Example: 0 and 90 degrees about
            // Z average to (0, 0, 0.354, 0.854) before normalizing, which is 45 degrees.
            double len = Math.Sqrt((q[0] * q[0]) + (q[1] * q[1]) + (q[2] * q[2]) + (q[3] * q[3]));
            q[0] /= len;
            q[1] /= len;
            q[2] /= len;
            q[3] /= len;
            retVal.SetRotation(q);
            return retVal;
        }
        /// <summary>
        /// SwapZAndXAxis
        /// </summary>
        public void SwapZAndXAxis()
        {
            // New X is old Z and new Z is old X, and Y is negated to keep the frame right-handed.
            // SetAxes then rebuilds the block as a pure rotation.
            var Z_Axis = GetZAxis();
            var Y_Axis = GetYAxis().Reverse();
            var X_Axis = GetXAxis();
            this.SetAxes(Z_Axis, Y_Axis, X_Axis);
        }

        /// <summary>
        /// Input dir must be normalized
        /// </summary>
        public static NTransform MirrorAboutPlane(NVector3 pt, NVector3 dir)
        {
            // dir is the plane's normal and pt a point on the plane.
            dir.VerifyNormalized();
            var T0_1 = new NTransform(pt, dir);
            var T1_0 = !T0_1;

            // The world origin seen from a frame on the plane with Z along dir; its z is the
            // signed distance −dir·pt.
            var p = T1_0 * new NVector3(0, 0, 0);

            double x = dir.x, y = dir.y, z = dir.z, cm = p.z;

            // I − 2·n·nᵀ with translation 2·n·(n·pt): a reflection with determinant −1, not a
            // rotation. Example: pt (0,0,5) and dir (0,0,1) give cm = −5 and map z to 10 − z, a
            // mirror in the plane z = 5.
            var mirrorMatrix = new double[16] {
                -2*x*x + 1,     -2*x*y,       -2*x*z,    -2*x*cm,
                  -2*x*y,    -2*y*y + 1,      -2*y*z,    -2*y * cm,
                  -2*x*z,       -2*y*z,    -2*z*z + 1,   -2*z*cm,
                     0,          0,          0,       1 };
            return FromRowMajorArray(mirrorMatrix);
        }
        public NTransform MirrorAboutXAxis()
        {
            // Mirrors in the plane through this transform's origin whose normal is its own X axis;
            // the Y and Z versions below work the same way.
            return MirrorAboutPlane(GetTranslation(), GetXAxis());
        }
        public NTransform MirrorAboutYAxis()
        {
            return MirrorAboutPlane(GetTranslation(), GetYAxis());
        }
        public NTransform MirrorAboutZAxis()
        {
            return MirrorAboutPlane(GetTranslation(), GetZAxis());
        }
        // Must be public so that it gets serialized.
        public NTransform Transform
        {
            // Returns a copy, so changing it does not change this transform.
            get { return new NTransform(this); }
            set
            {
                // Copies only the top three rows of value into this instance.
                Set(value);
            }
        }
    }
}
