/*
 * Handles a hive smoker block that goes through three steps: empty, then filled with dry grass
 * while sneaking, then lit with an igniting tool for a configured number of in-game hours.
 * Progress is kept by the BlockEntityHiveSmoker through GetState, SetState and SetLit. This block
 * only checks the state before each step and advances it. State 0 accepts fuel and state 1 accepts
 * ignition, and the help hints shown to the player follow the same states. Placement needs
 * sneaking and solid ground below. It always sets the "empty" variant of the stack's metal and
 * hands the stack, with a yaw rounded to 90° under "rotY", to the block entity.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using ExpandedBeekeeping;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common.Entities;

namespace ExpandedBeekeeping;

public partial class BlockHiveSmoker : Block, IIgnitable
{
    private const string AttrRotY          = "rotY";
    private const string AttrBurnEndHours  = "hfBurnEndTotalHours";
    private const string AttrState         = "hfState"; 

    private WorldInteraction[] interactions;
    private ItemStack[] dryGrassStacks;

    private static ModConfig Cfg => ExpandedBeekeepingSystem.Config;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        // Gives the smoker's own right-click handling priority over the held item's, so that dry
        // grass or an igniter in hand reaches the smoker's logic.
        PlacedPriorityInteract = true;
        HeldPriorityInteract = true;

        if (api.Side != EnumAppSide.Client) return;

        var capi = (ICoreClientAPI)api;
        var dry = capi.World.GetItem(new AssetLocation("game", "drygrass"));
        // When dry grass is not registered, a single null entry is used in its place.
        dryGrassStacks = dry != null ? new[] { new ItemStack(dry) } : new ItemStack[1];

        // Built once per API through ObjectCacheUtil and shared by every smoker variant. The order
        // of entries matters: index 0 is pickup, 1 is add-fuel and 2 is ignite, as
        // GetPlacedBlockInteractionHelp expects.
        interactions = ObjectCacheUtil.GetOrCreate(api, "expandedbeekeeping:hivesmokerInteractions", () =>
        {
            var ignites = BlockBehaviorCanIgnite.CanIgniteStacks(api, true);

            return new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "expandedbeekeeping:wi-hivesmoker-pickup",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new ItemStack[1],
                },

                new WorldInteraction
                {
                    ActionLangCode = "expandedbeekeeping:wi-hivesmoker-addfuel",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCode = "sneak",
                    Itemstacks = dryGrassStacks,
                },

                new WorldInteraction
                {
                    ActionLangCode = "expandedbeekeeping:wi-hivesmoker-ignite",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCode = "sneak",
                    Itemstacks = ignites.ToArray(),
                }
            };
        });
    }

    public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
    {
        // Adds the offhand flag to whatever storage the base allows, so the smoker can also be
        // carried in the offhand slot.
        return base.GetStorageFlags(itemstack) | EnumItemStorageFlags.Offhand;
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection bs,
        IPlayer forPlayer)
    {
        var baseHelp = base.GetPlacedBlockInteractionHelp(world, bs, forPlayer) ?? Array.Empty<WorldInteraction>();

        // Hints depend on the block entity's state and on the cached interactions, so the server,
        // or a client before OnLoaded, returns only the base hints.
        if (world.Side != EnumAppSide.Client || bs?.Position == null || interactions == null)
            return baseHelp;

        // Without a smoker block entity, state stays 0 and the add-fuel hint is shown.
        int state = 0;
        if (world.BlockAccessor.GetBlockEntity(bs.Position) is BlockEntityHiveSmoker be)
            state = be.GetState();

        var list = new List<WorldInteraction>(3);

        if (state == 0)
        {
            // These entries are the shared cached instances, so each call rewrites their
            // ShouldApply and GetMatchingStacks.
            var addFuel = interactions[1];
            addFuel.ShouldApply = null;
            list.Add(addFuel);
        }

        if (state == 1)
        {
            var ignite = interactions[2];
            ignite.ShouldApply = null;
            ignite.GetMatchingStacks = (wi, bs2, es) => wi.Itemstacks;
            list.Add(ignite);
        }

        var pickup = interactions[0];
        // The pickup hint appears only while not sneaking, because sneaking right-clicks go to
        // fuel and ignition.
        pickup.ShouldApply = (wi, bs2, es) => !forPlayer.Entity.Controls.ShiftKey;
        list.Add(pickup);

        return list.Concat(baseHelp).ToArray();
    }

    EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
    {
        // Ignition from a held stack reuses the block check; the slot does not affect the result.
        return OnTryIgniteBlock(byEntity, pos, secondsIgniting);
    }

    public override bool TryPlaceBlock(
        IWorldAccessor world,
        IPlayer byPlayer,
        ItemStack itemstack,
        BlockSelection blockSel,
        ref string failureCode)
    {
        // A null player or entity fails here too, before any position or attachment check.
        if (byPlayer?.Entity?.Controls?.ShiftKey != true)
        {
            failureCode = "onlywhensneaking";
            return false;
        }

        var targetPos = blockSel.Position;
        if (targetPos == null)
        {
            failureCode = "requiresolidground";
            return false;
        }

        var below = targetPos.DownCopy(1);
        bool attached = world.BlockAccessor
            .GetBlock(below)
            .CanAttachBlockAt(world.BlockAccessor, this, below, BlockFacing.UP, null);

        if (!attached)
        {
            failureCode = "requiresolidground";
            return false;
        }

        if (byPlayer != null)
        {
            // Stores the player's yaw, rounded to a multiple of 90, on the stack so the block
            // entity can read it when it is placed.
            if (itemstack?.Attributes != null)
                itemstack.Attributes.SetInt(AttrRotY, YawTo90(byPlayer.Entity.Pos.Yaw));
        }

        return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
    }

    public override bool DoPlaceBlock(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel,
        ItemStack byItemStack)
    {
        if (byPlayer != null)
        {
            if (byItemStack?.Attributes != null)
                byItemStack.Attributes.SetInt(AttrRotY, YawTo90(byPlayer.Entity.Pos.Yaw));
        }

        var targetPos = blockSel.Position;
        if (targetPos == null) return false;

        // Takes metal from the stack's variant, then from this block's variant, and uses "copper"
        // only if both are empty.
        string metal = GetMetalFromStackOrSelf(byItemStack);

        // Placement always sets the "empty" state of the chosen metal, whatever state the held
        // stack or this block has. For example, metal "iron" looks up the code with parts iron and
        // empty, and if no such block is registered, placement fails.
        var empty = GetBlockSameMetal(world, metal, "empty");
        if (empty == null) return false;

        world.BlockAccessor.SetBlock(empty.BlockId, targetPos);

        if (world.BlockAccessor.GetBlockEntity(targetPos) is BlockEntityHiveSmoker be)
        {
            // OnBlockPlaced receives the stack with "rotY" already set above.
            be.OnBlockPlaced(byItemStack);
            be.MarkDirty(true);
        }

        world.BlockAccessor.MarkBlockDirty(targetPos);
        return true;
    }

    private static int YawTo90(float yawRad)
    {
        // Converts yaw to the nearest quarter turn and wraps it to 0..3 before scaling; yaw 2.0
        // gives 2.0 / 1.571 ≈ 1.27, which rounds to 1, giving 90.
        int i = (int)GameMath.Mod(Math.Round(yawRad / (MathF.PI * 0.5f)), 4);
        return i * 90;
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (blockSel == null || byPlayer == null) return false;

        // Adding fuel is tried before pickup, so a sneaking player holding dry grass fuels an
        // empty smoker instead of picking it up.
        if (TryFillWithDryGrass(world, byPlayer, blockSel.Position)) return true;
        if (TryPickup(world, byPlayer, blockSel.Position)) return true;

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    private bool TryFillWithDryGrass(IWorldAccessor world, IPlayer byPlayer, BlockPos pos)
    {
        if (byPlayer?.Entity?.Controls?.ShiftKey != true) return false; 
        if (!(world.BlockAccessor.GetBlockEntity(pos) is BlockEntityHiveSmoker be)) return false;

        if (be.GetState() != 0) return false; 

        var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        var held = slot?.Itemstack;
        if (held?.Collectible?.Code == null) return false;
        // Only the path is compared, so an item named "drygrass" from any domain counts as fuel.
        if (held.Collectible.Code.Path != "drygrass") return false; 

        // The client sets state 1 at once for feedback and consumes nothing; only the server
        // removes the grass from the slot.
        if (world.Side == EnumAppSide.Client)
        {
            be.SetState(1);
            return true;
        }

        slot.TakeOut(1);
        slot.MarkDirty();

        be.SetState(1);
        be.MarkDirty(true);

        world.BlockAccessor.MarkBlockDirty(pos);
        return true;
    }

    public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting) 
    {
        if (!(byEntity.World.BlockAccessor.GetBlockEntity(pos) is BlockEntityHiveSmoker be))
            return EnumIgniteState.NotIgnitable;

        // Only a fueled but unlit smoker, state 1, can be ignited.
        if (be.GetState() != 1) 
            return EnumIgniteState.NotIgnitable;

        // Reports Ignitable while the hold is shorter than Cfg.SmokerIgniteSeconds and IgniteNow
        // once it reaches it.
        if (secondsIgniting < Cfg.SmokerIgniteSeconds)
            return EnumIgniteState.Ignitable;

        return EnumIgniteState.IgniteNow;
    }

    public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
    {
        // PreventDefault stops the default ignition handling from also acting on this block.
        handling = EnumHandling.PreventDefault;

        var world = byEntity.World;

        if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityHiveSmoker be)
        {
            // The burn end is an absolute calendar time; at TotalHours 100.0 and a SmokerBurnHours
            // of 2, the smoker is lit until hour 102.0.
            double endHours = world.Calendar.TotalHours + Cfg.SmokerBurnHours;
            be.SetLit(endHours);
        }
    }

    private string GetMetalFromStackOrSelf(ItemStack stack)
    {
        string m = stack?.Collectible?.Variant?["metal"];
        if (!string.IsNullOrEmpty(m)) return m;

        m = Variant?["metal"];
        if (string.IsNullOrEmpty(m)) m = "copper";
        return m;
    }

    private Block GetBlockSameMetal(IWorldAccessor world, string metal, string state)
    {
        // CodeWithParts fills the code's last variant parts in order, here the metal and then the
        // state.
        return world.GetBlock(CodeWithParts(metal, state));
    }

    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
    {
        // Puts the sneak-to-place hint ahead of the base block's held hints, which fall back to
        // none when the base returns null.
        var baseHelp = base.GetHeldInteractionHelp(inSlot) ?? Array.Empty<WorldInteraction>();

        return new[]
        {
                new WorldInteraction
                {
                    ActionLangCode = "expandedbeekeeping:heldhelp-hivesmoker-placeonground",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right
                }
            }.Concat(baseHelp).ToArray();
    }

}
