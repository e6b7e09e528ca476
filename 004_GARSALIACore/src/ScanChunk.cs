/*
 * Carries one batch of point-cloud data: a scanner transform, the points, and optional per-point
 * directions, intensity bytes and quality bytes, where index i of every present list describes the
 * same point. The metadata flags say which byte lists exist. For .NET serialization the point
 * lists are skipped, and OnSerializing packs them into one byte buffer that OnDeserialized
 * unpacks. WriteToStream and ReadFromStream use a separate explicit binary layout. Both routes
 * take the entry count from Points, so every present list must hold at least that many items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using GARSALIA.Core.ExtensionMethods;

namespace GARSALIA.Core
{
	/// <summary>
	/// Class to hold a scanner transform, and a list of points etc., for streaming point clouds quickly.
	/// Issue: Requires use of cloned versions of points as they are not classes.
	/// </summary>
	[Serializable]
	public class ScanChunk
	{
		#region Member variables

		// Serialisation
		[NonSerialized]
		private CloudMetadata _metadata;

		// point data
		[NonSerialized]
		private List<NVector3> _points;
		[NonSerialized]
		private List<NVector3f> _directions;
		[NonSerialized]
		private List<byte> _intensities;
		[NonSerialized]
		private List<byte> _qualities;

		/// <summary>
		/// Unlike the point lists, this field is serialized; it holds the packed copy of the point
		/// data while serialization runs.
		/// </summary>
		private byte[] _serBuf;

		#endregion Member variables

		#region Constructors

		/// <param name="includedMetadata">Metadata TO INCLUDE</param>
		public ScanChunk(NTransform scannerTransform, CloudMetadata includedMetadata, bool includesIndividualDirections, int capacity = 1)
		{
			ScannerTransform = scannerTransform;
			_metadata = includedMetadata;

			// Directions are created only on request and the byte lists only when their metadata
			// flag is set; an absent list stays null, and null is how the rest of the class tells
			// that it is missing.
			Points = new List<NVector3>(capacity);
			if (includesIndividualDirections)
				Directions = new List<NVector3f>(capacity);

			if (includedMetadata.HasFlag(CloudMetadata.Intensities))
				Intensities = new List<byte>(capacity);
			if (includedMetadata.HasFlag(CloudMetadata.Qualities))
				Qualities = new List<byte>(capacity);
		}

		/// <summary>
		/// Used by ReadFromStream, which assigns the lists itself; they stay null until then.
		/// </summary>
		private ScanChunk(NTransform scannerTransform, CloudMetadata metadata)
		{
			ScannerTransform = scannerTransform;
			_metadata = metadata;
		}

		/// <summary>
		/// Copies references only, so both chunks share the same lists and a change made through
		/// one shows in the other.
		/// </summary>
		public ScanChunk(ScanChunk other)
		{
			ScannerTransform = other.ScannerTransform;
			_metadata = other._metadata;
			_points = other._points;
			_directions = other._directions;
			_intensities = other._intensities;
			_qualities = other._qualities;
		}

		#endregion Constructors

		public CloudMetadata Metadata => _metadata;

		public NTransform ScannerTransform { get; set; }

		public List<NVector3> Points
		{
			get => _points;
			set => _points = value;
		}

		public List<NVector3f> Directions
		{
			get => _directions;
			set => _directions = value;
		}

		public List<byte> Intensities
		{
			get => _intensities;
			set => _intensities = value;
		}

		public List<byte> Qualities
		{
			get => _qualities;
			set => _qualities = value;
		}

		/// <summary>
		/// Scales the point coordinates and the transform's translation by the same factor;
		/// directions, intensities and qualities are left as they are, and a null transform is
		/// skipped.
		/// </summary>
		public void Scale(double scaleFactor)
		{
			Points = Points.ScalePoints(scaleFactor);
			ScannerTransform?.ScaleTranslation(scaleFactor);
		}

		#region Non-public member functions
		[OnSerializing]
		unsafe void OnSerializing(StreamingContext context)
		{
			int allPointsSize = this.Points.Count * sizeof(NVector3);
			int allDirectionsSize = this.Points.Count * sizeof(NVector3f);

			// bytes for the point count, metadata and if directions exist, all points and all directions if directions exist
			int allocSize = sizeof(int) + 1 + allPointsSize + 1;
			if (this.Directions != null)
				allocSize += allDirectionsSize;

			int count = this.Points.Count;
			if (this.Intensities != null)
				allocSize += count;
			if (this.Qualities != null)
				allocSize += count;

			// allocate the serialisation buffer
			this._serBuf = new byte[allocSize];

			// copy in the number of points, metadata and if directions exist and the points actual data
			Buffer.BlockCopy(BitConverter.GetBytes(this.Points.Count), 0, this._serBuf, 0, sizeof(int));
			// Buffer layout: the point count as an int, one metadata byte, the raw point structs,
			// one byte that is 1 when directions follow, the raw direction structs, then one byte
			// per point for intensities and for qualities when those lists exist. Example: 2
			// points with both byte lists and no directions need 4 + 1 + 2·sizeof(NVector3) + 1 +
			// 2 + 2 bytes.
			int bufOffset = sizeof(int);

			_serBuf[bufOffset++] = (byte)this._metadata;

			var allPoints = this.Points.GetInternalArray();
			if (count > 0)
			{
				// The array is pinned so that its address stays fixed during the raw copy; the
				// count check matters because taking element 0 of an empty array would throw.
				fixed (NVector3* allPointsPtr = &allPoints[0])
				{
					Marshal.Copy((IntPtr)allPointsPtr, this._serBuf, bufOffset, allPointsSize);
				}
			}
			bufOffset += allPointsSize;

			if (this.Directions != null)
			{
				_serBuf[bufOffset++] = (byte)1;

				NVector3f[] allDirections = this.Directions.GetInternalArray();
				if (count > 0)
				{
					fixed (NVector3f* allDirectionsPtr = &allDirections[0])
					{
						Marshal.Copy((IntPtr)allDirectionsPtr, this._serBuf, bufOffset, allDirectionsSize);
					}
				}
				bufOffset += allDirectionsSize;
			}
			else
				_serBuf[bufOffset++] = (byte)0;

			// intensities
			if (this.Intensities != null)
			{
				// Only the first count bytes are copied. OnDeserialized decides by the metadata
				// flags instead, so a byte list must be present exactly when its flag is set.
				byte[] allIntensities = this.Intensities.GetInternalArray();
				Buffer.BlockCopy(allIntensities, 0, this._serBuf, bufOffset, count);
				bufOffset += count;
			}

			// qualities
			if (this.Qualities != null)
			{
				byte[] allQualities = this.Qualities.GetInternalArray();
				Buffer.BlockCopy(allQualities, 0, this._serBuf, bufOffset, count);
				bufOffset += count;
			}
		}

		/// <summary>
		/// Drops the buffer once serialization has finished, so the packed copy is not kept alive
		/// with the chunk.
		/// </summary>
		[OnSerialized]
		private void OnSerialized(StreamingContext context) => this._serBuf = null;

		[OnDeserialized]
		private unsafe void OnDeserialized(StreamingContext context)
		{
			// read the number of points
			int count = BitConverter.ToInt32(this._serBuf, 0);

			// read the metadata
			int bufOffset = sizeof(int);
			_metadata = (CloudMetadata)_serBuf[bufOffset];
			bufOffset++;

			// Rejects a negative count, or one whose points would need more bytes than remain,
			// before any array is allocated from it.
			if (count < 0 || (long)count * sizeof(NVector3) > this._serBuf.Length - bufOffset)
				throw new SerializationException("Invalid point count in scan chunk data.");

			// copy all the points back out of the unmanaged buffer
			int allPointsSize = count * (sizeof(NVector3));
			NVector3[] allPoints = new NVector3[count];

			if (count > 0)
			{
				fixed (NVector3* allPointsPtr = &allPoints[0])
				{
					Marshal.Copy(this._serBuf, bufOffset, (IntPtr)allPointsPtr, allPointsSize);
				}
			}
			this.Points = new List<NVector3>(allPoints);
			bufOffset += allPointsSize;

			// Directions are restored only when this byte is 1; otherwise Directions stays null.
			byte hasDirections = this._serBuf[bufOffset++];
			if (hasDirections == 1)
			{
				int allDirectionsSize = count * (sizeof(NVector3f));
				NVector3f[] allDirections = new NVector3f[count];
				if (count > 0)
				{
					fixed (NVector3f* allDirectionsPtr = &allDirections[0])
					{
						Marshal.Copy(this._serBuf, bufOffset, (IntPtr)allDirectionsPtr, allDirectionsSize);
					}
				}
				this.Directions = new List<NVector3f>(allDirections);

				bufOffset += allDirectionsSize;
			}

			int byteArraySize = count;
			// intensities
			if (this._metadata.HasFlag(CloudMetadata.Intensities))
			{
				byte[] iArray = new byte[count];
				Buffer.BlockCopy(this._serBuf, bufOffset, iArray, 0, byteArraySize);
				this.Intensities = new List<byte>(iArray);

				bufOffset += byteArraySize;
			}

			// qualities
			if (_metadata.HasFlag(CloudMetadata.Qualities))
			{
				byte[] qArray = new byte[count];
				Buffer.BlockCopy(this._serBuf, bufOffset, qArray, 0, byteArraySize);
				this.Qualities = new List<byte>(qArray);
			}
		}

		#endregion Non-public member functions

		#region FileIO functions

		/// <summary>
		/// Writes the point count, the row-major transform values or a single NaN when there is no
		/// transform, then x, y and z of each point, then a directions byte (0 absent, 1 present)
		/// followed by the directions, then intensity and quality bytes when their flags are set.
		/// </summary>
		public void WriteToStream(BinaryWriter bw)
		{
			bw.Write(Points.Count);
			double[] rowMajorMat = ScannerTransform?.GetAsRowMajorArray();
			if (rowMajorMat == null)
				bw.Write(double.NaN);
			else
			{
				for (int i = 0; i < rowMajorMat.Length; i++)
					bw.Write(rowMajorMat[i]);
			}

			for (int i = 0; i < Points.Count; i++)
			{
				var pt = Points[i];
				bw.Write(pt.x);
				bw.Write(pt.y);
				bw.Write(pt.z);
			}

			//use false to mean unavailable, true for available
			// different from other flags since other flags used -1 to mean unavailable
			if (Directions == null)
				bw.Write((byte)0);
			else
			{
				bw.Write((byte)1);

				for (int i = 0; i < Points.Count; i++)
				{
					NVector3f direction = Directions[i];
					bw.Write(direction.x);
					bw.Write(direction.y);
					bw.Write(direction.z);
				}
			}

			// Written by flag rather than by list, so a set flag needs a list with at least
			// Points.Count entries.
			if (Metadata.HasFlag(CloudMetadata.Intensities))
			{
				for (int i = 0; i < Points.Count; i++)
					bw.Write(Intensities[i]);
			}

			if (Metadata.HasFlag(CloudMetadata.Qualities))
			{
				for (int i = 0; i < Points.Count; i++)
					bw.Write(Qualities[i]);
			}
		}

		/// <summary>
		/// Reads the layout written by WriteToStream; the metadata comes from the caller and is not
		/// in the stream. Schemas of 1 or less have no directions byte, so no directions are read
		/// for them.
		/// </summary>
		public static ScanChunk ReadFromStream(BinaryReader br, CloudMetadata metadata, int schema)
		{
			int numPoints = br.ReadInt32();

			NTransform currTrans;
			double m00 = br.ReadDouble();
			// A NaN first value marks a missing transform and is the only value written for it;
			// otherwise it is the first of 16 row-major values.
			if (double.IsNaN(m00))
				currTrans = null;
			else
			{
				double[] data = new double[16];
				data[0] = m00;
				for (int i = 1; i < 16; i++)
					data[i] = br.ReadDouble();
				currTrans = NTransform.FromRowMajorArray(data);
			}

			// Read in the points
			var pts = new List<NVector3>(CapacityFor(br, numPoints, 3 * sizeof(double)));
			for (int i = 0; i < numPoints; i++)
				pts.Add(new NVector3(br.ReadDouble(), br.ReadDouble(), br.ReadDouble()));

			var chunk = new ScanChunk(currTrans, metadata) { Points = pts };

			if (schema > 1)
			{
				if (br.ReadByte() == 1)
				{
					List<NVector3f> directions = new List<NVector3f>(CapacityFor(br, numPoints, 3 * sizeof(float)));
					for (int i = 0; i < numPoints; i++)
						directions.Add(new NVector3f(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
					chunk.Directions = directions;
				}
			}

			// Metadata availability flags
			if (metadata.HasFlag(CloudMetadata.Intensities))
			{
				List<byte> intensities = new List<byte>(CapacityFor(br, numPoints, sizeof(byte)));
				for (int i = 0; i < numPoints; i++)
					intensities.Add(br.ReadByte());
				chunk.Intensities = intensities;
			}

			if (metadata.HasFlag(CloudMetadata.Qualities))
			{
				List<byte> qualities = new List<byte>(CapacityFor(br, numPoints, sizeof(byte)));
				for (int i = 0; i < numPoints; i++)
					qualities.Add(br.ReadByte());
				chunk.Qualities = qualities;
			}

			return chunk;
		}

		/// <summary>
		/// Gives the initial list capacity while checking the count. Negative counts throw.
		/// Non-seekable streams get 0, so the list grows while reading. On seekable streams, a
		/// count needing more bytes than remain throws. Example: 1000 points at 24 bytes need 24000
		/// bytes, so with 10000 left it throws.
		/// </summary>
		private static int CapacityFor(BinaryReader br, int count, int bytesPerItem)
		{
			if (count < 0)
				throw new InvalidDataException("Invalid point count in scan chunk data.");
			Stream stream = br.BaseStream;
			if (!stream.CanSeek)
				return 0;
			if ((long)count * bytesPerItem > stream.Length - stream.Position)
				throw new InvalidDataException("Point count exceeds the remaining scan chunk data.");
			return count;
		}
		#endregion

	}
}
