/*
 * Defines a two-cell bench block in which each selection box matches one slot of its block entity:
 * three clay slots, one flint slot, and twelve mold slots in two racks of six. All geometry is
 * written for north facing and rotated by quarter turns chosen from the block code's last variant,
 * so a selection box index equals a slot index. Clicks on the main cell go to
 * OnBlockInteractStart. It resolves the slot, spawns a missing block entity on the server, then
 * sends mold slots to the rack handler and clay or flint slots to a shared add/take helper. Calls
 * on the extra cell either go through MultiblockInteractionRouter or are shifted by the inverse
 * offset. Breaking runs inside a guard keyed by world and position.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.ClaymakersBench;

/// <summary>
/// 2-wide multiblock bench.
/// Left cell (LeftPart): clay input (3 slots) + flint slot.
/// Right cell (RightPart): mold rack A (6 slots, front) + mold rack B (6 slots, back).
/// Implements IMultiBlockColSelBoxes so the extra cells have hitboxes,
/// and IMultiBlockInteract so each cell routes its own interactions.
/// </summary>
public sealed class BlockClaymakersBench : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract, IMultiBlockBlockBreaking
{
    public const int ClaySlotCount  = 3;
    public const int FlintSlotCount = 1;
    public const int MoldRackCount  = 2;
    public const int MoldSlotsPerRack = 6;
    public const int MoldSlotCount  = MoldRackCount * MoldSlotsPerRack;
    /// <summary>
    /// Slot indices run clay 0–2, flint 3, molds 4–15, so SlotCount is 16.
    /// </summary>
    public const int FirstFlintSlotIndex = ClaySlotCount;
    public const int FirstMoldSlotIndex  = FirstFlintSlotIndex + FlintSlotCount;
    public const int SlotCount = ClaySlotCount + FlintSlotCount + MoldSlotCount;

    /// <summary>
    /// Coordinates are in block units with x reaching past 1, so the boxes span both cells before
    /// rotation.
    /// </summary>
    internal static readonly Cuboidf[] NorthClaySlotBoxes =
    {
        Box(0.1875f, 1.08125f, 0.09375f, 0.6875f, 1.3f, 0.71875f),
        Box(0.75f, 1.0875f, 0.09375f, 1.25f, 1.30625f, 0.71875f),
        Box(1.3125f, 1.08125f, 0.09375f, 1.8125f, 1.3f, 0.71875f)
    };
    internal static readonly Cuboidf NorthFlintSlotBox =
        Box(0.075f, 0.825f, 0.825f, 0.609375f, 0.996875f, 0.9875f);
    /// <summary>
    /// Entries 0–5 are rack 0, running upward in x from about 1.07, and entries 6–11 are rack 1,
    /// running downward from about 0.87. The entry for a mold slot is rackIndex * 6 + slotInRack.
    /// </summary>
    internal static readonly Cuboidf[] NorthMoldSlotBoxes =
    {
        Box(1.065625f, 0.18125f, 0.1875f, 1.128125f, 0.80625f, 0.625f),
        Box(1.190625f, 0.18125f, 0.1875f, 1.253125f, 0.80625f, 0.625f),
        Box(1.315625f, 0.18125f, 0.1875f, 1.378125f, 0.80625f, 0.625f),
        Box(1.440625f, 0.18125f, 0.1875f, 1.503125f, 0.80625f, 0.625f),
        Box(1.565625f, 0.18125f, 0.1875f, 1.628125f, 0.80625f, 0.625f),
        Box(1.690625f, 0.18125f, 0.1875f, 1.753125f, 0.80625f, 0.625f),
        Box(0.871875f, 0.18125f, 0.1875f, 0.934375f, 0.80625f, 0.625f),
        Box(0.746875f, 0.18125f, 0.1875f, 0.809375f, 0.80625f, 0.625f),
        Box(0.621875f, 0.18125f, 0.1875f, 0.684375f, 0.80625f, 0.625f),
        Box(0.496875f, 0.18125f, 0.1875f, 0.559375f, 0.80625f, 0.625f),
        Box(0.371875f, 0.18125f, 0.1875f, 0.434375f, 0.80625f, 0.625f),
        Box(0.246875f, 0.18125f, 0.1875f, 0.309375f, 0.80625f, 0.625f)
    };
    /// <summary>
    /// A single solid box covers the full 2×1×1 footprint in north orientation.
    /// </summary>
    private static readonly Cuboidf[] NorthCollisionBoxes =
    {
        Box(0f, 0f, 0f, 2f, 1f, 1f)
    };

    /// <summary>
    /// These are filled only on the client. On the server they stay null, and help falls back to
    /// the base list.
    /// </summary>
    private WorldInteraction[]? clayInteractions;
    private WorldInteraction[]? moldRackInteractions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Highest priority so the block intercepts clicks before the core
        // pickup handling runs.
        PlacedPriorityInteract = true;
        // Help interactions and their preview stacks are built only on the client side.
        if (api.Side != EnumAppSide.Client) return;
        ItemStack[] containerPreviewStacks = BuildContainerPreviewStacks(api);
        ItemStack[] moldPreviewStacks      = BuildMoldPreviewStacks(api);
        clayInteractions      = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
                                    api, this, "claymakersbench-clay", containerPreviewStacks,
                                    StorageInteractionHelpKinds.AddAndTake);
        moldRackInteractions  = StorageInteractionUtil.GetOrCreateSimpleAddTakeInteraction(
                                    api, this, "claymakersbench-moldrack", moldPreviewStacks);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        // Mold help is shown only when the selection resolves to a mold slot. Every other case,
        // including a null selection or an index of -1, gets the clay/flint help.
        if (selection != null && IsMoldSlot(ResolveSlotIndex(selection)) && moldRackInteractions != null)
        {
            return moldRackInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
        if (clayInteractions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }
        return clayInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    /// <summary>
    /// Partial selection lets each slot box be picked on its own, so SelectionBoxIndex identifies
    /// the slot directly.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos) => true;

    /// <summary>
    /// The facing string comes from the last variant part of the block code, and each call builds a
    /// fresh array.
    /// </summary>
    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        => GetSelectionBoxesForFacing(Code.EndVariant());

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        => GetCollisionBoxesForFacing(Code.EndVariant());

    // --- IMultiBlockColSelBoxes ---
    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
        => BlockBoxUtil.OffsetBoxes(GetSelectionBoxesForFacing(Code.EndVariant()), offset);

    /// <summary>
    /// The extra cell reuses the main cell's full box set, passed to OffsetBoxes with the cell's
    /// offset, so box indices stay in line with slot numbers.
    /// </summary>
    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
        => BlockBoxUtil.OffsetBoxes(GetCollisionBoxesForFacing(Code.EndVariant()), offset);

    public bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset) => true;

    // --- IMultiBlockInteract ---
    public bool MBOnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer,
        BlockSelection blockSel, Vec3i offset)
        => MultiblockInteractionRouter.OnBlockInteractStart(this, world, byPlayer, blockSel, offset);

    /// <summary>
    /// Interaction steps on the extra cell are handed to the router together with the cell offset,
    /// as are start, stop and cancel.
    /// </summary>
    public bool MBOnBlockInteractStep(float secondsUsed, IWorldAccessor world,
        IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        => MultiblockInteractionRouter.OnBlockInteractStep(this, secondsUsed, world, byPlayer, blockSel, offset);

    public void MBOnBlockInteractStop(float secondsUsed, IWorldAccessor world,
        IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        => MultiblockInteractionRouter.OnBlockInteractStop(this, secondsUsed, world, byPlayer, blockSel, offset);

    public bool MBOnBlockInteractCancel(float secondsUsed, IWorldAccessor world,
        IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason, Vec3i offset)
        => MultiblockInteractionRouter.OnBlockInteractCancel(this, secondsUsed, world, byPlayer, blockSel, cancelReason, offset);

    public ItemStack? MBOnPickBlock(IWorldAccessor world, BlockPos pos, Vec3i offset)
        => MultiblockInteractionRouter.OnPickBlock(this, world, pos, offset);

    public WorldInteraction[] MBGetPlacedBlockInteractionHelp(IWorldAccessor world,
        BlockSelection blockSel, IPlayer forPlayer, Vec3i offset)
        => MultiblockInteractionRouter.GetPlacedBlockInteractionHelp(
            this, world, blockSel, forPlayer, offset);

    public BlockSounds MBGetSounds(IBlockAccessor blockAccessor, BlockSelection blockSel,
        ItemStack stack, Vec3i offset)
        => MultiblockInteractionRouter.GetSounds(this, blockAccessor, blockSel, stack, offset);

    public int MBGetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing,
        int rndIndex, Vec3i offsetInv)
    {
        // AddCopy leaves pos unchanged and gives the position shifted by offsetInv, which the
        // single-block method then uses.
        return GetRandomColor(capi, pos.AddCopy(offsetInv), facing, rndIndex);
    }

    public void MBOnBlockBroken(IWorldAccessor world, BlockPos pos, Vec3i offsetInv,
        IPlayer? byPlayer, float dropQuantityMultiplier = 1)
    {
        // Breaking the extra cell runs this block's OnBlockBroken at the shifted position, so the
        // same break guard applies there.
        OnBlockBroken(world, pos.AddCopy(offsetInv), byPlayer, dropQuantityMultiplier);
    }

    public int MBGetColorWithoutTint(ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv)
    {
        return GetColorWithoutTint(capi, pos.AddCopy(offsetInv));
    }

    /// <summary>
    /// Mining progress on the extra cell goes through the router with the inverse offset.
    /// </summary>
    public float MBOnGettingBroken(IPlayer player, BlockSelection blockSel,
        ItemSlot? itemslot, float remainingResistance, float dt, int counter, Vec3i offsetInv)
        => MultiblockInteractionRouter.OnGettingBroken(
            this, player, blockSel, itemslot, remainingResistance, dt, counter, offsetInv);

    public override ItemStack[] GetDrops(
        IWorldAccessor world, BlockPos pos, IPlayer? byPlayer,
        float dropQuantityMultiplier = 1)
    {
        // Drops are only the picked block stack, or nothing when OnPickBlock returns null.
        ItemStack? stack = OnPickBlock(world, pos);
        return stack != null ? new[] { stack } : Array.Empty<ItemStack>();
    }

    public override void OnBlockBroken(
        IWorldAccessor world, BlockPos pos, IPlayer? byPlayer,
        float dropQuantityMultiplier = 1)
    {
        // When TryEnter fails, a nested call for the same world and position returns at once. The
        // finally block releases the entry even if the base break throws.
        if (!MultiblockBreakGuard.TryEnter(world, pos)) return;
        try { base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier); }
        finally { MultiblockBreakGuard.Exit(world, pos); }
    }

    public override bool OnBlockInteractStart(
        IWorldAccessor world, IPlayer player, BlockSelection? blockSel)
    {
        // With no selection, the click is not handled.
        if (blockSel == null) return false;
        BlockEntityClaymakersBench? be =
            world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityClaymakersBench;
        if (be == null)
        {
            // Only the server spawns the entity and marks it dirty. On the client, be stays null
            // and the code below returns true, so the click is still consumed.
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity(
                    "BlockEntityClaymakersBench", blockSel.Position, null);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position)
                     as BlockEntityClaymakersBench;
            }
            if (be == null) return true;
        }
        int slotIndex = ResolveSlotIndex(blockSel);
        // An unresolved index (-1) or an out-of-range index consumes the click without doing
        // anything.
        if (slotIndex < 0 || slotIndex >= SlotCount) return true;

        // InventoryManager may be null, so playerSlot can be null when it is passed on.
        ItemSlot? playerSlot = player.InventoryManager?.ActiveHotbarSlot;
        if (IsMoldSlot(slotIndex))
        {
            // Rack contents change only on the server, but both sides report the click as handled.
            if (api.Side == EnumAppSide.Server) be.OnMoldRackInteract(player, slotIndex, playerSlot);
            return true;
        }

        // The predicate checks per-slot clay acceptance for clay slots and flint acceptance for
        // the flint slot. Put and take act only on those two kinds, and the last callback supplies
        // the take size for the slot.
        return StorageInteractionUtil.HandleAddTake(
            api, this, player, playerSlot,
            stack => IsClaySlot(slotIndex) ? be.CanAcceptClayInSlot(stack, slotIndex)
                                           : IsFlintSlot(slotIndex) && be.CanAcceptFlint(stack),
            (slot, quantity) => { if (IsClaySlot(slotIndex)) be.TryPutClay(slot, slotIndex, quantity);
                                  else if (IsFlintSlot(slotIndex)) be.TryPutFlint(slot, quantity); },
            quantity => { if (IsClaySlot(slotIndex)) be.TryTakeClay(player, slotIndex, quantity);
                          else if (IsFlintSlot(slotIndex)) be.TryTakeFlint(player, quantity); },
            () => be.GetTakeStackSize(slotIndex));
    }

    /// <summary>
    /// Each accepted clay code is looked up in the "game" domain, then flint is added. Codes that
    /// resolve to no item are skipped, so the array can be shorter than the code list.
    /// </summary>
    private static ItemStack[] BuildContainerPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        foreach (string code in BlockEntityClaymakersBench.AcceptedClayCodes)
        {
            var item = api.World.GetItem(new AssetLocation("game", code));
            if (item != null) stacks.Add(new ItemStack(item, 1));
        }
        var flint = api.World.GetItem(new AssetLocation("game", "flint"));
        if (flint != null) stacks.Add(new ItemStack(flint, 1));
        return stacks.ToArray();
    }

    private static ItemStack[] BuildMoldPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        foreach (CollectibleObject? collectible in api.World.Collectibles)
        {
            // Null collectibles, missing attributes and attributes that are not true are all
            // skipped.
            if (collectible?.Attributes?["moldrackable"].AsBool() != true) continue;
            stacks.Add(new ItemStack(collectible, 1));
            // The preview is capped at 24 stacks in enumeration order.
            if (stacks.Count >= 24) break;
        }
        return stacks.ToArray();
    }

    private int ResolveSlotIndex(BlockSelection blockSel)
    {
        // An in-range SelectionBoxIndex wins. Otherwise the hit point is tested against the
        // rotated boxes.
        if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < SlotCount)
            return blockSel.SelectionBoxIndex;
        // Without a hit position there is nothing to test, so -1 means no slot.
        if (blockSel.HitPosition == null) return -1;
        Cuboidf[] boxes = GetSelectionBoxesForFacing(Code.EndVariant());
        float hx = (float)blockSel.HitPosition.X;
        float hy = (float)blockSel.HitPosition.Y;
        float hz = (float)blockSel.HitPosition.Z;
        for (int i = 0; i < boxes.Length; i++)
        {
            Cuboidf b = boxes[i];
            // Bounds are inclusive and the first match wins, so a point on a shared edge resolves
            // to the lower index.
            if (hx >= b.X1 && hx <= b.X2 && hy >= b.Y1 && hy <= b.Y2 && hz >= b.Z1 && hz <= b.Z2) return i;
        }
        return -1;
    }

    /// <summary>
    /// The array is built in slot order, which keeps box index equal to slot index.
    /// </summary>
    internal static Cuboidf[] GetSelectionBoxesForFacing(string facing)
    {
        var boxes = new Cuboidf[SlotCount];
        for (int i = 0; i < SlotCount; i++) boxes[i] = GetSlotBoxForFacing(i, facing);
        return boxes;
    }

    internal static Cuboidf GetSlotBoxForFacing(int slotIndex, string facing)
    {
        Cuboidf northBox;
        if (slotIndex < ClaySlotCount)
            northBox = NorthClaySlotBoxes[slotIndex];
        else if (slotIndex == FirstFlintSlotIndex)
            northBox = NorthFlintSlotBox;
        else
        {
            // For example, slot 11 gives moldIndex 7, which is rack 1, position 1, and maps to
            // NorthMoldSlotBoxes[7].
            int moldIndex = slotIndex - FirstMoldSlotIndex;
            northBox = GetNorthMoldSlotBox(moldIndex / MoldSlotsPerRack, moldIndex % MoldSlotsPerRack);
        }
        return TransformBox(northBox, facing);
    }

    internal static bool IsClaySlot(int slotIndex)  => slotIndex >= 0 && slotIndex < ClaySlotCount;
    internal static bool IsFlintSlot(int slotIndex) => slotIndex == FirstFlintSlotIndex;
    internal static bool IsMoldSlot(int slotIndex)  => slotIndex >= FirstMoldSlotIndex && slotIndex < SlotCount;
    /// <summary>
    /// For example, slot 15 gives rack (15−4)/6 = 1 and position (15−4)%6 = 5.
    /// GetMoldSlotGlobalIndex(1, 5) = 4 + 6 + 5 returns it to 15.
    /// </summary>
    internal static int GetMoldRackIndexForSlot(int slotIndex) => (slotIndex - FirstMoldSlotIndex) / MoldSlotsPerRack;
    internal static int GetMoldSlotIndexInRack(int slotIndex)  => (slotIndex - FirstMoldSlotIndex) % MoldSlotsPerRack;
    internal static int GetMoldSlotGlobalIndex(int rackIndex, int slotInRack)
        => FirstMoldSlotIndex + rackIndex * MoldSlotsPerRack + slotInRack;

    private static Cuboidf GetNorthMoldSlotBox(int rackIndex, int slotInRack)
    {
        int index = rackIndex * MoldSlotsPerRack + slotInRack;
        // Clamp keeps the array index in 0–11, so pairs past either end reuse the nearest end box.
        return NorthMoldSlotBoxes[GameMath.Clamp(index, 0, NorthMoldSlotBoxes.Length - 1)];
    }

    private static Cuboidf[] GetCollisionBoxesForFacing(string facing)
        => TransformBoxes(NorthCollisionBoxes, facing);

    private static Cuboidf[] TransformBoxes(Cuboidf[] northBoxes, string facing)
    {
        var boxes = new Cuboidf[northBoxes.Length];
        for (int i = 0; i < northBoxes.Length; i++) boxes[i] = TransformBox(northBoxes[i], facing);
        return boxes;
    }

    /// <summary>
    /// The north box is rotated by the number of clockwise quarter turns that BlockBoxUtil derives
    /// from the facing string.
    /// </summary>
    private static Cuboidf TransformBox(Cuboidf northBox, string facing)
        => BlockBoxUtil.RotateBox(northBox, BlockBoxUtil.FacingQuarterTurnsClockwise(facing));

    /// <summary>
    /// Each axis pair is sorted, so corners can be given in any order: Box(1,0,0, 0,1,1) yields X1
    /// = 0 and X2 = 1.
    /// </summary>
    private static Cuboidf Box(float x1, float y1, float z1, float x2, float y2, float z2)
        => new Cuboidf(Math.Min(x1, x2), Math.Min(y1, y2), Math.Min(z1, z2),
                       Math.Max(x1, x2), Math.Max(y1, y2), Math.Max(z1, z2));
}
