namespace GARSALIA.Core
{
    public partial class NTransform
    {
        /// <summary>
        /// Origin at origPt, X axis towards xAxisPt, Y axis in the plane of the three points on
        /// the side of xyPlanePt, Z right-handed from X and Y.
        /// </summary>
        public void SetOrigPtXAxisPtXYPlanePt(NVector3 origPt, NVector3 xAxisPt, NVector3 xyPlanePt)
        {
            SetRotationXAxisYAxis((xAxisPt - origPt).Normalize(), (xyPlanePt - origPt).Normalize());
            SetTranslation(origPt);
        }
    }
}
