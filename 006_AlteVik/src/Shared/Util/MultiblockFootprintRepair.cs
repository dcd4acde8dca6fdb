/*
 * On the server, walks a controller block's multiblock footprint and fills each eligible gap with
 * the game's monolithic multiblock filler block for that offset. The controller's own position,
 * existing BlockMultiblock parts, and blocks the controller cannot replace are left as they are.
 * Any other position gets the filler whose code encodes its offset from the controller.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Shared.Util;

public static class MultiblockFootprintRepair
{
    public static void EnsureMonolithicFootprint(ICoreAPI api, Block? controllerBlock, BlockPos? controllerPos)
    {
        // Runs only on the server side, and only for a block that has a BlockBehaviorMultiblock.
        if (api?.Side != EnumAppSide.Server || controllerBlock == null)
        {
            return;
        }

        if (controllerBlock.GetBehavior<BlockBehaviorMultiblock>() is not BlockBehaviorMultiblock multiblock)
        {
            return;
        }

        multiblock.IterateOverEach(controllerPos!, pos =>
        {
            if (pos.Equals(controllerPos!))
            {
                return true;
            }

            var existing = api.World.BlockAccessor.GetBlock(pos);
            if (existing is BlockMultiblock)
            {
                return true;
            }

            // Occupied positions the controller could not be placed over are left alone, so no
            // unrelated block is overwritten.
            if (!existing.IsReplacableBy(controllerBlock))
            {
                return true;
            }

            // Example: offset (1, 0, -2) gives game:multiblock-monolithic-p1-0-n2.
            var offsetPos = GetMonolithicOffsetCode(controllerPos!, pos);
            var restored = api.World.GetBlock(offsetPos);
            // If no block is registered under that code, or its id is 0, the position is left
            // unchanged.
            if (restored != null && restored.Id > 0)
            {
                api.World.BlockAccessor.SetBlock(restored.Id, pos);
            }

            return true;
        });
    }

    private static AssetLocation GetMonolithicOffsetCode(BlockPos controllerPos, BlockPos targetPos)
    {
        var dx = targetPos.X - controllerPos.X;
        var dy = targetPos.Y - controllerPos.Y;
        var dz = targetPos.Z - controllerPos.Z;

        return new AssetLocation($"game:multiblock-monolithic-{EncodeOffset(dx)}-{EncodeOffset(dy)}-{EncodeOffset(dz)}");
    }

    /// <summary>
    /// Zero becomes "0", positive values get a "p" prefix and negative values an "n" prefix with
    /// the absolute value, so the code has no minus sign.
    /// </summary>
    private static string EncodeOffset(int value)
    {
        if (value == 0)
        {
            return "0";
        }

        if (value > 0)
        {
            return $"p{value}";
        }

        return $"n{Math.Abs(value)}";
    }
}
