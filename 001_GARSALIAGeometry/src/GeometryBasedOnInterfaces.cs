using GARSALIA.Core;
using System.Collections.Generic;
using System.Threading;

namespace GARSALIA.Geometry
{
	public interface IDirection
	{
		NUnitVector GetDirection();
		void ReverseDirection();
	}

	public interface IPointReducible
	{
		NVector GetReduciblePoint();
	}

	public interface IPlanar
	{
		Plane GetPlane();
		void ReverseNormalDirection();
	}

	public interface IProjectionTarget
	{
		PointAndNormal ProjectPoint(NVector measuredPt);
		IList<PointAndNormal> ProjectPoints(IList<NVector> measuredPts, CancellationTokenSource cancelToken = null);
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
}
