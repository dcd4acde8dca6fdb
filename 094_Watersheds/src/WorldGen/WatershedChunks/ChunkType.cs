using ProtoBuf;

namespace Watersheds.WorldGen.WatershedChunks;

/// <summary>
/// Serialized by name; RIVER_DRAIN comes last so that adding it left the earlier members unchanged.
/// </summary>
[ProtoContract]
public enum ChunkType
{
	[ProtoEnum(Name = "PRE_GENERATION")]
	PRE_GENERATION,

	[ProtoEnum(Name = "LAND")]
    LAND,

	[ProtoEnum(Name = "DRAIN")]
    DRAIN,

	[ProtoEnum(Name = "OUT_OF_BOUNDS")]
	OUT_OF_BOUNDS,

	/// <summary>
	/// Chunk type for virtual drain chunks at outer visible boundaries.
	/// </summary>
	[ProtoEnum(Name = "RIVER_DRAIN")]
	RIVER_DRAIN
}
