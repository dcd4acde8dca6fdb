/*
 * Gives a stovetop block a selection box that grows with the vessel placed on it, passes player
 * use to the stovetop block entity at the same position, and burns entities that touch it while
 * hot. Each of these looks up the BlockEntityObteLixStovetop at the block's position; without one,
 * the box stays at plate height and use falls back to the base block.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ObteLix
{
    public class BlockHeatedCookingSurface : Block
    {
        /// <summary>
        /// Kept from OnLoaded so that GetSelectionBoxes can prefer the world's own block accessor
        /// over the one it is given.
        /// </summary>
        ICoreAPI _api;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            _api = api;
        }

        /// <summary>
        /// Thin plate shown when no vessel is placed; 0.066 blocks high, inset 0.15 on each side.
        /// </summary>
        static readonly Cuboidf[] _boxEmpty =
            { new Cuboidf(0.15f, 0.0f, 0.15f, 0.85f, 0.066f, 0.85f) };

        static readonly Cuboidf[] _boxPot =
            { new Cuboidf(0.15f, 0.0f, 0.15f, 0.85f, 0.75f, 0.85f) };

        static readonly Cuboidf[] _boxCauldron =
            { new Cuboidf(0.0f, 0.0f, 0.0f, 1.0f, 0.95f, 1.0f) };

        /// <summary>
        /// The box height follows the top (Y2) of the vessel's first selection box, or 0.6 if it
        /// has none. For example, a top of 0.9 is above 0.8 and gives the full-width cauldron box,
        /// while a top of 0.6 gives the inset 0.75-high pot box.
        /// </summary>
        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            var stove = (_api?.World?.BlockAccessor ?? blockAccessor).GetBlockEntity(pos) as BlockEntityObteLixStovetop;
            ItemStack placed = stove?.PlacedVessel;
            if (placed?.Block != null)
            {
                float vesselHeight = placed.Block.SelectionBoxes?.Length > 0
                    ? placed.Block.SelectionBoxes[0].Y2
                    : 0.6f;

                // higher boxes for higher containers, eg cauldron
                return vesselHeight > 0.8f ? _boxCauldron : _boxPot;
            }
            return _boxEmpty;
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // The land-claim check runs before the block entity is reached, so a player without
            // use rights can't touch the vessel or inventory.
            if (blockSel != null && !world.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.Use))
                return false;

            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityObteLixStovetop be)
            {
                return be.OnPlayerRightClick(byPlayer, blockSel);
            }

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing,
            Vec3d collideSpeed, bool isImpact)
        {
            // Only collisions reported on the DOWN facing hurt, and only while the stovetop is
            // above 60 degrees; each such call deals 0.6 fire damage from the block's centre.
            if (facing != null && facing == BlockFacing.DOWN)
            {
                if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityObteLixStovetop blockEntity
                    && blockEntity.CurrentTemperature > 60)
                {
                    entity.ReceiveDamage(new DamageSource
                    {
                        Source = EnumDamageSource.Block,
                        SourceBlock = this,
                        Type = EnumDamageType.Fire,
                        SourcePos = pos.ToVec3d().Add(0.5, 0.5, 0.5)
                    }, 0.6f);
                }
            }

            // Runs whether or not damage was dealt.
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }
    }
}
