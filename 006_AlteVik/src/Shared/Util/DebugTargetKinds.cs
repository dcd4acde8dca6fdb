/*
 * Two enums whose first three members share names and implicit values 0–2.
 */
namespace AlteVik.Shared.Util;

public enum SelectionBoxDebugTargetKind
{
    LargeBarrel,
    ProduceStall,
    RuntimeBlock,
    WorkbenchToolSlots
}

public enum BlockPlacementDebugTargetKind
{
    LargeBarrel,
    ProduceStall,
    RuntimeBlock
}
