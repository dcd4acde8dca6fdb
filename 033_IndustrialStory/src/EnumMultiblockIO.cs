using System;

namespace IndustrialStory;

/// <summary>
/// IO direction flags for a multiblock controller's port definitions.
/// OR together to allow bidirectional ports (e.g. ItemInput | ItemOutput).
/// </summary>
[Flags]
public enum EnumMultiblockIO
{
    /// <summary>
    /// Each port value is a separate bit so one port can combine several directions.
    /// </summary>
    None        = 0,
    ItemInput   = 1,
    ItemOutput  = 2,
    FuelInput   = 4,
    AirInput    = 8,
    Interaction = 16,
    MetalOutput = 32
}
