using System;

namespace GARSALIA.Core
{
	[Blur("Ray", 1)]
	public partial class Ray: IBlurSerializable
	{
		public NVector3 startPoint;                                 // Start point.

		/// <summary>
		/// Optional Length property (was originally in LineSegment class)
		/// </summary>
		public double? Length { get; set; } = null;

		public void Serialize(BlurSerializer s)
		{
			s.Write(startPoint);
			s.Write(normal);
			s.Write(Length);
		}

		#region ===========  methods  ===========
		public NVector3 normal = new NVector3(0, 0, 1);
		#endregion

		#region =============== Blur ==============
		protected Ray(BlurSerializer s)
		{
			int schema = s.GetSavedSchema<Ray>(this);
			if (schema < 1)
			{
				startPoint = NVector3.ReadLegacyVector(s);
				normal = NVector3.ReadLegacyVector(s);
			}
			else
			{
				startPoint = s.Read<NVector3>();
				normal = s.Read<NVector3>();
			}
			Length = s.ReadNullable<double>();
		}

		#endregion ============ Blur ==============

		public override string ToString() => $"{startPoint}, normal: {normal}, Length: {Length?.ToString() ?? "null"}";

		public Ray() => Length = null;

		public Ray(Ray rhs)
		{
			if (rhs == null)
			{
				startPoint = new NVector3();
				normal = new NVector3(0, 0, 1);
				Length = null;
			}
			else
			{
				startPoint = (rhs.startPoint.IsValid()) ? rhs.startPoint : new NVector3();
				normal = (rhs.normal.IsValid()) ? rhs.normal : new NVector3(0, 0, 1);
				Length = rhs.Length;
			}
		}

		public Ray(PointAndNormal source)
		{
			startPoint = source.point;
			normal = source.normal;
		}

		public Ray(NVector3 startPoint, NVector3 normal, double? length) : this()
		{
			normal.VerifyNormalized();
			this.startPoint = startPoint;
			this.normal = normal;
			this.Length = length;
		}

		public Ray(NTransform trans) : this() => Set(trans);

		public bool HasLength() => Length != null;

		public void Set(NTransform trans)
		{
			startPoint = trans.GetTranslation();
			normal = trans.GetZAxis();
		}

		public void Transform(NTransform trans)
		{
			startPoint = trans * startPoint;
			normal = trans.MultiplyRot(normal).Normalize();
		}

		public double DistanceAlongRayToPoint(NVector3 v)
			=> v.DistanceAlongAxisToPointGivenStartAndDirection(startPoint, normal);

		// Returns null if no Length so this can technically work for unbounded or bounded, not just bounded
		public double? DistanceAlongRayBeyondBounds(NVector3 v)
		{
			if (!this.HasLength())
				return null;
			double dist = this.DistanceAlongRayToPoint(v);
			if (dist < 0)
				return dist;
			if (dist > Length.Value)
				return dist - Length.Value;
			return null;
		}

		public double DistanceFromRayToPoint(NVector3 v)
			=> v.DistanceFromAxisToPointGivenStartAndDirection(startPoint, normal);

		// start + normal * Length / 2; Invalid when the ray has no Length
		public NVector3 GetMidPoint() => HasLength() ? startPoint + normal * (Length.Value / 2.0) : NVector3.Invalid;

		public double AngleBetween(Ray r, bool ignoreSign = false)
			=> ignoreSign ?
				this.normal.AngleBetweenIgnoreSign(r.normal) :
				this.normal.AngleBetween(r.normal);

		// is the minimum distance between two rays, not the mid point distance between rays even when they intersect.
		public double MutualPerpDist(Ray r)
		{
			return RayCompare(this, r, out var pt1, out var pt2, out var isParallel);
		}

		// The average of the 2 closest points between the 2 rays.
		// If the rays overlap it will return the midpoint of the intersection line.
		// Result is not bounded
		public static NVector3 MutualPerpMidPoint(Ray rayA, Ray rayB)
		{
			RayCompare(rayA, rayB, out var midPoint, out var isParallel);
			return midPoint;
		}

		// multiplies the values represented by the class by the conversion factor.
		public void Convert(UnitOfLength.UnitType from, UnitOfLength.UnitType to) => Scale(UnitOfLength.GetConversionFactor(from, to));

		// multiplies the values represented by the class by the conversion factor.
		public void Convert(UnitsProfile from, UnitsProfile to) => Scale(UnitOfLength.GetConversionFactor(from, to));
	}
}
