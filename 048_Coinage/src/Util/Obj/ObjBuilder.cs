/*
 * Accumulates triangles in pixel units and renders them as Wavefront OBJ text. Every face appends
 * three fresh vertices with no deduplication, so one 1-based index addresses a vertex's position,
 * UV and normal alike. On output positions are divided by _div and shifted by -0.5 (with _div =
 * 16, pixel 8 becomes 0), UVs are only divided, and normals are written as given; InvariantCulture
 * keeps '.' as the decimal separator.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Coinage.Database;
using Vintagestory.API.MathTools;

namespace Coinage.Util.Obj;

internal sealed class ObjBuilder
{
	private const float OBJ_TESSELATOR_OFFSET = -0.5f;
	private readonly string _name;
	private readonly float _div;

	private readonly List<FastVec3f> _vertices = [];
	private readonly List<FastVec2f> _uvs = [];
	private readonly List<FastVec3f> _normals = [];

	private readonly List<(int a, int b, int c)> _faces = [];

	public ObjBuilder(string name, float div = 16f)
	{
		_name = name;
		_div = div;
	}

	private int AddVertex(ObjVertexGroup g)
	{
		// Store references
		_vertices.Add(g.Vertex);
		_uvs.Add(g.TexCoord);
		_normals.Add(g.Normal);

		// OBJ indices are 1-based
		return _vertices.Count;
	}

	public void AddFace(ObjVertexGroup a, ObjVertexGroup b, ObjVertexGroup c)
	{
		var ia = AddVertex(a);
		var ib = AddVertex(b);
		var ic = AddVertex(c);

		_faces.Add((ia, ib, ic));
	}

	/// <summary>
	/// Splits quad a, b, c, d into triangles a-b-c and a-c-d, keeping the quad's winding; a and c
	/// are stored twice.
	/// </summary>
	public void AddQuad(ObjVertexGroup a, ObjVertexGroup b, ObjVertexGroup c, ObjVertexGroup d)
	{
		AddFace(a, b, c);
		AddFace(a, c, d);
	}

	public override string ToString()
	{
		var sb = new StringBuilder();

		sb.AppendLine($"# {_name}");

		// Vertices (/div and -0.5f via tesselator, since the v/t calculations are measured in pixels)
		foreach (var v in _vertices)
			sb.AppendLine(
				$"v {(v.X / _div + OBJ_TESSELATOR_OFFSET).ToString(CultureInfo.InvariantCulture)} " +
				$"{(v.Y / _div + OBJ_TESSELATOR_OFFSET).ToString(CultureInfo.InvariantCulture)} " +
				$"{(v.Z / _div + OBJ_TESSELATOR_OFFSET).ToString(CultureInfo.InvariantCulture)}");

		// Texture coordinates
		foreach (var t in _uvs)
			sb.AppendLine(
				$"vt {(t.X / _div).ToString(CultureInfo.InvariantCulture)} " +
				$"{(t.Y / _div).ToString(CultureInfo.InvariantCulture)}");

		// Normals
		foreach (var n in _normals)
			sb.AppendLine(
				$"vn {n.X.ToString(CultureInfo.InvariantCulture)} " +
				$"{n.Y.ToString(CultureInfo.InvariantCulture)} " +
				$"{n.Z.ToString(CultureInfo.InvariantCulture)}");

		// Faces (all three indices of each vertex identical)
		foreach (var (a, b, c) in _faces)
			sb.AppendLine($"f {a}/{a}/{a} {b}/{b}/{b} {c}/{c}/{c}");

		return sb.ToString();
	}
}
