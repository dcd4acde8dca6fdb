/*
 * Defines a shelf block with sixteen interactive slots for beeswax, honeycomb, flowerpot plants
 * and honey jars; its north-facing collision box spans from x = -1 to x = 2. Slot geometry is
 * written once for north and rotated by the block code's last variant into selection and collision
 * boxes, for the main block and, offset, for its multiblock parts. Because the selection box order
 * matches the slot order, the box a player aims at gives the slot index. OnBlockInteractStart
 * routes that index by range to the shelves block entity, creating the entity on the server if it
 * is missing. On the client, OnLoaded builds interaction help that GetPlacedBlockInteractionHelp
 * picks by the same ranges.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.BeekeepingShelves;

public sealed class BlockBeekeepingShelves : Block, IMultiBlockColSelBoxes
{
    /// <summary>
    /// Slots are laid out contiguously: beeswax 0–1, honeycomb 2–5, flowerpot 6–7, honey jars 8–15,
    /// giving TotalSlotCount 16. Changing a count shifts every later first index, so the box arrays
    /// below must keep matching lengths.
    /// </summary>
    public const int BeeswaxSlotCount = 2;
    public const int HoneycombSlotCount = 4;
    public const int FlowerpotSlotCount = 2;
    public const int HoneyJarSlotCount = 8;
    public const int FirstHoneycombSlotIndex = BeeswaxSlotCount;
    public const int FirstFlowerpotSlotIndex = FirstHoneycombSlotIndex + HoneycombSlotCount;
    public const int FirstHoneyJarSlotIndex = FirstFlowerpotSlotIndex + FlowerpotSlotCount;
    public const int TotalSlotCount = FirstHoneyJarSlotIndex + HoneyJarSlotCount;

    /// <summary>
    /// These stay null on the server because OnLoaded returns before filling them there;
    /// GetPlacedBlockInteractionHelp checks for null.
    /// </summary>
    private WorldInteraction[] beeswaxInteractions;
    private WorldInteraction[] honeycombInteractions;
    private WorldInteraction[] flowerpotInteractions;
    private WorldInteraction[] honeyJarInteractions;

    /// <summary>
    /// Box arrays are in sixteenths of a block for north facing, one entry per slot of that kind in
    /// slot order. Several reach past 0..1, such as honeycomb x up to 19.5/16 and flowerpots at
    /// negative x, because the model overhangs into neighbouring blocks.
    /// </summary>
    internal static readonly Cuboidf[] NorthBeeswaxBoxes =
    [
        Box(5.6048f / 16f, 13.4012f / 16f, 5.6048f / 16f, 9.2336f / 16f, 17.751f / 16f, 9.2336f / 16f),
        Box(10.6048f / 16f, 13.4012f / 16f, 5.6048f / 16f, 14.2336f / 16f, 17.751f / 16f, 9.2336f / 16f)
    ];

    internal static readonly Cuboidf[] NorthHoneycombBoxes =
    [
        Box(0f, 6.75f / 16f, 5.75f / 16f, 4.5f / 16f, 10.75f / 16f, 10.125f / 16f),
        Box(5f / 16f, 6.75f / 16f, 5.75f / 16f, 9.5f / 16f, 10.75f / 16f, 10.125f / 16f),
        Box(10f / 16f, 6.75f / 16f, 5.75f / 16f, 14.5f / 16f, 10.75f / 16f, 10.125f / 16f),
        Box(15f / 16f, 6.75f / 16f, 5.75f / 16f, 19.5f / 16f, 10.75f / 16f, 10.125f / 16f)
    ];

    internal static readonly Cuboidf[] NorthFlowerpotBoxes =
    [
        Box(-(11.5f / 16f), 0.5f / 16f, 6.75f / 16f, -(8.5f / 16f), 4f / 16f, 9.75f / 16f),
        Box(1f + (8.5f / 16f), 0.5f / 16f, 6.75f / 16f, 1f + (11.5f / 16f), 4f / 16f, 9.75f / 16f)
    ];

    internal static readonly Cuboidf[] NorthHoneyJarBoxes =
    [
        Box(17.15f / 16f, 1.02f / 16f, 7f / 16f, 20f / 16f, 5.17f / 16f, 9.7f / 16f),
        Box(12.9f / 16f, 1.02f / 16f, 7f / 16f, 15.75f / 16f, 5.17f / 16f, 9.7f / 16f),
        Box(8.9f / 16f, 1.02f / 16f, 7f / 16f, 11.75f / 16f, 5.17f / 16f, 9.7f / 16f),
        Box(4.65f / 16f, 1.02f / 16f, 7f / 16f, 7.5f / 16f, 5.17f / 16f, 9.7f / 16f),
        Box(0.65f / 16f, 1.02f / 16f, 7f / 16f, 3.5f / 16f, 5.17f / 16f, 9.7f / 16f),
        Box(-3.85f / 16f, 1.02f / 16f, 7f / 16f, -1f / 16f, 5.17f / 16f, 9.7f / 16f),
        Box(0.15f / 16f, 13.02f / 16f, 7f / 16f, 3f / 16f, 16.82f / 16f, 9.7f / 16f),
        Box(-4.8f / 16f, 13.22f / 16f, 4.5f / 16f, -1f / 16f, 18.42f / 16f, 8.1f / 16f)
    ];

    /// <summary>
    /// One box covering three blocks in x, from -1 to 2, and 1.5 blocks high.
    /// </summary>
    private static readonly Cuboidf[] NorthCollisionBoxes =
    [
        Box(-1f, 0f, 0f, 2f, 1.5f, 1f)
    ];

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Set before the side check, so it holds on both server and client.
        PlacedPriorityInteract = true;

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        // The preview stacks feed the help lists; an empty array results when the looked-up item
        // or block is absent.
        ItemStack[] beeswaxStacks = BuildBeeswaxPreviewStacks(api);
        ItemStack[] honeycombStacks = BuildHoneycombPreviewStacks(api);
        ItemStack[] plantStacks = BuildPlantPreviewStacks(api);
        ItemStack[] honeyLiquidStacks = BuildHoneyLiquidPreviewStacks(api);
        beeswaxInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "beekeepingshelves-beeswax",
            beeswaxStacks,
            StorageInteractionHelpKinds.AddAndTake);
        honeycombInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "beekeepingshelves-honeycomb",
            honeycombStacks,
            StorageInteractionHelpKinds.AddAndTake);
        flowerpotInteractions = StorageInteractionUtil.GetOrCreateSimpleAddTakeInteraction(
            api,
            this,
            "beekeepingshelves-flowerpot",
            plantStacks);
        honeyJarInteractions = StorageInteractionUtil.GetOrCreateLiquidAddRemoveInteractions(
            api,
            this,
            "beekeepingshelves-honey-liquid",
            honeyLiquidStacks);
    }

    /// <summary>
    /// Partial selection lets each selection box be hit on its own, so the selection's box index
    /// identifies a single slot.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return GetSelectionBoxesForFacing(Code?.EndVariant());
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return GetCollisionBoxesForFacing(Code?.EndVariant());
    }

    /// <summary>
    /// Multiblock parts reuse the main block's rotated boxes, shifted by the part's offset.
    /// </summary>
    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        return BlockBoxUtil.OffsetBoxes(GetSelectionBoxesForFacing(Code?.EndVariant()), offset);
    }

    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        return BlockBoxUtil.OffsetBoxes(GetCollisionBoxesForFacing(Code?.EndVariant()), offset);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer)
    {
        // The box index equals the slot index because GetSelectionBoxesForFacing fills its array
        // in slot order. Only one branch applies, and its help is placed ahead of the base help.
        if (selection != null && IsFlowerpotSlot(selection.SelectionBoxIndex) && flowerpotInteractions != null)
        {
            return flowerpotInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        if (selection != null && IsHoneyJarSlot(selection.SelectionBoxIndex) && honeyJarInteractions != null)
        {
            return honeyJarInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        if (selection != null && IsBeeswaxSlot(selection.SelectionBoxIndex) && beeswaxInteractions != null)
        {
            return beeswaxInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        if (selection != null && IsHoneycombSlot(selection.SelectionBoxIndex) && honeycombInteractions != null)
        {
            return honeycombInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
    }

    public override bool OnBlockInteractStart(
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        // Without an entity the server spawns one by class name, marks it dirty and reads it
        // again. The client cannot spawn one, so it returns true with no further action.
        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityBeekeepingShelves;
        if (be == null)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityBeekeepingShelves", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityBeekeepingShelves;
            }

            if (be == null)
            {
                return true;
            }
        }

        // An unresolved or out-of-range slot still returns true, which ends the interaction
        // without falling through to anything else.
        int slotIndex = ResolveSlotIndex(blockSel);
        if (slotIndex < 0 || slotIndex >= TotalSlotCount)
        {
            return true;
        }

        // Flowerpot and honey jar slots are handled first, so only beeswax or honeycomb slots
        // reach HandleAddTake; its callbacks branch between those two kinds.
        ItemSlot activeSlot = player.InventoryManager?.ActiveHotbarSlot;
        if (IsFlowerpotSlot(slotIndex))
        {
            return StorageInteractionUtil.HandleSimpleAddTake(
                api,
                this,
                player,
                activeSlot,
                stack => be.CanAcceptFlowerpotPlant(stack, slotIndex),
                slot => be.TryPutFlowerpotPlant(slot, slotIndex, player),
                () => be.TryTakeFlowerpotPlant(player, slotIndex));
        }

        // Honey jars bypass the shared helper and leave the whole interaction to the block entity.
        if (IsHoneyJarSlot(slotIndex))
        {
            return be.OnHoneyJarInteract(player, slotIndex);
        }

        // The callbacks capture slotIndex and be, so each call acts on the slot chosen above; the
        // last one tells the helper how many items a take removes.
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            activeSlot,
            stack => IsBeeswaxSlot(slotIndex)
                ? be.CanAcceptBeeswax(stack, slotIndex)
                : IsHoneycombSlot(slotIndex) && be.CanAcceptHoneycomb(stack, slotIndex),
            (slot, quantity) =>
            {
                if (IsBeeswaxSlot(slotIndex))
                {
                    be.TryPutBeeswax(slot, slotIndex, quantity);
                }
                else if (IsHoneycombSlot(slotIndex))
                {
                    be.TryPutHoneycomb(slot, slotIndex, quantity);
                }
            },
            quantity =>
            {
                if (IsBeeswaxSlot(slotIndex))
                {
                    be.TryTakeBeeswax(player, slotIndex, quantity);
                }
                else if (IsHoneycombSlot(slotIndex))
                {
                    be.TryTakeHoneycomb(player, slotIndex, quantity);
                }
            },
            () => be.GetTakeStackSize(slotIndex));
    }

    /// <summary>
    /// A fresh array is built on each call. Entries for each kind are written at that kind's first
    /// slot index, which keeps array position equal to slot index.
    /// </summary>
    internal static Cuboidf[] GetSelectionBoxesForFacing(string facing)
    {
        var boxes = new Cuboidf[TotalSlotCount];

        for (int i = 0; i < BeeswaxSlotCount; i++)
        {
            boxes[i] = TransformBox(NorthBeeswaxBoxes[i], facing);
        }

        for (int i = 0; i < HoneycombSlotCount; i++)
        {
            boxes[FirstHoneycombSlotIndex + i] = TransformBox(NorthHoneycombBoxes[i], facing);
        }

        for (int i = 0; i < FlowerpotSlotCount; i++)
        {
            boxes[FirstFlowerpotSlotIndex + i] = TransformBox(NorthFlowerpotBoxes[i], facing);
        }

        for (int i = 0; i < HoneyJarSlotCount; i++)
        {
            boxes[FirstHoneyJarSlotIndex + i] = TransformBox(NorthHoneyJarBoxes[i], facing);
        }

        return boxes;
    }

    /// <summary>
    /// The beeswax branch indexes with slotIndex directly because beeswax starts at 0. Clamping
    /// keeps every lookup inside its array.
    /// </summary>
    internal static Cuboidf GetSlotBoxForFacing(int slotIndex, string facing)
    {
        if (IsBeeswaxSlot(slotIndex))
        {
            return TransformBox(
                NorthBeeswaxBoxes[GameMath.Clamp(slotIndex, 0, NorthBeeswaxBoxes.Length - 1)],
                facing);
        }

        if (IsHoneycombSlot(slotIndex))
        {
            int localIndex = GetHoneycombSlotLocalIndex(slotIndex);
            return TransformBox(
                NorthHoneycombBoxes[GameMath.Clamp(localIndex, 0, NorthHoneycombBoxes.Length - 1)],
                facing);
        }

        if (IsFlowerpotSlot(slotIndex))
        {
            int localIndex = GetFlowerpotSlotLocalIndex(slotIndex);
            return TransformBox(
                NorthFlowerpotBoxes[GameMath.Clamp(localIndex, 0, NorthFlowerpotBoxes.Length - 1)],
                facing);
        }

        // Any index not in the first three ranges falls here, including negatives or values of 16
        // and up. Clamping maps them to a jar box: -3 gives local -11, clamped to 0; 20 gives
        // local 12, clamped to 7.
        int jarLocalIndex = GetHoneyJarSlotLocalIndex(slotIndex);
        return TransformBox(
            NorthHoneyJarBoxes[GameMath.Clamp(jarLocalIndex, 0, NorthHoneyJarBoxes.Length - 1)],
            facing);
    }

    /// <summary>
    /// Uses the same jar box and clamping as GetSlotBoxForFacing, so a jar's fill box equals its
    /// selection box.
    /// </summary>
    internal static Cuboidf GetHoneyJarFillBoxForFacing(int slotIndex, string facing)
    {
        int localIndex = GetHoneyJarSlotLocalIndex(slotIndex);
        return TransformBox(
            NorthHoneyJarBoxes[GameMath.Clamp(localIndex, 0, NorthHoneyJarBoxes.Length - 1)],
            facing);
    }

    private static Cuboidf[] GetCollisionBoxesForFacing(string facing)
    {
        var boxes = new Cuboidf[NorthCollisionBoxes.Length];
        for (int i = 0; i < NorthCollisionBoxes.Length; i++)
        {
            boxes[i] = TransformBox(NorthCollisionBoxes[i], facing);
        }

        return boxes;
    }

    /// <summary>
    /// The selection box index is used when it is a valid slot. Otherwise the hit position is
    /// compared directly against the rotated boxes.
    /// </summary>
    private int ResolveSlotIndex(BlockSelection blockSel)
    {
        if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < TotalSlotCount)
        {
            return blockSel.SelectionBoxIndex;
        }

        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        Cuboidf[] selectionBoxes = GetSelectionBoxesForFacing(Code?.EndVariant());
        float x = (float)blockSel.HitPosition.X;
        float y = (float)blockSel.HitPosition.Y;
        float z = (float)blockSel.HitPosition.Z;

        // Bounds are inclusive and the first match wins, so a point on a shared edge resolves to
        // the lower slot index.
        for (int i = 0; i < selectionBoxes.Length; i++)
        {
            Cuboidf box = selectionBoxes[i];
            if (x >= box.X1 && x <= box.X2 &&
                y >= box.Y1 && y <= box.Y2 &&
                z >= box.Z1 && z <= box.Z2)
            {
                return i;
            }
        }

        return -1;
    }

    internal static bool IsBeeswaxSlot(int slotIndex)
    {
        return slotIndex >= 0 && slotIndex < BeeswaxSlotCount;
    }

    internal static bool IsHoneycombSlot(int slotIndex)
    {
        return slotIndex >= FirstHoneycombSlotIndex &&
            slotIndex < FirstHoneycombSlotIndex + HoneycombSlotCount;
    }

    internal static bool IsFlowerpotSlot(int slotIndex)
    {
        return slotIndex >= FirstFlowerpotSlotIndex &&
            slotIndex < FirstFlowerpotSlotIndex + FlowerpotSlotCount;
    }

    internal static bool IsHoneyJarSlot(int slotIndex)
    {
        return slotIndex >= FirstHoneyJarSlotIndex && slotIndex < TotalSlotCount;
    }

    internal static int GetHoneycombSlotLocalIndex(int slotIndex)
    {
        return slotIndex - FirstHoneycombSlotIndex;
    }

    internal static int GetFlowerpotSlotLocalIndex(int slotIndex)
    {
        return slotIndex - FirstFlowerpotSlotIndex;
    }

    internal static int GetHoneyJarSlotLocalIndex(int slotIndex)
    {
        return slotIndex - FirstHoneyJarSlotIndex;
    }

    private static ItemStack[] BuildBeeswaxPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        Item beeswax = api.World.GetItem(new AssetLocation("game", "beeswax"));
        if (beeswax != null)
        {
            stacks.Add(new ItemStack(beeswax));
        }

        return stacks.ToArray();
    }

    private static ItemStack[] BuildHoneycombPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        Item honeycomb = api.World.GetItem(new AssetLocation("game", "honeycomb"));
        if (honeycomb != null)
        {
            stacks.Add(new ItemStack(honeycomb));
        }

        return stacks.ToArray();
    }

    /// <summary>
    /// Every collectible is scanned; items and blocks become stacks, and any other type yields null
    /// and is skipped. Kept stacks must carry small plant container properties and must not be
    /// containers themselves.
    /// </summary>
    private static ItemStack[] BuildPlantPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();

        foreach (CollectibleObject collectible in api.World.Collectibles)
        {
            ItemStack stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };

            if (stack == null ||
                !BlockEntityBeekeepingShelves.HasSmallPlantContainerProps(stack) ||
                stack.Collectible is BlockContainer)
            {
                continue;
            }

            stacks.Add(stack);

            // Collection stops after 48 matches, so later qualifying collectibles never appear in
            // the preview.
            if (stacks.Count >= 48)
            {
                break;
            }
        }

        return stacks.ToArray();
    }

    /// <summary>
    /// Produces at most one stack: a wooden bucket whose attributes ask for a full load of honey
    /// portion. If the bucket or the honey item is absent, or missing, the result is empty.
    /// </summary>
    private static ItemStack[] BuildHoneyLiquidPreviewStacks(ICoreAPI api)
    {
        Block woodBucket = api.World.GetBlock(new AssetLocation("game", "woodbucket"));
        if (woodBucket == null)
        {
            return Array.Empty<ItemStack>();
        }

        AssetLocation honeyPortionCode = new AssetLocation("game", "honeyportion");
        Item honeyPortion = api.World.GetItem(honeyPortionCode);
        if (honeyPortion == null || honeyPortion.IsMissing)
        {
            return Array.Empty<ItemStack>();
        }

        ItemStack stack = new(woodBucket);
        TreeAttribute item = new();
        item.SetString("type", "item");
        item.SetString("code", honeyPortionCode.ToString());
        item.SetBool("makefull", true);
        stack.Attributes["ucontents"] = new TreeArrayAttribute(new[] { item });

        // GetContents is called only so that its exception can be caught; its result is discarded.
        // An exception drops the preview and is logged as a warning instead of propagating out of
        // OnLoaded.
        try
        {
            if (woodBucket is BlockContainer container)
            {
                _ = container.GetContents(api.World, stack);
            }
        }
        catch (Exception ex)
        {
            api.Logger.Warning(
                "Skipping beekeeping shelves honey bucket help preview: {0}",
                ex.Message);
            return Array.Empty<ItemStack>();
        }

        return new[] { stack };
    }

    /// <summary>
    /// Rotates about the block centre in the horizontal plane, leaving y unchanged. East maps x to
    /// 1 - z and z to x: the first honeycomb box, x 0..4.5/16 and z 5.75/16..10.125/16, becomes x
    /// 5.875/16..10.25/16 and z 0..4.5/16. Null, "north" or any other value returns a copy of the
    /// north box.
    /// </summary>
    private static Cuboidf TransformBox(Cuboidf northBox, string facing)
    {
        return facing switch
        {
            "east" => Box(
                1f - northBox.Z2,
                northBox.Y1,
                northBox.X1,
                1f - northBox.Z1,
                northBox.Y2,
                northBox.X2),
            "south" => Box(
                1f - northBox.X2,
                northBox.Y1,
                1f - northBox.Z2,
                1f - northBox.X1,
                northBox.Y2,
                1f - northBox.Z1),
            "west" => Box(
                northBox.Z1,
                northBox.Y1,
                1f - northBox.X2,
                northBox.Z2,
                northBox.Y2,
                1f - northBox.X1),
            _ => northBox.Clone()
        };
    }

    /// <summary>
    /// Sorting each axis lets callers pass corners in either order, as the rotations do when they
    /// produce 1 - X2 before 1 - X1.
    /// </summary>
    private static Cuboidf Box(float x1, float y1, float z1, float x2, float y2, float z2)
    {
        return new Cuboidf(
            Math.Min(x1, x2),
            Math.Min(y1, y2),
            Math.Min(z1, z2),
            Math.Max(x1, x2),
            Math.Max(y1, y2),
            Math.Max(z1, z2));
    }
}
