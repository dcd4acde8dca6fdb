using ProtoBuf;

namespace Watersheds.BlockEntities;

/// <summary>
/// Animation/logic state shared by both role entities (upper well and well pulley).
/// </summary>
public enum WellPulleyAnimState
{
	/// <summary>Resting.</summary>
	Idle = 0,

	/// <summary>Moving downward. Transitions to InWater when the tip reaches the water surface.</summary>
	Lowering,

	/// <summary>Submerged and collecting water.</summary>
	InWater,

	/// <summary>Moving upward. Transitions to Idle when the tip arrives at the idle position.</summary>
	Raising,

	/// <summary>
	/// A busy state that has been suspended; resuming restores the interrupted busy state.
	/// </summary>
	Paused,
}
