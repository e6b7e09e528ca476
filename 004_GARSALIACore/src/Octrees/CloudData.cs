/*
 * Bundles a point cloud's points with optional channels that may each be null. MapFromWorld
 * replaces the points and directions with the results of mapping them for a given frame.
 */
using System.Collections.Generic;

namespace GARSALIA.Core.Octrees
{
	public class CloudData
	{
		/// <summary>
		/// The count is read from pts, so pts must not be null here.
		/// </summary>
		public CloudData(
			IList<NVector3> pts,
			IList<NVector3f> dirs = null,
			IList<double> errors = null,
			HashSet<int> boundaries = null,
			IList<byte> intensities = null,
			IList<byte> qualities = null
		) : this(
			pts.Count, pts, dirs, errors, boundaries, intensities, qualities
		)
		{
		}

		public CloudData(
			int pointCount,
			IList<NVector3> pts,
			IList<NVector3f> dirs = null,
			IList<double> errors = null,
			HashSet<int> boundaries = null,
			IList<byte> intensities = null,
			IList<byte> qualities = null
		)
		{
			// Stored as given and never checked against Points.Count.
			PointCount = pointCount;

			Points = pts;
			Directions = dirs;
			Errors = errors;
			Boundaries = boundaries;
			Intensities = intensities;
			Qualities = qualities;
		}

		public int PointCount { get; }

		public IList<NVector3> Points { get; private set; }
		public IList<NVector3f> Directions { get; private set; }
		public IList<double> Errors { get; private set; }
		public HashSet<int> Boundaries { get; private set; }
		public IList<byte> Intensities { get; private set; }
		public IList<byte> Qualities { get; private set; }

		public void MapFromWorld(NTransform toFrame, bool ensureCopy)
		{
			Points = Points.MapPointsFromWorld(toFrame, ensureCopy);
			// Directions are optional, so a null list stays null, while Points are mapped without
			// a null check.
			Directions = Directions?.MapDirectionsFromWorld(toFrame, ensureCopy);
		}
	}
}
