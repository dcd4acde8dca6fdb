using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DarkVision;

internal enum PatchOp { InsertAfter, InsertBefore, Replace }
internal enum MatchMode { Literal, Regex }

/// <summary>
/// Fields are filled by PatchParser; Expect is the exact number of matches required.
/// </summary>
internal struct PatchDef
{
    public string Name;
    public PatchOp Op;
    public MatchMode Match;
    public RegexOptions Flags;
    public int Expect;
    public string Pattern;
    public string Content;
}

/// <summary>
/// All patches from one file, applied in file order.
/// </summary>
internal struct PatchGroup
{
    public bool Atomic;
    public string SourcePath;
    public List<PatchDef> Patches;
}
