using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace LoggingMod;

/// <summary>
/// Base class for all custom workstation blocks.
/// Handles placement, trunk/log loading from the player's hand, and
/// hold-to-work tool interactions.
/// </summary>
public abstract class BlockWorkstation : Block
{
    // Hold right-click duration in seconds
    private const float InteractDuration = 0.75f;

    // ------------------------------------------------------------------
    // Abstract: implemented by the concrete workstations
    //
    // Called on the SERVER when the player holds right-click for
    // InteractDuration seconds with an item in the active slot.
    //
    // world    - the world
    // byPlayer - the interacting player
    // blockSel - the block selection (position, etc.)
    // be       - the workstation block entity
    // toolSlot - the player's active hotbar slot
    // toolStack- shortcut for toolSlot.Itemstack
    // ------------------------------------------------------------------
    protected abstract bool ProcessWithTool(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel,
        BEWorkstation be,
        ItemSlot toolSlot,
        ItemStack toolStack);

    // ------------------------------------------------------------------
    // Shared helpers
    // ------------------------------------------------------------------

    protected static void SpawnTowardPlayer(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockPos fromPos,
        ItemStack output)
    {
        // Spawn above the top of the block, not at the player.
        Vec3d spawnAt = fromPos.ToVec3d().Add(0.5, 1.2, 0.5);

        // Velocity points toward the player.
        Vec3d eyePos = byPlayer.Entity.Pos.XYZ.Add(0, byPlayer.Entity.LocalEyePos.Y * 0.5, 0);
        // The unit direction scaled by 0.15 keeps the throw speed the same whatever the player's
        // distance.
        Vec3d motion = eyePos.Sub(spawnAt).Normalize().Mul(0.15);

        // The spawn point sits 1.2 blocks above the block origin so the output clears the
        // workstation top.
        world.SpawnItemEntity(output, spawnAt, motion);
    }

    // ------------------------------------------------------------------
    // Placement
    // ------------------------------------------------------------------

    public override bool DoPlaceBlock(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel,
        ItemStack byItemStack)
    {
        // Attribute transfer happens only after a successful base placement.
        if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack))
            return false;

        // Transfer any attribute data stored in the item (e.g. pre-loaded virtual inventory)
        // to the newly placed block entity.
        if (byItemStack != null
            && world.BlockAccessor.GetBlockEntity(blockSel.Position) is BEWorkstation be)
        {
            // Loads the station inventory straight from the item attributes written by GetSelfDrop
            // or ToTreeAttributes.
            be.Inventory.FromTreeAttributes(byItemStack.Attributes);
        }

        return true;
    }

    // ------------------------------------------------------------------
    // Interaction (hold-to-complete)
    // ------------------------------------------------------------------

    /// <summary>
    /// Called when the player starts right-clicking.
    ///
    /// Action by active hand contents:
    ///   Empty hand + inventory has content → retrieve all into inventory/world
    ///   Loggingmod treetrunk in hand       → load it into the stand
    ///   Vanilla log in hand                → load those logs into the stand
    ///   Other item in hand                 → start hold-to-work if loaded, else pass through
    /// </summary>
    public override bool OnBlockInteractStart(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BEWorkstation be)
            return base.OnBlockInteractStart(world, byPlayer, blockSel);

        ItemSlot heldSlot  = byPlayer.InventoryManager.ActiveHotbarSlot;
        ItemStack heldStack = heldSlot?.Itemstack;

        // --- Empty hand: retrieve contents ---
        if (heldStack == null)
        {
            if (!be.Inventory.Empty)
            {
                if (world.Side == EnumAppSide.Server)
                {
                    // A missing wood type falls back to oak; a "grown-" prefix is removed so the
                    // name matches block codes, e.g. "grown-pine" becomes "pine".
                    string woodType = be.Inventory.WoodType ?? "oak";
                    if (woodType.StartsWith("grown-")) woodType = woodType.Substring("grown-".Length);
                    int    logCount = be.Inventory.LogCount;

                    ItemStack returnStack;
                    // Contents that came from vanilla logs go back as that many placed logs;
                    // everything else is repacked as one trunk.
                    Block returnBlock = be.Inventory.LoadedFromLogs
                        ? world.GetBlock(new AssetLocation($"game:log-placed-{woodType}-ud"))
                        : null;

                    // Id 0 is treated as a failed lookup, so the trunk path is taken instead.
                    if (returnBlock != null && returnBlock.Id != 0)
                    {
                        returnStack = new ItemStack(returnBlock, logCount);
                    }
                    else
                    {
                        // The size class comes from the log count, so the returned trunk variant
                        // matches how much wood it holds.
                        string sizeClass = BlockTreeTrunk.GetSizeClass(logCount);
                        Block trunkReturn =
                            world.GetBlock(new AssetLocation($"loggingmod:treetrunk-{woodType}-{sizeClass}-no-north"))
                            ?? world.GetBlock(new AssetLocation("loggingmod:treetrunk-oak-xs-no-north"));
                        // If neither trunk block resolves, the inventory is kept and the click is
                        // still consumed.
                        if (trunkReturn == null) return true;

                        returnStack = new ItemStack(trunkReturn, 1);
                        // The full inventory state rides on the single trunk stack, so loading it
                        // back through FromTreeAttributes restores it.
                        be.Inventory.ToTreeAttributes(returnStack.Attributes);
                    }

                    // The return stack is fully built before the inventory is cleared.
                    be.Inventory.Clear();
                    be.InvalidateMesh();
                    be.MarkDirty();

                    if (!byPlayer.InventoryManager.TryGiveItemstack(returnStack))
                        world.SpawnItemEntity(returnStack, blockSel.Position.ToVec3d().Add(0.5, 1.0, 0.5));

                    world.PlaySoundAt(
                        new AssetLocation("sounds/block/wood"),
                        blockSel.Position, 0, byPlayer, true, 16, 0.5f);
                }
                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                return true;
            }
            return false; // empty both → pass through
        }

        // --- Loggingmod treetrunk in hand: load it ---
        if (heldStack.Block?.Code?.Domain == "loggingmod"
            && heldStack.Block.Code.Path.StartsWith("treetrunk"))
        {
            // When the setting is on, a trunk counts as branched if either its variant says "yes"
            // or its stored branchCount is above 0.
            if (LoggingConfig.Current.RequireBranchRemovalForProcessing)
            {
                // Trunks with branches still attached are rejected, either by variant or by
                // the remaining branch count stored on the stack.
                string branchesVariant = heldStack.Block.Variant.ContainsKey("branches")
                    ? heldStack.Block.Variant["branches"] : "no";
                int branchCount = heldStack.Attributes.GetInt("branchCount", 0);
                if (branchesVariant == "yes" || branchCount > 0)
                {
                    if (world.Side == EnumAppSide.Server)
                        (byPlayer as IServerPlayer)?.SendIngameError(
                            "", Lang.Get("loggingmod:treetrunk-branches-first"));
                    // Returning true consumes the click on both sides, so the branched trunk is
                    // not placed or used elsewhere.
                    return true;
                }
            }

            // An occupied station ignores a held trunk but still consumes the click; nothing is
            // replaced or merged.
            if (be.Inventory.Empty)
            {
                if (world.Side == EnumAppSide.Server)
                {
                    be.Inventory.FromTreeAttributes(heldStack.Attributes);
                    be.InvalidateMesh();
                    be.MarkDirty();
                    // One trunk is taken, matching the one set of attributes that is loaded.
                    heldSlot.TakeOut(1);
                    heldSlot.MarkDirty();

                    world.PlaySoundAt(
                        new AssetLocation("sounds/block/wood"),
                        blockSel.Position, 0, byPlayer, true, 16, InteractDuration);
                }
            }
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
            return true;
        }

        // --- Vanilla log in hand: load it ---
        if (IsVanillaLog(heldStack, out string logWoodType))
        {
            // Unlike trunks, logs on an occupied station pass through to normal handling.
            if (!be.Inventory.Empty) return false; // already loaded → pass through
            {
                if (world.Side == EnumAppSide.Server)
                {
                    // At most 16 logs are loaded per click; with 20 held, 16 load and 4 stay in
                    // hand.
                    int loaded = System.Math.Min(heldStack.StackSize, 16);
                    be.Inventory.TrySetLogs(logWoodType, loaded);
                    be.Inventory.LoadedFromLogs = true;
                    be.InvalidateMesh();
                    be.MarkDirty();

                    // TakeOut uses the same clamped count that was loaded, so no logs are created
                    // or lost.
                    heldSlot.TakeOut(loaded);
                    heldSlot.MarkDirty();

                    world.PlaySoundAt(
                        new AssetLocation("sounds/block/wood"),
                        blockSel.Position, 0, byPlayer, true, 16, InteractDuration);
                }
                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                return true;
            }
        }

        // --- Empty station + other item in hand: pass through. ---
        if (be.Inventory.Empty) return false;

        // Occupied station with a non-trunk item starts the hold; OnBlockInteractStep then stops
        // unless the item is a tool.
        return true; // occupied station + other item → start hold-to-work
    }

    /// <summary>
    /// Called repeatedly while the player continues to hold right-click.
    /// Returns false once InteractDuration elapses (triggers OnBlockInteractStop).
    /// </summary>
    public override bool OnBlockInteractStep(
        float secondsUsed,
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel)
    {
        // Stop the hold if the block entity is gone.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BEWorkstation be)
            return false;

        // Stop immediately (return false) if there is nothing to process.
        if (be.Inventory.Empty) return false;

        // Re-read each step, so switching to a non-tool item mid-hold cancels the action.
        ItemSlot   heldSlot  = byPlayer.InventoryManager.ActiveHotbarSlot;
        ItemStack  heldStack = heldSlot?.Itemstack;

        // Stop if the player is not holding a tool.
        if (heldStack?.Collectible?.Tool == null) return false;

        // Keep the arm animation playing for the whole hold duration
        (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);

        // Keep animating until InteractDuration.
        return secondsUsed < InteractDuration;
    }

    /// <summary>
    /// Called when the player releases right-click or the hold duration elapses.
    /// Only processes if nearly the full InteractDuration was spent (not instant-cancel).
    /// </summary>
    public override void OnBlockInteractStop(
        float secondsUsed,
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel)
    {
        // Require at least 0.65 s so that a premature release
        // is not treated as a completed action.
        if (secondsUsed < 0.65f) return;

        // The block entity is looked up again, since it may have changed during the hold.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BEWorkstation be)
            return;

        ItemSlot  heldSlot  = byPlayer.InventoryManager.ActiveHotbarSlot;
        ItemStack heldStack = heldSlot?.Itemstack;

        // Tool type is not checked here; ProcessWithTool gets any held stack and must validate it
        // itself.
        if (heldStack == null) return; // nothing held

        ProcessWithTool(world, byPlayer, blockSel, be, heldSlot, heldStack);
    }

    // ------------------------------------------------------------------
    // Helpers
    // ------------------------------------------------------------------

    /// <summary>
    /// Returns true if the stack is a vanilla placed log in the correct
    /// orientation, and outputs the wood type string (e.g. "pine").
    ///
    /// Vanilla placed-log asset: game:log-placed-{woodType}-ud
    /// where -ud (up-down) is the only orientation supported by stands.
    /// </summary>
    private static bool IsVanillaLog(ItemStack stack, out string woodType)
    {
        // woodType stays null on every false return.
        woodType = null;
        if (stack.Block == null) return false;

        // Direct match: the held block is itself the correct log-placed-...-ud
        string path = stack.Block.Code.Path;
        // Only the up-down orientation is accepted; other placed-log orientations are not
        // loadable.
        if (!path.StartsWith("log-placed-") || !path.EndsWith("-ud")) return false;

        // Takes the middle of the path, e.g. "log-placed-pine-ud" gives "pine".
        woodType = path.Substring("log-placed-".Length,
                                   path.Length - "log-placed-".Length - "-ud".Length);
        return true;
    }

    public override ItemStack[] GetDrops(
        IWorldAccessor world,
        BlockPos pos,
        IPlayer byPlayer,
        float dropQuantityMultiplier = 1f)
    {
        // A loaded station drops itself with its contents encoded, rather than the plain base
        // drops.
        if (world.BlockAccessor.GetBlockEntity(pos) is BEWorkstation be && !be.Inventory.Empty)
            return new[] { be.GetSelfDrop() };

        return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
    }

    public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
    {
        // Pick-block copies the loaded state only when the station is not empty.
        if (world.BlockAccessor.GetBlockEntity(pos) is BEWorkstation be && !be.Inventory.Empty)
            return be.GetSelfDrop();
        return base.OnPickBlock(world, pos);
    }

        /// <summary>
        /// Held station items that carry inventory attributes show their wood type and log count.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

        // Display preset trunk attributes
        var inv = new TreeTrunkInventory(world.Api, null);
        // A temporary inventory with no position is used only to read the attributes.
        if (inSlot.Itemstack == null) return;
        inv.FromTreeAttributes(inSlot.Itemstack.Attributes);
        if (!inv.Empty)
        {
            dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-wood",
                                     Lang.GetIfExists($"loggingmod:wood-{inv.WoodType}") ?? inv.WoodType));
            dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-logs", inv.LogCount));
        }
    }
}
