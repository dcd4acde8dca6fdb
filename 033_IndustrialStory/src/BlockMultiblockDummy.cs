/*
 * Block for the non-core positions of a multiblock. It finds the core through the CorePos of the
 * BEMultiblockDummy at its own position, then forwards name, info text and interaction to the
 * block found there. When that entity is missing, or the core position is empty or holds another
 * dummy, it falls back to the base Block behavior. Breaking a dummy on the server asks the core
 * block's MultiblockBehavior to dismantle the structure, and the drops come from the block the
 * dummy replaced.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace IndustrialStory;

/// <summary>
/// Block for multiblock dummy positions that redirect interactions to the core
/// </summary>
public class BlockMultiblockDummy : Block
{
    /// <summary>
    /// I/O type of this dummy position
    /// </summary>
    public EnumMultiblockIO IOType { get; private set; }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        // Parse IO type from attributes if defined
        if (Attributes != null && Attributes["ioType"].Exists)
        {
            // Parsing ignores case. A value that matches no enum name leaves IOType unchanged
            // rather than failing the load.
            if (System.Enum.TryParse<EnumMultiblockIO>(Attributes["ioType"].AsString("None"), true, out var ioType))
            {
                IOType = ioType;
            }
        }
    }

    /// <summary>
    /// Gets the core block entity from this dummy position
    /// </summary>
    private Block? GetCoreBlock(IWorldAccessor world, BlockPos pos, out BlockPos corePos)
    {
        // The out parameter must be assigned on every path, so callers get a null corePos whenever
        // the method returns null.
        corePos = null;
        if (world.BlockAccessor.GetBlockEntity(pos) is not BEMultiblockDummy dummyEntity)
            return null;

        corePos = dummyEntity.CorePos;

        var coreBlock = world.BlockAccessor.GetBlock(corePos);
        // Rejecting a dummy at the computed core position stops the redirects below from handing
        // the call to another dummy. Callers then fall back to the base handling.
        if (coreBlock == null || coreBlock is BlockMultiblockDummy)
            return null;

        return coreBlock;
    }

    public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
    {
        if (GetCoreBlock(world, pos, out var corePos) is Block coreBlock)
        {
            return coreBlock.GetPlacedBlockName(world, corePos);
        }
        return base.GetPlacedBlockName(world, pos);
    }

    public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
    {
        if (GetCoreBlock(world, pos, out var corePos) is Block coreBlock)
        {
            return coreBlock.GetPlacedBlockInfo(world, corePos, forPlayer);
        }
        return base.GetPlacedBlockInfo(world, pos, forPlayer);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        // Redirect to core block
        if (GetCoreBlock(world, blockSel.Position, out var corePos) is Block coreBlock)
        {
            // Create a new blockSel pointing to the core
            var coreSelection = new BlockSelection
            {
                Position = corePos,
                Face = blockSel.Face,
                HitPosition = blockSel.HitPosition,
                SelectionBoxIndex = blockSel.SelectionBoxIndex
            };

            return coreBlock.OnBlockInteractStart(world, byPlayer, coreSelection);
        }
        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        // Break the entire multiblock
        if (world.BlockAccessor.GetBlockEntity(pos) is BEMultiblockDummy dummyEntity)
        {
            // Dismantling runs only on the server. On the client this dummy just goes through the
            // base break.
            if (world.Side == EnumAppSide.Server)
            {
                // Remove the entire multiblock from the core
                var corePos = dummyEntity.CorePos;
                var coreBlock = world.BlockAccessor.GetBlock(corePos);
                var multiblockBehavior = coreBlock?.GetBehavior<MultiblockBehavior>();
                // The dummy's own position is passed along with the core position. If the core
                // block is gone or has no MultiblockBehavior, the null-conditional calls skip
                // dismantling and only this dummy is broken.
                multiblockBehavior?.DismantleMultiblock(world, corePos, pos);
            }
        }

        // Break this dummy block
        base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        if (world.BlockAccessor.GetBlockEntity(pos) is BEMultiblockDummy dummyEntity && dummyEntity.OriginalBlockId != 0)
        {
            var originalBlock = world.GetBlock(dummyEntity.OriginalBlockId);
            if (originalBlock != null)
            {
                // Drops are computed by the replaced block, but at the dummy's position, with the
                // same player and multiplier.
                return originalBlock.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            }
        }
        // When there is no dummy entity or no recorded original block, nothing drops, so the dummy
        // block itself never drops.
        return new ItemStack[0];
    }
}
