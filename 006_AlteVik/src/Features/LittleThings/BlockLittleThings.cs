/*
 * Defines a placeable shelf block with three stacked compartments, each chosen by its own
 * selection box. The facing comes from the block code's last variant and picks one of four box
 * sets, which are rotated once from the north set. Right-clicks are resolved to a compartment
 * index and routed through StorageInteractionUtil to the block entity's put and take methods. On
 * the server, a block entity is created on demand if none exists. Light color comes from the block
 * entity, and wrench rotation swaps in the block variant for the rotated code.
 */
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.LittleThings;

public sealed class BlockLittleThings : Block, IWrenchOrientable
{
    /// <summary>
    /// Matches the number of boxes in NorthBoxes and bounds every compartment index accepted below.
    /// </summary>
    public const int CompartmentCount = 3;
    internal static readonly Cuboidf[] NorthBoxes = BuildNorthBoxes();
    /// <summary>
    /// Rotated copies are built once by quarter turns, 1 for east, 2 for south and 3 for west.
    /// </summary>
    private static readonly Cuboidf[] EastBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 1);
    private static readonly Cuboidf[] SouthBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 2);
    private static readonly Cuboidf[] WestBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 3);

    /// <summary>
    /// Stays null on the server, because OnLoaded returns before assigning it there;
    /// GetPlacedBlockInteractionHelp then falls back to the base help.
    /// </summary>
    private WorldInteraction[] interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        PlacedPriorityInteract = true;
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        var previewStacks = BuildAcceptedPreviewStacks(api);
        this.interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "littlethings",
            previewStacks,
            StorageInteractionHelpKinds.AddAndTake);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer)
    {
        if (this.interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        // The shelf's own add and take hints come first, followed by the base block's hints.
        return this.interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    /// <summary>
    /// Lets each compartment box be hit separately, so blockSel.SelectionBoxIndex can name the
    /// compartment directly.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return this.GetSelectionBoxesForFacing();
    }

    public override byte[] GetLightHsv(IBlockAccessor blockAccessor, BlockPos pos, ItemStack stack = null)
    {
        // A null position, or a missing block entity, falls back to the block's own light.
        if (pos != null
            && blockAccessor.GetBlockEntity(pos) is BlockEntityLittleThings be)
        {
            return be.GetLightHsv();
        }

        return base.GetLightHsv(blockAccessor, pos, stack);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityLittleThings;
        if (be == null)
        {
            // Only the server spawns the missing entity. It marks it dirty so the entity reaches
            // clients, then fetches it again for this click.
            if (this.api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityLittleThings", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityLittleThings;
            }

            if (be == null)
            {
                // The click is still reported as handled when no entity is available, which is the
                // case on the client before sync.
                return true;
            }
        }

        var compartmentIndex = this.ResolveCompartmentIndex(blockSel);
        if (compartmentIndex < 0 || compartmentIndex >= BlockLittleThings.CompartmentCount)
        {
            return true;
        }

        var activeStack = player.InventoryManager?.ActiveHotbarSlot;
        // Every callback is bound to the same compartment index, so checks, puts, takes and the
        // take size all refer to one compartment.
        return StorageInteractionUtil.HandleAddTake(
            this.api,
            this,
            player,
            activeStack,
            stack => be.CanAcceptInCompartment(stack, compartmentIndex),
            (slot, quantity) => be.TryPut(slot, compartmentIndex, quantity),
            quantity => be.TryTake(player, compartmentIndex, quantity),
            () => be.GetTakeStackSize(compartmentIndex));
    }

    public void Rotate(EntityAgent byEntity, BlockSelection blockSel, int dir)
    {
        if (this.api == null || blockSel == null)
        {
            return;
        }

        // Turns the wrench step into degrees, for example dir 1 gives 90 and dir -1 gives -90.
        var rotatedCode = this.GetRotatedBlockCode(dir * 90);
        var rotatedBlock = this.api.World.GetBlock(rotatedCode);
        // Does nothing when no block exists for the rotated code or when it resolves back to this
        // same block.
        if (rotatedBlock == null || rotatedBlock.Id == Id)
        {
            return;
        }

        this.api.World.BlockAccessor.ExchangeBlock(rotatedBlock.Id, blockSel.Position);
    }

    /// <summary>
    /// Scans all collectibles in registry order and keeps those the block entity accepts. It stops
    /// after 18, so the interaction help shows a bounded preview set.
    /// </summary>
    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            var stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };
            if (stack == null || !BlockEntityLittleThings.IsAcceptedContent(stack))
            {
                continue;
            }

            stacks.Add(stack);
            if (stacks.Count >= 18)
            {
                break;
            }
        }

        return stacks.ToArray();
    }

    /// <summary>
    /// Prefers the engine's box index. Otherwise it tests the hit point against this facing's boxes
    /// with inclusive bounds and takes the first match. For example, on the north facing a hit at
    /// (0.3, 0.45, 0.3) lies only in box 1. A point shared by two boxes resolves to the lower
    /// index, and a miss returns -1.
    /// </summary>
    private int ResolveCompartmentIndex(BlockSelection blockSel)
    {
        if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < BlockLittleThings.CompartmentCount)
        {
            return blockSel.SelectionBoxIndex;
        }

        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        var boxes = this.GetSelectionBoxesForFacing();
        var x = (float)blockSel.HitPosition.X;
        var y = (float)blockSel.HitPosition.Y;
        var z = (float)blockSel.HitPosition.Z;
        for (var i = 0; i < boxes.Length; i++)
        {
            var box = boxes[i];
            if (x >= box.X1 && x <= box.X2 && y >= box.Y1 && y <= box.Y2 && z >= box.Z1 && z <= box.Z2)
            {
                return i;
            }
        }

        return -1;
    }

    private Cuboidf[] GetSelectionBoxesForFacing()
    {
        // Any last variant other than east, south or west, including a missing one, uses the north
        // boxes.
        var facing = this.Code.EndVariant();
        return facing switch
        {
            "east" => EastBoxes,
            "south" => SouthBoxes,
            "west" => WestBoxes,
            _ => NorthBoxes
        };
    }

    /// <summary>
    /// The three boxes share one horizontal footprint and differ only in height, with the highest
    /// first, so index 0 is the top compartment.
    /// </summary>
    private static Cuboidf[] BuildNorthBoxes()
    {
        return
        [
            BlockBoxUtil.Box(0.0780625f, 0.71875f, 0.0780625f, 0.5936875f, 0.8203125f, 0.5936875f),
            BlockBoxUtil.Box(0.0780625f, 0.40625f, 0.0780625f, 0.5936875f, 0.5078125f, 0.5936875f),
            BlockBoxUtil.Box(0.0780625f, 0.09375f, 0.0780625f, 0.5936875f, 0.1953125f, 0.5936875f)
        ];
    }
}
