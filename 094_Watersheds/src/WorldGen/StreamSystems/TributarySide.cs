using ProtoBuf;

namespace Watersheds.WorldGen.StreamSystems;

/// <summary>
/// Side of a parent stream's near bank on which a tributary emerges. A stream's
/// left is defined relative to its own downstream facing direction — i.e., as
/// looking from the parent's source toward its mouth, the bank on your left.
/// </summary>
[ProtoContract]
public enum TributarySide
{
	/// <summary>Tributary branches off the parent's left bank (relative to the parent's downstream facing).</summary>
	[ProtoEnum]
	Left,

	/// <summary>Tributary branches off the parent's right bank.</summary>
	[ProtoEnum]
	Right,

	/// <summary>
	/// Side has not been computed for this tributary.
	/// </summary>
	[ProtoEnum]
	Unspecified,
}
