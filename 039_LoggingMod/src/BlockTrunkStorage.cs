/*
 * A four-slot rack whose contents live in a BETrunkStorage block entity. Right-click with an empty
 * hand pops one trunk to the player, and right-click with a loggingmod treetrunk block stores the
 * whole held stack. World changes happen only on the server, while the client only plays the arm
 * animation. Contents move between the block entity and item stacks on placement (FromItemStack)
 * and pick-block (ToItemStack). Breaking spawns each stored trunk as a loose item, while GetDrops
 * yields only the empty rack.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace LoggingMod;

/// <summary>
/// Multi-slot horizontal tree trunk storage rack (1×4).
///
/// Right-click with an empty hand takes out a stored trunk.
/// Right-click while holding a trunk stores it if there is a free slot.
/// </summary>
public class BlockTrunkStorage : Block
{
    /// <summary>
    /// Checked against be.TrunkCount before a push, so a fifth trunk is refused here.
    /// </summary>
    public const int MaxSlots = 4;

    // ------------------------------------------------------------------
    // Acceptance filter — override for species filters.
    // Default: accept everything.
    // ------------------------------------------------------------------
    protected virtual bool CanStoreTrunk(ItemStack trunk) => true;

    // ------------------------------------------------------------------
    // Placement
    // ------------------------------------------------------------------

    public override bool DoPlaceBlock(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel,
        ItemStack byItemStack)
    {
        // The base placement must succeed first, because the block entity that receives the stored
        // trunks only exists after it.
        if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack))
            return false;

        // Stacks without attributes leave the new rack empty.
        if (byItemStack?.Attributes != null
            && world.BlockAccessor.GetBlockEntity(blockSel.Position) is BETrunkStorage be)
        {
            be.FromItemStack(byItemStack);
            be.MarkDirty();
        }

        return true;
    }

    // ------------------------------------------------------------------
    // Interaction
    // ------------------------------------------------------------------

    public override bool OnBlockInteractStart(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BETrunkStorage be)
            return base.OnBlockInteractStart(world, byPlayer, blockSel);

        ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
        ItemStack heldStack = heldSlot?.Itemstack;

        bool isEmpty = be.TrunkCount == 0;
        // Uses >= so any count of four or more counts as full.
        bool isFull = be.TrunkCount >= MaxSlots;

        if (heldStack == null)
        {
            // Hand is empty → extract a trunk (if any)
            if (!isEmpty && world.Side == EnumAppSide.Server)
            {
                // Runs only on the server when at least one trunk is stored, so PopTrunk always
                // has something to return here.
                ItemStack trunk = be.PopTrunk();
                be.MarkDirty();

                // If giving fails, or leaves part of the stack behind, the rest is dropped just
                // above the block's top face.
                if (!byPlayer.InventoryManager.TryGiveItemstack(trunk) || trunk.StackSize > 0)
                {
                    world.SpawnItemEntity(
                        trunk,
                        blockSel.Position.ToVec3d().Add(0.5, 1.0, 0.5));
                }

                world.PlaySoundAt(
                    new AssetLocation("sounds/block/wood"),
                    blockSel.Position, 0, byPlayer, true, 16, 0.75f);
            }
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
            return true;
        }

        // Hand contains something
        AssetLocation code = heldStack.Block?.Code;
        // Only blocks in the loggingmod domain whose path starts with "treetrunk" are accepted.
        // Logs and other items fall through to the final return false.
        if (code?.Domain == "loggingmod" && code.Path.StartsWith("treetrunk"))
        {
            if (world.Side == EnumAppSide.Server)
            {
                // On the server, a full rack or a stack rejected by CanStoreTrunk returns false,
                // so the click is not consumed.
                if (isFull) return false;
                if (!CanStoreTrunk(heldStack)) return false; // species/type not accepted

                // A clone is stored because TakeOutWhole then removes the whole stack from the
                // hand slot. For example, a held stack of 2 goes into one slot with StackSize 2.
                be.PushTrunk(heldStack.Clone());
                be.MarkDirty();
                heldSlot.TakeOutWhole();
                heldSlot.MarkDirty();

                world.PlaySoundAt(
                    new AssetLocation("sounds/block/wood"),
                    blockSel.Position, 0, byPlayer, true, 16, 0.75f);
            }
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
            return true;
        }

        return false; // Not a valid trunk — pass through
    }

    // ------------------------------------------------------------------
    // Drops — preserve stored trunks when broken (don't lose contents)
    // ------------------------------------------------------------------

    public override void OnBlockBroken(
        IWorldAccessor world,
        BlockPos pos,
        IPlayer byPlayer,
        float dropQuantityMultiplier = 1f)
    {
        // If the storage block is destroyed, spawn the stored trunks on the ground
        if (world.Side == EnumAppSide.Server
            && world.BlockAccessor.GetBlockEntity(pos) is BETrunkStorage be)
        {
            // The stored trunks are read before the base call breaks the block, and each is
            // spawned at the block's centre.
            foreach (ItemStack trunk in be.GetStoredTrunks())
            {
                world.SpawnItemEntity(trunk, pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }
        }

        base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }

    /// <summary>
    /// Always return just the storage rack itself as a drop from breaking — the stored
    /// trunks get spawned as world items by OnBlockBroken above.
    /// </summary>
    public override ItemStack[] GetDrops(
        IWorldAccessor world,
        BlockPos pos,
        IPlayer byPlayer,
        float dropQuantityMultiplier = 1f)
    {
        // The contents are left out here because OnBlockBroken has already spawned them, so they
        // are not dropped twice.
        return new ItemStack[] { new ItemStack(this, 1) };
    }

    /// <summary>Preserve stored trunks on pick-up (middle-click copy).</summary>
    public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
    {
        if (world.BlockAccessor.GetBlockEntity(pos) is BETrunkStorage be)
        {
            ItemStack stack = new ItemStack(this, 1);
            // Writes the stored trunks into the new stack's attributes. DoPlaceBlock reads them
            // back with FromItemStack when the copied rack is placed.
            be.ToItemStack(stack);
            return stack;
        }
        return base.OnPickBlock(world, pos);
    }

    // ------------------------------------------------------------------
    // Interaction help
    // ------------------------------------------------------------------

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer)
    {
        // The help entries are built once per API under this cache key, and the base entries are
        // appended after them. The oak trunk stack is only a sample item shown next to the store
        // action.
        return ObjectCacheUtil.GetOrCreate(
            world.Api,
            "loggingmod-wi-trunkstorage",
            () => new WorldInteraction[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-trunkstorage-store",
                    MouseButton    = EnumMouseButton.Right,
                    Itemstacks     = new ItemStack[]
                    {
                        new ItemStack(world.GetBlock(
                            new AssetLocation("loggingmod:treetrunk-oak-xs-no-north")))
                    }
                },
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-trunkstorage-retrieve",
                    MouseButton    = EnumMouseButton.Right,
                    RequireFreeHand = true
                }
            })
        .Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }
}
