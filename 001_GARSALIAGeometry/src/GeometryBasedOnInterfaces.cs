/*
 * Declares capability contracts that geometry types implement, so callers can ask any shape for a
 * direction, a reduction point, a plane, a ray, a radius, a length or a point projection without
 * knowing its concrete class.
 */
using GARSALIA.Core;
using System.Collections.Generic;
using System.Threading;

namespace GARSALIA.Geometry
{
	public interface IDirection
	{
		NVector3 GetDirection();
		void ReverseDirection();
	}

	public interface IPointReducible
	{
		NVector3 GetReduciblePoint();
	}

	public interface IPlanar
	{
		Plane GetPlane();
		void ReverseNormalDirection();
	}

	public interface IProjectionTarget
	{
		PointAndNormal ProjectPoint(NVector3 measuredPt, NVector3f measuredDirPartToInst);
		/// <summary>
		/// Batch form of ProjectPoint; the token lets a long batch be cancelled.
		/// </summary>
		IList<PointAndNormal> ProjectPoints(List<NVector3> measuredPts, List<NVector3f> measuredDirsPartToInst, CancellationToken cancelToken = default);
	}

	public interface IRay
	{
		Ray GetRay();
	}

	public interface IRadius
	{
		double Radius { get; set; }
	}

	public interface ILength
	{
		double Length { get; set; }
	}

	public interface IIntersectionFinder
	{
	}

	public interface IFindLineIntersection
	{
	}
}
