/*
 * Exercises the core vector, octree, proximity-matching and mesh types, building small inputs by
 * hand and checking each result against a value worked out by hand. The mesh fact also switches
 * the process culture and writes a temporary file. Both are restored in a finally block whatever
 * the assertions do.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using GARSALIA.Core;
using Xunit;
using static GARSALIA.Tests.TestHelpers;

namespace GARSALIA.Tests
{
	public class CoreVectorTests
	{
		[Fact]
		public void CrossDotAndAngleInDegrees()
		{
			var x = new NVector3(1, 0, 0);
			var y = new NVector3(0, 1, 0);
			AssertNear(new NVector3(0, 0, 1), x.Cross(y));
			// 1·4 + 2·5 + 3·6 = 4 + 10 + 18 = 32.
			Assert.Equal(32, new NVector3(1, 2, 3).Dot(new NVector3(4, 5, 6)));
			// AngleBetween works in degrees and reports the rotation axis through its out
			// parameter; going from x to y is 90 about +z.
			Assert.Equal(90, x.AngleBetween(y, out var axis), 9);
			AssertNear(new NVector3(0, 0, 1), axis);
			Assert.Equal(0, x.AngleBetween(x));
			// (-1,1,0) makes 135 with x; ignoring the sign is expected to fold that to 180 − 135 =
			// 45.
			Assert.Equal(45, x.AngleBetweenIgnoreSign(new NVector3(-1, 1, 0)), 9);
			Assert.False(NVector3.Invalid.IsValid());
		}

		[Fact]
		public void DistanceFromAndAlongAnAxis()
		{
			var p = new NVector3(3, 4, 0);
			// For (3,4,0) against the x axis from the origin, the perpendicular part is 4 and the
			// part along the axis is 3. The endpoint form below must agree because both endpoints
			// lie on the same x axis.
			Assert.Equal(4, p.DistanceFromAxisToPointGivenStartAndDirection(new NVector3(), new NVector3(1, 0, 0)), 12);
			Assert.Equal(3, p.DistanceAlongAxisToPointGivenStartAndDirection(new NVector3(), new NVector3(1, 0, 0)), 12);
			Assert.Equal(4, p.DistanceFromAxisToPointGivenEndpoints(new NVector3(-2, 0, 0), new NVector3(7, 0, 0)), 12);
		}

		[Fact]
		public void MortonCodesOfNeighbouringCells()
		{
			// With cells 0.125 wide, 0.01 and 0.05 fall in cell 0 on every axis, while x = 0.14
			// falls in cell 1. So the first two codes match and the third differs. A point at 1e9
			// is expected to give MortonCode.Invalid.
			var tree = new Octree(CloudMetadata.None, 0.125);
			var a = tree.ComputeMortonCode(new NVector3(0.01, 0.01, 0.01));
			var sameVoxel = tree.ComputeMortonCode(new NVector3(0.05, 0.05, 0.05));
			var neighbour = tree.ComputeMortonCode(new NVector3(0.14, 0.01, 0.01));
			Assert.True(a == sameVoxel);
			Assert.True(a != neighbour);
			// The neighbouring cells share a bucket code yet must not share a hash code.
			Assert.Equal(a.GetBucketCode(), neighbour.GetBucketCode());
			Assert.NotEqual(a.GetHashCode(), neighbour.GetHashCode());
			Assert.Equal(MortonCode.Invalid, tree.ComputeMortonCode(new NVector3(1e9, 0, 0)));
		}

		[Fact]
		public void CorrespondingPointsByProximity()
		{
			var rhs = new List<NVector3> { new(2, 0, 0), new(0, 5, 0), new(1e-7, 0, 0) };
			var lhs = new List<NVector3> { new(2, 0, 0), new(0, 5, 0), new(1e-7, 0, 0), new(3, 0, 0) };
			// Each lhs point gets the index of an rhs point within 1e-6, or -1; (3,0,0) is 1 away
			// from its nearest rhs point.
			Assert.Equal(new[] { 0, 1, 2, -1 }, lhs.FindCorrespondingPointsByProximityWithinTolerance(rhs, 1e-6));
		}

		[Fact]
		public void MeshFromDataAppendAndStl()
		{
			var quad = new List<NVector3> { new(0, 0, 0), new(0.5, 0, 0), new(0.5, 1, 0), new(0, 1, 0) };
			// Each face is a vertex count followed by that many indices, here triangles 0-1-2 and
			// 0-2-3 over the quad.
			var faces = new List<int> { 3, 0, 1, 2, 3, 0, 2, 3 };
			// A negative vertex count makes construction return null.
			Assert.Null(NMesh.NewMeshFromData(quad, new List<NVector3>(), new List<int> { -3, 0, 1, 2 }));

			// two one-colour meshes append to a valid mesh
			NMesh OneColour(Color c) => NMesh.NewMeshFromData(quad.ToList(), new List<Color> { c }, new List<NVector3>(), faces.ToList());
			// ToList gives every mesh its own lists, so nothing built here shares a list with quad
			// or faces. The loop covers both equal and differing colours.
			foreach (var other in new[] { Color.Red, Color.Blue })
			{
				var m = OneColour(Color.Red);
				Assert.True(m.Append(OneColour(other)));
				// Rebuilding from the appended vertices, colours and faces must succeed, so
				// appended face indices have to point into the combined vertex list.
				Assert.NotNull(NMesh.NewMeshFromData(m.Vertices.ToList(), m.Colors.ToList(), new List<NVector3>(), m.Faces.ToList()));
				Assert.Equal(other, m.Colors.Last());
			}

			// STL written under a comma culture keeps decimal points; a binary STL imports twice into one mesh
			var path = Path.GetTempFileName();
			var culture = CultureInfo.CurrentCulture;
			try
			{
				// de-DE writes 0.5 as "0,5", so the Contains check proves the STL text ignores the
				// current culture.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				NMesh.NewMeshFromData(quad, new List<NVector3>(), faces).SaveAsSTLFile(path);
				Assert.Contains("vertex 0.5 0 0", File.ReadAllText(path));
				// Binary STL layout: an 80-byte header, a 32-bit triangle count, then per triangle
				// 12 floats and a 16-bit attribute count. The 12 floats are the normal and three
				// corners, here normal +z and corners (0,0,0), (1,0,0), (0,1,0).
				using (var w = new BinaryWriter(File.Create(path)))
				{
					w.Write(new byte[80]);
					w.Write(1);
					foreach (var f in new float[] { 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0 }) w.Write(f);
					w.Write((short)0);
				}
				var mesh = new NMesh();
				Assert.True(mesh.ImportBinarySTL(path));
				Assert.True(mesh.ImportBinarySTL(path));
				// Each import adds its triangle to the faces already held, so two imports give 2.
				Assert.Equal(2, mesh.GetNumFaces());
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				File.Delete(path);
			}
		}
	}
}
