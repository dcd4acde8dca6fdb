/*
 * Defines a placed storage block with three bag slots that players fill and empty by aiming at one
 * bag. Three tilted bag shapes, authored for the north-facing model, are turned into axis-aligned
 * boxes once when the type loads. Each selection or collision query rotates these boxes to the
 * block's facing. The multiblock entry points build the same boxes and shift them by the filler
 * offset. An interaction first resolves which bag is aimed at, by selection box id or else by the
 * hit point, and then hands add and take to the block entity for that slot index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace AlteVik.Features.GardenersBags
{
    public sealed class BlockGardenersBags : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract
    {
        /// <summary>
        /// Must match the three entries in NorthSlotBoxDefs and their ids gbag0 to gbag2, because
        /// an index parsed from a box id is checked against this count.
        /// </summary>
        public const int SlotCount = 3;

        /// <summary>
        /// Describes one bag's box in north-model space: the corner pair before tilting, the pivot
        /// point, and a tilt in degrees about the X axis.
        /// </summary>
        private readonly record struct TiltedBoxDef(
            string Id,
            float X1,
            float Y1,
            float Z1,
            float X2,
            float Y2,
            float Z2,
            float OriginX,
            float OriginY,
            float OriginZ,
            float RotateXDeg);

        // North-model geometry is authored directly from the Gardener's Bags model.
        // The visible bags lean forward around their local X axis, so each interactable box
        // gets its own rotated footprint instead of one conservative box.
        private static readonly TiltedBoxDef[] NorthSlotBoxDefs = new[]
        {
            new TiltedBoxDef(
                Id: "gbag1",
                X1: 1.25625f,
                Y1: 0f,
                Z1: 0.25f,
                X2: 1.86875f,
                Y2: 0.5625f,
                Z2: 0.75f,
                OriginX: 1.5625f,
                OriginY: 0.3125f,
                OriginZ: 0.25f,
                RotateXDeg: -20f),
            new TiltedBoxDef(
                Id: "gbag0",
                X1: 0.50625f,
                Y1: 0f,
                Z1: 0.125f,
                X2: 1.11875f,
                Y2: 0.625f,
                Z2: 0.6875f,
                OriginX: 0.8125f,
                OriginY: 0.375f,
                OriginZ: 0.125f,
                RotateXDeg: -7.5f),
            new TiltedBoxDef(
                Id: "gbag2",
                X1: -0.05625f,
                Y1: 0f,
                Z1: 0.25f,
                X2: 0.55625f,
                Y2: 0.6875f,
                Z2: 0.75f,
                OriginX: 0.25f,
                OriginY: 0.4375f,
                OriginZ: 0.25f,
                RotateXDeg: -7.5f),
        };

        /// <summary>
        /// Static initializers run in textual order, so this field must stay below
        /// NorthSlotBoxDefs; moved above it, BuildNorthSlotBoxes would read a null array. The array
        /// order also decides which box wins in the hit-point fallback when boxes overlap.
        /// </summary>
        internal static readonly CuboidfWithId[] NorthSlotBoxes = BuildNorthSlotBoxes();

        /// <summary>
        /// Built only on the client. It stays null on the server, where the help method then falls
        /// back to the base result.
        /// </summary>
        private WorldInteraction[] slotInteractions;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Set before the side check so that both client and server let the placed block's
            // interaction take precedence over the held item's.
            PlacedPriorityInteract = true;
            if (api.Side != EnumAppSide.Client)
            {
                return;
            }

            // These preview stacks feed the add hint, so only items that the storage rules accept
            // appear in it.
            ItemStack[] acceptedStacks = BuildAcceptedPreviewStacks(api);
            slotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
                api,
                this,
                "gardenersbags",
                acceptedStacks,
                StorageInteractionHelpKinds.AddAndTake);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            dsc.AppendLine(Lang.Get(ModAssetDomain.GetLangCode(this, "heldhelp-gardenersbags")));
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(
            IWorldAccessor world,
            BlockSelection selection,
            IPlayer forPlayer)
        {
            // slotInteractions is null on the server, and a null selection cannot be resolved to a
            // slot.
            if (selection == null || slotInteractions == null)
            {
                return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
            }

            // Slot hints appear only while the aim resolves to one of the three bags; elsewhere on
            // the block the player sees only the base help.
            if (!TryResolveSelectionTarget(selection, selection.Position, out _))
            {
                return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
            }

            return slotInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        /// <summary>
        /// Returning true makes selection test the individual bag boxes, which gives each hit a
        /// SelectionBoxId such as gbag1.
        /// </summary>
        public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos) => true;

        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
            => BuildBoxes(pos, includeIds: true);

        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
            => BuildBoxes(pos, includeIds: false);

        /// <summary>
        /// Called for a filler part of the multiblock: boxes are built for the controller position
        /// (pos plus offset) and passed through OffsetBoxes with the same offset so they line up
        /// with the bags.
        /// </summary>
        public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
            => BlockBoxUtil.OffsetBoxes(BuildBoxes(pos.AddCopy(offset), includeIds: false), offset);

        public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
            => BlockBoxUtil.OffsetBoxes(BuildBoxes(pos.AddCopy(offset), includeIds: true), offset);

        public bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset) => true;

        /// <summary>
        /// Each multiblock interaction call is forwarded to the shared router together with the
        /// filler offset.
        /// </summary>
        public bool MBOnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
            => MultiblockInteractionRouter.OnBlockInteractStart(this, world, byPlayer, blockSel, offset);

        public bool MBOnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
            => MultiblockInteractionRouter.OnBlockInteractStep(this, secondsUsed, world, byPlayer, blockSel, offset);

        public void MBOnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
            => MultiblockInteractionRouter.OnBlockInteractStop(this, secondsUsed, world, byPlayer, blockSel, offset);

        public bool MBOnBlockInteractCancel(
            float secondsUsed,
            IWorldAccessor world,
            IPlayer byPlayer,
            BlockSelection blockSel,
            EnumItemUseCancelReason cancelReason,
            Vec3i offset)
            => MultiblockInteractionRouter.OnBlockInteractCancel(this, secondsUsed, world, byPlayer, blockSel, cancelReason, offset);

        public ItemStack MBOnPickBlock(IWorldAccessor world, BlockPos pos, Vec3i offset)
            => MultiblockInteractionRouter.OnPickBlock(this, world, pos, offset);

        public WorldInteraction[] MBGetPlacedBlockInteractionHelp(
            IWorldAccessor world,
            BlockSelection blockSel,
            IPlayer forPlayer,
            Vec3i offset)
            => MultiblockInteractionRouter.GetPlacedBlockInteractionHelp(this, world, blockSel, forPlayer, offset);

        public BlockSounds MBGetSounds(IBlockAccessor blockAccessor, BlockSelection blockSel, ItemStack stack, Vec3i offset)
            => MultiblockInteractionRouter.GetSounds(this, blockAccessor, blockSel, stack, offset);

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
        {
            if (blockSel == null)
            {
                return false;
            }

            // The block entity holds the slot contents; without it nothing can be stored or taken.
            BlockEntityGardenersBags blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGardenersBags;
            if (blockEntity == null)
            {
                // Only the server creates a missing entity and marks it dirty. On the client the
                // entity stays null and the method returns true below, claiming the interaction
                // without acting on it.
                if (api.Side == EnumAppSide.Server)
                {
                    world.BlockAccessor.SpawnBlockEntity(nameof(BlockEntityGardenersBags), blockSel.Position);
                    world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                    blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGardenersBags;
                }

                if (blockEntity == null)
                {
                    return true;
                }
            }

            // Returns false when the aim misses every bag, so this block does not consume the
            // click.
            if (!TryResolveSelectionTarget(blockSel, blockSel.Position, out int slotIndex))
            {
                return false;
            }

            // Can be null when the player has no inventory manager; that null is passed to
            // HandleAddTake unchanged.
            ItemSlot activeSlot = player.InventoryManager?.ActiveHotbarSlot;
            // All four callbacks capture slotIndex, so accepting, putting, taking and the take
            // size all act on the bag resolved above.
            return StorageInteractionUtil.HandleAddTake(
                api,
                this,
                player,
                activeSlot,
                stack => blockEntity.CanAcceptInSlot(stack, slotIndex),
                (slot, quantity) =>
                {
                    blockEntity.TryPut(slot, slotIndex, quantity);
                },
                quantity =>
                {
                    blockEntity.TryTake(player, slotIndex, quantity);
                },
                () => blockEntity.GetTakeStackSize(slotIndex));
        }

        internal bool TryResolveTooltipSlotIndex(BlockSelection blockSel, BlockPos controllerPos, out int slotIndex)
        {
            slotIndex = -1;
            // A hit on a filler block is mapped back to the controller before any box id or hit
            // point is read.
            BlockSelection normalized = SelectionTargetResolver.NormalizeToController(blockSel, controllerPos);
            if (normalized == null)
            {
                return false;
            }

            // The box id is checked first, so a hit on gbag2 resolves straight to slot 2 without
            // any geometry.
            if (TryResolveSelectionId(normalized.SelectionBoxId, out slotIndex))
            {
                return slotIndex >= 0 && slotIndex < SlotCount;
            }

            if (normalized.HitPosition == null)
            {
                return false;
            }

            // Used when the box id is missing or not a bag id. The hit point is turned back to
            // north orientation so it can be tested against the unrotated boxes, instead of
            // rotating all three boxes.
            int quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            Vec3d rotatedHit = BlockBoxUtil.RotatePointToNorth(normalized.HitPosition, quarterTurns);
            // The first box that contains the point wins. The boxes of gbag0 and gbag2 overlap
            // where X is 0.50625 to 0.55625, so a hit there resolves to gbag0 because it is listed
            // earlier.
            foreach (var box in NorthSlotBoxes)
            {
                if (!BlockBoxUtil.Contains(box, rotatedHit))
                {
                    continue;
                }

                if (TryResolveSelectionId(box.Id, out slotIndex))
                {
                    return slotIndex >= 0 && slotIndex < SlotCount;
                }
            }

            return false;
        }

        private bool TryResolveSelectionTarget(BlockSelection blockSel, BlockPos controllerPos, out int slotIndex)
            => TryResolveTooltipSlotIndex(blockSel, controllerPos, out slotIndex);

        private static bool TryResolveSelectionId(string selectionId, out int slotIndex)
        {
            slotIndex = -1;
            // Accepts only ids made of gbag followed by an integer; the ordinal comparison is
            // case-sensitive, so GBAG1 is rejected.
            if (string.IsNullOrWhiteSpace(selectionId) || !selectionId.StartsWith("gbag", StringComparison.Ordinal))
            {
                return false;
            }

            string suffix = selectionId.Substring("gbag".Length);
            // An id of just gbag leaves an empty suffix, which fails to parse.
            if (!int.TryParse(suffix, out slotIndex))
            {
                return false;
            }

            // An id that parses but is out of range still returns false, and slotIndex keeps the
            // parsed value: gbag3 gives false with slotIndex 3, and gbag-1 gives false with -1.
            return slotIndex >= 0 && slotIndex < SlotCount;
        }

        private Cuboidf[] BuildBoxes(BlockPos pos, bool includeIds)
        {
            // The number of quarter turns is derived from the last variant value of the block
            // code.
            int quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            var result = new Cuboidf[NorthSlotBoxes.Length];
            for (int i = 0; i < NorthSlotBoxes.Length; i++)
            {
                // Each box is cloned first so the rotation works on a copy rather than on the
                // shared static box.
                var rotated = BlockBoxUtil.RotateBox(BlockBoxUtil.CloneBox(NorthSlotBoxes[i]), quarterTurns);
                result[i] = includeIds ? rotated : rotated;
            }

            return result;
        }

        private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
        {
            var stacks = new List<ItemStack>();
            // Walks every loaded collectible, skips blocks, and keeps the items that the
            // gardener's bag rules accept, in the world's collectible order.
            foreach (CollectibleObject collectible in api.World.Collectibles)
            {
                if (collectible is not Item item)
                {
                    continue;
                }

                var stack = new ItemStack(item, 1);
                if (!GardenersBagStorageRules.TryGetAcceptedKind(api.World, stack, out _))
                {
                    continue;
                }

                stacks.Add(stack);
                // Caps the preview at 30 stacks; accepted items found after that are left out of
                // the hint.
                if (stacks.Count >= 30)
                {
                    break;
                }
            }

            return stacks.ToArray();
        }

        private static CuboidfWithId[] BuildNorthSlotBoxes()
        {
            var boxes = new CuboidfWithId[NorthSlotBoxDefs.Length];
            for (int i = 0; i < NorthSlotBoxDefs.Length; i++)
            {
                boxes[i] = BuildNorthSlotBox(NorthSlotBoxDefs[i]);
            }

            return boxes;
        }

        private static CuboidfWithId BuildNorthSlotBox(TiltedBoxDef def)
        {
            // All eight corners are rotated because, after a tilt, any of them can become the
            // highest or lowest point in Y or Z.
            Vec3d[] corners =
            {
                new(def.X1, def.Y1, def.Z1),
                new(def.X1, def.Y1, def.Z2),
                new(def.X1, def.Y2, def.Z1),
                new(def.X1, def.Y2, def.Z2),
                new(def.X2, def.Y1, def.Z1),
                new(def.X2, def.Y1, def.Z2),
                new(def.X2, def.Y2, def.Z1),
                new(def.X2, def.Y2, def.Z2),
            };

            // This is a rotation about the X axis around the pivot (OriginY, OriginZ); X values
            // pass through unchanged.
            double radX = def.RotateXDeg * GameMath.DEG2RAD;
            double cos = Math.Cos(radX);
            double sin = Math.Sin(radX);

            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double minZ = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            double maxZ = double.MinValue;

            foreach (var p in corners)
            {
                // Example for gbag1 at -20 degrees (cos 0.9397, sin -0.3420): the corner at Y
                // 0.5625, Z 0.25 has local coordinates (0.25, 0) and lands at Y 0.5474, Z 0.1645.
                // The corner at Y 0, Z 0.25 lands at Y 0.0188, Z 0.3569.
                double localY = p.Y - def.OriginY;
                double localZ = p.Z - def.OriginZ;
                double rotatedY = localY * cos - localZ * sin + def.OriginY;
                double rotatedZ = localY * sin + localZ * cos + def.OriginZ;

                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, rotatedY);
                minZ = Math.Min(minZ, rotatedZ);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, rotatedY);
                maxZ = Math.Max(maxZ, rotatedZ);
            }

            // The result is the axis-aligned box around the tilted corners, so it covers the
            // leaning bag plus some extra space at its corners. It keeps the def's id so selection
            // can look the slot up later.
            return new CuboidfWithId((float)minX, (float)minY, (float)minZ, (float)maxX, (float)maxY, (float)maxZ)
            {
                Id = def.Id
            };
        }
    }
}
