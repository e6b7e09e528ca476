using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARSALIA.Core;
using JetBrains.Annotations;
using GARSALIA.Core.ExtensionMethods;
using GARSALIA.Core.Interfaces;

namespace GARSALIA.Geometry
{
	/// <summary>
	/// Similar to a <see cref="Plane"/> (which is an infinite plane), except this version also stores a bounding polygon that
	/// constrains the planar area of the object a point can project to.
	/// </summary>
	[Blur("BoundedPlane", 1)]
	public partial class BoundedPlane : Plane, ISimulateMeasurements, IFindLineIntersection
	{
		private const double defaultPlaneSize = 5.0;

		#region Constructors

		/// <inheritdoc />
		public override void Serialize(BlurSerializer s)
		{
			base.Serialize(s);
			s.Write(_boundingXySetsInPlaneFrame);
		}

		#region BlurSerializer support

		/// <summary>
		/// Blur deserialization constructor
		/// </summary>
		protected BoundedPlane(BlurSerializer s) : base(s)
		{
			var savedSchema = s.GetSavedSchema<BoundedPlane>(this);
			if (savedSchema < 1)
			{
				var oldPtLists = s.ReadNestedObjectList<NVector>();
				if (oldPtLists != null)
				{
					_boundingXySetsInPlaneFrame = new List<List<NVector3>>();
					foreach (var oldPtList in oldPtLists)
					{
						var newPtList = new List<NVector3>();
						foreach (NVector oldPt in oldPtList)
						{
							var newPt = oldPt == null ? NVector3.Invalid : new NVector3(oldPt.x, oldPt.y, oldPt.z);
							newPtList.Add(newPt);
						}
						_boundingXySetsInPlaneFrame.Add(newPtList);
					}
				}
			}
			else
			{
				_boundingXySetsInPlaneFrame = s.ReadNestedList<NVector3>();
			}
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="BoundedPlane"/> class.
		/// </summary>
		public BoundedPlane()
		{
			SetBoundingPoints(defaultPlaneSize, defaultPlaneSize);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BoundedPlane"/> class.
		/// </summary>
		/// <param name="source">Source geom.</param>
		public BoundedPlane(BoundedPlane source) : base(source)
		{
			Set(source);
		}

		/// <summary>
		/// Copy constructor based on a basic plane, then set the geometry to something of a reasonable area.
		/// </summary>
		/// <param name="source">The source geometry.</param>
		public BoundedPlane(Plane source) : base(source)
		{
			base.Set(source);
			SetBoundingPoints(defaultPlaneSize, defaultPlaneSize);
		}

		/// <inheritdoc />
		public override IList<NVector3> GetRepresentativePoints()
		{
			return GetBoundingPointsInWorld();
		}

		#endregion

		/// <inheritdoc />
		public override Plane GetPlane()
		{
			return new BoundedPlane(this);
		}

		#region Data Members

		#region Backing fields

		private List<List<NVector3>> _boundingXySetsInPlaneFrame;

		#endregion
		#endregion

		/// <summary>
		/// Set a new BoundedPlane from a source.
		/// </summary>
		/// <param name="source">The source geometry.</param>
		/// <exception cref="GARSALIA.Core.EqualityToleranceException">Thrown if merge tol requirements are exceeded</exception>
		public void Set(BoundedPlane source)
		{
			base.Set(source);
			var sourceSets = source?.BoundingXYSetsInPlaneFrame;
			if (sourceSets != null)
			{
				BoundingXYSetsInPlaneFrame = new List<List<NVector3>>(sourceSets.Count);
				if (source.BoundingXYSetsInPlaneFrame == null)
				{
					return;
				}
				foreach (var oldPtList in source.BoundingXYSetsInPlaneFrame)
				{
					var newPtList = new List<NVector3>(oldPtList.Count);
					foreach (NVector3 oldPt in oldPtList)
					{
						newPtList.Add(oldPt);
					}
					BoundingXYSetsInPlaneFrame.Add(newPtList);
				}
			}
			else
			{
				BoundingXYSetsInPlaneFrame = null;
			}
		}

		/// <summary>
		/// Sets the bounding points to the rectangular extents defined by xDist and yDist (i.e. the distance from origin).
		/// </summary>
		public void SetBoundingPoints(double xDist, double yDist)
		{
			BoundingXYSetsInPlaneFrame = new List<List<NVector3>>
			{
				new List<NVector3>
				{
					new NVector3(xDist, yDist, 0), new NVector3(xDist, -yDist, 0),
					new NVector3(-xDist, -yDist, 0), new NVector3(-xDist, yDist, 0)
				}
			};
		}

		/// <summary>
		/// Optional list of polygonal bounding points on the plane. These points are in the XY positions in the plane frame.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedMember.Global")]
		[CanBeNull]
		public List<List<NVector3>> BoundingXYSetsInPlaneFrame
		{
			get => _boundingXySetsInPlaneFrame;
		    set => _boundingXySetsInPlaneFrame = value;
		}

		/// <summary>
		/// Convenience method for when we don't care if all our bounding points are in the same list, or what lists they are in
		/// </summary>
		public List<NVector3> CoalescedBoundingXYPointsInPlaneFrame
		{
			get { return BoundingXYSetsInPlaneFrame?.SelectMany(p => p).ToList(); }
		}

		/// <inheritdoc />
		public override double? GetSize()
		{
			List<NVector3> ptPair = CoalescedBoundingXYPointsInPlaneFrame?.Find2FarthestPoints();
			if (ptPair?.Count == 2)
			{
				var pt1 = ptPair[0];
				var pt2 = ptPair[1];
				return pt1.Distance(ref pt2);
			}
			return null;
		}

		/// <summary>
		/// Reverses the normal direction.
		/// </summary>
		public override void ReverseNormalDirection()
		{
			base.ReverseNormalDirection();

			// Internals are mirrored in the opposite Z direction, so do the equivalent for the point lists
			if (BoundingXYSetsInPlaneFrame != null)
			{
				foreach (List<NVector3> listSegment in BoundingXYSetsInPlaneFrame)
				{
					listSegment.Reverse();
					// now go back re-reverse them so they are still CCW
					for (int i = 0; i < listSegment.Count; i++)
					{
						var xyz = listSegment[i];
						listSegment[i] = new NVector3(xyz.x, -xyz.y, xyz.z);
					}
				}
			}

		}

		/// <inheritdoc />
		/// <exception cref="EqualityToleranceException">When outside tolerance exception is thrown.</exception>
		public override bool Merge(GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance)
		{
			if (!IsEqualWithinTolerance(other, linearEqualityTolerance, angleEqualityTolerance)) {
				return false;
			} 

			// Data represented by this geometry is equivalent and the plane normals are aligned, but we haven't establish which plane is "right"
			// with respect to XYZ orientation because we can't tell if the source points were either:
			// - CW about the axis in the plane being used
			// - A flipped normal of the somewhat arbitrary +Z direction, in which the XY coords are also arbitrarily flipped/mirrored (as in ReverseNormalDirection)

			// CW vs. CCW is subjective to our user based on the part they're measuring, so we can't deal with issue (1).
			// #2 is solvable, but a 50/50 shot at orienting ourselves arbitrarily based on the Z+ direction. Should we just ignore all planes if their
			// XY orientation is too different. 

			var otherBp = (BoundedPlane)other;
			AppendBoundingPoints(otherBp.GetBoundingPointsInWorld(), true);
			return true;
		}

		/// <summary>
		/// Scales the bounding points, which are held in the plane frame.
		/// </summary>
		public override void ScaleLength(double s)
		{
			BoundingXYSetsInPlaneFrame = BoundingXYSetsInPlaneFrame?.Select(set => set.Select(pt => pt * s).ToList()).ToList();
		}

		/// <summary>
		/// Projects to the plane entity, signifying bounds exists constraining the projection.
		/// </summary>
		/// <param name="measuredPt">Measured coordinate.</param>
		public override PointAndNormal ProjectPointBounded(NVector3 measuredPt)
		{
			// Planes without bounding points project as unbounded planes.
			if (BoundingXYSetsInPlaneFrame == null || !BoundingXYSetsInPlaneFrame.Any())
			{
				return ProjectPoint(measuredPt, NVector3f.Invalid);
			}

			/* Algorithm:
			 * Go into Translated frame (XYZ in local plane frame)
			 * Used PointAnalyzer to see if the XY projected onto the target Z=0 plane falls within any of the polygons specified...
			 * if falls inside tha polygonal bounds, project it to create a pointAndNormal item.
			 */
			NVector3 measuredInPlane = !Frame * measuredPt;
			foreach (List<NVector3> polygonPoints in BoundingXYSetsInPlaneFrame)
			{
				PointAnalyzer pa = new PointAnalyzer(polygonPoints);
				
				if (pa.IsPointInPolygon(measuredInPlane))
				{
					var projPtInPlaneFrame = measuredInPlane.ZeroZComponent();
					// No need for the reverse normal calcs here that may be in the normal projection, since
					//   the normal of this projection will always be this plane's normal.
					NVector3 projPt = Frame * projPtInPlaneFrame;
					return new PointAndNormal {point = projPt, normal = GetAxis()};
				}
			}
			return null; // If no bounds returned a hit, return null
		}

		/// <summary>
		/// Batch version of Projects to the plane entity, signifying bounds exists constraining the projection.
		/// </summary>
		/// <param name="measuredPts">Measured coordinates.</param>
		public List<PointAndNormal> ProjectPointsBounded(List<NVector3> measuredPts)
		{
			if (!measuredPts.HasElements())
			{
				return null;
			}

			// Planes without bounding points project as unbounded planes, as in ProjectPointBounded.
			if (BoundingXYSetsInPlaneFrame == null || !BoundingXYSetsInPlaneFrame.Any())
			{
				return ProjectPoints(measuredPts, null).ToList();
			}

			var results = ListExtensions.CreateListWithSize<PointAndNormal>(measuredPts.Count);

			var frameInv = !Frame;
			var zAxis = GetAxis();
			foreach (var ptsToProcess in BoundingXYSetsInPlaneFrame)
			{
				var ptAnalyzer = new PointAnalyzer(ptsToProcess);
				Parallel.For(0, measuredPts.Count, i =>
				{
					if (results[i] != null)
					{
						return;
					}
					var measuredInPlane = frameInv * measuredPts[i];
					if (ptAnalyzer.IsPointInPolygon(measuredInPlane))
					{
						var projPtInPlaneFrame = measuredInPlane.ZeroZComponent();
						// No need for the reverse normal calcs here that may be in the normal projection, since
						//   the normal of this projection will always be this plane's normal.
						var projPt = Frame * projPtInPlaneFrame;
						results[i] = new PointAndNormal { point = projPt, normal = zAxis };
					}
				});
			}

			return results;
		}

		/// <summary>
		/// Sets the bounding points from the given update.
		/// </summary>
		/// <param name="worldPoints">New set of constraint points in world coords.</param>
		/// <param name="convexHull">Add proper reprs for non-convex constraint groups.</param>
		/// <returns>False if failed to set points.</returns>
		public bool SetBoundingPoints(IEnumerable<NVector3> worldPoints, bool convexHull)
		{
			var conformedWorldPoints = ComputeBoundingPoints(worldPoints, convexHull);
			if (conformedWorldPoints == null || conformedWorldPoints.Count == 0)
			{
				return false;
			}

			// Set the constraints
			BoundingXYSetsInPlaneFrame = new List<List<NVector3>> { conformedWorldPoints };
			return true;
		}

		/// <summary>
		/// Appends an independent point constraint group to this plane.
		/// </summary>
		/// <param name="worldPoints">New set of constraint points to add in world coords.</param>
		/// <param name="convexHull">Add proper reprs for non-convex constraint groups.</param>
		public void AppendBoundingPoints(IEnumerable<NVector3> worldPoints, bool convexHull)
		{
			var conformedWorldPoints = ComputeBoundingPoints(worldPoints, convexHull);
			if (conformedWorldPoints != null) (BoundingXYSetsInPlaneFrame ??= new List<List<NVector3>>()).Add(conformedWorldPoints);
		}

		/// <summary>
		/// Retrieves a single list of all points that define all the polygonal constraints of this plane.
		/// </summary>
		public List<NVector3> GetBoundingPointsInWorld()
		{
			return CoalescedBoundingXYPointsInPlaneFrame?.Select(nVector => Frame * nVector).ToList();
		}

		/// <summary>
		/// Retrieves the list of polygons, each independent and each list of points corresponds to the XY sets.
		/// </summary>
		public List<List<NVector3>> GetBoundingSetsInWorld()
		{
			var polygonsInWorld = new List<List<NVector3>>();
			foreach (var polygonList in BoundingXYSetsInPlaneFrame)
			{
				polygonsInWorld.Add(polygonList.Select(nVector => Frame * nVector).ToList());
			}
			return polygonsInWorld;
		}

		/// <summary>
		/// Simulates measurements along this entity.
		/// </summary>
		/// <param name="measurementSpacing">Distance between points.</param>
		/// <param name="noiseMagnitude">Random noise within this range.</param>
		/// <param name="planarOffset">Offset on the plane.</param>
		public (List<NVector3> pts, List<NVector3> dirs) SimulateMeasurements(
			double measurementSpacing, double noiseMagnitude, double planarOffset, double radialOffset)
		{

			/* Algorithm:
			 * go into "flat frame" where we have xyz where we want correspondence in xy to plane point bounds
			 * analyze polygon to see what line segments intersect target region
			 * fill in new "min box" full of grid like lines
			 * transform all those points back to world coords
			 * fill in new point vector
			 */
			var normInWorld = new NVector3(0, 0, 1).MapDirectionToWorld(Frame);

			CoalescedBoundingXYPointsInPlaneFrame.GetMinMaxComponents(out var minPt, out var maxPt);

			var periodX = (int)((maxPt.x - minPt.x) / measurementSpacing);
			var periodY = (int)((maxPt.y - minPt.y) / measurementSpacing);
			var indicesToInsert = periodX * periodY;
			var simPts = ListExtensions.CreateListWithSize<NVector3>(indicesToInsert);
			var simDirs = ListExtensions.CreateListWithSize<NVector3>(indicesToInsert);
			Parallel.For(0, indicesToInsert, i =>
			{
				simDirs[i] = normInWorld;
			});
			Parallel.For(0, periodX, xIdx =>
			{
				var evalPtx = minPt.x + xIdx * measurementSpacing;
				var startIdx = xIdx * periodY;
				for (int yIdx = 0; yIdx < periodY; yIdx++)
				{
					var evalPty = minPt.y + yIdx * measurementSpacing;
					var idx = startIdx + yIdx;
					simPts[idx] = new NVector3(evalPtx, evalPty, 0).MapPointToWorld(Frame);
				}
			});

			/* Algorithm:
			 * take temp points in world coords and project them down to plane.
			 * remove all points that don't project down.
			 * rotate back to point cloud in world coords.
			 * add planar offset in world coords (based on n axis of plane frame)
			 * add noise.
			 */
			// first remove points if this is a bounded plane
			var pts = ProjectPointsBounded(simPts);
			var ptsInBounds = pts?.Select(p => p != null).ToList() ?? new List<bool>();
			// FastRemove moves the tail entry into the removed slot, so the same index is checked again after a removal.
			int i = 0;
			while (i < simPts.Count)
			{
				if (!ptsInBounds[i])
				{
					// If our new tail entry is in bounds, transfer it to the modified front slot and maintain list order.
					var isTailInBounds = ptsInBounds[simPts.Count - 1];
					simPts.FastRemove(i);
					simDirs.FastRemove(i);
					ptsInBounds[i] = isTailInBounds;
				}
				else
				{
					++i;
				}
			}

			var planarOffsetWorld = new NVector3(0, 0, planarOffset).MapDirectionToWorld(Frame);
			Parallel.For(0, simPts.Count, idx =>
			{
				// Now update the points into their final position with noise and planar offset
				simPts[idx] += planarOffsetWorld + noiseMagnitude * NVector3.GetRandomNormalScale(noiseMagnitude / 10);
			});

			return(simPts, simDirs);
		}

		private List<NVector3> ComputeBoundingPoints(IEnumerable<NVector3> worldPointsIn, bool convexHull)
		{
			var pointsInWorldIn = worldPointsIn?.ToList();
			if ((pointsInWorldIn?.Count ?? 0) < 3)
			{
				return null;
			}
			var planeFrameInv = !Frame;
			// Go to plane frame and zero out Z values before inputting reduce to a convex hull
			var ptsOnPlane = new List<NVector3>();

			// Reduce the constraining point cloud to a lower count so our convex hull doesn't bog down the application
			int reduceRate = pointsInWorldIn.Count > 2000 ? pointsInWorldIn.Count / 1000 : 1;
			for (int ptIdx = 0; ptIdx < pointsInWorldIn.Count; ptIdx += reduceRate)
			{
				var projPt = planeFrameInv * pointsInWorldIn[ptIdx];
				projPt = projPt.ZeroZComponent();
				ptsOnPlane.Add(projPt);
			}
			for (int i = 0; i < ptsOnPlane.Count; ++i)
			{
				var ptOut = ptsOnPlane[i];
				for (int j = i + 1; j < ptsOnPlane.Count; ++j)
				{
					// Merge any overlapping points
					var otherPt = ptsOnPlane[j];
					if (ptOut.Distance(ref otherPt) < 1e-12)
					{
						ptsOnPlane.RemoveAt(j--);
					}
				}
			}
			if (!convexHull)
			{
				return ptsOnPlane;
			}
			List<int> edgeIndices = new List<int>();
			MakeConvexRepresentation(ptsOnPlane, edgeIndices);
			if (edgeIndices.Count < 3)
			{
				// If the convex hull is degenerate because all the points are in line, find 3 points that work for planarity.
				edgeIndices.Clear();
				var success = ptsOnPlane.Find3FarthestPoints(out var pt1, out var pt2, out var pt3);
				if (success)
				{
					edgeIndices.Add(pt1);
					edgeIndices.Add(pt2);
					edgeIndices.Add(pt3);
				}
			}

			return (ptsOnPlane.Count >= 3 && edgeIndices.Count >= 3)
				? edgeIndices.Select(edgeIndex => ptsOnPlane[edgeIndex]).ToList()
				: null;

		}

		private static bool MakeConvexRepresentation(List<NVector3> ptsOnPlane, List<int> edgeIndices)
		{
			if (ptsOnPlane.Count < 3)
				return false;

			//locate the lowest point- definitely on the convex hull!
			int lowestIndex = 0;
			double lowestY = 1.0e+6, highestX = -1.0e+6;
			for (int i = 0; i < ptsOnPlane.Count; i++)
			{
				NVector3 p1 = ptsOnPlane[i];
				if (i == 0 || p1.y < lowestY)
				{
					lowestY = p1.y;
					highestX = p1.x;
					lowestIndex = i;
				}
				if (i > 0 && p1.y == lowestY && p1.x > highestX)
				{
					highestX = p1.x;
					lowestIndex = i;
				}
			}
			edgeIndices.Add(lowestIndex);
			NVector3 startPoint = ptsOnPlane[lowestIndex];

			//perform a jarvis march
			List<int> convexHullIndices = new List<int>();
			List<int> leftOverIndices = new List<int>();
			for (int i = 0; i < ptsOnPlane.Count; i++)
			{
				if (i != lowestIndex)
					leftOverIndices.Add(i);
			}
			while (leftOverIndices.Count > 0)
			{
				var minAngle = 1.0e+6;
				double maxPointDist = 0;
				int maxAngleIndex = 0;
				List<int> equalAngleIndices = new List<int>();
				for (int j = 0; j < leftOverIndices.Count; j++)
				{
					//find the smallest angle between one of the leftover points and the positive x axis
					NVector3 vFromStart = ptsOnPlane[leftOverIndices[j]] - startPoint;
					double pToStartPointDist = vFromStart.Length();
					double cos = pToStartPointDist == 0 ? vFromStart.x : vFromStart.x / pToStartPointDist;
					if (Math.Abs(cos - minAngle) < 1.0e-8)
					{
						//get the farthest possiblity
						if (pToStartPointDist > maxPointDist)
						{
							equalAngleIndices.Add(maxAngleIndex);
							maxAngleIndex = j;
							maxPointDist = pToStartPointDist;
						}
						else
						{
							equalAngleIndices.Add(j);
						}
					}
					else if (cos < minAngle)
					{
						minAngle = cos;
						maxAngleIndex = j;
						maxPointDist = pToStartPointDist;
					}
				}

				convexHullIndices.Add(leftOverIndices[maxAngleIndex]);
				leftOverIndices.RemoveAt(maxAngleIndex);
				for (int i = 0; i < equalAngleIndices.Count; i++)
					if (maxAngleIndex < equalAngleIndices[i])
						equalAngleIndices[i] = equalAngleIndices[i] - 1;
				while (equalAngleIndices.Count > 0) { leftOverIndices.RemoveAt(equalAngleIndices[0]); for (int k = 1; k < equalAngleIndices.Count; k++) if (equalAngleIndices[0] < equalAngleIndices[k]) equalAngleIndices[k] = equalAngleIndices[k] - 1; equalAngleIndices.RemoveAt(0); }
			}

			edgeIndices.Add(convexHullIndices[0]);
			for (int j = 1; j < convexHullIndices.Count; j++)
			{
				NVector3 p1 = ptsOnPlane[edgeIndices[edgeIndices.Count - 2]];
				NVector3 p2 = ptsOnPlane[edgeIndices.Last()];
				NVector3 p3 = ptsOnPlane[convexHullIndices[j]];
				NVector3 v1 = p2 - p1;
				NVector3 v2 = p3 - p1;
				double crossProductZ = (v1.x * v2.y) - (v1.y * v2.x);
				if (!(crossProductZ > 0))
				{
					edgeIndices.Add(convexHullIndices[j]);
				}
				else
				{
					edgeIndices.RemoveAt(edgeIndices.Count - 1);
					j--;
					if (edgeIndices.Count == 1)
						return false; //no edge points were found
				}
			}
			return true;
		}

		/// <inheritdoc />
		protected override List<double?> GetLengthCharacteristics()
		{
			var lengths = base.GetLengthCharacteristics();
			if (BoundingBox.CanCreate(BoundingXYSetsInPlaneFrame, out var bboxActual))
			{
				lengths.Add(bboxActual.GetLargestDimension());
			}
			return lengths;
		}

		/// <inheritdoc />
		public bool TryGetLineThatIntersectsWithinGeom(Line extensionLine, out Line lineThroughGeom)
		{
			if (TryToFindLineIntersection(extensionLine, out lineThroughGeom))
			{
				return true;
			}
			return lineThroughGeom != null;
		}

		/// <summary>
		/// The extension line projected onto the plane, when both its ends project within the bounds.
		/// </summary>
		public bool TryToFindLineIntersection(Line extensionLine, out Line lineThroughGeom)
		{
			lineThroughGeom = null;
			extensionLine.GetEndPoints(out var startPt, out var endPt);
			if (!CanProjectPointOntoPlane(startPt, out var projStart) || !CanProjectPointOntoPlane(endPt, out var projEnd))
			{
				return false;
			}
			lineThroughGeom = new Line(projStart, projEnd);
			return true;
		}

		private bool CanProjectPointOntoPlane(NVector3 pt, out NVector3 projectedPt)
		{
			projectedPt = NVector3.Invalid;
			var projInfo = ProjectPointBounded(pt);
			if (projInfo == null)
			{
				return false;
			}
			projectedPt = projInfo.point;
			return true;
		}
	}
}
