/*
 * Implements a rack block that holds a loggingmod tree trunk and yields resin, with the per-rack
 * state kept in a BEResinRack block entity. Right-click branches on the held item: a knife starts
 * a hold-to-scrape, an empty hand takes the trunk back, and a treetrunk block is stored. Scraping
 * runs through Start, Step and Stop: Step feeds a shared progress bar for two seconds, and Stop,
 * after nearly that long, hands out resin, damages the knife and refuses that player's next Start
 * for 300 ms. Rack contents travel with a picked block and are restored on placement.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace LoggingMod;

// Resin rack: right-click with a treetrunk block to store it, right-click with an empty
// hand to retrieve it, and hold right-click with a knife to scrape resin once it is ready.
public class BlockResinRack : Block
{
    /// <summary>
    /// One progress bar is held on the block type, so every rack of this type shares it; the
    /// suppression timestamp is kept per player.
    /// </summary>
    private readonly HeldInteractionProgressBar _progress = new HeldInteractionProgressBar();
    /// <summary>
    /// Keyed by PlayerUID; each value is an Environment.TickCount64 time in milliseconds before
    /// which OnBlockInteractStart refuses that player.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, long> _suppressStartUntilMs = new();

    public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
    {
        // The block entity exists only after the base placement succeeds, so the contents are
        // restored afterwards.
        if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack)) return false;
        // Only a stack that carries attributes, such as one made by OnPickBlock, restores contents
        // into the new rack; Pos is set explicitly before they are read.
        if (byItemStack?.Attributes != null
            && world.BlockAccessor.GetBlockEntity(blockSel.Position) is BEResinRack rack)
        {
            rack.Pos = blockSel.Position.Copy();
            rack.FromItemStack(byItemStack);
            rack.MarkDirty(true, null);
        }
        return true;
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        // Positions without a BEResinRack fall back to the default block behaviour.
        if (!(world.BlockAccessor.GetBlockEntity(blockSel.Position) is BEResinRack rack)) return base.OnBlockInteractStart(world, byPlayer, blockSel);

        // For 300 ms after a completed scrape, every start by the same player is refused.
        if (_suppressStartUntilMs.TryGetValue(byPlayer.PlayerUID, out var suppressUntil) && Environment.TickCount64 < suppressUntil) return false;

        var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        var heldStack = slot?.Itemstack;

        // Scraping: hold a knife → handled in OnBlockInteractStep.
        if (heldStack?.Collectible?.Tool == EnumTool.Knife)
        {
            // Returning true only when the rack is ready lets the hold continue into
            // OnBlockInteractStep; otherwise the knife press does nothing.
            return rack.IsReadyToScrape;
        }

        // Empty-hand right-click: retrieve the trunk.
        if (heldStack == null)
        {
            // Only the server moves the trunk; if the inventory cannot take it, the trunk is
            // spawned one block up, centred over the rack.
            if (world.Side == EnumAppSide.Server)
            {
                var stack = rack.TryRetrieveTrunk();
                if (stack != null)
                {
                    if (!byPlayer.InventoryManager.TryGiveItemstack(stack, false))
                    {
                        world.SpawnItemEntity(stack, blockSel.Position.ToVec3d().Add(0.5, 1, 0.5));
                    }
                    world.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0, byPlayer, true, 16, 0.75f);
                }
            }
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
            return true;
        }

        // Right-click with a treetrunk block — store it.
        if (heldStack.Block?.Code?.Domain == "loggingmod" && heldStack.Block.Code.Path.StartsWith("treetrunk"))
        {
            if (world.Side == EnumAppSide.Server)
            {
                // When the block entity refuses the store, the held stack is left untouched.
                if (!rack.TryStoreTrunk(heldStack, byPlayer)) return false;
                // One trunk is removed, so holding several trunks stores one and keeps the rest
                // of that stack in the slot.
                slot.TakeOut(1);
                slot.MarkDirty();
                world.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0, byPlayer, true, 16, 0.75f);
            }
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
            return true;
        }

        return false;
    }

    public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (!(world.BlockAccessor.GetBlockEntity(blockSel.Position) is BEResinRack rack)) return false;
        var heldTool = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible?.Tool;
        // Switching away from the knife, or the rack stopping being ready mid-hold, clears the bar
        // and ends the interaction.
        if (heldTool != EnumTool.Knife || !rack.IsReadyToScrape)
        {
            _progress.Clear(world);
            return false;
        }

        if (world.Side == EnumAppSide.Client)
        {
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
        }

        const float scrapeDuration = 2f;
        _progress.Update(world, secondsUsed, scrapeDuration);

        // Returning false at two seconds ends the hold, and the following OnBlockInteractStop then
        // sees secondsUsed past its 1.9 s threshold.
        return secondsUsed < scrapeDuration;
    }

    public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
    {
        // Any cancel clears the shared bar and is allowed.
        _progress.Clear(world);
        return true;
    }

    public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        _progress.Clear(world);
        // A release before 1.9 s counts as incomplete, giving no resin and no suppression; the
        // slightly lower threshold still accepts a hold that Step ended at about 2 s.
        if (secondsUsed < 1.9f) return;
        // This is set before the side check, so the client and the server each refuse new starts
        // for 300 ms.
        _suppressStartUntilMs[byPlayer.PlayerUID] = Environment.TickCount64 + 300;

        if (world.Side != EnumAppSide.Server) return;
        if (!(world.BlockAccessor.GetBlockEntity(blockSel.Position) is BEResinRack rack)) return;
        var heldTool = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible?.Tool;
        if (heldTool != EnumTool.Knife) return;

        // The block entity decides the resin amount; zero means there is nothing to collect, so
        // the knife is not damaged and no sound plays.
        int resin = rack.TryExtractResin();
        if (resin > 0)
        {
            var resinItem = world.GetItem(new AssetLocation("game:resin"));
            if (resinItem != null)
            {
                var stack = new ItemStack(resinItem, resin);
                // If the give fails, or some of the stack is left over, the stack is spawned one
                // block above the rack.
                if (!byPlayer.InventoryManager.TryGiveItemstack(stack, false) || stack.StackSize > 0)
                {
                    world.SpawnItemEntity(stack, blockSel.Position.ToVec3d().Add(0.5, 1, 0.5));
                }
            }
            byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack?.Collectible.DamageItem(world, byPlayer.Entity, byPlayer.InventoryManager.ActiveHotbarSlot);
            world.PlaySoundAt(new AssetLocation("sounds/block/scrape"), blockSel.Position, 0, byPlayer, true, 16, 1f);
        }
    }

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        if (world.Side == EnumAppSide.Server
            && world.BlockAccessor.GetBlockEntity(pos) is BEResinRack brokenRack)
        {
            // The server spawns the stored trunk at the block centre before the base break runs,
            // and GetDrops then adds only a bare rack.
            var trunkStack = brokenRack.TryRetrieveTrunk();
            if (trunkStack != null) world.SpawnItemEntity(trunkStack, pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }
        base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        // A new stack without attributes, so ordinary drops carry no contents.
        return new[] { new ItemStack(this, 1) };
    }

    public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
    {
        // Carry contents to the picked-up block stack so a later placement restores them.
        if (world.BlockAccessor.GetBlockEntity(pos) is BEResinRack rack)
        {
            var stack = new ItemStack(this, 1);
            // Writes the rack's state into the stack, which DoPlaceBlock later reads back through
            // FromItemStack when the stack has attributes.
            rack.ToItemStack(stack);
            return stack;
        }
        return base.OnPickBlock(world, pos);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        // The three entries are built once per API under a cache key, with the knife list cached
        // separately, and the base help is appended on every call; the store example always shows
        // one fixed pine treetrunk block.
        return ObjectCacheUtil.GetOrCreate(world.Api, "loggingmod-wi-resinrack", () => new[]
        {
            new WorldInteraction
            {
                ActionLangCode = "loggingmod:wi-resinrack-store",
                MouseButton = EnumMouseButton.Right,
                Itemstacks = new[] { new ItemStack(world.GetBlock(new AssetLocation("loggingmod:treetrunk-pine-xs-no-north")), 1) }
            },
            new WorldInteraction
            {
                ActionLangCode = "loggingmod:wi-resinrack-retrieve",
                MouseButton = EnumMouseButton.Right,
                RequireFreeHand = true
            },
            new WorldInteraction
            {
                ActionLangCode = "loggingmod:wi-resinrack-scrape",
                MouseButton = EnumMouseButton.Right,
                Itemstacks = ObjectCacheUtil.GetOrCreate(world.Api, "loggingmod-wi-knife",
                    () => ObjectCacheUtil.GetToolStacks(world.Api, EnumTool.Knife))
            }
        }).Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }
}
