/*
 * Defines a two-block deli display block with ten item slots under a hinged lid. Slots and lid are
 * authored once as north-facing boxes, and every query rotates them to the block's facing taken
 * from the last variant of its code. Lid boxes are also swung about the hinge by the block
 * entity's current lid angle, so selection and collision follow the animation. Interaction goes
 * through one path: a box id from the selection, or a hit point rotated back to north, resolves to
 * a slot or the lid. That target then drives the lid toggle, adding or taking items, and the help
 * shown to the player.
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

namespace AlteVik.Features.DeliDisplay
{
    public sealed class BlockDeliDisplay : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract
    {
        /// <summary>
        /// Must match the number of entries in NorthSlotSelectionBoxes, because slot ids from those
        /// boxes are checked against this bound.
        /// </summary>
        public const int SlotCount = 10;

        /// <summary>
        /// Hinge point in north-facing block-local space. The lid boxes are rotated about the X
        /// axis through this point, so only its Y and Z are read.
        /// </summary>
        private static readonly Vec3d NorthLidRotationOrigin = new(0.0625, 0.9375, 0.06312499940395355);
        /// <summary>
        /// Each row is x1, y1, z1, x2, y2, z2 in north-facing block space, in the order
        /// BuildNorthBoxes reads it. The row index becomes the slot index.
        /// </summary>
        private static readonly float[][] NorthSlotSelectionBoxes = new[]
        {
            new[] { 0.125f, 0.84375f, 0.125f, 0.40625f, 0.90625f, 0.53125f },
            new[] { 0.5f, 0.84375f, 0.125f, 0.78125f, 0.90625f, 0.53125f },
            new[] { 0.875f, 0.84375f, 0.125f, 1.15625f, 0.90625f, 0.53125f },
            new[] { 1.25f, 0.84375f, 0.125f, 1.53125f, 0.90625f, 0.53125f },
            new[] { 1.625f, 0.84375f, 0.125f, 1.90625f, 0.90625f, 0.53125f },
            new[] { 1.625f, 0.375f, 0.125f, 1.90625f, 0.4375f, 0.78125f },
            new[] { 1.25f, 0.375f, 0.125f, 1.53125f, 0.4375f, 0.78125f },
            new[] { 0.875f, 0.375f, 0.125f, 1.15625f, 0.4375f, 0.78125f },
            new[] { 0.5f, 0.375f, 0.125f, 0.78125f, 0.4375f, 0.78125f },
            new[] { 0.125f, 0.375f, 0.125f, 0.40625f, 0.4375f, 0.78125f }
        };
        /// <summary>
        /// Lid parts at rest, in the same six-value layout. GetAnimatedOpenLidBoxes swings them
        /// about the hinge at run time.
        /// </summary>
        private static readonly float[][] NorthLidSelectionBoxes = new[]
        {
            new[] { 0.063125f, 0.375625f, 0.813125f, 1.936875f, 0.500625f, 0.875625f },
            new[] { 0.063125f, 1.1875f, 0.063125f, 1.936875f, 1.25f, 0.250625f },
            new[] { 0.063125f, 1.125f, 0.188125f, 1.936875f, 1.1875f, 0.438125f },
            new[] { 0.063125f, 1.0625f, 0.375625f, 1.936875f, 1.125f, 0.563125f },
            new[] { 0.063125f, 1.0f, 0.500625f, 1.936875f, 1.0625f, 0.625625f },
            new[] { 0.0625f, 0.9375f, 0.563125f, 0.0625f, 0.9375f, 0.563125f },
            new[] { 0.063125f, 0.8125f, 0.625625f, 1.936875f, 1.0f, 0.688125f },
            new[] { 0.063125f, 0.625f, 0.688125f, 1.936875f, 0.875f, 0.750625f },
            new[] { 0.063125f, 0.4375f, 0.750625f, 1.936875f, 0.6875f, 0.813125f }
        };
        /// <summary>
        /// Ids come out as "ddslot0" to "ddslot9", and TryResolveBySelectionId parses the number
        /// back, so the array position and the slot index stay equal.
        /// </summary>
        internal static readonly CuboidfWithId[] NorthSlotBoxes = BuildNorthBoxes(NorthSlotSelectionBoxes, "ddslot");
        /// <summary>
        /// Every lid part shares the "ddlid" prefix, so any of them resolves to the lid whatever
        /// its number.
        /// </summary>
        internal static readonly CuboidfWithId[] NorthLidBoxes = BuildNorthBoxes(NorthLidSelectionBoxes, "ddlid");
        /// <summary>
        /// Single body box spanning two blocks wide and two high. It is rotated with the facing but
        /// never animated.
        /// </summary>
        private static readonly Cuboidf[] NorthBodyCollisionBoxes =
        {
            BlockBoxUtil.Box(0f, 0f, 0f, 2f, 2f, 1f)
        };

        /// <summary>
        /// Filled only on the client in OnLoaded and left null on the server, which is why readers
        /// fall back to an empty array.
        /// </summary>
        private WorldInteraction[] lidInteractions;
        private WorldInteraction[] slotInteractions;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Gives interaction on the placed block priority over the held item's use.
            PlacedPriorityInteract = true;
            // Help text is only needed on the client, so the server skips building the caches.
            if (api.Side != EnumAppSide.Client)
            {
                return;
            }

            string domain = ModAssetDomain.GetDomain(this);
            // Capped at 16 example stacks, shown as previews in the slot help.
            ItemStack[] acceptedPreviewStacks = BuildAcceptedPreviewStacks(api);
            // Cached under a domain-qualified key, so every instance of this block reuses the same
            // array instead of building its own.
            this.lidInteractions = ObjectCacheUtil.GetOrCreate(api, domain + "-delidisplay-lid-interactions", () => new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-delidisplay-lid",
                    MouseButton = EnumMouseButton.Right,
                }
            });
            this.slotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
                api,
                this,
                "delidisplay-slot",
                acceptedPreviewStacks,
                StorageInteractionHelpKinds.AddAndTake);
        }

        /// <summary>
        /// Picks help from the same target the click handler would use. With the lid closed only
        /// the lid shows help, and with it open slots show add/take and the lid shows its toggle.
        /// </summary>
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            if (selection == null)
            {
                return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
            }

            BlockEntityDeliDisplay delidisplay = world.BlockAccessor.GetBlockEntity(selection.Position) as BlockEntityDeliDisplay;
            // A missing block entity gives no target, so the base help is returned below.
            SelectionTarget target = delidisplay == null
                ? SelectionTarget.None
                : ResolveInteractionHelpTarget(selection, delidisplay);
            if (target.Kind == SelectionTargetKind.None)
            {
                return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
            }

            if (delidisplay == null || !delidisplay.IsLidOpen)
            {
                if (target.Kind != SelectionTargetKind.Lid)
                {
                    return Array.Empty<WorldInteraction>();
                }

                return this.lidInteractions ?? Array.Empty<WorldInteraction>();
            }

            if (target.Kind == SelectionTargetKind.Slot)
            {
                return this.slotInteractions ?? Array.Empty<WorldInteraction>();
            }

            if (target.Kind == SelectionTargetKind.Lid)
            {
                return this.lidInteractions ?? Array.Empty<WorldInteraction>();
            }

            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        /// <summary>
        /// Returning true lets a hit land on one of the separate boxes from GetSelectionBoxes,
        /// which supplies the box id used to tell slots from the lid.
        /// </summary>
        public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
        {
            return true;
        }

        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BlockEntityDeliDisplay be = blockAccessor.GetBlockEntity(pos) as BlockEntityDeliDisplay;
            return BuildSelectionBoxes(be);
        }

        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BlockEntityDeliDisplay be = blockAccessor.GetBlockEntity(pos) as BlockEntityDeliDisplay;
            return BuildCollisionBoxes(be);
        }

        /// <summary>
        /// Looks up the block entity at pos plus offset, builds its boxes, then shifts them by
        /// offset, so every part of the multiblock reports the shared shape.
        /// </summary>
        public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
        {
            BlockPos blockPos = pos.AddCopy(offset);
            BlockEntityDeliDisplay be = blockAccessor.GetBlockEntity(blockPos) as BlockEntityDeliDisplay;
            return BlockBoxUtil.OffsetBoxes(BuildCollisionBoxes(be), offset);
        }

        public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
        {
            BlockPos blockPos = pos.AddCopy(offset);
            BlockEntityDeliDisplay be = blockAccessor.GetBlockEntity(blockPos) as BlockEntityDeliDisplay;
            return BlockBoxUtil.OffsetBoxes(BuildSelectionBoxes(be), offset);
        }

        public bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset)
        {
            return true;
        }

        /// <summary>
        /// Each of the multiblock interaction hooks below hands its call to
        /// MultiblockInteractionRouter together with this block and the part offset.
        /// </summary>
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

        public bool MBOnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason, Vec3i offset)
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
        /// Decides what a right-click does: with the lid closed only the lid reacts, and with it
        /// open the lid toggles or a slot takes part in add/take. Lid changes happen only on the
        /// server, while both sides return the same result.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
        {
            if (blockSel == null)
            {
                return false;
            }

            BlockEntityDeliDisplay be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityDeliDisplay;
            // A missing entity is created on the server and then fetched again. The client cannot
            // create one, so it claims the click and does nothing.
            if (be == null)
            {
                if (this.api.Side == EnumAppSide.Server)
                {
                    world.BlockAccessor.SpawnBlockEntity("BlockEntityDeliDisplay", blockSel.Position, null);
                    world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                    be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityDeliDisplay;
                }

                if (be == null)
                {
                    return true;
                }
            }

            SelectionTarget target = ResolveSelectionTarget(blockSel, be);

            // Closed lid: clicks on anything but the lid are not claimed, so they fall through to
            // other handling.
            if (!be.IsLidOpen)
            {
                if (target.Kind == SelectionTargetKind.Lid && this.api.Side == EnumAppSide.Server)
                {
                    be.ToggleLid();
                }

                return target.Kind == SelectionTargetKind.Lid;
            }

            if (target.Kind == SelectionTargetKind.Lid)
            {
                if (this.api.Side == EnumAppSide.Server)
                {
                    be.ToggleLid();
                }

                return true;
            }

            // Add/take goes through the shared helper with callbacks: CanAccept filters stacks,
            // TryPut places into the chosen slot, and take runs only on an occupied slot, sized by
            // GetTakeStackSize. The lambdas capture target, so each click is bound to the slot
            // that click resolved.
            if (target.Kind == SelectionTargetKind.Slot)
            {
                ItemSlot activeSlot = player.InventoryManager?.ActiveHotbarSlot;
                return StorageInteractionUtil.HandleAddTake(
                    this.api,
                    this,
                    player,
                    activeSlot,
                    be.CanAccept,
                    (slot, quantity) => be.TryPut(slot, target.SlotIndex, quantity),
                    quantity =>
                    {
                        if (be.IsSlotOccupied(target.SlotIndex))
                        {
                            be.TryTake(player, target.SlotIndex, quantity);
                        }
                    },
                    () => be.GetTakeStackSize(target.SlotIndex));
            }

            return false;
        }

        /// <summary>
        /// Finds the slot under the cursor for tooltips, first by box id and then by hit point. The
        /// geometric fallback tests only slot boxes, whatever the lid state, and returns the first
        /// box that contains the point.
        /// </summary>
        internal bool TryResolveTooltipSlotIndex(BlockSelection blockSel, BlockPos controllerPos, BlockEntityDeliDisplay be, out int slotIndex)
        {
            slotIndex = -1;
            // Moves the selection into the controller's frame. A null result means it could not be
            // mapped, so no slot is reported.
            BlockSelection normalized = SelectionTargetResolver.NormalizeToController(blockSel, controllerPos, 1);
            if (normalized == null)
            {
                return false;
            }

            if (TryResolveBySelectionId(normalized.SelectionBoxId, out SelectionTarget target)
                && target.Kind == SelectionTargetKind.Slot)
            {
                slotIndex = target.SlotIndex;
                return slotIndex >= 0 && slotIndex < SlotCount;
            }

            if (normalized.HitPosition == null)
            {
                return false;
            }

            // Rotating the hit point back to north lets it be tested against the static north
            // boxes, so the boxes never need rotating for this check.
            Vec3d rotatedHitPosition = BlockBoxUtil.RotatePointToNorth(
                normalized.HitPosition,
                BlockBoxUtil.FacingQuarterTurnsClockwise(this.Code.EndVariant()));

            for (int i = 0; i < NorthSlotBoxes.Length; i++)
            {
                if (BlockBoxUtil.Contains(NorthSlotBoxes[i], rotatedHitPosition))
                {
                    slotIndex = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rotates the currently active north boxes to the block's facing. Slots are included only
        /// while the lid is open, and the lid boxes always are.
        /// </summary>
        private Cuboidf[] BuildSelectionBoxes(BlockEntityDeliDisplay be)
        {
            int quarterTurnsClockwise = BlockBoxUtil.FacingQuarterTurnsClockwise(this.Code.EndVariant());
            List<Cuboidf> rotatedBoxes = new();

            foreach (CuboidfWithId box in EnumerateActiveSelectionBoxes(be))
            {
                rotatedBoxes.Add(BlockBoxUtil.RotateBox(box, quarterTurnsClockwise));
            }

            return rotatedBoxes.ToArray();
        }

        /// <summary>
        /// Collision is the body plus the swung lid. Slot boxes never collide, so items can be
        /// selected without blocking movement.
        /// </summary>
        private Cuboidf[] BuildCollisionBoxes(BlockEntityDeliDisplay be)
        {
            int quarterTurnsClockwise = BlockBoxUtil.FacingQuarterTurnsClockwise(this.Code.EndVariant());
            List<Cuboidf> rotatedBoxes = new();

            foreach (Cuboidf box in NorthBodyCollisionBoxes)
            {
                rotatedBoxes.Add(BlockBoxUtil.RotateBox(box, quarterTurnsClockwise));
            }

            foreach (CuboidfWithId box in GetAnimatedOpenLidBoxes(be))
            {
                rotatedBoxes.Add(BlockBoxUtil.RotateBox(box, quarterTurnsClockwise));
            }

            return rotatedBoxes.ToArray();
        }

        /// <summary>
        /// The selection box id wins when present. Otherwise the hit point, rotated to north, is
        /// tested against the active boxes in order, slots before lid, and the first box whose id
        /// resolves is used. be must be non-null, since EnumerateCustomBoxesForHitTest reads it
        /// directly.
        /// </summary>
        private SelectionTarget ResolveSelectionTarget(BlockSelection blockSel, BlockEntityDeliDisplay be)
        {
            if (TryResolveBySelectionId(blockSel.SelectionBoxId, out SelectionTarget target))
            {
                return target;
            }

            if (blockSel.HitPosition == null)
            {
                return SelectionTarget.None;
            }

            Vec3d rotatedHitPosition = BlockBoxUtil.RotatePointToNorth(
                blockSel.HitPosition,
                BlockBoxUtil.FacingQuarterTurnsClockwise(this.Code.EndVariant()));

            foreach (CuboidfWithId box in EnumerateCustomBoxesForHitTest(be))
            {
                if (BlockBoxUtil.Contains(box, rotatedHitPosition) && TryResolveBySelectionId(box.Id, out target))
                {
                    return target;
                }
            }

            return SelectionTarget.None;
        }

        /// <summary>
        /// Accepts the same inputs as ResolveSelectionTarget and resolves them the same way, id
        /// first and then hit point.
        /// </summary>
        private SelectionTarget ResolveInteractionHelpTarget(BlockSelection blockSel, BlockEntityDeliDisplay be)
        {
            if (TryResolveBySelectionId(blockSel.SelectionBoxId, out SelectionTarget target))
            {
                return target;
            }

            return ResolveSelectionTarget(blockSel, be);
        }

        private IEnumerable<CuboidfWithId> EnumerateActiveSelectionBoxes(BlockEntityDeliDisplay be)
        {
            // A null entity counts as closed, so only lid boxes appear. Slot boxes are yielded as
            // clones from CloneBox rather than the shared static instances.
            if (be?.IsLidOpen == true)
            {
                foreach (CuboidfWithId box in NorthSlotBoxes)
                {
                    yield return BlockBoxUtil.CloneBox(box);
                }
            }

            foreach (CuboidfWithId box in GetAnimatedOpenLidBoxes(be))
            {
                yield return box;
            }
        }

        /// <summary>
        /// Same order as EnumerateActiveSelectionBoxes, but it yields the static slot boxes
        /// directly because they are only read for containment.
        /// </summary>
        private IEnumerable<CuboidfWithId> EnumerateCustomBoxesForHitTest(BlockEntityDeliDisplay be)
        {
            if (be.IsLidOpen)
            {
                foreach (CuboidfWithId box in NorthSlotBoxes)
                {
                    yield return box;
                }
            }

            foreach (CuboidfWithId box in GetAnimatedOpenLidBoxes(be))
            {
                yield return box;
            }
        }

        /// <summary>
        /// Builds a new array on each call. A null entity gives angle 0, so the lid boxes come back
        /// at rest.
        /// </summary>
        private static CuboidfWithId[] GetAnimatedOpenLidBoxes(BlockEntityDeliDisplay be)
        {
            CuboidfWithId[] sourceBoxes = NorthLidBoxes;
            CuboidfWithId[] rotatedBoxes = new CuboidfWithId[sourceBoxes.Length];
            float angleDeg = be?.GetCurrentLidAngleDeg() ?? 0f;

            for (int i = 0; i < sourceBoxes.Length; i++)
            {
                rotatedBoxes[i] = RotateBoxAroundNorthLidHinge(sourceBoxes[i], angleDeg);
            }

            return rotatedBoxes;
        }

        /// <summary>
        /// Maps a box id to a target. "ddlid" is tested before "ddslot", and any suffix counts as
        /// the lid. For example "ddslot7" parses to slot 7, while "ddslot12" fails the SlotCount
        /// bound and "ddslot" with no number fails to parse, and both return false.
        /// </summary>
        private bool TryResolveBySelectionId(string selectionId, out SelectionTarget target)
        {
            target = SelectionTarget.None;
            if (string.IsNullOrWhiteSpace(selectionId) || !selectionId.StartsWith("dd", StringComparison.Ordinal))
            {
                return false;
            }

            if (selectionId.StartsWith("ddlid", StringComparison.Ordinal))
            {
                target = SelectionTarget.ForLid();
                return true;
            }

            if (selectionId.StartsWith("ddslot", StringComparison.Ordinal)
                && TryParseSuffix(selectionId, "ddslot", out int slotIndex)
                && slotIndex >= 0
                && slotIndex < SlotCount)
            {
                target = SelectionTarget.ForSlot(slotIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans all collectibles, keeps items only (no blocks) that the block entity accepts, and
        /// stops once it has 16, so the order follows the world's collectible list.
        /// </summary>
        private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
        {
            List<ItemStack> acceptedStacks = new();
            foreach (CollectibleObject collectible in api.World.Collectibles)
            {
                if (collectible is not Item item)
                {
                    continue;
                }

                ItemStack candidate = new(item, 1);
                if (!BlockEntityDeliDisplay.IsAcceptedDeliItem(candidate))
                {
                    continue;
                }

                acceptedStacks.Add(candidate);
                if (acceptedStacks.Count >= 16)
                {
                    break;
                }
            }

            return acceptedStacks.ToArray();
        }

        /// <summary>
        /// Pairs the target kind with one integer. For slots it holds the slot index, the lid
        /// stores 0, and None stores -1.
        /// </summary>
        private readonly struct SelectionTarget
        {
            private SelectionTarget(SelectionTargetKind kind, int value)
            {
                this.Kind = kind;
                this.Value = value;
            }

            public static readonly SelectionTarget None = new(SelectionTargetKind.None, -1);

            public SelectionTargetKind Kind { get; }

            public int Value { get; }

            public int SlotIndex => this.Value;

            public static SelectionTarget ForSlot(int slotIndex)
            {
                return new SelectionTarget(SelectionTargetKind.Slot, slotIndex);
            }

            public static SelectionTarget ForLid()
            {
                return new SelectionTarget(SelectionTargetKind.Lid, 0);
            }
        }

        /// <summary>
        /// Turns each six-value row into a box and gives it the id prefix plus its row index, which
        /// is the link TryResolveBySelectionId depends on.
        /// </summary>
        private static CuboidfWithId[] BuildNorthBoxes(float[][] source, string idPrefix)
        {
            CuboidfWithId[] result = new CuboidfWithId[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                float[] raw = source[i];
                result[i] = new CuboidfWithId(raw[0], raw[1], raw[2], raw[3], raw[4], raw[5])
                {
                    Id = $"{idPrefix}{i}",
                };
            }

            return result;
        }

        /// <summary>
        /// Rotates all eight corners about the X axis through the hinge and returns their
        /// axis-aligned bounds, so X is kept and only Y and Z move. At 90 degrees cos is 0 and sin
        /// is 1, so a corner 0.5 behind the hinge in Z ends up 0.5 below it in Y.
        /// </summary>
        private static CuboidfWithId RotateBoxAroundNorthLidHinge(CuboidfWithId source, float angleDeg)
        {
            // Near-zero angles return a clone of the rest box, which skips the trigonometry and
            // float drift.
            if (Math.Abs(angleDeg) <= 0.001f)
            {
                return BlockBoxUtil.CloneBox(source);
            }

            double angleRad = angleDeg * GameMath.DEG2RAD;
            double cos = Math.Cos(angleRad);
            double sin = Math.Sin(angleRad);

            // The bounds start at the opposite extremes, so the first corner always replaces them.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double minZ = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            double maxZ = double.MinValue;

            foreach (Vec3d corner in EnumerateCorners(source))
            {
                double localY = corner.Y - NorthLidRotationOrigin.Y;
                double localZ = corner.Z - NorthLidRotationOrigin.Z;
                double rotatedY = NorthLidRotationOrigin.Y + (localY * cos) - (localZ * sin);
                double rotatedZ = NorthLidRotationOrigin.Z + (localY * sin) + (localZ * cos);

                minX = Math.Min(minX, corner.X);
                minY = Math.Min(minY, rotatedY);
                minZ = Math.Min(minZ, rotatedZ);
                maxX = Math.Max(maxX, corner.X);
                maxY = Math.Max(maxY, rotatedY);
                maxZ = Math.Max(maxZ, rotatedZ);
            }

            // Keeps the source id, so a swung lid box still resolves to the lid.
            return new CuboidfWithId((float)minX, (float)minY, (float)minZ, (float)maxX, (float)maxY, (float)maxZ)
            {
                Id = source.Id,
            };
        }

        /// <summary>
        /// Lists the eight corner combinations of the two X, two Y and two Z bounds.
        /// </summary>
        private static IEnumerable<Vec3d> EnumerateCorners(Cuboidf source)
        {
            yield return new Vec3d(source.X1, source.Y1, source.Z1);
            yield return new Vec3d(source.X1, source.Y1, source.Z2);
            yield return new Vec3d(source.X1, source.Y2, source.Z1);
            yield return new Vec3d(source.X1, source.Y2, source.Z2);
            yield return new Vec3d(source.X2, source.Y1, source.Z1);
            yield return new Vec3d(source.X2, source.Y1, source.Z2);
            yield return new Vec3d(source.X2, source.Y2, source.Z1);
            yield return new Vec3d(source.X2, source.Y2, source.Z2);
        }

        private enum SelectionTargetKind
        {
            None,
            Slot,
            Lid,
        }

        /// <summary>
        /// Parses whatever follows the prefix. Callers check that the value starts with the prefix,
        /// so Substring stays in range, and a non-numeric tail just makes TryParse return false.
        /// </summary>
        private static bool TryParseSuffix(string value, string prefix, out int result)
        {
            return int.TryParse(value.Substring(prefix.Length), out result);
        }
    }
}
