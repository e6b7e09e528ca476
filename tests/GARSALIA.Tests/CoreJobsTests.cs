/*
 * Tests Core's runtime helpers: transforms, both octree kinds through one Theory, the thread-safe
 * list, the async event manager, the queue classes, statistics, text helpers, free memory and the
 * cipher. RecordingProcessor records what a GarsaliaQueue hands it and on which thread; Grid is a
 * Blur document whose round trip the colour tests check. DevFlags is static and is cleared after
 * use, and the memory test reads Linux's /proc/meminfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using GARSALIA.Core;
using Xunit;
using static GARSALIA.Tests.TestHelpers;

namespace GARSALIA.Tests
{
	public class RecordingProcessor : GarsaliaQueueProcessor
	{
		public readonly List<object> Seen = new List<object>();
		public readonly List<bool> OnConsumerThread = new List<bool>();
		public RecordingProcessor(GarsaliaQueue q) : base(q) { StartProcessor(); }
		protected override async Task OnProcessData(List<object> data, CancellationToken cancelToken)
		{
			OnConsumerThread.Add(IsQueueConsumerThreadTheCurrentThread());
			// QueueMarker items are left out, so Seen holds only what the test enqueued.
			Seen.AddRange(data.Where(d => !(d is QueueMarker)));
			await Task.Delay(5);
		}
	}

	// A caller's document holding a grid of values.
	[Blur("TestGrid")]
	public class Grid : IBlurSerializable
	{
		public double[,] Cells;
		public Grid(double[,] c) { Cells = c; }
		protected Grid(BlurSerializer s) { Cells = s.Read2DArray<double>(); }
		public void Serialize(BlurSerializer s) => s.Write(Cells);
	}

	public class CoreJobsTests
	{
		/// <summary>
		/// Far enough from the other points that the assertions below treat it as an outer point.
		/// </summary>
		private static readonly NVector3 Far = new NVector3(5e6, 0, 0);

		private static Ray AlongZ(double x, double y) => new Ray(new NVector3(x, y, -10), new NVector3(0, 0, 1), null);

		private static List<int> Sorted(IEnumerable<int> l) => l.OrderBy(i => i).ToList();

		[Fact]
		public void TransformComposesInvertsAndGivesEulerAngles()
		{
			// The turn acts first: (1,0,0) turns to (0,1,0) and the move gives (1,3,3);
			// MultiplyRot skips the move, leaving (0,1,0).
			var t = new NTransform(new NVector3(1, 2, 3)) * new NTransform(0, 0, 90);
			var p = t * new NVector3(1, 0, 0);
			AssertNear(new NVector3(1, 3, 3), p);
			AssertNear(new NVector3(1, 0, 0), !t * p);
			AssertNear(new NVector3(0, 1, 0), t.MultiplyRot(new NVector3(1, 0, 0)));
			Assert.Equal(90, t.GetRotation().rZ, 9);

			// a half-turn read from its matrix decodes to its axis; Normalize removes a scale
			var halfTurn = new double[] { 1, 0, 0, 0, 0, -1, 0, 0, 0, 0, -1, 0, 0, 0, 0, 1 };
			NTransform.FromRowMajorArray(halfTurn).GetRotation(out NVector3 axis, out double angle);
			Assert.Equal(180, angle, 9);
			AssertNear(new NVector3(1, 0, 0), axis);
			AssertNear(new NVector3(0, -1, 0), NTransform.Average(new[] { NTransform.FromRowMajorArray(halfTurn) }).MultiplyRot(new NVector3(0, 1, 0)));
			Transform.FromRowMajorArray(halfTurn).GetRotation(out axis, out angle);
			AssertNear(new NVector3(1, 0, 0), axis);
			var scaled = new Transform(2);
			scaled.Normalize();
			Assert.Equal(1, scaled.GetScale(), 12);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void OctreeQueries(bool voxel)
		{
			OctreeBase Make(CloudMetadata m) => voxel ? new VoxelOctree(0.125, m) : new Octree(m, 0.125);
			var o = Make(CloudMetadata.None);
			o.AddData(new List<NVector3> { new(0, 0, 0), new(1, 0, 0), new(5, 5, 5) });
			Assert.Equal(new[] { 0, 1 }, Sorted(o.GetIndicesInRadius(new NVector3(), 1.5)));
			Assert.Equal(new[] { 0, 1 }, Sorted(o.GetIndicesInBoundingBox(new BoundingBox(new NVector3(-0.5, -0.5, -0.5), new NVector3(1.5, 1.5, 1.5)))));
			// Only (5,5,5) lies above z = 2, the plane given by the coefficients (0, 0, 1, -2).
			Assert.Equal(new[] { 2 }, Sorted(o.GetIndicesAbovePlanes(new[] { 0.0 }, new[] { 0.0 }, new[] { 1.0 }, new[] { -2.0 })));
			Assert.Equal(2, o.GetClosestIndexToRay(AlongZ(5, 5)));

			// the ray search goes on to the sibling buckets
			var siblings = Make(CloudMetadata.None);
			siblings.AddData(new List<NVector3> { new(1, 1, 1), new(5, 1, 1) });
			Assert.Equal(1, siblings.GetClosestIndexToRay(AlongZ(5, 1)));

			// removal moves the outer point into the removed slot
			var outer = Make(CloudMetadata.None);
			outer.AddData(new List<NVector3> { new(0, 0, 0), new(1, 0, 0), new(2, 0, 0), Far });
			// Far was index 3; after index 0 is removed, Far is expected at index 0, still outer
			// and still found near its own position.
			outer.RemoveIndices(new[] { 0 });
			Assert.Equal(new[] { 0 }, Sorted(outer.GetOuterIndicesAsReference()));
			Assert.Equal(new[] { 0 }, Sorted(outer.GetIndicesInRadius(Far, 1)));

			// a mask holding the outer point twice gives it once
			var mask = Make(CloudMetadata.None);
			mask.AddData(new List<NVector3> { new(0, 0, 0), Far, Far });
			var candidate = Make(CloudMetadata.None);
			candidate.AddData(new List<NVector3> { new(0, 0, 0), new(3, 3, 3), Far });
			var codes = new HashSet<MortonCode>(mask.ComputeMortonCodes(mask.GetAllPointsAsReference()));
			// The mask's codes cover the origin and Far, so of the candidate's points only 0 and 2
			// match, and (3,3,3) does not.
			Assert.Equal(new[] { 0, 2 }, Sorted(candidate.GetIndicesMatchingMask(mask, codes, new NTransform(), new NTransform())));

			// merge, and Clear forgets the qualities
			var a = Make(CloudMetadata.Qualities);
			a.AddData(new List<NVector3> { new(0, 0, 0), new(1, 0, 0) }, qualities: new byte[] { 7, 8 });
			var b = Make(CloudMetadata.Qualities);
			b.AddData(new List<NVector3> { new(4, 0, 0) }, qualities: new byte[] { 9 });
			Assert.Equal(1, a.GetBoundingBox().MaxPt.x);
			a.MergeOctree(b);
			Assert.Equal(4, a.GetBoundingBox().MaxPt.x);
			// b's point is appended after a's two points, so it gets index 2.
			Assert.Equal(new[] { 2 }, Sorted(a.GetIndicesInRadius(new NVector3(4, 0, 0), 0.5)));
			a.Clear();
			a.AddData(new List<NVector3> { new(2, 0, 0) }, qualities: new byte[] { 1 });
			Assert.Equal(new byte[] { 1 }, a.GetAllQualitiesAsReference());

			// a voxel octree of the older schema (its voxel size after the base data) is rebuilt
			// afresh: two outer points of a smaller voxel size fall into one voxel of the saved one
			if (!voxel) return;
			var old = Make(CloudMetadata.None);
			old.AddData(new List<NVector3> { Far, Far });
			var ms = new MemoryStream();
			BlurSerializer.Serialize(ms, old);
			var bytes = ms.ToArray();
			int typesAt = (int)BitConverter.ToInt64(bytes, 4);
			// The 64-bit value at byte 4 is read as typesAt; the eight bytes of 0.25 are spliced
			// in four bytes before it, and the 64-bit values at bytes 4 and 12 are each raised by
			// 8.
			var oldBytes = bytes.Take(typesAt - 4).Concat(BitConverter.GetBytes(0.25)).Concat(bytes.Skip(typesAt - 4)).ToArray();
			BitConverter.GetBytes(typesAt + 8L).CopyTo(oldBytes, 4);
			BitConverter.GetBytes(BitConverter.ToInt64(bytes, 12) + 8).CopyTo(oldBytes, 12);
			BitConverter.GetBytes(1).CopyTo(oldBytes, typesAt + 12); // VoxelOctree's schema
			var rebuilt = (VoxelOctree)BlurSerializer.Deserialize(new MemoryStream(oldBytes));
			Assert.Equal(1, rebuilt.PointCount);
			Assert.Empty(rebuilt.GetOuterIndicesAsReference());
		}

		[Fact]
		public void CollectionsAndQueues()
		{
			var list = new GarsaliaThreadSafeList<int>();
			list.AddIfNew(3);
			list.AddIfNew(3);
			Assert.Single(list);

			// transfers both ways at once between the same two lists
			var other = new GarsaliaThreadSafeList<int>(Enumerable.Range(0, 100));
			// The two threads each transfer 20000 times in opposite directions; the 10 second Join
			// catches a deadlock, and the total of 1 + 100 elements must be kept.
			var movers = new[] { new Thread(() => { for (var i = 0; i < 20000; i++) list.TransferElements(other); }), new Thread(() => { for (var i = 0; i < 20000; i++) other.TransferElements(list); }) };
			foreach (var m in movers) { m.IsBackground = true; m.Start(); }
			Assert.All(movers, m => Assert.True(m.Join(10000)));
			Assert.Equal(101, list.Count + other.Count);

			// Dispose waits for the dispose handlers, and a handler's failure reaches its caller
			var handled = false;
			var events = new AsyncEventManager<string>("disposed");
			events.Register("disposed", async _ => { await Task.Delay(50); handled = true; });
			events.Dispose();
			// The handler's 50 ms delay has passed by the time Dispose returns.
			Assert.True(handled);
			var failing = new AsyncEventManager<string>("disposed");
			failing.Register("disposed", async _ => { await Task.Delay(50); throw new InvalidOperationException(); });
			Assert.Throws<InvalidOperationException>(failing.Dispose);

			var seen = new List<int>();
			using (var nq = new NQueue<object>(pk => { lock (seen) seen.AddRange(pk.Cast<int>()); }, "nq"))
			{
				nq.Enqueue(1);
				// An enqueued array arrives as its separate items, giving 1, 2, 3 in order.
				nq.Enqueue(new object[] { 2, 3 });
				nq.WaitForQueueToCatchUp();
			}
			Assert.Equal(new[] { 1, 2, 3 }, seen);

			var q = new GarsaliaQueue("q");
			var proc = new RecordingProcessor(q);
			foreach (var i in new[] { 1, 2, 3 })
			{
				q.Enqueue(i);
				proc.WaitForCompletion();
			}
			Assert.Equal(new object[] { 1, 2, 3 }, proc.Seen);
			Assert.All(proc.OnConsumerThread, Assert.True);
			proc.Dispose();
		}

		[Fact]
		public void PausedAdvancedQueueKeepsItsItems()
		{
			var seen = new List<object>();
			using var queue = new NQueueAdvanced<object>(pk => { lock (seen) seen.AddRange(pk); }, "na", new HashSet<Type> { typeof(string) }, true);
			// While paused, nothing is delivered and the items stay queued; after Resume only 1
			// and "b" are expected, without "a".
			queue.Pause();
			queue.Enqueue(new object[] { "a", 1, "b" });
			queue.WaitForQueueToCatchUp();
			Assert.Empty(seen);
			Assert.True(queue.HasQueuedItems());
			queue.Resume();
			queue.WaitForQueueToCatchUp();
			Assert.Equal(new object[] { 1, "b" }, seen);
		}

		[Fact]
		public void Statistics()
		{
			// The NaN is skipped, leaving 1 to 5: count 5, mean 3, and RMS sqrt((1+4+9+16+25)/5) =
			// sqrt(11).
			var s = new StatisticsDouble(new[] { 1.0, 2, double.NaN, 3, 4, 5 });
			Assert.Equal(5, s.Count);
			Assert.Equal(3, s.Avg);
			Assert.Equal(Math.Sqrt(11), s.Rms, 12);
			// With limits 0 and 6, the squared deviations sum to 10, so the population deviation
			// is sqrt(10/5) = sqrt(2) and Cp = 6 / (6 sqrt(2)) = 1/sqrt(2). Cpk equals Cp because
			// the mean of 3 sits midway between the limits.
			var spc = new SPCStatisticsDouble(new List<double> { 1, 2, 3, 4, 5 }, 0, 6);
			Assert.Equal(3, spc.Median);
			Assert.Equal(Math.Sqrt(2), spc.StdDev, 12);
			Assert.Equal(spc.Cp, spc.Cpk, 12);
			Assert.Equal(1 / Math.Sqrt(2), spc.Cp, 12);

			// a report that falls due before any sample is skipped
			var log = new RecordingLog();
			var acc = new StopwatchAccumulator(0, 10);
			acc.Report(log, "t");
			acc.AddSample(System.Diagnostics.Stopwatch.StartNew());
			acc.Report(log, "t");
			Assert.Single(log.Lines);
		}

		[Fact]
		public void TextHelpers()
		{
			// \'e9 is é in code page 1252, \par becomes a line break, and & and < pass through as
			// text.
			Assert.Equal("A & B < C été" + Environment.NewLine + "Line2", RtfToText.Convert(@"{\rtf1\ansi\ansicpg1252 A & B < C \'e9t\'e9\par Line2\par}"));
			// Quoting the text for CSV and reading it back must give the original text with its
			// quotes.
			var csv = StringHelper.GetAsCSV("say \"hi\"");
			StringHelper.GetFromCSV(ref csv);
			Assert.Equal("say \"hi\"", csv);

			// The flag value is not a number, so GetValueAsInt returns false and leaves the
			// fallback 8000000; the flag is cleared afterwards because DevFlags is static.
			DevFlags.Set(DevFlags.Flags.SERIALIZATION_STACK_SIZE, "abc");
			var stack = 8000000;
			Assert.False(DevFlags.GetValueAsInt(DevFlags.Flags.SERIALIZATION_STACK_SIZE, ref stack));
			Assert.Equal(8000000, stack);
			DevFlags.Clear(DevFlags.Flags.SERIALIZATION_STACK_SIZE);

			var log = new RecordingLog();
			using (new DisposableTrace(log, () => "extra")) { }
			Assert.Equal(new[] { "L?:TRACE|sink-> TextHelpers extra" }, log.Lines);
		}

		[Fact]
		public void FreeMemoryIsThisMachines()
		{
			// MemAvailable is given in kilobytes, so dividing by 1024 gives megabytes; the
			// library's figure may differ by 5 percent.
			var line = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemAvailable:"));
			var availableMb = double.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]) / 1024;
			Assert.Equal(availableMb, MemoryUtilities.GetFreeMemoryInMegaBytes(), 0.05 * availableMb);
		}

		[Fact]
		public void CipherRoundTripsADateForItsBuildNumber()
		{
			var date = new DateTime(2026, 12, 18, 0, 0, 0, DateTimeKind.Utc);
			var encrypted = GarsaliaCipher.EncryptDate(date, "1.2.3");
			// The same build string decrypts the value; another build string is expected to throw
			// CryptographicException.
			Assert.Equal(date, GarsaliaCipher.DecryptDate(encrypted, "1.2.3"));
			Assert.Throws<CryptographicException>(() => GarsaliaCipher.DecryptDate(encrypted, "1.2.4"));
		}
	}
}
