/*
 * Handles a placeable hive frame block whose "state" variant ("empty", "honey", "wax", "brood")
 * decides whether sneaking with a knife can harvest it. Placement needs sneaking and a supporting
 * block underneath, and the placed frame's block entity receives a yaw snapped to a quarter turn.
 * Harvesting is a held interaction that runs until the configured hold time is reached. At that
 * point the client swaps the block to its empty variant for immediate feedback, guarded by a
 * per-player attribute flag, while the server calls DoHarvest. OnBlockInteractStop clears the
 * per-player attributes so the next hold starts fresh.
 */
using ExpandedBeekeeping;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping;

public partial class BlockHiveFrame : Block
{
    /// <summary>
    /// Entity attribute that marks that the client already swapped this hold's visual, so the
    /// empty-variant swap happens once per hold rather than on every step past the threshold.
    /// </summary>
    private const string AttrClientHarvestSwapped = "hfClientHarvestSwapped";

    private WorldInteraction[] interactions;
    private ItemStack[] knifeStacks;

    private static ModConfig Cfg => ExpandedBeekeepingSystem.Config;

    /// <summary>
    /// Walks every loaded collectible in registry order and keeps the first max items whose tool
    /// type is knife, one stack each, for display in interaction help.
    /// </summary>
    private ItemStack[] CollectKnifeStacks(ICoreClientAPI capi, int max = 8)
    {
        var outList = new List<ItemStack>(max);
        foreach (var collectible in capi.World.Collectibles)
        {
            if (collectible == null) continue;

            if (collectible.Tool != EnumTool.Knife) continue;

            var st = new ItemStack(collectible, 1);

            outList.Add(st);
            if (outList.Count >= max) break;
        }

        return outList.ToArray();
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Knife stacks and help entries are only needed for client-side interaction hints, so the
        // server skips building them.
        if (api.Side != EnumAppSide.Client) return;

        var capi = api as ICoreClientAPI;
        knifeStacks = CollectKnifeStacks(capi);
        // If no collectible reports the knife tool, a single game:flintknife stack stands in so
        // the harvest hint still shows an item, provided that item exists.
        if ((knifeStacks == null || knifeStacks.Length == 0))
        {
            var knifeItem = capi.World.GetItem(new AssetLocation("game", "flintknife"));
            if (knifeItem != null) knifeStacks = new[] { new ItemStack(knifeItem) };
        }
        interactions = new WorldInteraction[]
        {
        new WorldInteraction
        {
            ActionLangCode = "expandedbeekeeping:wi-hiveframe-harvest",
            MouseButton    = EnumMouseButton.Right,
            HotKeyCode     = "sneak",
            Itemstacks     = knifeStacks,
            ShouldApply    = (wi, bs, es) =>
            {

                // The callback reads the live block at the selection instead of this instance,
                // because each state is a separate block variant.
                if (bs?.Position == null) return false;

                var b = capi.World.BlockAccessor.GetBlock(bs.Position);
                if (b == null) return false;

                // Blocks without a "state" variant never show the harvest hint; every state other
                // than "empty" does.
                if (!b.Variant.TryGetValue("state", out var st)) return false;
                return st != "empty";
            }
        },

        new WorldInteraction
        {
            ActionLangCode = "expandedbeekeeping:wi-hiveframe-pickup",
            MouseButton    = EnumMouseButton.Right,
            Itemstacks  = new ItemStack[1],
            ShouldApply = (wi, bs, es) => !capi.World.Player.Entity.Controls.ShiftKey
        }
        };
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection bs, IPlayer forPlayer)
    {
        if (bs == null) return base.GetPlacedBlockInteractionHelp(world, bs, forPlayer);

        var block = world.BlockAccessor.GetBlock(bs.Position);
        var state = block?.Variant?["state"];

        var extras = new List<WorldInteraction>();
        // A harvest hint is offered for any non-empty state, while ShouldHarvest accepts only
        // honey, wax and brood, so a hint can appear for a state that cannot be harvested.
        if (state != null && state != "empty")
        {
            extras.Add(new WorldInteraction
            {
                ActionLangCode = "expandedbeekeeping:wi-hiveframe-harvest",
                MouseButton    = EnumMouseButton.Right,
                HotKeyCode     = "sneak",
                Itemstacks     = knifeStacks,
                GetMatchingStacks = (wi, bs2, es) => knifeStacks
            });
        }
        extras.Add(new WorldInteraction
        {
            ActionLangCode = "expandedbeekeeping:wi-hiveframe-pickup",
            MouseButton    = EnumMouseButton.Right,
            Itemstacks  = new ItemStack[1]
        });

        // Mod-specific hints come first and the base hints follow; a null from the base is treated
        // as no hints.
        var baseInteractions = base.GetPlacedBlockInteractionHelp(world, bs, forPlayer) ?? Array.Empty<WorldInteraction>();
        return extras.Concat(baseInteractions).ToArray();
    }

    public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
    {
        // Frames are only placed while sneaking, which keeps an ordinary right-click free for
        // other interactions.
        if (!byPlayer.Entity.Controls.ShiftKey)
        {
            failureCode = "onlywhensneaking";
            return false;
        }

        // The selection handed to placement is already the target cell: offset past the clicked
        // face, or the clicked replaceable block itself.
        var targetPos = blockSel.Position;
        if (targetPos == null)
        {
            failureCode = "requiresolidground";
            return false;
        }

        // The block below must accept attachment on its top face, for example solid ground, or
        // placement fails with the same code as a missing position.
        var below = targetPos.DownCopy();
        bool attached = world.BlockAccessor
            .GetBlock(below)
            .CanAttachBlockAt(world.BlockAccessor, this, below, BlockFacing.UP);

        if (!attached)
        {
            failureCode = "requiresolidground";
            return false;
        }

        return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
    }

    public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
    {
        if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack)) return false;

        var targetPos = blockSel.Position;
        if (targetPos == null) return true;

        // The snapped yaw is applied after the base placement, because the block entity only
        // exists once the block has been set.
        float snappedYaw = SnapAngleFromPlayerYaw(byPlayer);

        if (world.BlockAccessor.GetBlockEntity(targetPos) is BlockEntityHiveFrame be)
        {
            be.MeshAngle = snappedYaw;
            be.MarkDirty(true);
        }
        return true;
    }

    private float SnapAngleFromPlayerYaw(IPlayer byPlayer)
    {
        float yawRad = byPlayer.Entity.Pos.Yaw;
        // Divides yaw in radians by a quarter turn and rounds to the nearest whole quarter; yaw
        // 1.7 gives 1.082 + 0.5 = 1.582, which floors to 1.
        int quarters = (int)Math.Floor((yawRad / (MathF.PI / 2f)) + 0.5f);
        // Folds negative and large quarter counts into 0..3; yaw -0.9 gives floor(-0.073) = -1,
        // which becomes 3.
        quarters = (quarters % 4 + 4) % 4;

        // Adds half a turn, so quarter 1 becomes 3π/2 (about 4.71) and quarter 3 becomes 5π/2
        // (about 7.85); the result ranges from π to 5π/2.
        return quarters * (MathF.PI / 2f) + MathF.PI;
    }

    /// <summary>
    /// Returning true keeps the hold going; any false, from a failed check or from reaching the
    /// threshold, ends it.
    /// </summary>
    public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (blockSel == null) return false;
        var pos = blockSel.Position;

        if (!ShouldHarvest(world, byPlayer, pos)) return false;

        var attrs = byPlayer.Entity.Attributes;

        // The held position must match the one stored in the player's entity attributes; a missing
        // key reads as 0.
        if (attrs.GetInt("hfPosX", 0) != pos.X ||
            attrs.GetInt("hfPosY", 0) != pos.Y ||
            attrs.GetInt("hfPosZ", 0) != pos.Z)
        {
            return false;
        }

        // The hold completes once secondsUsed reaches Cfg.HarvestHoldSeconds; before that, the
        // method returns true and does nothing else.
        if (secondsUsed >= Cfg.HarvestHoldSeconds)
        {
            if (world.Side == EnumAppSide.Client)
            {
                if (!byPlayer.Entity.Attributes.GetBool(AttrClientHarvestSwapped, false))
                {
                    byPlayer.Entity.Attributes.SetBool(AttrClientHarvestSwapped, true);

                    DoHarvestVisualClient(world, byPlayer, pos);
                }
            }
            else // EnumAppSide.Server
            {
                { DoHarvest(world, byPlayer, pos); return false; }
            }
            // Both sides end the interaction here, so harvesting runs at most once per hold on the
            // server.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clears the stored position and the client swap flag, so a new hold, even on the same frame,
    /// is checked and swapped again.
    /// </summary>
    public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        var attrs = byPlayer.Entity.Attributes as TreeAttribute;
        attrs.RemoveAttribute("hfPosX");
        attrs.RemoveAttribute("hfPosY");
        attrs.RemoveAttribute("hfPosZ");

        byPlayer.Entity.Attributes.RemoveAttribute(AttrClientHarvestSwapped);

        base.OnBlockInteractStop(secondsUsed, world, byPlayer, blockSel);
    }

    /// <summary>
    /// Requires sneaking, a knife in the active hotbar slot and a block in the honey, wax or brood
    /// state; any null along the way rejects the harvest.
    /// </summary>
    private bool ShouldHarvest(IWorldAccessor world, IPlayer byPlayer, BlockPos pos)
    {
        if (byPlayer == null || byPlayer.Entity?.Controls?.ShiftKey != true) return false;

        var held = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible;
        if (held == null || held.Tool != EnumTool.Knife) return false;

        var block = world.BlockAccessor.GetBlock(pos);
        var state = block?.Variant?["state"];
        if (state != "honey" && state != "wax" && state != "brood") return false;

        return true;
    }

    /// <summary>
    /// Client-side prediction: it replaces the block locally with its empty variant before the
    /// server's own change arrives.
    /// </summary>
    private void DoHarvestVisualClient(IWorldAccessor world, IPlayer byPlayer, BlockPos pos)
    {
        var block = world.BlockAccessor.GetBlock(pos);
        var oldState = block?.Variant?["state"];
        if (oldState != "honey" && oldState != "wax" && oldState != "brood" ) return;

        // The angle is read before SetBlock, because the block entity found afterwards may be a
        // new one that would otherwise lose its rotation.
        float keptAngle = 0f;
        if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityHiveFrame beOld)
            keptAngle = beOld.MeshAngle;

        // The empty counterpart is found by swapping only the "state" part of the code; if no such
        // block exists, nothing changes.
        var empty = world.GetBlock(block.CodeWithVariant("state", "empty"));
        if (empty != null)
        {
            world.BlockAccessor.SetBlock(empty.BlockId, pos);

            if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityHiveFrame beNew)
            {
                beNew.MeshAngle = keptAngle;
                beNew.MarkDirty(true);
            }

            world.BlockAccessor.MarkBlockDirty(pos);
        }
    }

    /// <summary>
    /// Puts the sneak-to-place hint ahead of whatever the base block offers for the held stack.
    /// </summary>
    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
    {
        var baseHelp = base.GetHeldInteractionHelp(inSlot) ?? Array.Empty<WorldInteraction>();

        return new[]
        {
                new WorldInteraction
                {
                    ActionLangCode = "expandedbeekeeping:heldhelp-hiveframe-placeonground",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right
                }
            }.Concat(baseHelp).ToArray();
    }

}
