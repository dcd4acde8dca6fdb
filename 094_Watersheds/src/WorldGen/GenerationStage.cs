/*
 * Orders the stages a watershed passes through, numbered 0 to 14, with the large-scale sequence
 * before the small-scale one. Each ProtoEnum name matches its member. Protobuf stores the integer,
 * so renumbering or reordering members changes how saved stages read back.
 */
using ProtoBuf;

namespace Watersheds.WorldGen;

/// <summary>
/// Represents each stage a Watershed will take to complete
/// </summary>
[ProtoContract]
public enum GenerationStage
{
	[ProtoEnum(Name = "NotStarted")]
	NotStarted = 0,

	// ==================== LARGE SCALE (FIRST) ====================
	[ProtoEnum(Name = "SmallSlopeSample")]
	SmallSlopeSample = 1,

	[ProtoEnum(Name = "LargeSlopeSample")]
	LargeSlopeSample = 2,

	[ProtoEnum(Name = "LargeDrainPressure")]
	LargeDrainPressure = 3,

	[ProtoEnum(Name = "LargeWaterFlow")]
	LargeWaterFlow = 4,

	[ProtoEnum(Name = "LargeMainStreamPathing")]
	LargeMainStreamPathing = 5,

	[ProtoEnum(Name = "LargeMainStreamValidation")]
	LargeMainStreamValidation = 6,

	[ProtoEnum(Name = "LargeTributaryStream")]
	LargeTributaryStream = 7,

	[ProtoEnum(Name = "LargeFinalPreparation")]
	LargeFinalPreparation = 8,

	// ==================== SMALL SCALE (SECOND) ====================
	[ProtoEnum(Name = "SmallDrainPressure")]
	SmallDrainPressure = 9,

	[ProtoEnum(Name = "SmallWaterFlow")]
	SmallWaterFlow = 10,

	[ProtoEnum(Name = "SmallMainStreamPathing")]
	SmallMainStreamPathing = 11,

	[ProtoEnum(Name = "SmallMainStreamValidation")]
	SmallMainStreamValidation = 12,

	[ProtoEnum(Name = "SmallTributaryStream")]
	SmallTributaryStream = 13,

	[ProtoEnum(Name = "SmallFinalPreparation")]
	SmallFinalPreparation = 14
}
