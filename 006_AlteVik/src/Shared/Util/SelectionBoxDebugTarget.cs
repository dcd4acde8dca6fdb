/*
 * Holds an immutable description of a block chosen for selection box debugging. Required members
 * must be set in the object initializer, Position is optional, and Facing defaults to "north" when
 * not given.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util
{
    /// <summary>
    /// Read-only summary of a block targeted for selection box debugging.
    /// </summary>
    internal sealed class SelectionBoxDebugTarget
    {
        public required SelectionBoxDebugTargetKind Kind { get; init; }
        public required Block Block { get; init; }
        public BlockPos Position { get; init; }
        public required string Key { get; init; }
        public required string Label { get; init; }
        public string Facing { get; init; } = "north";
        public bool ThreeSlotStall { get; init; }
        public bool HeldBlock { get; init; }
    }
}
