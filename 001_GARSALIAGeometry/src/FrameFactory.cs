using System;
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
    public static class FrameFactory
    {
        /// <summary>
        /// Creates an NTransform from two axes and their respective axis roles.  Optionally provide
        /// an origin, a frame translation, and a frame rotation.  Use translateFirst to determine order of operations
        /// between the translation and rotation.
        /// </summary>
        /// <param name="origin">Optional origin for the frame, default 0,0,0</param>
        /// <param name="frameTranslation">Optional frame translation, default 0,0,0</param>
        /// <param name="frameRotation">Optional frame rotation, default 0,0,0</param>
        /// <param name="translateFirst">Optional bool indicating if translation is performed before rotation, default false</param>
        /// <param name="primaryAxis">Primary axis, required</param>
        /// <param name="primaryComponent">Primary axis role, must be different from the Secondary axis role.  Required</param>
        /// <param name="secondaryAxis">Secondary axis, required</param>
        /// <param name="secondaryComponent">Secondary axis role, must different from the primary axis role.  Required</param>
        /// <param name="resultingFrame">resulting frame</param>
        /// <param name="resultStr">additional string result to check in the case of error</param>
        public static bool MakeFrame(NVector3 origin, NVector3 frameTranslation, NAngleVector frameRotation, bool translateFirst, NVector3 primaryAxis, NVector3.Component primaryComponent,
            NVector3 secondaryAxis, NVector3.Component secondaryComponent, out NTransform resultingFrame, out string resultStr)
        {
            resultingFrame = null;
            if (primaryComponent == secondaryComponent)
            {
                resultStr = "Component axis specification cannot match.";
                return false;
            }

            var initThird = primaryAxis.Cross(secondaryAxis).Normalize().Cross(primaryAxis).Normalize();
            var initSecond = primaryAxis.Cross(initThird).Normalize();


            NVector3 xAxis = NVector3.Invalid;
            NVector3 yAxis = NVector3.Invalid;
            NVector3 zAxis = NVector3.Invalid;


            if (primaryComponent == NVector3.Component.x)
            {
                xAxis = primaryAxis;
            }
            else if (primaryComponent == NVector3.Component.y)
            {
                yAxis = primaryAxis;
            }
            else
            {
                zAxis = primaryAxis;
            }

            if (secondaryComponent == NVector3.Component.x)
            {
                xAxis = initThird;
            }
            else if (secondaryComponent == NVector3.Component.y)
            {
                yAxis = initThird;
            }
            else
            {
                zAxis = initThird;
            }

            if (!xAxis.IsValid())
            {
                if (initSecond.Dot(yAxis.Cross(zAxis)) < 0)
                {
                    initSecond = initSecond.Reverse();
                }

                xAxis = initSecond;
            }
            else if (!yAxis.IsValid())
            {
                if (initSecond.Dot(zAxis.Cross(xAxis)) < 0)
                {
                    initSecond = initSecond.Reverse();
                }

                yAxis = initSecond;
            }
            else
            {
                if (initSecond.Dot(xAxis.Cross(yAxis)) < 0)
                {
                    initSecond = initSecond.Reverse();
                }

                zAxis = initSecond;
            }

            if (!xAxis.IsValid() || !yAxis.IsValid() || !zAxis.IsValid())
            {
                resultStr = "Invalid axis definition";
                return false;
            }

            resultingFrame = new NTransform();
            resultingFrame.SetAxes(xAxis, yAxis, zAxis);

            NTransform rotTrans = null;
            if (!frameRotation.IsZero())
            {
                rotTrans = new NTransform();
                rotTrans.SetRotation(frameRotation);
            }

            if (!translateFirst && rotTrans != null)
            {
                resultingFrame = resultingFrame * rotTrans;
            }

            var rotTransTrans = resultingFrame.MultiplyRot(frameTranslation);
            resultingFrame.SetTranslation(origin + rotTransTrans);

            if (translateFirst && rotTrans != null)
            {
                resultingFrame = resultingFrame * rotTrans;
            }

            resultingFrame.Normalize();

            resultStr = "";
            return true;

        }
    }
}
