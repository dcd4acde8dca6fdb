/*
 * Defines a hanging shelf block whose footprint spans two cells and which takes part in the
 * multiblock collision, selection, interaction and breaking interfaces. Collision is one 2×1×1 box
 * authored facing north and rotated by the last part of the block code. Selection boxes are the
 * display behavior's slot boxes flattened into thin slabs and rotated the same way. Hooks called
 * on another cell either pass through to MultiblockInteractionRouter with the offset, or shift the
 * position by the inverse offset and call this block's own method. Right-click first resolves a
 * display slot id and, if found, goes through DisplayInteractionRouter; otherwise it falls to the
 * base block. Particle and map colours come from the display behavior's texture when present, else
 * from the block's own texture.
 */
using AlteVik.Shared.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.HangingShelf
{
    public sealed class BlockHangingShelf : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract, IMultiBlockBlockBreaking
    {
        /// <summary>
        /// Used by CloneDisplaySelectionBox to turn each display slot box into a slab 1/16 thick
        /// whose top sits 1/16 below the slot's lower face.
        /// </summary>
        private const float SelectionBoxTopInset = 0.0625f;
        private const float SelectionBoxThickness = 0.0625f;

        // ─────────────────────────────────────────────────────────────────────────
        // Bounding boxes
        // ─────────────────────────────────────────────────────────────────────────

        private static readonly Cuboidf[] NorthCollisionBoxes = new[]
        {
            BlockBoxUtil.Box(0f, 0f, 0f, 2f, 1f, 1f)
        };

        /// <summary>
        /// Fallback used by OnLoaded when any of the four sound locations is missing.
        /// </summary>
        private static readonly BlockSounds DefaultShelfSounds = new BlockSounds
        {
            Place = new SoundAttributes(new AssetLocation("game", "sounds/block/planks"), true) { Range = 16f },
            Hit = new SoundAttributes(new AssetLocation("game", "sounds/block/planks"), true) { Range = 16f },
            Break = new SoundAttributes(new AssetLocation("game", "sounds/block/planks"), true) { Range = 16f },
            Walk = new SoundAttributes(new AssetLocation("game", "sounds/walk/default1"), true) { Range = 12f }
        };

        // ─────────────────────────────────────────────────────────────────────────
        // Lifecycle
        // ─────────────────────────────────────────────────────────────────────────

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            PlacedPriorityInteract = true;
            // A null Sounds makes the first test null, so the whole condition is true and the
            // defaults are applied too.
            if (Sounds?.Place.Location == null || Sounds.Break.Location == null ||
                Sounds.Hit.Location == null || Sounds.Walk.Location == null)
            {
                // Cloned so a block never holds the shared static instance and cannot change it
                // for other blocks.
                Sounds = DefaultShelfSounds.Clone();
            }
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Part selection
        // ─────────────────────────────────────────────────────────────────────────

        public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos) => true;

        // ─────────────────────────────────────────────────────────────────────────
        // Selection/collision boxes
        // ─────────────────────────────────────────────────────────────────────────

        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
            => BuildSelectionBoxes(blockAccessor, pos);

        /// <summary>
        /// Ignores the accessor and position, so every placement of a given variant collides the
        /// same way.
        /// </summary>
        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
            => BuildCollisionBoxes();

        // ─────────────────────────────────────────────────────────────────────────
        // IMultiBlockColSelBoxes
        // ─────────────────────────────────────────────────────────────────────────

        public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
            => BlockBoxUtil.OffsetBoxes(BuildCollisionBoxes(), offset);

        /// <summary>
        /// Builds boxes for the cell at pos plus offset, then shifts them by the offset. Only the
        /// fallback path in BuildSelectionBoxes reads that position.
        /// </summary>
        public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
        {
            BlockPos actualPos = pos.AddCopy(offset);
            return BlockBoxUtil.OffsetBoxes(BuildSelectionBoxes(blockAccessor, actualPos), offset);
        }

        public bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset) => true;

        // ─────────────────────────────────────────────────────────────────────────
        // IMultiBlockInteract
        // ─────────────────────────────────────────────────────────────────────────

        public bool MBOnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer,
            BlockSelection blockSel, Vec3i offset)
            => MultiblockInteractionRouter.OnBlockInteractStart(this, world, byPlayer, blockSel, offset);

        /// <summary>
        /// This and the hooks below pass this block and the offset unchanged to
        /// MultiblockInteractionRouter, which decides how a non-origin cell behaves.
        /// </summary>
        public bool MBOnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer,
            BlockSelection blockSel, Vec3i offset)
            => MultiblockInteractionRouter.OnBlockInteractStep(this, secondsUsed, world, byPlayer, blockSel, offset);

        public void MBOnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer,
            BlockSelection blockSel, Vec3i offset)
            => MultiblockInteractionRouter.OnBlockInteractStop(this, secondsUsed, world, byPlayer, blockSel, offset);

        public bool MBOnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer,
            BlockSelection blockSel, EnumItemUseCancelReason cancelReason, Vec3i offset)
            => MultiblockInteractionRouter.OnBlockInteractCancel(this, secondsUsed, world, byPlayer, blockSel, cancelReason, offset);

        public ItemStack MBOnPickBlock(IWorldAccessor world, BlockPos pos, Vec3i offset)
            => MultiblockInteractionRouter.OnPickBlock(this, world, pos, offset);

        public WorldInteraction[] MBGetPlacedBlockInteractionHelp(IWorldAccessor world,
            BlockSelection blockSel, IPlayer forPlayer, Vec3i offset)
            => MultiblockInteractionRouter.GetPlacedBlockInteractionHelp(this, world, blockSel, forPlayer, offset);

        public BlockSounds MBGetSounds(IBlockAccessor blockAccessor,
            BlockSelection blockSel, ItemStack stack, Vec3i offset)
            => MultiblockInteractionRouter.GetSounds(this, blockAccessor, blockSel, stack, offset);

        // ─────────────────────────────────────────────────────────────────────────
        // IMultiBlockBlockBreaking
        // ─────────────────────────────────────────────────────────────────────────

        public int MBGetRandomColor(ICoreClientAPI capi, BlockPos pos,
            BlockFacing facing, int rndIndex, Vec3i offsetInv)
            => GetSafeMapColor(capi, pos.AddCopy(offsetInv), rndIndex);

        /// <summary>
        /// Breaking any cell breaks the whole shelf at pos plus offsetInv, with normal drops and
        /// the given multiplier.
        /// </summary>
        public void MBOnBlockBroken(IWorldAccessor world, BlockPos pos,
            Vec3i offsetInv, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
            => OnBlockBroken(world, pos.AddCopy(offsetInv), byPlayer, dropQuantityMultiplier);

        /// <summary>
        /// Index 0 is non-negative, so GetSafeMapColor takes a sampled texture colour, not the
        /// average.
        /// </summary>
        public int MBGetColorWithoutTint(ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv)
            => GetSafeMapColor(capi, pos.AddCopy(offsetInv), 0);

        public float MBOnGettingBroken(IPlayer player, BlockSelection blockSel, ItemSlot itemslot,
            float remainingResistance, float dt, int counter, Vec3i offsetInv)
            => MultiblockInteractionRouter.OnGettingBroken(
                this, player, blockSel, itemslot, remainingResistance, dt, counter, offsetInv);

        // ─────────────────────────────────────────────────────────────────────────
        // BlockGeneric overrides
        // ─────────────────────────────────────────────────────────────────────────

        public override int GetColorWithoutTint(ICoreClientAPI capi, BlockPos pos)
            => GetSafeMapColor(capi, pos, 0);

        /// <summary>
        /// The default rndIndex of -1 makes GetSafeMapColor return the texture's average colour.
        /// </summary>
        public override int GetRandomColor(ICoreClientAPI capi, BlockPos pos,
            BlockFacing facing, int rndIndex = -1)
            => GetSafeMapColor(capi, pos, rndIndex);

        // ─────────────────────────────────────────────────────────────────────────
        // Right-click interaction
        // ─────────────────────────────────────────────────────────────────────────

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer,
            BlockSelection blockSel)
        {
            if (blockSel == null)
            {
                return false;
            }

            // When a display slot was resolved, the router's result is returned as is, even false;
            // the base interaction then does not run.
            if (TryHandleDisplayInteraction(world, byPlayer, blockSel, out bool handled))
            {
                return handled;
            }

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Internal helpers
        // ─────────────────────────────────────────────────────────────────────────

        private Cuboidf[] BuildSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            // With no display boxes, selection falls back to a copy of the base class's collision
            // boxes, not the rotated box from BuildCollisionBoxes.
            CuboidfWithId[] displayBoxes = GetDisplaySelectionBoxes();
            if (displayBoxes.Length == 0)
            {
                return BlockBoxUtil.CloneBoxes(base.GetCollisionBoxes(blockAccessor, pos));
            }

            // Each box is cloned before rotation, so the array from GetDisplaySelectionBoxes is
            // never shared with the caller.
            int turns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            List<Cuboidf> result = new List<Cuboidf>(displayBoxes.Length);
            foreach (CuboidfWithId box in displayBoxes)
            {
                Cuboidf b = BlockBoxUtil.RotateBox(BlockBoxUtil.CloneBox(box), turns);
                result.Add(b);
            }
            return result.ToArray();
        }

        private Cuboidf[] BuildCollisionBoxes()
        {
            // North-facing authored box: two blocks along X, one high and one deep, turned in
            // quarter steps to match the variant.
            Cuboidf[] authored = NorthCollisionBoxes;
            int turns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            return BlockBoxUtil.RotateBoxes(authored, turns);
        }

        private CuboidfWithId[] GetDisplaySelectionBoxes()
        {
            // Each box is copied and flattened, so the behavior's own SelectionBoxes array is
            // never changed.
            BlockBehaviorDisplay behavior = GetBehavior<BlockBehaviorDisplay>();
            if (behavior?.SelectionBoxes == null)
            {
                return Array.Empty<CuboidfWithId>();
            }

            CuboidfWithId[] result = new CuboidfWithId[behavior.SelectionBoxes.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = CloneDisplaySelectionBox(behavior.SelectionBoxes[i]);
            }

            return result;
        }

        private bool TryHandleDisplayInteraction(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, out bool result)
        {
            result = false;

            // A blank id means the click was not on a display slot, so the caller falls back to
            // the base interaction.
            string selectionId = ResolveDisplayInteractionSelectionId(blockSel);
            if (string.IsNullOrWhiteSpace(selectionId))
            {
                return false;
            }

            // Spawn the block entity on the server if it is missing.
            if (GetBEBehavior<BEBehaviorDisplay>(blockSel.Position) == null && api?.Side == EnumAppSide.Server)
            {
                // The entity is created on the server only, and marking it dirty syncs it to
                // clients. The router call below still runs in the same click.
                world.BlockAccessor.SpawnBlockEntity("BlockEntityHangingShelf", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
            }

            // The selector ignores its argument and always yields the id resolved above.
            return DisplayInteractionRouter.TryHandleDisplayInteraction(
                api,
                world,
                byPlayer,
                blockSel,
                _ => selectionId,
                out result);
        }

        private string ResolveDisplayInteractionSelectionId(BlockSelection blockSel)
        {
            // First tier: a SelectionBoxId that already decodes as a display slot is used
            // directly.
            if (BlockBehaviorDisplay.decodeSlotid(blockSel.SelectionBoxId) is not null)
            {
                return blockSel.SelectionBoxId;
            }

            CuboidfWithId[] displayBoxes = GetDisplaySelectionBoxes();
            // Second tier: an in-range SelectionBoxIndex picks the matching flattened display box,
            // in behavior order.
            if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < displayBoxes.Length)
            {
                return displayBoxes[blockSel.SelectionBoxIndex].Id;
            }

            if (blockSel.HitPosition == null)
            {
                return null;
            }

            // Last tier: the hit position is tested against each rotated flattened box, the same
            // shapes BuildSelectionBoxes returns, and the first box containing it wins.
            int turns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
            foreach (CuboidfWithId box in displayBoxes)
            {
                Cuboidf rotated = BlockBoxUtil.RotateBox(BlockBoxUtil.CloneBox(box), turns);
                if (BlockBoxUtil.Contains(rotated, blockSel.HitPosition))
                {
                    return box.Id;
                }
            }

            return null;
        }

        private static CuboidfWithId CloneDisplaySelectionBox(CuboidfWithId source)
        {
            CuboidfWithId clone = BlockBoxUtil.CloneBox(source);
            // Example: a slot box with Y1 0.5 and Y2 0.9 becomes Y1 0.4375 and Y2 0.5, so its old
            // height is discarded.
            clone.Y1 -= SelectionBoxTopInset;
            clone.Y2 = clone.Y1 + SelectionBoxThickness;
            return clone;
        }

        private int GetSafeMapColor(ICoreClientAPI capi, BlockPos pos, int rndIndex)
        {
            // Prefers the texture the display behavior reports for particles at that position,
            // such as a displayed item.
            BEBehaviorDisplay displayBehavior = GetBEBehavior<BEBehaviorDisplay>(pos);
            if (displayBehavior != null)
            {
                int subId = displayBehavior.GetParticleColorTextureSubId();
                if (rndIndex >= 0)
                {
                    // OR-ing with 255 << 24 sets the top byte to 0xFF, so the returned colour is
                    // always fully opaque.
                    return capi.BlockTextureAtlas.GetRandomColor(subId, rndIndex) | (255 << 24);
                }

                return capi.BlockTextureAtlas.GetAverageColor(subId) | (255 << 24);
            }

            // Without a display behavior, the block's own colour texture is used when the atlas
            // assigned one.
            if (TextureSubIdForBlockColor >= 0)
            {
                if (rndIndex >= 0)
                {
                    return capi.BlockTextureAtlas.GetRandomColor(TextureSubIdForBlockColor, rndIndex) | (255 << 24);
                }

                return capi.BlockTextureAtlas.GetAverageColor(TextureSubIdForBlockColor) | (255 << 24);
            }

            // -1 is returned when neither texture source is available.
            return -1;
        }
    }
}
