/*
 * Provides a serialize-then-deserialize round trip through an in-memory stream, and a vector
 * comparison within a tolerance.
 */
using System.IO;
using GARSALIA.Core;
using Xunit;

namespace GARSALIA.Tests
{
	public static class TestHelpers
	{
		public static object RoundTrip(IBlurSerializable o)
		{
			var ms = new MemoryStream();
			BlurSerializer.Serialize(ms, o);
			// Without rewinding, Deserialize would start reading at the end of the stream.
			ms.Position = 0;
			return BlurSerializer.Deserialize(ms);
		}

		public static void AssertNear(NVector3 expected, NVector3 actual, double tol = 1e-9)
		{
			Assert.True(expected.IsEqualWithinTolerance(actual, tol), $"expected ({expected}), got ({actual})");
		}
	}
}
