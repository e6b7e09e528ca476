/*
 * Holds a 4x4 affine matrix: the upper-left 3x3 block carries rotation and scale, column 3 carries
 * translation, and the bottom row is kept at 0, 0, 0, 1. Constructors and Set methods fill the
 * matrix from scales, arrays, axes or angles. Get methods read rotation, axes, scale and
 * translation back out. Inverse, multiply, flip and mirror operations combine or rework
 * transforms. The Euler setter and GetRotation are inverses of each other, and SetAxes and
 * Normalize rely on that round trip to rebuild a clean rotation.
 */
using System;
using System.Diagnostics;

namespace GARSALIA.Core
{
    [Serializable]
    public partial struct Transform : IEquatable<Transform>
    {
        /// <summary>
        /// The 4x4 matrix, indexed [row, column]. Because it is an array, copying the struct by
        /// plain assignment shares the same array, so a Set call on the copy also changes the
        /// original; use the copy constructor to get independent storage. A default Transform has T
        /// null and needs T assigned before any member is used.
        /// </summary>
        double[,] T;

        /// <summary>
        /// Builds a uniform scale with no translation; a scale of 1 gives the identity, which the
        /// other constructors chain to so that T exists before their Set calls run.
        /// </summary>
        public Transform(double scale)
        {
            T = new double[,] {
                { scale, 0, 0, 0 },
                { 0, scale, 0, 0 },
                { 0, 0, scale, 0 },
                { 0, 0,   0,   1 } };
        }

        public Transform(double[,] arr)
        {
            // A struct constructor must assign every field before it can call an instance method,
            // so T is nulled here and then replaced inside Set.
            T = null;
            Set(arr);
        }

        public Transform(in Transform other)
        {
            // Allocates a fresh array and copies all 16 entries, so the new transform never shares
            // storage with other.
            T = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    T[i, j] = other.T[i, j];
                }
            }
        }

        public Transform(in NVector3 origin) : this(1)
        {
            // The chained identity leaves the rotation as identity, so this transform only
            // translates.
            SetTranslation(origin);
        }

        public Transform(in NVector3 origin, in NVector3 zAxis) : this(1)
        {
            // Starts from the identity and replaces the rotation and the translation; the X axis
            // it gets is arbitrary but perpendicular to zAxis.
            SetOriginAndZAxis(origin, zAxis);
        }

        public Transform(double rx, double ry, double rz) : this(1)
        {
            // Angles are in degrees, in the order used by SetRotation(rx, ry, rz); the translation
            // stays zero.
            SetRotation(rx, ry, rz);
        }

        // Creates a transform from an array in _row-major_ format
        public static Transform FromRowMajorArray(double[] arr)
        {
            // The first four values form row 0, so arr[3], arr[7] and arr[11] become the
            // translation.
            Debug.Assert(arr.Length == 16); // 4x4
            // The parameterless struct constructor leaves T null, so the array is supplied in the
            // initializer.
            Transform trans = new Transform() { T = new double[4, 4] };
            int n = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    trans.T[i, j] = arr[n++];
                }
            }
            return trans;
        }

        // Creates a transform from an array in _column-major_ format,
        // transposing it while copying
        public static Transform FromColMajorArray(double[] arr)
        {
            Debug.Assert(arr.Length == 16); // 4x4
            Transform trans = new Transform () { T = new double[4, 4] };
            int n = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // Indices are swapped relative to FromRowMajorArray, so arr[12], arr[13] and
                    // arr[14] become the translation.
                    trans.T[j, i] = arr[n++];
                }
            }
            return trans;
        }

        // For unit testing
        public static Transform MakeRandom(double translationMag = 10, double rotationMag = 180, bool randomizeScale = false)
        {
            // The translation and the three Euler angles (degrees) come from NVector3.MakeRandom,
            // with the magnitudes passed in.
            var translation = NVector3.MakeRandom(translationMag);
            var rotation = NVector3.MakeRandom(rotationMag);
            var trans = new Transform(translation);
            trans.SetRotation(rotation);
            if (randomizeScale)
                trans.PostMultiplyScale(Globals.Rand.GetDouble(0.8, 1.2));
            return trans;
        }
        #region Set Operations
        public void Set(double[,] arr)
        {
            // A 3-row array is read as a 3x4 affine matrix without its bottom row; a 4-row array
            // is copied whole.
            int numRows = arr.GetLength(0);
            Debug.Assert((numRows == 3 || numRows == 4));
            Debug.Assert((arr.GetLength(1) == 4));

            // A new array is always allocated, so later changes to arr do not reach this transform
            // and any shared storage is dropped.
            this.T = new double[4, 4];
            for (int i = 0; i < numRows; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    T[i, j] = arr[i, j];
                }
            }
            // With 3 rows, row 3 of the new array is still all zeros, so only the corner needs
            // setting.
            if (numRows == 3)
            {
                // Insure bottom row is [0, 0, 0, 1]
                T[3, 3] = 1;
            }
        }

        public void SetTranslation(in NVector3 translation)
        {
            // Only column 3 is written; rotation and scale are left as they are.
            T[0, 3] = translation.x;
            T[1, 3] = translation.y;
            T[2, 3] = translation.z;
        }

        // Useful for SW API functions that set the translation component
        public void SetTranslationX(double x)
        {
            T[0, 3] = x;
        }

        // Useful for SW API functions that set the translation component
        public void SetTranslationY(double y)
        {
            T[1, 3] = y;
        }

        // Useful for SW API functions that set the translation component
        public void SetTranslationZ(double z)
        {
            T[2, 3] = z;
        }

        public readonly double GetTranslationX()
        {
            return T[0, 3];
        }


        public readonly double GetTranslationY()
        {
            return T[1, 3];
        }


        public readonly double GetTranslationZ()
        {
            return T[2, 3];
        }

        public readonly NVector3 GetTranslation()
        {
            return new NVector3(T[0, 3], T[1, 3], T[2, 3]);
        }

        // Sets the axes and the origin to achieve the desired Z axis, the origin, and
        //an arbitrary X axis that is perpendicular to the Z axis
        public void SetOriginAndZAxis(in NVector3 origin, in NVector3 zAxis)
        {
            // The Z axis goes through SetAxes, which normalizes it, so its length is irrelevant.
            SetRotationZAxis(zAxis);
            SetTranslation(origin);
        }

        public void SetOriginZAxisAndClockX(in NVector3 origin, in NVector3 zAxis, in NVector3 xClockDir)
        {
            // y is perpendicular to both zAxis and xClockDir, and x = y × z is the part of
            // xClockDir perpendicular to zAxis. So xClockDir only needs to point roughly along the
            // wanted X axis.
            NVector3 yAxis = zAxis.Cross(xClockDir);
            NVector3 xAxis = yAxis.Cross(zAxis);
            SetAxes(xAxis, yAxis, zAxis);
            SetTranslation(origin);
        }

        public void SetRotationZAxis(in NVector3 zAxis)
        {
            // The helper (0, 0.6, 0.8) is already unit length. It is swapped for (0.6, 0.8, 0)
            // when it lies within about 18 degrees of the Z axis (|dot| > 0.95), so the cross
            // products stay well away from zero.
            NVector3 axis1 = zAxis.Normalize();
            NVector3 axis2 = new NVector3(0, 0.6, 0.8);
            if (Math.Abs(axis1.Dot(axis2)) > 0.95)
                axis2 = new NVector3(0.6, 0.8, 0);

            // Example: zAxis (0,0,1) has dot 0.8 with the helper, which is kept. x = z ×
            // (0,0.6,0.8) = (-0.6,0,0) and y = z × x = (0,-0.6,0), which SetAxes normalizes to
            // (-1,0,0), (0,-1,0), (0,0,1).
            NVector3 xAxis = axis1.Cross(axis2);
            NVector3 yAxis = axis1.Cross(xAxis);
            SetAxes(xAxis, yAxis, zAxis);
        }

        public void SetRotationXAxisYAxis(in NVector3 xAxis, in NVector3 yAxisApprox)
        {
            // xAxis is kept as given. z comes from xAxis × yAxisApprox, and y is rebuilt as z × x,
            // so only the part of yAxisApprox perpendicular to xAxis counts.
            NVector3 zAxis = xAxis.Cross(yAxisApprox);
            NVector3 yAxis = zAxis.Cross(xAxis);
            SetAxes(xAxis, yAxis, zAxis);
        }

        public void SetRotationZAxisXAxis(in NVector3 zAxis, in NVector3 xAxis)
        {
            // zAxis is kept, and xAxis is replaced by its part perpendicular to zAxis through two
            // cross products.
            NVector3 yAxis = zAxis.Cross(xAxis);
            NVector3 xAxisUpdated = yAxis.Cross(zAxis);
            SetAxes(xAxisUpdated, yAxis, zAxis);
        }

        public void SetRotationZAxisYAxis(in NVector3 zAxis, in NVector3 yAxis)
        {
            // zAxis is kept. x = y × z, and y is then rebuilt as z × x, so y loses any component
            // along zAxis.
            NVector3 xAxisUpdated = yAxis.Cross(zAxis);
            NVector3 yAxisUpdated = zAxis.Cross(xAxisUpdated);
            SetAxes(xAxisUpdated, yAxisUpdated, zAxis);
        }

        /// <summary>
        /// Writes Rz·Ry·Rx into the 3x3 block, so a vector is turned about fixed X first, then Y,
        /// then Z. Angles are in degrees. Translation is untouched, and any scale in the block is
        /// overwritten.
        /// </summary>
        public void SetRotation(double rx, double ry, double rz)
        {
            // CATIA is X, Y, Z
            var rzAngle = rz * MathUtils.Deg2Rad;
            var cosRz = Math.Cos(rzAngle);
            var sinRz = Math.Sin(rzAngle);
            var ryAngle = ry * MathUtils.Deg2Rad;
            var cosRy = Math.Cos(ryAngle);
            var sinRy = Math.Sin(ryAngle);
            var rxAngle = rx * MathUtils.Deg2Rad;
            var cosRx = Math.Cos(rxAngle);
            var sinRx = Math.Sin(rxAngle);
            T[0, 0] = cosRz * cosRy;
            T[0, 1] = cosRz * sinRy * sinRx - sinRz * cosRx;
            T[0, 2] = cosRz * sinRy * cosRx + sinRz * sinRx;
            T[1, 0] = sinRz * cosRy;
            T[1, 1] = sinRz * sinRy * sinRx + cosRz * cosRx;
            T[1, 2] = sinRz * sinRy * cosRx - cosRz * sinRx;
            T[2, 0] = -sinRy;
            T[2, 1] = cosRy * sinRx;
            T[2, 2] = cosRy * cosRx;
        }

        public void SetRotation(in NVector3 angleVector)
        {
            SetRotation(angleVector.x, angleVector.y, angleVector.z);
        }

        //Rotate about vector by angle (degrees)
        public void SetRotation(in NVector3 axis, double angle)
        {
            // Rodrigues' formula with vers = 1 − cos. Example: axis (0,0,1) at 90° gives T00 = 0,
            // T01 = −1, T10 = 1, T11 = 0, T22 = 1. The axis is normalized first, so its length
            // does not matter.
            var normAxis = axis.Normalize();
            var mag = angle * MathUtils.Deg2Rad;
            var vers = 1 - Math.Cos(mag);
            var sinT = Math.Sin(mag);
            var cosT = Math.Cos(mag);
            T[0, 0] = normAxis.x * normAxis.x * vers + cosT;
            T[0, 1] = normAxis.x * normAxis.y * vers - normAxis.z * sinT;
            T[0, 2] = normAxis.x * normAxis.z * vers + normAxis.y * sinT;
            T[1, 0] = normAxis.x * normAxis.y * vers + normAxis.z * sinT;
            T[1, 1] = normAxis.y * normAxis.y * vers + cosT;
            T[1, 2] = normAxis.y * normAxis.z * vers - normAxis.x * sinT;
            T[2, 0] = normAxis.x * normAxis.z * vers - normAxis.y * sinT;
            T[2, 1] = normAxis.y * normAxis.z * vers + normAxis.x * sinT;
            T[2, 2] = normAxis.z * normAxis.z * vers + cosT;
        }

        public void SetRotationComponent(NVector3.Component component, double newValue, bool getFirst = false)
        {
            // With getFirst false the other two angles are zero, so the result turns only about
            // the chosen component. With getFirst true the current angles from GetRotation are
            // kept and one of them is replaced.
            NVector3 newEulerAngles = new NVector3();
            if (getFirst)
                newEulerAngles = GetRotation();

            newEulerAngles = newEulerAngles.SetComponent(component, newValue);
            SetRotation(newEulerAngles);
        }

        public void SetZYXRotation(in NVector3 angleVector)
        {
            // Writes Rx·Ry·Rz, the reverse order of SetRotation, so a vector is turned about fixed
            // Z first, then Y, then X.
            var zAngle = angleVector.z * MathUtils.Deg2Rad;
            var cosz = Math.Cos(zAngle);
            var sinz = Math.Sin(zAngle);
            var yAngle = angleVector.y * MathUtils.Deg2Rad;
            var cosy = Math.Cos(yAngle);
            var siny = Math.Sin(yAngle);
            var xAngle = angleVector.x * MathUtils.Deg2Rad;
            var cosx = Math.Cos(xAngle);
            var sinx = Math.Sin(xAngle);
            T[0, 0] = cosy * cosz;
            T[0, 1] = -cosy * sinz;
            T[0, 2] = siny;
            T[1, 0] = sinx * siny * cosz + cosx * sinz;
            T[1, 1] = -sinx * siny * sinz + cosx * cosz;
            T[1, 2] = -sinx * cosy;
            T[2, 0] = -cosx * siny * cosz + sinx * sinz;
            T[2, 1] = cosx * siny * sinz + sinx * cosz;
            T[2, 2] = cosx * cosy;
        }

        // Matches eq. 2.121 on the Wiki's web page on Rotation Matrices
        // https://en.wikipedia.org/wiki/Rotation_matrix
        // Assumes x_vector and z_vector are orthogonal
        public void SetZXZEulerRotation(in NVector3 angleVector)
        {
            // The block is Rz(x)·Rx(y)·Rz(z): angleVector.x is the outer Z angle, y tilts about X,
            // and z is the inner Z angle. T22 = cos(y) tells you the tilt.
            var xAngle = angleVector.x * MathUtils.Deg2Rad;
            var cosx = Math.Cos(xAngle);
            var sinx = Math.Sin(xAngle);
            var yAngle = angleVector.y * MathUtils.Deg2Rad;
            var cosy = Math.Cos(yAngle);
            var siny = Math.Sin(yAngle);
            var zAngle = angleVector.z * MathUtils.Deg2Rad;
            var cosz = Math.Cos(zAngle);
            var sinz = Math.Sin(zAngle);
            T[0, 0] = -sinx * cosy * sinz + cosx * cosz;
            T[0, 1] = -sinx * cosy * cosz - cosx * sinz;
            T[0, 2] = sinx * siny;
            T[1, 0] = cosx * cosy * sinz + sinx * cosz;
            T[1, 1] = cosx * cosy * cosz - sinx * sinz;
            T[1, 2] = -cosx * siny;
            T[2, 0] = siny * sinz;
            T[2, 1] = siny * cosz;
            T[2, 2] = cosy;
        }

        // this forms an orthonormal set of axes based upon the x axis (first passed in) being the axis of deepest concern
        public void SetAxes(in NVector3 x, in NVector3 y, in NVector3 z)
        {
            // Each column is normalized, so lengths are ignored and any scale is dropped.
            // Normalize then rebuilds the block through the Euler round trip, so the result is
            // always an orthonormal, right-handed rotation.
            NVector3 normX = x.Normalize();
            NVector3 normY = y.Normalize();
            NVector3 normZ = z.Normalize();
            SetAxesNoNormalize(normX, normY, normZ);
            Normalize();
        }

        public void SetAxesNoNormalize(in NVector3 x, in NVector3 y, in NVector3 z)
        {
            // The axes go into the columns, so T·(1,0,0) returns x exactly as passed, with no
            // orthogonality or length check.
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

        public void SetOrigPtXAxisPtXYPlanePt(NVector3[] pts)
        {
            // Only the first three points are used and any others are ignored.
            Debug.Assert(pts.Length >= 3);
            SetOrigPtXAxisPtXYPlanePt(pts[0], pts[1], pts[2]);
        }
        #endregion

        #region Get Operations
        //returns rx ry rz as a series of three angles of rotation (degrees)
        //for export purposes
        //method evolved from http://www.geometrictools.com/Documentation/EulerAngles.pdf (pg. 18, 67)
        public NVector3 GetRotation()
        {
            // Inverts SetRotation. ry = atan2(−T20, √(T00² + T10²)) lies in [−90°, 90°], and rx
            // and rz lie in (−180°, 180°]. Example: the identity gives atan2(0,1) = 0 for all
            // three. A uniform positive scale cancels out of every atan2.
            var ry = Math.Atan2(-1 * T[2, 0], DoubleExtensionMethods.SafeSqrt(T[0, 0] * T[0, 0] + T[1, 0] * T[1, 0]));
            var cosRy = Math.Cos(ry);
            double rz;
            double rx;
            // When cos(ry) is about zero (ry = ±90°), X and Z turn about the same line and only
            // their combination can be recovered. rz is then fixed at 0 and the whole turn goes
            // into rx.
            if (Math.Abs(cosRy) <= 0.00000000000001)
            {
                // At ry = +90°, T01 = sin(rx − rz) and T11 = cos(rx − rz), so atan2 returns rx −
                // rz. At −90° the pair is −sin(rx + rz) and cos(rx + rz), hence the sign flip.
                if (ry > 0)
                {
                    rz = 0;
                    rx = Math.Atan2(T[0, 1], T[1, 1]);
                }
                else
                {
                    rz = 0;
                    rx = -1 * Math.Atan2(T[0, 1], T[1, 1]);
                }
            }
            else
            {
                rz = Math.Atan2(T[1, 0], T[0, 0]);
                rx = Math.Atan2(T[2, 1], T[2, 2]);
            }
            // Converts back to degrees and returns them in (rx, ry, rz) order, the same order that
            // SetRotation(NVector3) takes.
            var ryDegrees = ry / MathUtils.Deg2Rad;
            var rzDegrees = rz / MathUtils.Deg2Rad;
            var rxDegrees = rx / MathUtils.Deg2Rad;
            return new NVector3(rxDegrees, ryDegrees, rzDegrees);
        }

        public void GetRotation(out NVector3 normalizedAxis, out double angle)
        {
            // The trace of a rotation is 1 + 2cos θ, so θ = acos((trace − 1)/2), in degrees in [0,
            // 180]. Example: 90° about Z has trace 1, giving acos(0) = 90.
            angle = (MathUtils.SafeACos((T[0, 0] + T[1, 1] + T[2, 2] - 1) / 2.0)) / MathUtils.Deg2Rad;
            // At zero angle every axis is valid, so Z is returned. Otherwise the axis comes from
            // the antisymmetric part R − Rᵀ. For 90° about Z that part is (0, 0, 2), which
            // normalizes to (0, 0, 1). Near a half-turn that part is lost in rounding, so
            // NTransform's decode, which handles that case, gives the axis.
            if (Math.Abs(angle) < 0.00000000000001)
                normalizedAxis = new NVector3(0, 0, 1);
            else
            {
                normalizedAxis = new NVector3(T[2, 1] - T[1, 2], T[0, 2] - T[2, 0], T[1, 0] - T[0, 1]);
                if (normalizedAxis.Length() < 1e-6)
                    NTransform.FromRowMajorArray(GetAsRowMajorArray()).GetRotation(out normalizedAxis, out _);
                normalizedAxis = normalizedAxis.Normalize();
            }
        }

        // Returns the transform as a double[16], in row-major format
        public double[] GetAsRowMajorArray()
        {
            // Index n runs across each row before moving down, so arr[3] is the X translation.
            double[] arr = new double[16];
            int n = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    arr[n++] = T[i, j];
                }
            }
            return arr;
        }

        // Returns the transform as a double[16], in column-major format
        public double[] GetAsColMajorArray()
        {
            // Swapped indices walk down each column, so the translation lands at arr[12..14],
            // which FromColMajorArray reads back.
            double[] arr = new double[16];
            int n = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    arr[n++] = T[j, i];
                }
            }
            return arr;
        }

        public double[,] GetMatrix()
        {
            // Returns a copy, so editing the result does not change this transform.
            double[,] arrCopy = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    arrCopy[i, j] = T[i, j];
                }
            }
            return arrCopy;
        }

        public NVector3 GetXAxis()
        {
            // Columns are normalized, so any scale in the transform does not show in the returned
            // axes.
            return (new NVector3(T[0, 0], T[1, 0], T[2, 0])).Normalize();
        }

        public NVector3 GetYAxis()
        {
            return (new NVector3(T[0, 1], T[1, 1], T[2, 1])).Normalize();
        }

        public NVector3 GetZAxis()
        {
            return (new NVector3(T[0, 2], T[1, 2], T[2, 2])).Normalize();
        }

        public NVector3 GetAxis(NVector3.Component axis)
        {
            switch (axis)
            {
                case NVector3.Component.x:
                    return GetXAxis();
                case NVector3.Component.y:
                    return GetYAxis();
                case NVector3.Component.z:
                    return GetZAxis();
                default:
                    // Only x, y and z are valid; any other Component value throws.
                    throw new ArgumentException("Supplied axis is non-sensical.");
            }
        }

        public void GetAxes(out NVector3 x, out NVector3 y, out NVector3 z)
        {
            x = GetXAxis();
            y = GetYAxis();
            z = GetZAxis();
        }

        public readonly double GetScale()
        {
            // Scale is the length of the rotated unit Z, which is the length of column 2. A
            // uniform scale of 2 gives 2, and scale on the X or Y columns is not seen.
            var zAxisTransformed = MultiplyRotationOnly(new NVector3(0, 0, 1));
            return zAxisTransformed.Length();
        }

        public void FullInverse()
        {
            // a–f are the 2x2 minors of rows 0–1, and h–m are those of rows 2–3. Their signed
            // products give the determinant by Laplace expansion and are reused for every cofactor
            // below.
            var a = T[0, 0] * T[1, 1] - T[1, 0] * T[0, 1];
            var b = T[0, 0] * T[1, 2] - T[1, 0] * T[0, 2];
            var c = T[0, 0] * T[1, 3] - T[1, 0] * T[0, 3];
            var d = T[0, 1] * T[1, 2] - T[1, 1] * T[0, 2];
            var e = T[0, 1] * T[1, 3] - T[1, 1] * T[0, 3];
            var f = T[0, 2] * T[1, 3] - T[1, 2] * T[0, 3];
            var h = T[2, 2] * T[3, 3] - T[3, 2] * T[2, 3];
            var i = T[2, 1] * T[3, 3] - T[3, 1] * T[2, 3];
            var j = T[2, 1] * T[3, 2] - T[3, 1] * T[2, 2];
            var k = T[2, 0] * T[3, 3] - T[3, 0] * T[2, 3];
            var l = T[2, 0] * T[3, 2] - T[3, 0] * T[2, 2];
            var m = T[2, 0] * T[3, 1] - T[3, 0] * T[2, 1];
            // A singular matrix makes the determinant 0. invDet then becomes infinity, and the
            // entries turn infinite or NaN without an exception.
            var invDet = 1 / (a * h - b * i + c * j + d * k - e * l + f * m);
            double[,] arr = new double[4, 4] {
                { (T[1, 1] * h - T[1, 2] * i + T[1, 3] * j) * invDet,
                      (-T[0, 1] * h + T[0, 2] * i - T[0, 3] * j) * invDet,
                      (T[3, 1] * f - T[3, 2] * e + T[3, 3] * d) * invDet,
                      (-T[2, 1] * f + T[2, 2] * e - T[2, 3] * d) * invDet},
                { (-T[1, 0] * h + T[1, 2] * k - T[1, 3] * l) * invDet,
                      (T[0, 0] * h - T[0, 2] * k + T[0, 3] * l) * invDet,
                      (-T[3, 0] * f + T[3, 2] * c - T[3, 3] * b) * invDet,
                      (T[2, 0] * f - T[2, 2] * c + T[2, 3] * b) * invDet},
                { (T[1, 0] * i - T[1, 1] * k + T[1, 3] * m) * invDet,
                      (-T[0, 0] * i + T[0, 1] * k - T[0, 3] * m) * invDet,
                      (T[3, 0] * e - T[3, 1] * c + T[3, 3] * a) * invDet,
                      (-T[2, 0] * e + T[2, 1] * c - T[2, 3] * a) * invDet},
                { (-T[1, 0] * j + T[1, 1] * l - T[1, 2] * m) * invDet,
                      (T[0, 0] * j - T[0, 1] * l + T[0, 2] * m) * invDet,
                      (-T[3, 0] * d + T[3, 1] * b - T[3, 2] * a) * invDet,
                      (T[2, 0] * d - T[2, 1] * b + T[2, 2] * a) * invDet}
            };
            // The new array replaces T, so copies made earlier by plain assignment keep the old
            // matrix.
            T = arr;
        }

        //returns the inverse - this is updated for the most common cases and falls back to the most general case only when needed
        public void Invert()
        {
            // With unit scale the 3x3 block is treated as orthonormal, and the cheap transpose
            // inverse is used.
            var scale = GetScale();
            if (DoubleExtensionMethods.IsEqualWithinTolerance(scale, 1, 1e-14, false))
            {
                // This assumes right-handedness of axes, a pre-req that _should_ always hold
                T = Invert(this);
            }
            else
            {
                // Works on a copy, so this transform is only changed by the final assignment.
                var withoutScale = new Transform(this);
                withoutScale.RemoveScale();
                var noScaleInverted = !withoutScale;
                // Example: for scale 2 the unscaled inverse gets PreMultiplyScale(0.5).
                noScaleInverted.PreMultiplyScale(1.0 / scale);
                T = noScaleInverted.T;
            }
        }

        //do slightly faster math when the transformation has no scale, otherwise fall back to the full inverse
        public static Transform operator !(in Transform input)
        {
            // Unlike Invert(), any non-unit scale falls through to the general FullInverse.
            var scale = input.GetScale();
            if (DoubleExtensionMethods.IsEqualWithinTolerance(scale, 1, 1e-14, false))
            {
                return new Transform() {T = Invert(input) };
            }

            // Copies first because FullInverse works in place and input is read-only.
            var result = new Transform(input);
            result.FullInverse();
            return result;
        }

        // when using this function directly, you'll need to refer to the content of the x array
        // as the inverted transformation of x (therefore the negative in the translation)
        static double[,] Invert(in Transform input)
        {
            var result = new double[4, 4];
            //transpose 3x3 submatrix directly
            for (var i = 0; i < 3; i++)
            {
                for (var j = 0; j < 3; j++)
                    result[i, j] = input.T[j, i];
            }

            //finish the translation portion of the inverse
            result[0, 3] = -(input.T[0, 3] * result[0, 0] + input.T[1, 3] * result[0, 1] + input.T[2, 3] * result[0, 2]);
            result[1, 3] = -(input.T[0, 3] * result[1, 0] + input.T[1, 3] * result[1, 1] + input.T[2, 3] * result[1, 2]);
            result[2, 3] = -(input.T[0, 3] * result[2, 0] + input.T[1, 3] * result[2, 1] + input.T[2, 3] * result[2, 2]);
            // The bottom row is set directly because it is fixed for every affine transform.
            result[3, 2] = result[3, 1] = result[3, 0] = 0;
            result[3, 3] = 1;
            return result;
        }

        // _v*_T1
        public static NVector3 operator *(in Transform lhs, in NVector3 rhs)
        {
            // The point is multiplied by the block and translation is added (w = 1), so this moves
            // points, not directions; use MultiplyRotationOnly for directions.
            var x = rhs.x * lhs.T[0, 0] + rhs.y * lhs.T[0, 1] + rhs.z * lhs.T[0, 2] + lhs.T[0, 3];
            var y = rhs.x * lhs.T[1, 0] + rhs.y * lhs.T[1, 1] + rhs.z * lhs.T[1, 2] + lhs.T[1, 3];
            var z = rhs.x * lhs.T[2, 0] + rhs.y * lhs.T[2, 1] + rhs.z * lhs.T[2, 2] + lhs.T[2, 3];
            return new NVector3(x, y, z);
        }

        // _v*_T1
        public static System.Numerics.Vector3 operator *(in Transform lhs, in System.Numerics.Vector3 rhs)
        {
            var x = rhs.X * lhs.T[0, 0] + rhs.Y * lhs.T[0, 1] + rhs.Z * lhs.T[0, 2] + lhs.T[0, 3];
            var y = rhs.X * lhs.T[1, 0] + rhs.Y * lhs.T[1, 1] + rhs.Z * lhs.T[1, 2] + lhs.T[1, 3];
            var z = rhs.X * lhs.T[2, 0] + rhs.Y * lhs.T[2, 1] + rhs.Z * lhs.T[2, 2] + lhs.T[2, 3];
            // The arithmetic runs in double against the double matrix, and each result is cast to
            // float at the end.
            return new System.Numerics.Vector3((float)x, (float)y, (float)z);
        }

        public static Transform operator *(in Transform lhs, in Transform rhs)
        {
            // Only rows 0–2 are computed, and row 3 is fixed at 0, 0, 0, 1. lhs·rhs applies rhs to
            // a point first, then lhs.
            Transform matOut = new Transform() { T = new double[4, 4] };
            // See page 108 of :
            // http://www.nauticed.org/pdfs/Barrass2006/Barrass_2006_ShipScientific_Chapter_9.pdf
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += lhs.T[i, k] * rhs.T[k, j];
                    }
                    matOut.T[i, j] = sum;
                }
            }
            matOut.T[3, 3] = 1;
            return matOut;
        }

        //rotates a vector as though this Transform were a 3x3 rotation matrix - ignores any translation and expects a normalized rhs (free vector or unit vector)
        public readonly NVector3 MultiplyRotationOnly(in NVector3 freeOrUnitVector)
        {
            // Translation is ignored, so this maps directions and differences of points; scale in
            // the block still stretches the result.
            var x = freeOrUnitVector.x * T[0, 0] + freeOrUnitVector.y * T[0, 1] + freeOrUnitVector.z * T[0, 2];
            var y = freeOrUnitVector.x * T[1, 0] + freeOrUnitVector.y * T[1, 1] + freeOrUnitVector.z * T[1, 2];
            var z = freeOrUnitVector.x * T[2, 0] + freeOrUnitVector.y * T[2, 1] + freeOrUnitVector.z * T[2, 2];
            return new NVector3(x, y, z);
        }

        //rotates a vector as though this Transform were a 3x3 rotation matrix - ignores any translation and expects a normalized rhs (free vector or unit vector)
        public readonly System.Numerics.Vector3 MultiplyRotationOnly(in System.Numerics.Vector3 freeOrUnitVector)
        {
            var x = freeOrUnitVector.X * T[0, 0] + freeOrUnitVector.Y * T[0, 1] + freeOrUnitVector.Z * T[0, 2];
            var y = freeOrUnitVector.X * T[1, 0] + freeOrUnitVector.Y * T[1, 1] + freeOrUnitVector.Z * T[1, 2];
            var z = freeOrUnitVector.X * T[2, 0] + freeOrUnitVector.Y * T[2, 1] + freeOrUnitVector.Z * T[2, 2];
            return new System.Numerics.Vector3((float)x, (float)y, (float)z);
        }

        // ignores translation, multiplies only the rotation parts of the transform
        public Transform MultiplyRotationOnly(in Transform other)
        {
            // Starts from a copy of this, so the result keeps this transform's translation and
            // bottom row, and only the 3x3 block is replaced by this·other.
            var output = new Transform(this);
            for (var i = 0; i < 3; i++)
            {
                for (var j = 0; j < 3; j++)
                {
                    var val = 0.0;
                    for (var k = 0; k < 3; k++)
                    {
                        val += T[i, k] * other.T[k, j];
                    }

                    output.T[i, j] = val;
                }
            }
            return output;
        }

        // normalize the rotation portion to have a magnitude of 1.0; translation/"location" portion of the transform should be unaffected
        // this will also remove any scale from this transform
        public void Normalize()
        {
            // With unit scale the block is rebuilt from its own Euler angles, which gives an
            // orthonormal rotation. Otherwise RemoveScale divides the measured scale out.
            var scale = GetScale();
            if (DoubleExtensionMethods.IsEqualWithinTolerance(scale, 1, 1e-14, false))
                SetRotation(GetRotation());
            else
            {
                RemoveScale();
            }
        }

        public Transform MirrorAboutXAxis()
        {
            // The plane passes through this transform's origin, and its normal is the local axis.
            var plane_pt = GetTranslation();
            var plane_norm = GetXAxis();

            return MirrorAboutPlane(plane_pt, plane_norm);
        }

        public Transform MirrorAboutYAxis()
        {
            var plane_pt = GetTranslation();
            var plane_norm = GetYAxis();

            return MirrorAboutPlane(plane_pt, plane_norm);
        }

        public Transform MirrorAboutZAxis()
        {
            var plane_pt = GetTranslation();
            var plane_norm = GetZAxis();

            return MirrorAboutPlane(plane_pt, plane_norm);
        }

        public void FlipZAxisWhilePreservingXAxis()
        {
            // Reversing both Y and Z is a 180° turn about the local X axis, so the axes stay
            // right-handed. SetAxes normalizes them, so any scale is lost.
            GetAxes(out var x, out var y, out var z);
            z = z.Reverse();
            y = y.Reverse();

            SetAxes(x, y, z);
        }
        
        public void Flip90DegAboutX()
        {
            // The new Y is the old Z, and the new Z is the old −Y: a +90° turn about the local X
            // axis, with any scale dropped by SetAxes.
            GetAxes(out var x, out var y, out var z);
            y = y.Reverse();
            SetAxes(x, z, y);
        }

        public void Flip90DegAboutY()
        {
            // The new X is the old −Z, and the new Z is the old X: a +90° turn about the local Y
            // axis, with scale dropped as above.
            GetAxes(out var x, out var y, out var z);
            z = z.Reverse();
            SetAxes(z, y, x);
        }

        #endregion

        #region Check Functions

        public bool Equals(Transform other)
        {
            // Compares all 16 entries exactly, so values that differ only by rounding count as
            // different; use IsEqualWithinTolerance for those.
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 4; j++)
                {
                    if (T[i, j] != other.T[i, j])
                        return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            // A boxed object of another type returns false before any entry is read.
            return obj is Transform && Equals((Transform)obj);
        }

        public static bool operator ==(in Transform lhs, in Transform rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(in Transform lhs, in Transform rhs)
        {
            return !lhs.Equals(rhs);
        }

        public bool IsIdentity()
        {
            for (var i = 0; i < 4; i++)//for each row
            {
                for (var j = 0; j < 4; j++)//for each column
                {
                    if (i == j)//diagonal one
                    {
                        // The diagonal is allowed 1e-6 but the off-diagonal entries only 1e-8, so
                        // a tiny translation or rotation still fails the test.
                        if (!DoubleExtensionMethods.IsEqualWithinTolerance(T[i, j], 1, 1e-6, false))//equal to 1
                            return false;
                    }
                    else
                    {
                        if (!DoubleExtensionMethods.IsZeroWithinTolerance(T[i, j], 1e-8))//equal to zero
                            return false;
                    }
                }
            }

            return true;
        }

        public bool IsEqualWithinTolerance(in Transform trans, double tolerance = 1e-14)
        {
            // Every entry, including translation, is compared with the same tolerance.
            for (var i = 0; i < 4; i++)//for each row
            {
                for (var j = 0; j < 4; j++)//for each column
                {
                    if (!DoubleExtensionMethods.IsEqualWithinTolerance(T[i, j], trans.T[i, j], tolerance, false))
                        return false;
                }
            }

            return true;
        }

        public bool IsRotationEqualWithinTolerance(in Transform trans, double tolerance = 1e-14)
        {
            // Only the 3x3 block is compared, so translation is ignored.
            for (var i = 0; i < 3; i++)//for each row
                for (var j = 0; j < 3; j++)//for each column
                    if (!DoubleExtensionMethods.IsEqualWithinTolerance(T[i, j], trans.T[i, j], tolerance, false))
                        return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Sums all entries and multiplies by 17. Example: the identity sums to 4, giving 68.
            // Equal matrices always have equal sums, so this agrees with Equals.
            var value = 0.0;
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                    value += T[i, j];

            value *= 17.0;
            return (int)value;
        }
        #endregion

        #region Transformation Functions

        public void ScaleTranslation(double scale)
        {
            // Only the translation column changes, so rotation and scale are kept.
            T[0, 3] *= scale;
            T[1, 3] *= scale;
            T[2, 3] *= scale;
        }

        public Transform Convert(UnitsProfile from, UnitsProfile to)
        {
            // Always returns a copy, even when the profiles match, so the caller may edit the
            // result freely.
            var t = new Transform(this);

            if (from == to)
            {
                return t;
            }

            // Only the translation is converted. Example: a factor of 1000 turns (1,2,3) into
            // (1000,2000,3000), while the axes stay unchanged.
            var scaleFactor = UnitOfLength.GetConversionFactor(from, to);
            t.ScaleTranslation(scaleFactor);
            return t;
        }

        /// <summary>
        /// Each part comes from the getters above, so the rotation shows as degrees (rx, ry, rz)
        /// and the axis is normalized.
        /// </summary>
        public override string ToString() => $"**Scale:** {GetScale()} Rot: {GetRotation()} Trans: {GetTranslation()} Z-Axis: {GetZAxis()}";

        #endregion
    }


}
