/*
 * Abstract base for geometric primitives, placed by a single NTransform (Frame, also reachable as
 * Transform) whose translation is the origin and whose Z axis is the primitive's axis.
 * Serialization writes only that frame; the reading constructor also accepts the older schema-0
 * layout. Unit conversion and scaling split the work: the base scales the frame translation and
 * subclasses scale their own lengths and angles. Point projection is left to subclasses, and
 * signed distances are built on top of it. A nominal size is taken as the larger of a length and a
 * diameter when the type exposes them.
 */
using GARSALIA.Core;
using JetBrains.Annotations;
using GARSALIA.Core.Interfaces;
using GARSALIA.Logging;

namespace GARSALIA.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    [Blur("GeometryBase", 1)]
    public abstract class GeometryBase : IProjectionTarget, INTransform, IBlurSerializable
    {
        #region Statics
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger(nameof(GeometryBase));

        #endregion Statics

        #region INTransformBlurrable
        /// <summary>
        /// Every placement query here (GetAxis, GetOrigin, SetOrigin, the flips) reads or changes
        /// this one object.
        /// </summary>
        public NTransform Frame { get; set; }
        #endregion INTransformBlurrable

        #region Blurrable

        public virtual void Serialize(BlurSerializer s)
        {
            // Frame is the only field written. Subclasses that override this write their own
            // fields after it.
            s.Write(Frame); // previous contained WRITEVERIFY(UnitsProfile)
        }

        protected GeometryBase(BlurSerializer s)
        {
            // Fields are read in the order Serialize wrote them, so Frame must come first.
            Frame = (NTransform)s.ReadObject();
            // Data saved under schema 0 has a UnitsProfile after the frame. It is read so that
            // later fields start at the right place, and its value is thrown away.
            if (s.GetSavedSchema<GeometryBase>(this) < 1)
                _ = (UnitsProfile)s.ReadObject();
        }

        #endregion Blurrable

        #region Constructor, Factory

        protected GeometryBase()
        {
            // Gives each default-built instance its own frame, so the convenience methods have a
            // non-null Frame to work on.
            Frame = new NTransform();
        }

        #endregion Constructor, Factory
        #region Core Methods
        public abstract bool Merge(GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance);

        /// <summary>
        /// Validates whether the geometry geometry is valid for use by Measure.  
        /// </summary>
        /// <returns>true if ok; false if it wouldn't be valid to use this geometry 
        /// </returns>
        public virtual bool ValidateGeometry() => true;
        /// <summary>
        /// Null by default, meaning the type reports no size.
        /// </summary>
        public virtual double? GetSize() => null;
        #endregion Core Methods

        #region Convenience Methods
        public NVector3 GetAxis() => Frame.GetZAxis();
        public NVector3 GetOrigin() => Frame.GetTranslation();
        public void SetOrigin(NVector3 origin) => Frame.SetTranslation(ref origin);
        #endregion Convenience Methods

        #region Frame Transform Methods
        /// <summary>
        /// Same storage as Frame under a second name; setting either replaces the other.
        /// </summary>
        public NTransform Transform { get => Frame; set=>Frame=value; }
        #endregion Frame Transform Methods

        #region Mesh Stretch
        /// <summary>
        /// No-op unless a subclass fits its extents to the mesh.
        /// </summary>
        public virtual void StretchExtentsToFitMesh(NMesh mesh) { }

        #endregion Mesh Stretch

        #region Units Conversion
        public GeometryBase Convert(UnitsProfile from, UnitsProfile to)
        {
            // The result is always the MakeCopy result, returned unscaled when both profiles are
            // equal.
            GeometryBase converted = this.MakeCopy();
            if (from.Equals(to))
                return converted;
            double lengthFactor = UnitOfLength.GetConversionFactor(from.LengthUnits, to.LengthUnits);
            double angleFactor = UnitOfAngle.GetConversionFactor(from.AngleUnits, to.AngleUnits);
            // Lengths and angles get separate factors, so a profile that changes only angle units
            // leaves lengths scaled by that length factor alone.
            converted.Scale(lengthFactor, angleFactor);
            return converted;
        }
        #endregion Units Conversion

        #region Scaling 

        public abstract void ScaleLength(double s);

        public abstract void ScaleAngle(double s);

        public void Scale(double sLength)
        {
            // The base scales only the frame translation. ScaleLength overrides must scale their
            // own lengths, such as a radius, but not the origin again. The frame axes are left as
            // they are.
            Frame.ScaleTranslation(sLength);
            ScaleLength(sLength);
        }

        public void Scale(double sLength, double sAngle)
        {
            Scale(sLength);
            ScaleAngle(sAngle);
        }

        #endregion Scaling

        #region UnitTest

        public virtual void SetWithRandomData()
        {
            // Randomises only the frame; subclasses add their own fields.
            Frame.SetRandom(100, 120);
        }
        #endregion UnitTest

        #region Equals
        public virtual bool IsEqualWithinTolerance(GeometryBase geom,
            double linearTolerance = 1e-14,
            double angleToleranceDeg = 1e-14,
            bool treatOppositeDirectionAsEqual = false)
        {
            // Only the frames are compared here, with linearTolerance. geom must be non-null.
            if (!Frame.IsEqualWithinTolerance(geom.Frame, linearTolerance)) return false;
            return true;
        }


        #endregion Equals

        #region Other


        /// <returns>true if detected direction is different than desired direction</returns>
        public bool FlipZAxisToMatchDesired(NVector3 desiredDirection)
        {
            // A negative dot means the axis points away from desiredDirection. An axis exactly
            // perpendicular (dot 0) is left unflipped.
            bool mustFlip = (GetAxis().Dot(ref desiredDirection) < 0);
            if (mustFlip)
            {
                FlipZAxisWhilePreservingXAxis();
                return true;
            }
            return false;
        }

        // in the future, we could decide that we want to favor preserving the Y axis.
        // but for now, preserving the X axis is what we do.
        public void FlipZAxisWhilePreservingXAxis()
        {
            // X is kept and Z is reversed, so Y must also turn to keep the frame right-handed.
            Frame.FlipZAxisWhilePreservingXAxis();
        }

        #endregion Other

        public abstract IList<PointAndNormal> ProjectPoints(List<NVector3> measuredPts, List<NVector3f> measuredDirsPartToInst, CancellationToken cancelToken = default);

        /// <summary>
        /// Null means no projection. ProjectPointToPrimitiveAndGetSignedDistance then returns
        /// false.
        /// </summary>
        public virtual PointAndNormal ProjectPoint(NVector3 measuredPt, NVector3f measuredDirPartToInst) => null;

        /// <summary>
        /// Projects the measured point to the geometry
        /// and if and only if the measured point is valid, 
        /// returns the geometry measurement
        /// </summary>
        [CanBeNull]
        public virtual PointAndNormal ProjectPointBounded(NVector3 measuredPt) => ProjectPoint(measuredPt, NVector3f.Invalid);


        public bool ProjectPointToPrimitiveAndGetSignedDistance(NVector3 measuredPt,
            double targetOffset, out double signedDistance, bool boundedProjection = false)
        {
            // signedDistance is 0 whenever the method returns false.
            signedDistance = 0;
            PointAndNormal pan = boundedProjection ? ProjectPointBounded(measuredPt) :
                ProjectPoint(measuredPt, NVector3f.Invalid);
            if (pan == null)
                return false;
            // The distance from probe centre to surface is corrected by targetOffset through the
            // helper, not taken as the raw point distance.
            signedDistance = ProbeOffsetHelper.GetDistanceCompensatedForProbe(new ProbeOffsetCompensationInput
            {
                probeCenter = measuredPt,
                probeOffset = targetOffset,
                projectionResults = pan
            });
            
            return true;
        }


        public override string ToString() => this.Frame.ToString();
        /// <summary>
        /// Null by default; callers must allow for no points.
        /// </summary>
        public virtual IList<NVector3> GetRepresentativePoints() => null;
        #region IInstanceDifferenceIndicator

        /// <summary>
        /// The largest double, so any real score a subclass computes ranks as closer.
        /// </summary>
        public virtual double GetDifferenceScore(GeometryBase other) => double.MaxValue;

        #endregion IInstanceDifferenceIndicator

        /// <summary>
        /// Takes the largest non-null characteristic; null only when every one is null or the list
        /// is empty. Example: [null, 5, 3] goes null, 5, 5, giving 5.
        /// </summary>
        public static double? GetNominalLength(GeometryBase geom)
        {
            double? currentNominalLength = null;

            foreach (var nominalLength in geom.GetLengthCharacteristics())
            {
                currentNominalLength = GetBiggerPossibleNominalLength(currentNominalLength, nominalLength);
            }
            
            return currentNominalLength;

            static double? GetBiggerPossibleNominalLength(double? currentNominalLength,
                double? newNominalLengthToConsider)
            {
                if (!currentNominalLength.HasValue) return newNominalLengthToConsider;
                var currentValue = currentNominalLength.Value;
                // A null new value fails the comparison and keeps the current value, so a later
                // null never wipes out a found length.
                return (newNominalLengthToConsider > currentValue) ? newNominalLengthToConsider : currentValue;
            }
        }

        /// <summary>
        /// A type that exposes both length and radius gives both values, and GetNominalLength keeps
        /// the larger one.
        /// </summary>
        protected virtual List<double?> GetLengthCharacteristics()
        {
            var ret = new List<double?>();
            
            if (this is ILength lengthProvider)
            {
                ret.Add(lengthProvider.Length);
            }

            if (this is IRadius radiusProvider)
            {
                // Diameter, not radius: radius 2.5 gives 5.
                ret.Add(radiusProvider.Radius * 2.0);
            }

            return ret;
        }
        public double? GetNominalLengthValue() => GetNominalLength(this);
    }
}
