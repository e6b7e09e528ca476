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
			Assert.Equal(32, new NVector3(1, 2, 3).Dot(new NVector3(4, 5, 6)));
			Assert.Equal(90, x.AngleBetween(y, out var axis), 9);
			AssertNear(new NVector3(0, 0, 1), axis);
			Assert.Equal(0, x.AngleBetween(x));
			Assert.Equal(45, x.AngleBetweenIgnoreSign(new NVector3(-1, 1, 0)), 9);
			Assert.False(NVector3.Invalid.IsValid());
		}

		[Fact]
		public void DistanceFromAndAlongAnAxis()
		{
			var p = new NVector3(3, 4, 0);
			Assert.Equal(4, p.DistanceFromAxisToPointGivenStartAndDirection(new NVector3(), new NVector3(1, 0, 0)), 12);
			Assert.Equal(3, p.DistanceAlongAxisToPointGivenStartAndDirection(new NVector3(), new NVector3(1, 0, 0)), 12);
			Assert.Equal(4, p.DistanceFromAxisToPointGivenEndpoints(new NVector3(-2, 0, 0), new NVector3(7, 0, 0)), 12);
		}

		[Fact]
		public void MortonCodesOfNeighbouringCells()
		{
			var tree = new Octree(CloudMetadata.None, 0.125);
			var a = tree.ComputeMortonCode(new NVector3(0.01, 0.01, 0.01));
			var sameVoxel = tree.ComputeMortonCode(new NVector3(0.05, 0.05, 0.05));
			var neighbour = tree.ComputeMortonCode(new NVector3(0.14, 0.01, 0.01));
			Assert.True(a == sameVoxel);
			Assert.True(a != neighbour);
			Assert.Equal(a.GetBucketCode(), neighbour.GetBucketCode());
			Assert.NotEqual(a.GetHashCode(), neighbour.GetHashCode());
			Assert.Equal(MortonCode.Invalid, tree.ComputeMortonCode(new NVector3(1e9, 0, 0)));
		}
	}
}
