namespace Coinage.Util.Obj;

internal readonly struct ObjIndex
{
	public readonly int V;  // position index
	public readonly int VT; // texcoord index
	public readonly int VN; // normal index

	public ObjIndex(int v, int vt, int vn)
	{
		V = v;
		VT = vt;
		VN = vn;
	}

	/// <summary>
	/// Formats the three indices in OBJ face notation, v/vt/vn.
	/// </summary>
	public override string ToString() => $"{V}/{VT}/{VN}";
}
