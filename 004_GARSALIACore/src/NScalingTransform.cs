/*
 * Extends NTransform with a uniform scale factor held in the upper 3x3 block of the matrix T.
 * Scale-aware operations follow one pattern: strip the scale with RemoveScale, apply the base
 * rigid operation, then restore the scale by multiplying with a diagonal scale transform. The
 * operator overloads route every product involving a scaling transform into a new
 * NScalingTransform, so the result keeps these overrides.
 */
using System;
using System.Diagnostics;
using System.Numerics;

namespace GARSALIA.Core {
	[Blur("NScalingTransform", 0)]
	[Serializable]
	public class NScalingTransform : NTransform
	{
		public NScalingTransform ()
		{
		}

		protected NScalingTransform (BlurSerializer s)
			: base (s)
		{
		}

		public NScalingTransform (NTransform source)
		{
			Set (source);
		}

		/// <summary>
		/// Only the three diagonal entries change, leaving the rest of the identity as set.
		/// </summary>
		public void SetIdentityScale (double scale)
		{
			SetIdentity ();
			T [0, 0] = scale;
			T [1, 1] = scale;
			T [2, 2] = scale;
		}

		public NTransform ToNonScalingTransform ()
		{
			var makeTransCopy = new NScalingTransform (this);
			makeTransCopy.RemoveScale ();
			// RemoveScale runs on a copy, so this instance keeps its scale.
			return new NTransform (makeTransCopy);
		}

		public double RemoveScale ()
		{
			var scale = GetScale ();

			// A zero scale is left in place and returned, which skips the division.
			if (scale != 0)
			{
				var unScaleTrans = new NScalingTransform ();
				// Example: a scale of 2 is multiplied by a diagonal of 0.5, which leaves a scale
				// of 1.
				unScaleTrans.SetIdentityScale (1.0 / scale);

				var makeTransCopy = new NScalingTransform (this);
				Multiply (makeTransCopy, unScaleTrans);

				// This calls the base Normalize explicitly. The override below calls RemoveScale,
				// so a virtual call here would recurse without end.
				base.Normalize ();
			}

			return scale;
		}

		public void InsertScale (double scale)
		{
			PostMultiplyScale (scale);
		}

		public void PostMultiplyScale (double scale)
		{
			// Multiply writes its product into this, so the current value is copied first to serve
			// as the left operand.
			var selfCopy = new NScalingTransform (this);
			var scaleTrans = new NScalingTransform ();
			scaleTrans.SetIdentityScale (scale);

			Multiply (selfCopy, scaleTrans);        //this = copy * scaleTrans
		}

		public void PreMultiplyScale (double scale)
		{
			var selfCopy = new NTransform (this);
			var scaleTrans = new NScalingTransform ();
			scaleTrans.SetIdentityScale (scale);

			Multiply (scaleTrans, selfCopy);        //this = scaleTrans * copy;
		}

		public override void Normalize ()
		{
			var origScale = RemoveScale ();
			// Normalizes with the scale stripped, then restores the same scale.
			PostMultiplyScale (origScale);
		}

		public override void Invert (NTransform result)
		{
			var scalingTrans = new NScalingTransform (this);
			// Works on a copy, so this instance stays unchanged.
			var scale = scalingTrans.RemoveScale ();

			var normalInvert = new NScalingTransform ();
			var noScaleTrans = new NTransform (scalingTrans);
			// noScaleTrans is a plain NTransform, so this calls the base inversion and not this
			// override.
			noScaleTrans.Invert (normalInvert);

			// Scale s inverts to 1/s. For example, a scale of 2 yields 0.5 in the result.
			normalInvert.PreMultiplyScale (1.0 / scale);

			result.Set (normalInvert);
		}

		public static NScalingTransform MakeRandom (double translationMag = 10.0, double rotationMag = 180.0)
		{
			var scalingTrans = new NScalingTransform ();
			scalingTrans.SetRandom (translationMag, rotationMag);
			return scalingTrans;
		}

		public override void SetRandom (double translationMag = 10.0, double rotationMag = 180.0)
		{
			base.SetRandom (translationMag, rotationMag);
			// Adds a random scale in [0.8, 1.2) on top of the base random pose.
			InsertScale (Globals.Rand.GetDouble (0.8, 1.2));
		}

		public static NScalingTransform operator * (NScalingTransform lhs, NScalingTransform rhs)
		{
			var result = new NScalingTransform ();
			result.Multiply (lhs, rhs);
			return result;
		}

		public static NScalingTransform operator * (NTransform lhs, NScalingTransform rhs)
		{
			var result = new NScalingTransform ();
			result.Multiply (lhs, rhs);
			return result;
		}

		public static NScalingTransform operator * (NScalingTransform lhs, NTransform rhs)
		{
			var result = new NScalingTransform ();
			result.Multiply (lhs, rhs);
			return result;
		}

		public static NScalingTransform operator ! (NScalingTransform input)
		{
			var result = new NScalingTransform ();
			input.Invert (result);
			return result;
		}

		public NScalingTransform GetMotionInAltFrameST (NTransform altFrameInCurrentMotionReference)
		{
			// The alternate frame must be a rigid transform, not a scaling one.
			Debug.Assert (!(altFrameInCurrentMotionReference is NScalingTransform));
			var invertedAlt = !altFrameInCurrentMotionReference;

			var motionInAltFrame = this * altFrameInCurrentMotionReference;
			// The result is inverse(alt) * this * alt, which expresses this motion in the
			// alternate frame, and it is normalized afterwards.
			var relativeMotion = invertedAlt * motionInAltFrame;
			relativeMotion.Normalize ();

			return relativeMotion;
		}

		public override string ToString ()
		{
			return "Scale: " + GetScale () + " Rot: " + GetRotation () + " Trans: " + GetTranslation ();
		}
	}
}
