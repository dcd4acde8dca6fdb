/*
 * Finds thermal emitters in the block entities next to a fixed position, checking only the
 * directions given at construction. GetMaxAdjacentTemperature reports the hottest neighbor's
 * output after a 5 percent transfer loss, and never returns less than the ambient value passed in.
 * GetHeatSourceInDirection returns the emitter on one side, or null if there is none.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace ObteLix.Core;

public class ThermalNetworkNode
{
    private const float HEAT_TRANSFER_EFFICIENCY = 0.95f;
    private readonly BlockPos position;
    private readonly IWorldAccessor world;
    private readonly List<BlockFacing> connectionDirections;

    public ThermalNetworkNode(BlockPos pos, IWorldAccessor world, params BlockFacing[] directions)
    {
        position = pos;
        this.world = world;
        connectionDirections = new List<BlockFacing>(directions);
    }

    public int GetMaxAdjacentTemperature(int ambientTemp)
    {
        int maxTemp = ambientTemp;

        foreach (var dir in connectionDirections)
        {
            // The position is copied so that adding the facing does not move the stored node
            // position.
            var neighborPos = position.Copy();
            neighborPos.Add(dir);

            var neighborBE = world.BlockAccessor.GetBlockEntity(neighborPos) as IThermalEmitter;
            if (neighborBE != null)
            {
                // Truncated toward zero: a neighbor at 21 gives (int)19.95 = 19, which would lose
                // to a 20 ambient.
                int incomingTemp = (int)(neighborBE.GetThermalOutput() * HEAT_TRANSFER_EFFICIENCY);
                if (incomingTemp > maxTemp)
                    maxTemp = incomingTemp;
            }
        }

        return maxTemp;
    }

    public IThermalEmitter GetHeatSourceInDirection(BlockFacing direction)
    {
        var checkPos = position.Copy();
        checkPos.Add(direction);
        return world.BlockAccessor.GetBlockEntity(checkPos) as IThermalEmitter;
    }
}
