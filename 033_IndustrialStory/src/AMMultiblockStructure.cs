using System.Collections.Generic;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;

namespace IndustrialStory;

/// <summary>
/// Extended MultiblockStructure with dummy position and I/O type information
/// </summary>
public class AMMultiblockStructure : MultiblockStructure
{
    /// <summary>
    /// I/O configuration for each position
    /// </summary>
    public Dictionary<int, EnumMultiblockIO> IOTypes { get; set; } = new Dictionary<int, EnumMultiblockIO>();

    /// <summary>
    /// Gets positions for all dummy blocks relative to core position
    /// </summary>
    public List<(BlockPos dummyPos, Vec3i offsetToCore, EnumMultiblockIO ioType)> GetDummyPositions(BlockPos corePos)
    {
        var result = new List<(BlockPos, Vec3i, EnumMultiblockIO)>();

        if (TransformedOffsets == null)
            return result;

        // Offsets are looked up by list index, so IOTypes keys must follow the order of
        // TransformedOffsets.
        for (int i = 0; i < TransformedOffsets.Count; i++)
        {
            var offset = TransformedOffsets[i];
            var dummyPos = corePos.AddCopy(offset.X, offset.Y, offset.Z);
            // Negated offset points from the dummy back to the core, e.g. offset (1,0,-2) gives
            // (-1,0,2).
            var offsetToCore = new Vec3i(-offset.X, -offset.Y, -offset.Z);
            // Positions without an entry in IOTypes count as having no I/O.
            var ioType = IOTypes.TryGetValue(i, out var type) ? type : EnumMultiblockIO.None;
            result.Add((dummyPos, offsetToCore, ioType));
        }

        return result;
    }

    /// <summary>
    /// Gets the I/O type at a specific index in the structure
    /// </summary>
    public EnumMultiblockIO GetIOTypeAtIndex(int index)
    {
        return IOTypes.TryGetValue(index, out var type) ? type : EnumMultiblockIO.None;
    }

    /// <summary>
    /// Gets the I/O type at a specific transformed offset
    /// </summary>
    public EnumMultiblockIO GetIOTypeAtOffset(int x, int y, int z)
    {
        if (TransformedOffsets == null)
            return EnumMultiblockIO.None;

        // Linear search; the first match decides if an offset appears twice.
        for (int i = 0; i < TransformedOffsets.Count; i++)
        {
            var offset = TransformedOffsets[i];
            if (offset.X == x && offset.Y == y && offset.Z == z)
            {
                return GetIOTypeAtIndex(i);
            }
        }

        return EnumMultiblockIO.None;
    }
}
