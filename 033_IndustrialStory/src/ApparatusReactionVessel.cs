/*
 * Defines a directional reaction vessel block that hands right-click interaction and ignition over
 * to its ApparatusReactionVesselEntity. Placement picks the facing variant in the same way as the
 * condenser. Igniting works in two stages: OnTryIgniteBlock reports progress until more than one
 * second has passed, and OnTryIgniteBlockOver then asks the entity to ignite.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class ApparatusReactionVessel : Block, IIgnitable
    {
        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            BlockFacing facing = Block.SuggestedHVOrientation(byPlayer, blockSel)[0];
            Block block = world.BlockAccessor.GetBlock(CodeWithVariant("facing", facing.Code));
            
            if (block != null && block.Id != 0) 
            {
                world.BlockAccessor.SetBlock(block.Id, blockSel.Position);
                return true;
            }

            return base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (blockSel == null) return false;
            // Sneaking skips the vessel's own handling and reports the interaction as unhandled.
            if (byPlayer.Entity.Controls.Sneak) return false;

            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is ApparatusReactionVesselEntity reactorEntity)
            {
                // The entity decides whether the click was consumed; without a vessel entity the
                // base block handles it.
                return reactorEntity.OnPlayerRightClick(byPlayer, blockSel);
            }

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
        {
            // A missing vessel entity, or one already ignited or reacting, blocks ignition and
            // also suppresses the default igniting behaviour.
            if (byEntity.World.BlockAccessor.GetBlockEntity(pos) is not ApparatusReactionVesselEntity reactor || reactor.isIgnited || reactor.isReacting)
            {
                return EnumIgniteState.NotIgnitablePreventDefault;
            }
            // Example: 0.6 seconds of igniting returns Ignitable, 1.2 seconds returns IgniteNow.
            return secondsIgniting > 1.0f ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;
        }

        public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
        {
            // This is set before any check, so default ignition handling is suppressed even when
            // no vessel entity is found.
            handling = EnumHandling.PreventDefault;

            if (byEntity.World.BlockAccessor.GetBlockEntity(pos) is not ApparatusReactionVesselEntity reactor)
            {
                return;
            }

            if (reactor.TryIgnite())
            {
                byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/extinguish"),
                    pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5, null, true, 16f, 0.4f);
            }
        }

        public EnumIgniteState OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
        {
            // The vessel never acts as a fire source for a held stack.
            return EnumIgniteState.NotIgnitable;
        }
    }
}
