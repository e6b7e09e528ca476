/*
 * Stores a polygon mesh as flat lists of vertices, optional colours and normals, and a face list
 * in which each face is a vertex count followed by that many vertex indices. Meshes are built
 * through the validating factory or the constructors. Every walk over faces, from counting and
 * validation to appending, compacting, filtering and STL export, steps through the face list by
 * reading a count and skipping count plus one entries. The face count is cached in a field that
 * starts at -1, is reset by Clear and ImportBinarySTL and is kept current by Append. Colours and
 * normals may be per vertex or per face, and Compact and the bounding-box filter remap or drop them
 * to match the new vertex numbering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GARSALIA;
using System.Numerics;
using System.Threading.Tasks;
using GARSALIA.Logging;

namespace GARSALIA.Core
{
	// Represents the simplest possible type of mesh.  Contains
	// only vertices and faces.  All in 3D with doubles

	/// <summary>
	/// An unstructured 3D mesh.
	/// 
	/// Meshes are primarily made of vertices, which describe the
	/// position of a vertex in space, a face,
	/// and a color for each vertex (which is optional).
	/// 
	/// A face is described using one or more vertices,
	/// (typically 3 or 4).	 Faces may be a different shape, but
	/// only if the graphics/physics system supports it.
	/// 
	/// The list of face data looks like this:
	/// 
	/// {numVerts4, v0, v1, v2, v3, numVerts3, v4, v5, v6},
	/// 
	/// which is a quad using vertices 0,1,2,and 3, followed by
	/// a tri using vertices 4,5, and 6.	All \inNMesh follow this convention.
	/// </summary>
	[Blur("NMesh", 0)]
	[Serializable]
	public class NMesh : IBlurSerializable
	{
		/// <summary>
		/// Shared logger for all meshes; validation failures and STL import messages are written
		/// through it.
		/// </summary>
		readonly static GARSALIA.Logging.ILogIt logger = GARSALIA.Logging.LogItFactory.Instance.GetLogger("NMesh");

		/// <summary>
		/// Meshes should be created through this factory, as
		/// it will assert the validity of the mesh before returning it.
		/// </summary>
		/// <param name="verts">The vertices to use in the mesh creation</param>
		/// <param name="colors">The colors to use in the mesh creation</param>
		/// <param name="norms">The normals to use in the mesh creation</param>
		/// <param name="faces">The faces to use in the mesh creation</param>
		/// <returns>The new mesh if the mesh created without error,else null</returns>
		public static NMesh NewMeshFromData(List<NVector3> verts, List<System.Drawing.Color> colors, List<NVector3> norms,
											List<int> faces)
		{
			// Builds the mesh on the given lists without copying them, then returns null instead
			// of the mesh if any validity rule fails; the reason for the failure is logged by
			// IsMeshValid.
			NMesh res = new NMesh(verts, colors, norms, faces);
			return res.IsMeshValid() ? res : null;
		}

		public static NMesh NewMeshFromData(List<NVector3> verts, List<NVector3> norms,
											List<int> faces)
		{
			// Passes null colours, which the constructor turns into an empty list, so the result
			// always has no colours.
			NMesh res = new NMesh(verts, null, norms, faces);
			return res.IsMeshValid() ? res : null;
		}


		/// <summary>
		/// A mesh of four empty lists passes every validity rule, since each rule allows zero
		/// counts.
		/// </summary>
		public NMesh()
			: this(new List<NVector3>(), new List<System.Drawing.Color>(), new List<NVector3>(), new List<int>())
		{
		}

		/// <summary>
		/// Copies each list of rhs into a new list, so later adds or removes on one mesh do not
		/// change the other's lists; the cached face count is not carried over and is recomputed on
		/// demand.
		/// </summary>
		public NMesh(NMesh rhs)
			: this(new List<NVector3>(rhs._vertices), new List<System.Drawing.Color>(rhs._colors),
				new List<NVector3>(rhs._normals), new List<int>(rhs._faces))
		{
		}

		/// <summary>
		/// As written this always yields a plain NMesh, even when called on a subclass, so a
		/// subclass needs its own override to copy its own type.
		/// </summary>
		public virtual NMesh MakeCopy() { return new NMesh(this); }

		/// <summary>
		/// Reads vertices, colours, normals and faces in the same order that Serialize writes them;
		/// changing either order breaks the round trip.
		/// </summary>
		protected NMesh(BlurSerializer s)
			: this(s.ReadList<NVector3>(), s.ReadColorList(),
				s.ReadList<NVector3>(), s.ReadList<int>())
		{
		}

		/// <summary>
		/// Stores the given lists directly rather than copying them, so the caller's lists become
		/// the mesh's storage. Setting _numFaces to -1 marks the face count as not yet computed.
		/// </summary>
		protected NMesh(List<NVector3> verts, List<System.Drawing.Color> colors, List<NVector3> norms,
						List<int> faces)
		{
			_vertices = verts;
			if (colors == null)
				_colors = new List<System.Drawing.Color>();
			else
				_colors = colors;
			_normals = norms;
			_faces = faces;
			_numFaces = -1;
		}

		public virtual void Serialize(BlurSerializer s)
		{
			s.Write<NVector3>(_vertices);
			s.WriteColorList(_colors);
			s.Write<NVector3>(_normals);
			s.Write<int>(_faces);
		}

		#region Getters/ Setters

		/// <summary>
		/// Vertices, Colors, Normals and Faces expose the live lists read-only, while
		/// VerticesUnsafe and ColorsUnsafe return the same lists writable, and edits made through
		/// them skip validation.
		/// </summary>
		public IReadOnlyList<NVector3> Vertices { get => _vertices; }
		public List<NVector3> VerticesUnsafe { get => _vertices; }
		public IReadOnlyList<System.Drawing.Color> Colors { get => _colors; }
		public List<System.Drawing.Color> ColorsUnsafe { get => _colors; }
		public IReadOnlyList<NVector3> Normals { get => _normals; }
		public IReadOnlyList<int> Faces { get => _faces; }

		private List<NVector3> _vertices;
		private List<System.Drawing.Color> _colors;
		private List<NVector3> _normals;
		readonly List<int> _faces;
		// Number of faces is not stored explicitly in the mesh, but is useful to know, so we'll calculate it once and store it from then on
		private int _numFaces;

		#endregion

		public void GetVertexExtremaAlongZAxis(NTransform inFrame, out double minZ, out double maxZ)
		{
			// Only the Z extrema are kept; the two vertex indices that the helper also reports are
			// discarded.
			NVectorListExtensions.GetExtremaAlongZAxis(_vertices, inFrame, out minZ, out maxZ, out _, out _);
		}

		/// <summary>
		/// Number of faces is not stored explicitly in the mesh, but is useful to know, so we will calculate it once and store it from then on
		/// </summary>
		public int GetNumFaces()
		{
			// Number of faces is not stored explicitly in the mesh, but is useful to know, so we'll calculate it once and store it from then on
			if (_numFaces < 0)
			{
				// Calculate the _numFaces
				_numFaces = 0;
				// Each face occupies its count entry plus that many indices, so jumping Faces[i] +
				// 1 lands on the next count. For {3,0,1,2,4,3,4,5,6}, i goes 0, 4, 9 and the
				// result is 2. A negative count, which validation rejects, still moves on by one.
				int i = 0;
				while (i < Faces.Count)
				{
					_numFaces++;
					i += Math.Max(Faces[i], 0) + 1;
				}
			}
			// Later calls return the cached value unchanged, so any code that changes the face
			// list must reset or update _numFaces, as Clear, Append and ImportBinarySTL do.
			return _numFaces;
		}

		public void MapToWorld(NTransform transform, bool ensureCopy)
		{
			// Both lists are replaced by whatever the helper returns, and ensureCopy is passed
			// through unchanged; vertices are mapped as points and normals as directions.
			_vertices = NVectorListExtensions.MapPointsToWorld(_vertices, transform, ensureCopy);
			_normals = NVectorListExtensions.MapDirectionsToWorld(_normals, transform, ensureCopy);
		}

		public void MapFromWorld(NTransform transform, bool ensureCopy)
		{
			// Inverse of MapToWorld, with the same split between points and directions.
			_vertices = NVectorListExtensions.MapPointsFromWorld(_vertices, transform, ensureCopy);
			_normals = NVectorListExtensions.MapDirectionsFromWorld(_normals, transform, ensureCopy);
		}

		public BoundingBox GetBoundingBox()
		{
			// An empty mesh has no extent, so null is returned rather than a box.
			if (Vertices.Any() == false)
				return null;

			NVectorListExtensions.GetMinMaxComponents(_vertices, out NVector3 vMin, out NVector3 vMax);
			BoundingBox bb = null;
			// When the minimum and maximum corners coincide within 1e-14, for example when every
			// vertex sits at one point, null is returned as well.
			if (!vMin.IsEqualWithinTolerance(vMax, 1e-14))
				bb = new BoundingBox(vMin, vMax);
			return bb;
		}

		/// <summary>
		/// Clears the list of Vertices, Colors, Normals, and Faces
		/// </summary>
		public void Clear()
		{
			// Each list is emptied and trimmed so its capacity is released; the face count goes
			// back to -1 because the cached value no longer matches.
			_vertices.Clear();
			_vertices.TrimExcess();
			_colors.Clear();
			_colors.TrimExcess();
			_normals.Clear();
			_normals.TrimExcess();
			_faces.Clear();
			_faces.TrimExcess();
			_numFaces = -1;
		}

		/// <summary>
		/// Allows uniform scaling of the mesh
		/// </summary>
		/// <param name="s">The scale factor to apply</param>
		public void Scale(double s)
		{
			// Each iteration writes only its own index of the list. Only vertices are multiplied;
			// normals are left as they are.
			Parallel.For(0, _vertices.Count, (i) => {
				_vertices[i] *= s;
			});
		}

		/// <summary>
		/// Allows non-uniform scaling of the mesh
		/// </summary>
		/// <param name="trans">The scale factor in x, y, and z to apply to the mesh</param>
		public void Transform(NScalingTransform trans)
		{
			// Vertices take the full product with trans, while normals below go through
			// MultiplyRot instead.
			Parallel.For(0, _vertices.Count, (i) =>
			{
				_vertices[i] = trans * _vertices[i];
			});

			Parallel.For(0, _normals.Count, (i) =>
			{
				_normals[i] = trans.MultiplyRot(_normals[i]);
			});
		}

		public void Convert(UnitOfLength.UnitType from, UnitOfLength.UnitType to)
		{
			// Unit conversion is a uniform scale by the factor between the two units, so normals
			// are not touched.
			Scale(UnitOfLength.GetConversionFactor(from, to));
		}

		public void Convert(Core.UnitsProfile from, Core.UnitsProfile to)
		{
			// Same as the unit overload, but the factor is taken from two units profiles.
			Scale(UnitOfLength.GetConversionFactor(from, to));
		}

		/// <summary>
		/// Checks an NMesh to determine if it is compatible with this NMesh.
		/// 
		/// NOTE:  In specializations of NMesh that contain other compatibility
		/// requirements, \inIsMeshCompatibleWithOtherMesh() should be overrided
		/// to perfor the necessary compatibility checking, but the overrider
		/// should call this method to check normal NMesh compatibility.
		/// 
		/// Two NMeshes are compatible if one of the following criteria are met:
		///     1.  If colors, normals are present in both (or neither), are defined
		///         for each face (one color per face), or are defined per vertex
		///         (one color per vertex, which may require a sort)
		/// </summary>
		/// <param name="other">the other mesh to check for compatibility</param>
		public virtual bool IsMeshCompatibleWithOtherMesh(NMesh other)
		{
			// A null mesh is never compatible, so Append with the check enabled returns false for
			// null.
			if (other == null)
				return false;

			// Both counts come from the cached face walk, which also fills each mesh's cache.
			int numFaces = GetNumFaces();
			int otherNumFaces = other.GetNumFaces();
			// Colors are considered compatible if they exist in both, don't exist in either, are the same for all
			// faces in both, or are defined per vertex in both.
			bool colorsCompatible = ((Vertices.Count == 0) && (Colors.Count == 0) && (Normals.Count == 0) && Faces.Count == 0) ||
									((Colors.Count == 0) && (other.Colors.Count == 0)) ||
									((Colors.Count == 1) && (other.Colors.Count == 1)) ||
									((Colors.Count == numFaces) && (other.Colors.Count == otherNumFaces)) ||
									((Colors.Count == Vertices.Count) && (other.Colors.Count == other.Vertices.Count));

			// A completely empty mesh counts as compatible with any other. Otherwise both meshes
			// must share a colour scheme: none, a single colour, one per face or one per vertex.
			// For example, 4 colours on a 4-vertex mesh and 6 colours on a 6-vertex mesh match per
			// vertex.
			if (!colorsCompatible)
				return false;
			// Normals follow the same schemes, except that a single normal shared by the whole
			// mesh is not accepted.
			bool normalsCompatible = ((Vertices.Count == 0) && (Colors.Count == 0) && (Normals.Count == 0) && Faces.Count == 0) ||
									 ((Normals.Count == 0) && (other.Normals.Count == 0)) ||
									 ((Normals.Count == numFaces) && (other.Normals.Count == otherNumFaces)) ||
									 ((Normals.Count == Vertices.Count) && (other.Normals.Count == other.Vertices.Count));
			if (!normalsCompatible)
				return false;
			return true;
		}

		/// <summary>
		/// Determines if this mesh contains data
		/// </summary>
		/// <returns>True if we contain vertices, false otherwise</returns>
		public bool HasData()
		{
			// Only vertices are checked, so a mesh holding colours or normals but no vertices
			// reports no data.
			return _vertices.Any();
		}

		/// <summary>
		/// Determines if this mesh is valid
		/// </summary>
		/// <returns>True if we are valid, false otherwise</returns>
		protected bool IsMeshValid()
		{
			string error;
			if (IsMeshValid(out error))
				return true;
			else
			{
				// The reason is logged as an error, and the caller receives only the boolean.
				logger.Error("MESH ERROR: " + error);
				return false;
			}
		}

		/// <summary>
		/// Rules are checked in this order: faces and vertices are both present or both absent,
		/// every face has at least three indices that fit in the list, every index names an
		/// existing vertex, and the colour and normal counts match an allowed scheme. The first
		/// rule that fails sets error and ends the check.
		/// </summary>
		protected virtual bool IsMeshValid(out string error)
		{
			// Make sure that faces exist only if vertices do (although a mesh with no faces (valid) or vertices (cannonical) is valid)
			if (Vertices.Any() == false && Faces.Any())
			{
				error = "Faces without vertices";
				return false;
			}
			// Make sure that vertices exist only if faces do (although a mesh with no faces (valid) or vertices (cannonical) is valid)
			if (Faces.Any() == false && Vertices.Any())
			{
				error = "Vertices without faces";
				return false;
			}

			// Verify the array of faces...
			int numFaces = GetNumFaces();
			// Worked walk: for {3,0,1,2} with three vertices, i starts at 0 and the count is 3.
			// The last index position is 3, which is below Count 4, and the inner loop checks
			// positions 1 to 3 and leaves i at 4, which ends the walk.
			int i = 0;
			while (i < Faces.Count) // process each face; the inner loop leaves i at the start of the next face if there is one
			{
				// Get the number of vertices comprising this face and then move to the point that is 1 past the last vertex for this face (i.e., move to the start of the next face)
				int numVertsInFace = Faces[i];
				if (numVertsInFace < 3) // numVertsInFace should be >= 3, since you could not form a polygon with < 3
				{
					error = string.Format("Invalid vert count in Face: numFaces=={0}, i=={1}, numVertsInFace=={2}", numFaces, i, numVertsInFace);
					return false;
				}

				int faceEnd = i + numVertsInFace;
				// faceEnd is the position of the face's last index, so it must be strictly below Count;
				// a trailing count of 3 with only two indices after it fails here.
				if (faceEnd >= Faces.Count)
				{
					error = string.Format("Face overflow: numFaces=={0}, i=={1}, Faces.Count=={2}, numVertsInFace=={3}",
					                       numFaces, i, Faces.Count, numVertsInFace);
					return false;
				}

				// Move to the start of the face vertex indices and iterate until move to one past last one for this face
				++i;
				while (i <= faceEnd)
				{
					int vert = Faces[i];
					// Rejecting negative or out-of-range indices here is what lets the other face
					// walks index Vertices directly.
					if (vert < 0 || vert >= Vertices.Count)
					{
						error =
							string.Format(
								      "Bad Vertex Index in Face: numFaces=={0}, i=={1}, numVertsInFace=={2}, vert=={3}, Vertices.Count=={4}",
								      numFaces, i, numVertsInFace, vert, Vertices.Count);
						return false;
					}
					++i;
				}
			}

			// Make sure the mesh colls, faces, and vertices are consistent
			bool colorsGood = Colors.Count == 0 || Colors.Count == 1 || Colors.Count == Vertices.Count || Colors.Count == numFaces;
			// Unlike normals, a single colour shared by the whole mesh is allowed.
			if (!colorsGood)
			{
				error = string.Format("Bad Colors List: Colors.Count=={0}, Vertices.Count=={1}, Faces.Count=={2}, numFaces={3}",
				                       Colors.Count, Vertices.Count, Faces.Count, numFaces);
				return false;
			}

			// Make sure the mesh normals, faces, and vertices are consistent
			bool normalsGood = Normals.Count == 0 || Normals.Count == Vertices.Count || Normals.Count == numFaces;
			if (!normalsGood)
			{
				error = string.Format("@Bad Normals List: Normals.Count=={0}, Vertices.Count=={1}, Faces.Count=={2}, numFaces={3}",
										Normals.Count, Vertices.Count, Faces.Count, numFaces);
				return false;
			}

			// All is good
			error = null;
			return true;
		}

		/// <summary>
		/// Appends data to the current NMesh
		/// </summary>
		/// <param name="verts">The vertices to append to the NMesh</param>
		/// <param name="norms">The normal vectors to append to the NMesh</param>
		/// <param name="faces">The faces to append to the NMesh</param>
		/// <returns>True if the NMesh appended the data, False otherwise</returns>
		public bool Append(List<NVector3> verts, List<NVector3> norms, List<int> faces)
		{
			// The appended data is first validated as a mesh of its own, so the indices in faces
			// refer to positions within verts; a null result means validation failed and nothing
			// is appended.
			NMesh appendMesh = NewMeshFromData(verts, norms, faces);
			if (appendMesh == null)
				return false;
			else
				return Append(appendMesh);
		}

		/// <summary>
		/// Appends data to the current NMesh
		/// </summary>
		/// <param name="other">The NMesh to append to this NMesh object</param>
		/// <param name="doCompatibilityCheck">True if we are to ensure the mesh is compatible with this mesh, false otherwise</param>
		/// <returns>True if the NMesh appended the data, False otherwise</returns>
		public virtual bool Append(NMesh other, bool doCompatibilityCheck = true)
		{
			// With the check turned off, the caller must make sure the colour and normal schemes
			// match, since the lists are concatenated without any further test.
			if (doCompatibilityCheck && !IsMeshCompatibleWithOtherMesh(other))
				return false;

			// Go through the faces.  Vertex counts are copied as they are,
			// vertex indices are offset by the current number of vertices
			int vertAdjust = Vertices.Count;
			// sharedIndex holds the position of the next count entry in other.Faces. Counts are
			// copied unchanged, and every other entry is an index shifted by vertAdjust. With 5
			// existing vertices, {3,0,1,2} is appended as {3,5,6,7}.
			int sharedIndex = 0, face;
			// Capacity is raised once to the final size, so the list does not grow repeatedly
			// while the faces are added.
			_faces.Capacity = Faces.Count + other.Faces.Count;
			for (face = 0; face < other.Faces.Count; face++)
			{
				if (face == sharedIndex)
				{
					sharedIndex = sharedIndex + other.Faces[face] + 1;
					_faces.Add(other.Faces[face]);
				}
				else
				{
					_faces.Add(other.Faces[face] + vertAdjust);
				}
			}

			// Vertices, colours and normals are concatenated in order, which keeps per-vertex and
			// per-face attributes aligned with the renumbered faces. Two meshes of one colour each
			// keep that one colour, or, when the colours differ, get one colour per vertex.
			_vertices.AddRange(other.Vertices);
			if (Colors.Count != 1 || other.Colors.Count != 1)
				_colors.AddRange(other.Colors);
			else if (Colors[0] != other.Colors[0])
			{
				_colors.InsertRange(1, Enumerable.Repeat(Colors[0], vertAdjust - 1));
				_colors.AddRange(Enumerable.Repeat(other.Colors[0], other.Vertices.Count));
			}
			_normals.AddRange(other.Normals);

			if (_numFaces >= 0) // Only update if already calculated, otherwise we will update it later, when it is needed
			{
				_numFaces += other.GetNumFaces();
			}
			return true;
		}

		/// <summary>
		/// Generates an STL file from the NMesh
		/// </summary>
		/// <param name="path">The path to store the STL file</param>
		public void SaveAsSTLFile(string path)
		{
			// Convert the mesh to STL and store it in a list
			// Note that STL's mesh is organized differently.		
			List<string> stlMesh = new List<string>();

			// ASCII STL is a solid block of facets, each made of a normal line, an outer loop of
			// three vertex lines, and closing keywords.
			stlMesh.Add("solid NMesh");

			int numFaces = GetNumFaces();
			// Normals are used only when their count matches the faces or the vertices; when both
			// match, the per-vertex branch wins because faceEveryVert is tested first.
			bool normalsExist = Normals.Any() && (Normals.Count == numFaces || Normals.Count == Vertices.Count);
			bool faceEveryVert = normalsExist && Normals.Count == Vertices.Count;
			// currFace counts every face, including skipped non-triangles, so per-face normals
			// stay indexed by face order.
			int currFace = -1;

			// We'll write the mesh out
			int face = 0;
			while (face < Faces.Count)
			{
				currFace++;

				int numVerts = Faces[face];
				// Faces with any other vertex count are skipped and produce no facet.
				if (numVerts == 3) // Only support tri
				{
					int[] vertInds = new int[3];
					NVector3[] vertices = new NVector3[3];
					vertInds[0] = Faces[face + 1];
					vertInds[1] = Faces[face + 2];
					vertInds[2] = Faces[face + 3];
					vertices[0] = Vertices[vertInds[0]];
					vertices[1] = Vertices[vertInds[1]];
					vertices[2] = Vertices[vertInds[2]];
					if (normalsExist)
					{
						if (faceEveryVert)
						{
							//For some reason the facet normal of the STL direction is not the face normal - it is 
							//the average value of the normal from the 3 points that make up the face
							NVector3[] norms = new NVector3[3];
							norms[0] = Normals[vertInds[0]];
							norms[1] = Normals[vertInds[1]];
							norms[2] = Normals[vertInds[2]];
							NVector3 n = NVectorListExtensions.Avg(norms);
							stlMesh.Add(string.Format(CultureInfo.InvariantCulture, "facet normal {0} {1} {2}", n.x, n.y, n.z));
						}
						else
						{
							stlMesh.Add(string.Format(CultureInfo.InvariantCulture, "facet normal {0} {1} {2}", Normals[currFace].x,
								        Normals[currFace].y, Normals[currFace].z));
						}
					}
					else
						stlMesh.Add("facet normal 0 0 0");
					stlMesh.Add("   outer loop");
					for (int i = 0; i < 3; i++)
					{
						stlMesh.Add(string.Format(CultureInfo.InvariantCulture, "      vertex {0} {1} {2}", vertices[i].x, vertices[i].y, vertices[i].z));
					}
					stlMesh.Add("   endloop");
					stlMesh.Add("endfacet");
				}
				// Advances past the count and its indices whether or not a facet was written.
				face += Faces[face] + 1;
			}

			stlMesh.Add("endsolid NMesh");

			// open the file and write all the lines
			File.WriteAllLines(path, stlMesh);
		}


		/// <summary>
		/// Loads an STL File into an NMesh
		/// </summary>
		/// <param name="fileName">The path to the STL file to import</param>
		/// <returns>True if the mesh is valid, False otherwise</returns>
		public bool ImportBinarySTL(string fileName)
		{
			// Reads the binary layout: an 80-byte header, a 4-byte facet count, then one 50-byte
			// record per facet. Each record holds a normal and three vertices, each as three
			// 4-byte floats, followed by two attribute bytes that are never used.
			// Faces are added below, so the cached face count is recomputed when next asked for.
			_numFaces = -1;
			try
			{
				using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read))
				using (BinaryReader br = new BinaryReader(fs))
				{
					int i, k;
					int faceCount = 0, faceAdjust = 0, vertCount = 0;
					byte[] data;
					byte[] xData = new byte[4];
					byte[] yData = new byte[4];
					byte[] zData = new byte[4];

					// Get header
					byte[] header = br.ReadBytes(80);

					// Get number of faces
					byte[] faceData = br.ReadBytes(4);
					// This count alone decides how many records are read.
					int numFaces = BitConverter.ToInt32(faceData, 0);

					// Output the header and number of faces
					string headerStr = Encoding.UTF8.GetString(header, 0, header.Length).Trim();
					logger.Info($"\nImporting: {fileName}\n\tHeader: {headerStr}\n\tNumber of faces:{numFaces}\n");
					// The post-increment test runs the body exactly numFaces times; a zero or
					// negative count reads no facets.
					while (faceCount++ < numFaces)
					{

						// Get the next 50 bytes in the file
						data = br.ReadBytes(50); // 50 because normal(12) + vert(12) + vert(12) + vert(12) + eBytes(2) = 50

						for (i = 0; i < 4; i++) // for the 4 groups of 12 which contain normal and 3 verts (4 * 12 = 48)
						{
							for (k = 0; k < 12; k++) // for each component of the normal or the verts (3 * 4 = 12)
							{
								// For group i, bytes 12*i to 12*i+3 become x, the next four become
								// y and the last four become z; group 1, for example, covers bytes
								// 12 to 23.
								int ind = k + i * 12; // 12 because there are 12 items per group
								if (k < 4) xData[k] = data[ind];
								else if (k < 8) yData[k - 4] = data[ind];
								else zData[k - 8] = data[ind];
							}

							// Convert bytes to floats
							float x = BitConverter.ToSingle(xData, 0);
							float y = BitConverter.ToSingle(yData, 0);
							float z = BitConverter.ToSingle(zData, 0);

							// Store as normals or vertices depending on which group we are on (recall groups are 1 normal and 3 verts)
							if (i == 0) // Normal
							{
								// Each facet normal is normalized before it is stored, so the
								// imported normals are one per facet, in file order.
								NVector3 n = new NVector3(x, y, z).Normalize();
								_normals.Add(n);
							}
							else // Vertex
							{
								NVector3 v = new NVector3(x, y, z);
								_vertices.Add(v);
							}
						}

						// Vertices are never shared between facets: each record adds three new
						// vertices, and the face points at the last three. After the second facet
						// Vertices.Count is 6, so the face is {3,3,4,5}. Because indices come from
						// the current count, importing into a non-empty mesh appends after the
						// existing vertices.
						vertCount = Vertices.Count;
						faceAdjust = vertCount - 3;
						_faces.Add(3);
						_faces.Add(faceAdjust);
						_faces.Add(faceAdjust + 1);
						_faces.Add(faceAdjust + 2);
					}
				}
			}
			catch (Exception e) // Let us know there was an error
			{
				// Any failure to open or read the file is logged at trace level and reported as
				// false.
				logger.Trace("The file could not be read:");
				logger.Trace(e.Message);
				return false;
			}
			// A fully read file is still checked, so the normal, vertex and face counts are
			// validated before true is returned.
			return IsMeshValid();
		}

		/// <summary>
		/// Performs subclass independant compaction
		/// </summary>
		/// <param name="m">The NMesh to store the data in</param>
		/// <param name="vertMap">A map from Old Index to New Index for verts</param>
		protected virtual void CompactInner(NMesh m, Dictionary<int, int> vertMap)
		{
			// Has a color per vert, so make sure that's the way the new mesh is done
			bool colorPerVert = Colors.Count == Vertices.Count;

			// Per-vertex colours are rebuilt at the new vertex count. The list is first filled
			// with black placeholders so each slot can be assigned by its new index, and then each
			// kept vertex's old colour is written into its new slot.
			if (colorPerVert)
			{
				m._colors = new List<System.Drawing.Color>(vertMap.Count);
				for (int i = 0; i < vertMap.Count; i++)
				{
					m._colors.Add(System.Drawing.Color.Black);
				}

				foreach (KeyValuePair<int, int> entry in vertMap)
				{
					int oldIndex = entry.Key;
					int newIndex = entry.Value;
					m._colors[newIndex] = Colors[oldIndex];
				}
			}
			else
			{
				// Colours in any other scheme, such as one per face or a single colour, are copied
				// unchanged, because Compact keeps every face in its original order.
				m._colors.AddRange(Colors);
			}

			// Has a normal per vert, so make sure that's the way the new mesh is done
			bool normalPerVert = Normals.Count == Vertices.Count;
			// Normals follow the same rule, with zero vectors as the placeholders.
			if (normalPerVert)
			{
				m._normals = new List<NVector3>(vertMap.Count);
				var norm = new NVector3();
				for (int i = 0; i < vertMap.Count; i++)
				{
					m._normals.Add(norm);
				}

				foreach (KeyValuePair<int, int> entry in vertMap)
				{
					int oldIndex = entry.Key;
					int newIndex = entry.Value;
					m._normals[newIndex] = Normals[oldIndex];
				}
			}
			else
			{
				m._normals.AddRange(Normals);
			}
		}

		/// <summary>
		/// Reduces duplicate vertex instances from the mesh
		/// </summary>
		/// <returns>A reduced mesh such that for every vertex, it is only used once</returns>  
		public NMesh Compact()
		{
			// Create a new NMesh
			var m = (NMesh)Activator.CreateInstance(GetType());

			// This will store a set of vertices that have been added to the NMesh.  The map
			// is from old index to new index, and those that have not already been added obviously
			// will not appear in the map
			var addedVerts = new Dictionary<int, int>();

			// Go over each face in this array, and add verts if necessary
			int face = 0;
			// The new mesh is created through the parameterless constructor of the runtime type,
			// so a subclass must have one for Compact to work. Every face is copied in order, with
			// its indices rewritten.
			while (face < Faces.Count)
			{
				// Get the number of verts in this face
				int numVerts = Faces[face];
				m._faces.Add(numVerts);

				// Go over each vert in the face
				for (int vert = 0; vert < numVerts; vert++)
				{
					int vertInd = Faces[face + 1 + vert]; // I.e., the index for the mesh vert with this vertInd

					// Add the vertex if we haven't already
					int newVertInd;
					// An index seen before reuses its mapped new index, so shared vertices stay
					// shared. For vertices 0 to 5 and Faces {3,4,2,5}, the new mesh gets vertices
					// v4, v2 and v5, face {3,0,1,2} and map {4:0, 2:1, 5:2}; vertices 0, 1 and 3
					// are dropped.
					if (!addedVerts.TryGetValue(vertInd, out newVertInd))
					{
						m._vertices.Add(Vertices[vertInd]); // Note that we 'pack' the vertices, but not the corresponding normals (if any)

						// Remember that we added this vert
						newVertInd = m.Vertices.Count - 1;
						addedVerts[vertInd] = newVertInd;
					}

					m._faces.Add(newVertInd);
				}

				face += numVerts + 1;
			}

			// Now copy the rest of the stuff, and remap the normals and colors if they are per vert
			CompactInner(m, addedVerts);

			// That's it, return the new NMesh
			return m;
		}

		/// <summary>
		/// Splits the faces in an NMesh based upon which ones are visible in the passed in BBs
		/// </summary>
		/// <param name="boundingBoxesInWorld">All visible bounding boxes (clipped with image bounds)</param>
		/// <returns>Mesh data for faces within the bounding box</returns>
		public NMesh GetMeshFilteredToBoundingBoxes(List<BoundingBox> boundingBoxesInWorld)
		{
			// verticesHashMap maps an old vertex index to its index in finalVertices, so a vertex
			// shared by several kept faces is added only once.
			var verticesHashMap = new Dictionary<int, int>();
			var finalVertices = new List<NVector3>();
			var finalNormals = new List<NVector3>();
			var finalFaces = new List<int>();

			// Only per-vertex and per-face normals are carried over, and colours are always
			// dropped from the result.
			bool normalForEachVertex = Normals.Count == Vertices.Count;
			bool normalForEachFace = Normals.Count == GetNumFaces();

			int faceIndex = 0;

			int face = 0;
			while (face < Faces.Count)
			{
				int numVerts = Faces[face];
				// Determine if this face is in one of the bb's
				bool inBoundingBox = false;
				for (int vert = face + 1; vert <= face + numVerts; vert++)
				{
					// A face is kept when at least one of its vertices lies in any of the boxes,
					// so kept faces may extend outside the boxes.
					if (boundingBoxesInWorld.Any(b => b.IsPointInBox(Vertices[Faces[vert]])))
					{
						inBoundingBox = true;
						break;
					}
				}

				if (inBoundingBox)
				{
					finalFaces.Add(numVerts);
					for (int vert = face + 1; vert <= face + numVerts; vert++)
					{
						// New vertices are numbered in order of first use among kept faces, and a
						// per-vertex normal is added alongside each one so both lists keep the
						// same length.
						if (!verticesHashMap.Keys.Contains(Faces[vert]))
						{
							finalVertices.Add(Vertices[Faces[vert]]);
							verticesHashMap.Add(Faces[vert], finalVertices.Count - 1);
							if (normalForEachVertex)
								finalNormals.Add(Normals[Faces[vert]]);
						}
						finalFaces.Add(verticesHashMap[Faces[vert]]);
					}

					// faceIndex counts every face, kept or not, so it indexes the original
					// per-face normals.
					if (normalForEachFace)
						finalNormals.Add(Normals[faceIndex]);
				}
				face += Faces[face] + 1;
				faceIndex++;
			}

			// The result is built directly through the constructor, without the validity check;
			// when no face is kept, the mesh is empty.
			var filteredMesh = new NMesh(finalVertices, new List<System.Drawing.Color>() { }, finalNormals, finalFaces);

			return filteredMesh;
		}
	}
}
