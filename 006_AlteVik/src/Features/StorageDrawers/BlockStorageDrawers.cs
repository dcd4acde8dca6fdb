/*
 * Builds the shape of a four-drawer storage block and routes player interaction with it. The block
 * keeps no per-position state; drawer travel, slot exposure and contents come from
 * BlockEntityStorageDrawers at the same position. Every box is defined for a north-facing block
 * and then rotated by the quarter turns taken from the block code's last variant. Hit testing in
 * ResolveSelectionTarget uses the same offsets as GetSelectionBoxesForState, so a click lands on
 * what is drawn. Multiblock calls either re-resolve the core position from the part offset or pass
 * straight to MultiblockInteractionRouter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.StorageDrawers
{
    public sealed class BlockStorageDrawers :
        Block,
        IMultiBlockColSelBoxes,
        IMultiBlockInteract,
        IMultiBlockBlockBreaking
    {
        /// <summary>
        /// The three counts must stay consistent: SlotCount is written as a literal and must equal
        /// DrawerCount times SlotsPerDrawer (4 × 6 = 24), and it must match the length of
        /// NorthSlotBoxes.
        /// </summary>
        public const int DrawerCount = 4;
        public const int SlotsPerDrawer = 6;
        public const int SlotCount = 24;
        /// <summary>
        /// One front box per drawer in north-facing block units, indexed from top to bottom: drawer
        /// 0 spans Y 46/64 to 59/64 and drawer 3 spans Y 4/64 to 17/64. All fronts share the Z
        /// range 57/64 to 59/64.
        /// </summary>
        internal static readonly Cuboidf[] NorthDrawerFrontBoxes =
        {
            BlockBoxUtil.Box(2f / 64f, 46f / 64f, 57f / 64f, 60f / 64f, 59f / 64f, 59f / 64f),
            BlockBoxUtil.Box(2f / 64f, 32f / 64f, 57f / 64f, 60f / 64f, 45f / 64f, 59f / 64f),
            BlockBoxUtil.Box(2f / 64f, 18f / 64f, 57f / 64f, 60f / 64f, 31f / 64f, 59f / 64f),
            BlockBoxUtil.Box(2f / 64f, 4f / 64f, 57f / 64f, 60f / 64f, 17f / 64f, 59f / 64f)
        };
        /// <summary>
        /// Six boxes per drawer, grouped in drawer order, so slot index divided by SlotsPerDrawer
        /// gives the drawer. For example, slots 12 to 17 all use Y 20/64 to 24/64, which is drawer
        /// 2. Within a drawer the boxes form a 2 × 3 grid in X and Z.
        /// </summary>
        internal static readonly Cuboidf[] NorthSlotBoxes =
        {
            BlockBoxUtil.Box(7f / 64f, 48f / 64f, 6f / 64f, 25f / 64f, 52f / 64f, 0.280625f),
            BlockBoxUtil.Box(39f / 64f, 48f / 64f, 6f / 64f, 57f / 64f, 52f / 64f, 0.280625f),
            BlockBoxUtil.Box(39f / 64f, 48f / 64f, 26f / 64f, 57f / 64f, 52f / 64f, 0.593125f),
            BlockBoxUtil.Box(7f / 64f, 48f / 64f, 26f / 64f, 25f / 64f, 52f / 64f, 0.593125f),
            BlockBoxUtil.Box(7f / 64f, 48f / 64f, 46f / 64f, 25f / 64f, 52f / 64f, 0.905625f),
            BlockBoxUtil.Box(39f / 64f, 48f / 64f, 46f / 64f, 57f / 64f, 52f / 64f, 0.905625f),
            BlockBoxUtil.Box(7f / 64f, 34f / 64f, 6f / 64f, 25f / 64f, 38f / 64f, 0.280625f),
            BlockBoxUtil.Box(39f / 64f, 34f / 64f, 6f / 64f, 57f / 64f, 38f / 64f, 0.280625f),
            BlockBoxUtil.Box(39f / 64f, 34f / 64f, 26f / 64f, 57f / 64f, 38f / 64f, 0.593125f),
            BlockBoxUtil.Box(7f / 64f, 34f / 64f, 26f / 64f, 25f / 64f, 38f / 64f, 0.593125f),
            BlockBoxUtil.Box(7f / 64f, 34f / 64f, 46f / 64f, 25f / 64f, 38f / 64f, 0.905625f),
            BlockBoxUtil.Box(39f / 64f, 34f / 64f, 46f / 64f, 57f / 64f, 38f / 64f, 0.905625f),
            BlockBoxUtil.Box(7f / 64f, 20f / 64f, 6f / 64f, 25f / 64f, 24f / 64f, 0.280625f),
            BlockBoxUtil.Box(39f / 64f, 20f / 64f, 6f / 64f, 57f / 64f, 24f / 64f, 0.280625f),
            BlockBoxUtil.Box(39f / 64f, 20f / 64f, 26f / 64f, 57f / 64f, 24f / 64f, 0.593125f),
            BlockBoxUtil.Box(7f / 64f, 20f / 64f, 26f / 64f, 25f / 64f, 24f / 64f, 0.593125f),
            BlockBoxUtil.Box(7f / 64f, 20f / 64f, 46f / 64f, 25f / 64f, 24f / 64f, 0.905625f),
            BlockBoxUtil.Box(39f / 64f, 20f / 64f, 46f / 64f, 57f / 64f, 24f / 64f, 0.905625f),
            BlockBoxUtil.Box(7f / 64f, 0.06375f, 6f / 64f, 25f / 64f, 0.12625f, 0.280625f),
            BlockBoxUtil.Box(39f / 64f, 0.06375f, 6f / 64f, 57f / 64f, 0.12625f, 0.280625f),
            BlockBoxUtil.Box(39f / 64f, 0.06375f, 26f / 64f, 57f / 64f, 0.12625f, 0.593125f),
            BlockBoxUtil.Box(7f / 64f, 0.06375f, 26f / 64f, 25f / 64f, 0.12625f, 0.593125f),
            BlockBoxUtil.Box(7f / 64f, 0.06375f, 46f / 64f, 25f / 64f, 0.12625f, 0.905625f),
            BlockBoxUtil.Box(39f / 64f, 0.06375f, 46f / 64f, 57f / 64f, 0.12625f, 0.905625f)
        };
        /// <summary>
        /// A full-cube box, used alone when there is no block entity and as the first collision box
        /// otherwise.
        /// </summary>
        private static readonly Cuboidf[] StaticCollisionBoxes =
        {
            BlockBoxUtil.Box(0f, 0f, 0f, 1f, 1f, 1f)
        };
        /// <summary>
        /// Stays null on the server because OnLoaded returns before filling it, which is why
        /// GetPlacedBlockInteractionHelp checks it.
        /// </summary>
        private WorldInteraction[] interactions;
        /// <summary>
        /// These match the Z extent of NorthDrawerFrontBoxes.
        /// </summary>
        private const float DrawerSelectionMinZ = 57f / 64f;
        private const float DrawerSelectionMaxZ = 59f / 64f;
        /// <summary>
        /// The far Z of an extension box for a drawer with zero travel. GetNorthDrawerExtensionBox
        /// adds the drawer's travel to it.
        /// </summary>
        private const float DrawerExtensionBaseMaxZ = 68f / 64f;
        /// <summary>
        /// The result of hit testing: a drawer front (SlotIndex -1), a slot inside an open drawer,
        /// or nothing. Indices are -1 where they do not apply.
        /// </summary>
        private readonly struct SelectionTarget
        {
            public SelectionTargetKind Kind { get; }
            public int DrawerIndex { get; }
            public int SlotIndex { get; }

            private SelectionTarget(
                SelectionTargetKind kind,
                int drawerIndex,
                int slotIndex)
            {
                Kind = kind;
                DrawerIndex = drawerIndex;
                SlotIndex = slotIndex;
            }

            public static SelectionTarget ForDrawer(int drawerIndex)
            {
                return new SelectionTarget(SelectionTargetKind.DrawerFront, drawerIndex, -1);
            }

            public static SelectionTarget ForSlot(int drawerIndex, int slotIndex)
            {
                return new SelectionTarget(SelectionTargetKind.Slot, drawerIndex, slotIndex);
            }

            public static readonly SelectionTarget None = new SelectionTarget(SelectionTargetKind.None, -1, -1);
        }

        private enum SelectionTargetKind
        {
            None,
            DrawerFront,
            Slot
        }

        /// <summary>
        /// PlacedPriorityInteract is set on both sides. The help arrays are built only on the
        /// client, because only the client shows interaction help.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            PlacedPriorityInteract = true;

            if (api.Side != EnumAppSide.Client)
            {
                return;
            }

            ItemStack[] acceptedPreviewStacks = BuildAcceptedPreviewStacks(api);
            WorldInteraction[] storageInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
                api,
                this,
                "storagedrawers",
                acceptedPreviewStacks,
                StorageInteractionHelpKinds.AddAndTake);
            WorldInteraction[] openCloseInteraction = StorageInteractionUtil.GetOrCreateOpenCloseInteraction(
                api,
                this,
                "storagedrawers-drawer");

            // The combined array is cached under a key built from the block's asset domain, so the
            // open/close entries always come before the add/take entries. Every block of this
            // class in the same domain gets whichever array was cached first.
            interactions = ObjectCacheUtil.GetOrCreate(
                api,
                $"{ModAssetDomain.GetDomain(this)}-storagedrawers-interactions-generic",
                () => openCloseInteraction
                    .Concat(storageInteractions)
                    .ToArray());
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(
            IWorldAccessor world,
            BlockSelection selection,
            IPlayer forPlayer)
        {
            if (interactions == null)
            {
                return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
            }

            // The block's own help comes first, followed by whatever the base block reports.
            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        /// <summary>
        /// Returning true makes the game pick the individual selection box under the cursor rather
        /// than the whole block.
        /// </summary>
        public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
        {
            return true;
        }

        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BlockEntityStorageDrawers be = blockAccessor.GetBlockEntity(pos) as BlockEntityStorageDrawers;
            return GetSelectionBoxesForState(pos, be);
        }

        /// <summary>
        /// The offset points from this multiblock part to the core block. The block entity is read
        /// at the core, and the resulting boxes are shifted back by the same offset so they are
        /// expressed relative to the part.
        /// </summary>
        public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
        {
            BlockPos actualPos = pos.AddCopy(offset);
            BlockEntityStorageDrawers be = blockAccessor.GetBlockEntity(actualPos) as BlockEntityStorageDrawers;
            return BlockBoxUtil.OffsetBoxes(GetCollisionBoxesForState(be), offset);
        }

        public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
        {
            BlockPos actualPos = pos.AddCopy(offset);
            BlockEntityStorageDrawers be = blockAccessor.GetBlockEntity(actualPos) as BlockEntityStorageDrawers;
            // The core position is passed along, but GetSelectionBoxesForState only uses it for
            // display boxes, and those do not depend on position.
            return BlockBoxUtil.OffsetBoxes(GetSelectionBoxesForState(actualPos, be), offset);
        }

        public bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset)
        {
            return true;
        }

        public bool MBOnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        {
            return MultiblockInteractionRouter.OnBlockInteractStart(this, world, byPlayer, blockSel, offset);
        }

        public bool MBOnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        {
            return MultiblockInteractionRouter.OnBlockInteractStep(this, secondsUsed, world, byPlayer, blockSel, offset);
        }

        public void MBOnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        {
            MultiblockInteractionRouter.OnBlockInteractStop(this, secondsUsed, world, byPlayer, blockSel, offset);
        }

        public bool MBOnBlockInteractCancel(
            float secondsUsed,
            IWorldAccessor world,
            IPlayer byPlayer,
            BlockSelection blockSel,
            EnumItemUseCancelReason cancelReason,
            Vec3i offset)
        {
            return MultiblockInteractionRouter.OnBlockInteractCancel(this, secondsUsed, world, byPlayer, blockSel, cancelReason, offset);
        }

        public ItemStack MBOnPickBlock(IWorldAccessor world, BlockPos pos, Vec3i offset)
        {
            return MultiblockInteractionRouter.OnPickBlock(this, world, pos, offset);
        }

        public WorldInteraction[] MBGetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection blockSel, IPlayer forPlayer, Vec3i offset)
        {
            return MultiblockInteractionRouter.GetPlacedBlockInteractionHelp(this, world, blockSel, forPlayer, offset);
        }

        public BlockSounds MBGetSounds(IBlockAccessor blockAccessor, BlockSelection blockSel, ItemStack stack, Vec3i offset)
        {
            return MultiblockInteractionRouter.GetSounds(this, blockAccessor, blockSel, stack, offset);
        }

        /// <summary>
        /// The offset is added to reach the core position, where the display behavior lives.
        /// </summary>
        public int MBGetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex, Vec3i offsetInv)
        {
            BlockPos actualPos = pos.AddCopy(offsetInv);
            return GetSafeMapColor(capi, actualPos, rndIndex);
        }

        /// <summary>
        /// Breaking any part breaks the core, so drops come from the core position.
        /// </summary>
        public void MBOnBlockBroken(IWorldAccessor world, BlockPos pos, Vec3i offsetInv, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            BlockPos actualPos = pos.AddCopy(offsetInv);
            OnBlockBroken(world, actualPos, byPlayer, dropQuantityMultiplier);
        }

        public int MBGetColorWithoutTint(ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv)
        {
            BlockPos actualPos = pos.AddCopy(offsetInv);
            return GetSafeMapColor(capi, actualPos, 0);
        }

        public float MBOnGettingBroken(IPlayer player, BlockSelection blockSel, ItemSlot itemslot, float remainingResistance, float dt, int counter, Vec3i offsetInv)
        {
            return MultiblockInteractionRouter.OnGettingBroken(this, player, blockSel, itemslot, remainingResistance, dt, counter, offsetInv);
        }

        public override int GetColorWithoutTint(ICoreClientAPI capi, BlockPos pos)
        {
            return GetSafeMapColor(capi, pos, 0);
        }

        public override int GetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex = -1)
        {
            return GetSafeMapColor(capi, pos, rndIndex);
        }

        /// <summary>
        /// The whole block drops as the single stack that picking it would give, so whatever
        /// OnPickBlock stores in that stack decides what is carried over. If it returns null,
        /// nothing drops.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            ItemStack storedDrop = OnPickBlock(world, pos);
            return storedDrop == null ? Array.Empty<ItemStack>() : new[] { storedDrop };
        }

        /// <summary>
        /// Display boxes are added first, then the four drawer fronts, then slots of drawers that
        /// expose them. IsDisplaySelectionHit relies on this order, because it treats any selection
        /// index below the display box count as a display hit. With no block entity, only the
        /// display boxes are returned.
        /// </summary>
        private Cuboidf[] GetSelectionBoxesForState(BlockPos pos, BlockEntityStorageDrawers be)
        {
            int quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            List<Cuboidf> boxes = new List<Cuboidf>(280);

            foreach (CuboidfWithId box in GetDisplaySelectionBoxes(pos))
            {
                boxes.Add(BlockBoxUtil.RotateBox(box, quarterTurns));
            }

            if (be == null)
            {
                return boxes.ToArray();
            }

            for (int drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
            {
                // Each front moves with its drawer's front offset. The same value is used in
                // ResolveSelectionTarget, so what is shown and what is hit tested agree.
                float offset = be.GetDrawerFrontSelectionOffset(drawerIndex);
                boxes.Add(
                    BlockBoxUtil.RotateBox(
                        BlockBoxUtil.ShiftNorthBox(NorthDrawerFrontBoxes[drawerIndex], offset),
                        quarterTurns));
            }

            for (int slotIndex = 0; slotIndex < SlotCount; slotIndex++)
            {
                // For example, slot 13 maps to drawer 13 / 6 = 2. Its box is only added while that
                // drawer reports its slots as exposed.
                int drawerIndex = GetDrawerIndexForSlot(slotIndex);
                if (!be.ShouldExposeDrawerSlots(drawerIndex))
                {
                    continue;
                }

                // Slot boxes use the drawer's selection travel rather than its front offset, so
                // the contents can be placed separately from the front.
                float offset = be.GetDrawerSelectionTravel(drawerIndex);
                boxes.Add(
                    BlockBoxUtil.RotateBox(
                        BlockBoxUtil.ShiftNorthBox(NorthSlotBoxes[slotIndex], offset),
                        quarterTurns));
            }

            return boxes.ToArray();
        }

        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BlockEntityStorageDrawers be = blockAccessor.GetBlockEntity(pos) as BlockEntityStorageDrawers;
            return GetCollisionBoxesForState(be);
        }

        /// <summary>
        /// Each drawer with travel above 0.01 adds a box that sticks out of the block face. Drawers
        /// that are closed or nearly closed add nothing beyond the full cube.
        /// </summary>
        private Cuboidf[] GetCollisionBoxesForState(BlockEntityStorageDrawers be)
        {
            if (be == null)
            {
                return StaticCollisionBoxes;
            }

            int quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            List<Cuboidf> boxes = new List<Cuboidf>(1 + DrawerCount)
            {
                StaticCollisionBoxes[0]
            };

            for (int drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
            {
                float travel = be.GetDrawerTravel(drawerIndex);
                if (travel <= 0.01f)
                {
                    continue;
                }

                boxes.Add(
                    BlockBoxUtil.RotateBox(
                        GetNorthDrawerExtensionBox(drawerIndex, travel),
                        quarterTurns));
            }

            return boxes.ToArray();
        }

        /// <summary>
        /// The order of checks is: block entity, drawer front, display, then slot. A drawer front
        /// hit toggles the drawer, and a slot hit goes through the shared add/take helper with
        /// delegates bound to that slot. Most early exits return true, which marks the interaction
        /// as handled even when nothing changed.
        /// </summary>
        public override bool OnBlockInteractStart(
            IWorldAccessor world,
            IPlayer player,
            BlockSelection blockSel)
        {
            if (blockSel == null)
            {
                return false;
            }

            BlockEntityStorageDrawers be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStorageDrawers;
            // A missing block entity is created only on the server and then re-read. On the
            // client, or if creation still yields nothing, the click is consumed without doing
            // anything.
            if (be == null)
            {
                if (api.Side == EnumAppSide.Server)
                {
                    world.BlockAccessor.SpawnBlockEntity(nameof(BlockEntityStorageDrawers), blockSel.Position);
                    world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                    be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStorageDrawers;
                }

                if (be == null)
                {
                    return true;
                }
            }

            SelectionTarget target = ResolveSelectionTarget(blockSel, be);
            // Display interactions are tried only when no drawer front or exposed slot was hit, so
            // drawer geometry takes precedence over display boxes that overlap it.
            if (target.Kind == SelectionTargetKind.None)
            {
                if (TryHandleDisplayInteraction(world, player, blockSel, out bool displayResult))
                {
                    return displayResult;
                }

                return true;
            }

            if (target.Kind == SelectionTargetKind.DrawerFront)
            {
                // Only the server changes drawer state. The client returns true without toggling,
                // so it does not change drawer state locally. A toggle is skipped while
                // CanCloseDrawerNow refuses it.
                if (api.Side == EnumAppSide.Server)
                {
                    if (!be.CanCloseDrawerNow(target.DrawerIndex))
                    {
                        return true;
                    }

                    be.ToggleDrawer(target.DrawerIndex);
                }

                return true;
            }

            if (target.SlotIndex < 0)
            {
                return true;
            }

            // This may be null when the player has no inventory manager. The slot and stack checks
            // are left to HandleAddTake and the block entity delegates.
            ItemSlot potentialHandSlot = player.InventoryManager?.ActiveHotbarSlot;

            return StorageInteractionUtil.HandleAddTake(
                api,
                this,
                player,
                potentialHandSlot,
                stack => be.CanAcceptInSlot(stack, target.SlotIndex),
                (slot, quantityToMove) => be.TryPut(slot, target.SlotIndex, quantityToMove),
                quantityToMove => be.TryTake(player, target.SlotIndex, quantityToMove),
                () => be.GetTakeStackSize(target.SlotIndex));
        }

        /// <summary>
        /// Returns -1 for any index outside 0 to 23. Callers such as GetSelectionBoxesForState only
        /// pass indices inside that range.
        /// </summary>
        public static int GetDrawerIndexForSlot(int slotIndex)
        {
            return slotIndex >= 0 && slotIndex < SlotCount ? slotIndex / SlotsPerDrawer : -1;
        }

        public static Cuboidf GetNorthSlotBox(int slotIndex)
        {
            // Performs no bounds check, so callers must pass an index from 0 to SlotCount - 1.
            return NorthSlotBoxes[slotIndex];
        }

        /// <summary>
        /// The hit point is rotated back into the north-facing frame and tested against unrotated
        /// north boxes. This avoids rotating every box. Drawers are tested top to bottom, and each
        /// drawer's front is tested before its slots, so the first containing box wins. A null hit
        /// position gives None.
        /// </summary>
        private SelectionTarget ResolveSelectionTarget(BlockSelection blockSel, BlockEntityStorageDrawers be)
        {
            int quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());

            if (blockSel.HitPosition != null)
            {
                Vec3d normalizedPos = BlockBoxUtil.RotatePointToNorth(blockSel.HitPosition, quarterTurns);
                for (int drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
                {
                    float frontOffset = be.GetDrawerFrontSelectionOffset(drawerIndex);
                    Cuboidf drawerBox = BlockBoxUtil.ShiftNorthBox(
                        NorthDrawerFrontBoxes[drawerIndex],
                        frontOffset);
                    if (BlockBoxUtil.Contains(
                        drawerBox,
                        normalizedPos))
                    {
                        return SelectionTarget.ForDrawer(drawerIndex);
                    }

                    if (!be.ShouldExposeDrawerSlots(drawerIndex))
                    {
                        continue;
                    }

                    int firstSlot = drawerIndex * SlotsPerDrawer;
                    for (int slotInDrawer = 0; slotInDrawer < SlotsPerDrawer; slotInDrawer++)
                    {
                        int slotIndex = firstSlot + slotInDrawer;
                        // This matches the offset used for slot boxes in
                        // GetSelectionBoxesForState.
                        float slotOffset = be.GetDrawerSelectionTravel(drawerIndex);
                        if (BlockBoxUtil.Contains(
                            BlockBoxUtil.ShiftNorthBox(NorthSlotBoxes[slotIndex], slotOffset),
                            normalizedPos))
                        {
                            return SelectionTarget.ForSlot(drawerIndex, slotIndex);
                        }
                    }
                }
            }

            return SelectionTarget.None;
        }

        /// <summary>
        /// Only display boxes with a non-blank id are kept, and each goes through CloneBox. The pos
        /// parameter is not read, so the result is the same for every position.
        /// </summary>
        private CuboidfWithId[] GetDisplaySelectionBoxes(BlockPos pos)
        {
            BlockBehaviorDisplay display = GetBehavior<BlockBehaviorDisplay>();
            if (display?.SelectionBoxes == null)
            {
                return Array.Empty<CuboidfWithId>();
            }

            List<CuboidfWithId> boxes = new List<CuboidfWithId>();
            foreach (Cuboidf box in display.SelectionBoxes)
            {
                if (box is not CuboidfWithId boxWithId || string.IsNullOrWhiteSpace(boxWithId.Id))
                {
                    continue;
                }

                boxes.Add(BlockBoxUtil.CloneBox(boxWithId));
            }

            return boxes.ToArray();
        }

        /// <summary>
        /// An id, when present, decides the result: any id not starting with "wb" counts as a
        /// display hit. Without an id, the selection index must fall within the display boxes,
        /// which GetSelectionBoxesForState places at the start of the list.
        /// </summary>
        private bool IsDisplaySelectionHit(BlockSelection blockSel)
        {
            string selectionBoxId = blockSel.SelectionBoxId;
            if (!string.IsNullOrWhiteSpace(selectionBoxId))
            {
                return !selectionBoxId.StartsWith("wb", StringComparison.Ordinal);
            }

            int displayBoxCount = GetDisplaySelectionBoxes(blockSel.Position).Length;
            int selectionBoxIndex = blockSel.SelectionBoxIndex;
            return selectionBoxIndex >= 0 && selectionBoxIndex < displayBoxCount;
        }

        /// <summary>
        /// The final false argument and the id resolver are passed through to the shared router,
        /// which decides whether the interaction is consumed.
        /// </summary>
        private bool TryHandleDisplayInteraction(
            IWorldAccessor world,
            IPlayer player,
            BlockSelection blockSel,
            out bool result)
        {
            return DisplayInteractionRouter.TryHandleDisplayInteraction(
                api,
                world,
                player,
                blockSel,
                ResolveDisplayInteractionSelectionId,
                out result,
                false);
        }

        /// <summary>
        /// Resolution happens in three steps. First, an explicit id is used unless it starts with
        /// "wb", in which case null is returned. Second, a selection index within the display boxes
        /// is used to read that box's id. Third, the hit position is tested against the rotated
        /// display boxes.
        /// </summary>
        private string ResolveDisplayInteractionSelectionId(BlockSelection blockSel)
        {
            string selectionBoxId = blockSel.SelectionBoxId;
            if (!string.IsNullOrWhiteSpace(selectionBoxId))
            {
                return selectionBoxId.StartsWith("wb", StringComparison.Ordinal)
                    ? null
                    : selectionBoxId;
            }

            CuboidfWithId[] displayBoxes = GetDisplaySelectionBoxes(blockSel.Position);
            int selectionBoxIndex = blockSel.SelectionBoxIndex;
            if (selectionBoxIndex >= 0 && selectionBoxIndex < displayBoxes.Length)
            {
                return displayBoxes[selectionBoxIndex].Id;
            }

            return ResolveDisplaySelectionId(blockSel.Position, blockSel.HitPosition);
        }

        /// <summary>
        /// Unlike ResolveSelectionTarget, this rotates each box into the block's facing and tests
        /// the raw hit point. The first box that contains the point supplies the id, and null means
        /// none did.
        /// </summary>
        private string ResolveDisplaySelectionId(BlockPos pos, Vec3d hitPosition)
        {
            if (hitPosition == null)
            {
                return null;
            }

            int quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            CuboidfWithId[] displayBoxes = GetDisplaySelectionBoxes(pos);
            foreach (CuboidfWithId displayBox in displayBoxes)
            {
                CuboidfWithId rotated = BlockBoxUtil.RotateBox(displayBox, quarterTurns);
                if (!BlockBoxUtil.Contains(rotated, hitPosition))
                {
                    continue;
                }

                return rotated.Id;
            }

            return null;
        }

        /// <summary>
        /// Goes through every registered collectible and keeps those the block entity accepts,
        /// stopping after SlotCount matches. The preview list is capped at 24 stacks regardless of
        /// how many items qualify.
        /// </summary>
        private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
        {
            List<ItemStack> previews = new List<ItemStack>();

            foreach (CollectibleObject collectible in api.World.Collectibles)
            {
                ItemStack stack = new ItemStack(collectible, 1);
                if (!BlockEntityStorageDrawers.IsAcceptedContent(stack))
                {
                    continue;
                }

                previews.Add(stack);
                if (previews.Count >= SlotCount)
                {
                    break;
                }
            }

            return previews.ToArray();
        }

        /// <summary>
        /// The box keeps the drawer front's X and Y span, starts at the block face (Z = 1) and
        /// grows with travel. It is capped at Z = 2 so it never reaches more than one block out.
        /// For example, travel 0.25 gives a far Z of 68/64 + 0.25 = 1.3125, while travel 1.5 would
        /// give 2.5664 and is clamped to 2.
        /// </summary>
        private static Cuboidf GetNorthDrawerExtensionBox(int drawerIndex, float drawerTravel)
        {
            Cuboidf drawerBox = NorthDrawerFrontBoxes[drawerIndex];
            return BlockBoxUtil.Box(
                drawerBox.X1,
                drawerBox.Y1,
                1f,
                drawerBox.X2,
                drawerBox.Y2,
                Math.Min(2f, DrawerExtensionBaseMaxZ + drawerTravel));
        }

        /// <summary>
        /// The display behavior's particle texture is preferred, then the block's own colour
        /// texture; -1 is returned when neither is available. A negative rndIndex selects the
        /// average colour instead of a random sample. GetColorWithoutTint passes 0, so it takes the
        /// random-sample path at index 0.
        /// </summary>
        private int GetSafeMapColor(ICoreClientAPI capi, BlockPos pos, int rndIndex)
        {
            BEBehaviorDisplay displayBehavior = GetBEBehavior<BEBehaviorDisplay>(pos);
            if (displayBehavior != null)
            {
                int textureSubId = displayBehavior.GetParticleColorTextureSubId();
                return rndIndex >= 0
                    ? capi.BlockTextureAtlas.GetRandomColor(textureSubId, rndIndex) | unchecked((int)0xFF000000)
                    : capi.BlockTextureAtlas.GetAverageColor(textureSubId) | unchecked((int)0xFF000000);
            }

            if (TextureSubIdForBlockColor >= 0)
            {
                return rndIndex >= 0
                    ? capi.BlockTextureAtlas.GetRandomColor(TextureSubIdForBlockColor, rndIndex) | unchecked((int)0xFF000000)
                    : capi.BlockTextureAtlas.GetAverageColor(TextureSubIdForBlockColor) | unchecked((int)0xFF000000);
            }

            return -1;
        }
    }
}
