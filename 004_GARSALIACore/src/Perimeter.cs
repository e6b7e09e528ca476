/*
 * Holds an ordered outline of 3D points in a thread-safe list, with a flag saying whether the
 * outline is to be treated as closed. The IList members forward to that list, so a Perimeter can
 * be filled and edited like a list. GetPointsClosingIfNecessary returns a copy of the points, with
 * the first point appended when closing is on and the ends differ. Serialize writes the flag and
 * then the points, and the protected constructor reads them back in that order, choosing the point
 * format by the saved schema.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	[Blur("Perimeter", 1)]
	[Serializable]
	public class Perimeter: IBlurSerializable, IList<NVector3>, IHavePoints
	{
		#region =============== Member Vars and Properties ==============

		private bool _closePerimeter = true;

		public bool ClosePerimeter
		{
			get { return _closePerimeter; }
			set { _closePerimeter = value; }
		}

		private readonly GarsaliaThreadSafeList<NVector3> _points = new GarsaliaThreadSafeList<NVector3>();
		public GarsaliaThreadSafeList<NVector3> Points => _points;

		#endregion

		public void Serialize(BlurSerializer s)
		{
			s.Write(_closePerimeter);
			s.Write(Points);
		}

		protected Perimeter(BlurSerializer s)
		{
			int schema = s.GetSavedSchema<Perimeter>(this);

			// Schema 0 data stored the points as a plain list, so they are read that way and
			// wrapped in a new thread-safe list.
			bool hasLegacyPoints3D = schema < 1;

			_closePerimeter = s.ReadBool();
			if (hasLegacyPoints3D)
			{
				List<NVector3> pts = s.ReadList<NVector3>();
				_points = new GarsaliaThreadSafeList<NVector3>(pts);
			}
			else
			{
				_points = s.ReadGarsaliaThreadSafeList<NVector3>();
			}
		}

		#region =============== IHavePoints ==============

		public List<NVector3> GetPoints() => Points.ToList();

		#endregion ============= IHavePoints ==============

		#region >>---  methods  ---<<
		public Perimeter(bool closePerimeter)
		{
			_closePerimeter = closePerimeter;
		}

		public List<NVector3> GetPointsClosingIfNecessary()
		{
			// Works on a copy, so closing never adds a point to the stored outline.
			List<NVector3> points = Points.ToList();

			if (ClosePerimeter)
				ClosePoints(points);

			return points.ToList();
		}

		// Works inplace
		private void ClosePoints(List<NVector3> points)
		{
			// Two or fewer points are never closed. Example: A, B, C with C not within 1e-14 of A
			// becomes A, B, C, A; if C already matches A, nothing is added.
			if (points.Count > 2)
			{
				NVector3 first = points[0];
				NVector3 last = points[points.Count - 1];
				bool hasNotClosed = !(first.IsEqualWithinTolerance(last, 1e-14));
				if (hasNotClosed)
					points.Add(new NVector3(first));
			}
		}

		#endregion >>---  methods  ---<<

		// Dispatch these as we are building a list of NVector3's

		public IEnumerator<NVector3> GetEnumerator() => _points.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)_points).GetEnumerator();
		public void Add(NVector3 item) => _points.Add(item);
		public void Clear() => _points.Clear();
		public bool Contains(NVector3 item) => _points.Contains(item);
		public void CopyTo(NVector3[] array, int arrayIndex) => _points.CopyTo(array, arrayIndex);
		public bool Remove(NVector3 item) => _points.Remove(item);
		public int Count => _points.Count;
		public bool IsReadOnly => _points.IsReadOnly;
		public int IndexOf(NVector3 item) => _points.IndexOf(item);
		public void Insert(int index, NVector3 item) => _points.Insert(index, item);
		public void RemoveAt(int index) => _points.RemoveAt(index);
		public NVector3 this[int index] { get => _points[index]; set => _points[index] = value; } 
	}
}
