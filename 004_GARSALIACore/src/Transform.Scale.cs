/*
 * The members of Transform that its other methods call for scale, mirroring and the three-point
 * frame, in the same form as NScalingTransform's and NTransform's.
 */
namespace GARSALIA.Core
{
    public partial struct Transform
    {
        /// <summary>
        /// this = this · scale: the 3x3 block is scaled, the translation is kept.
        /// </summary>
        public void PostMultiplyScale(double scale)
        {
            for (var i = 0; i < 3; i++)
                for (var j = 0; j < 3; j++)
                    T[i, j] *= scale;
        }

        /// <summary>
        /// this = scale · this: the 3x3 block and the translation are scaled.
        /// </summary>
        public void PreMultiplyScale(double scale)
        {
            for (var i = 0; i < 3; i++)
                for (var j = 0; j < 4; j++)
                    T[i, j] *= scale;
        }

        /// <summary>
        /// Divides the scale (GetScale) out of the 3x3 block, leaving an orthonormal rotation and
        /// the translation as it was; returns the scale removed.
        /// </summary>
        public double RemoveScale()
        {
            var scale = GetScale();
            if (scale != 0)
            {
                PostMultiplyScale(1.0 / scale);
                SetRotation(GetRotation());
            }
            return scale;
        }

        /// <summary>
        /// The reflection in the plane through pt with the normalized normal dir:
        /// I − 2·n·nᵀ with translation 2·n·(n·pt).
        /// </summary>
        public static Transform MirrorAboutPlane(in NVector3 pt, in NVector3 dir) =>
            FromRowMajorArray(NTransform.MirrorAboutPlane(pt, dir).GetAsRowMajorArray());

        /// <summary>
        /// Origin at origPt, X axis towards xAxisPt, Y axis in the plane of the three points on
        /// the side of xyPlanePt, Z right-handed from X and Y.
        /// </summary>
        public void SetOrigPtXAxisPtXYPlanePt(in NVector3 origPt, in NVector3 xAxisPt, in NVector3 xyPlanePt)
        {
            SetRotationXAxisYAxis((xAxisPt - origPt).Normalize(), (xyPlanePt - origPt).Normalize());
            SetTranslation(origPt);
        }
    }
}
