/*
 * Turns a tool into an area breaker: right-clicking a block, or breaking one with it, clears the
 * 3×3×3 cube centred on that block on the server. Holding Ctrl in either case falls back to the
 * ordinary item behavior. A cell is broken only if it is not air, its required mining tier is
 * below 99, and land claims let the player break there. Each broken block spawns purple particles
 * and costs one point of durability.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Esoterica
{
    public class ItemFrangiclave : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            // Acts only on a targeted block, and only for players.
            if (blockSel == null) return;
            
            IPlayer player = (byEntity as EntityPlayer)?.Player;
            if (player == null) return;
            
            if (byEntity.Controls.CtrlKey)
            {
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
                return;
            }
            
            if (api.Side == EnumAppSide.Server)
            {
                BlockPos clickedPos = blockSel.Position;
                BreakAreaOfBlocks(player, clickedPos, slot);
            }
            
            // Set on both sides so the default interaction does not run when the area break
            // handles the click.
            handHandling = EnumHandHandling.PreventDefault;
        }

        private void BreakAreaOfBlocks(IPlayer player, BlockPos centerPos, ItemSlot toolSlot)
        {
            var entity = player.Entity;
            var api = entity.Api;
            if (api.Side != EnumAppSide.Server) return;

            // Radius 1 gives offsets -1 to 1 on each axis, 27 positions including the centre.
            int radius = 1;
            int blocksBroken = 0;

            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    for (int z = -radius; z <= radius; z++)
                    {
                        BlockPos targetPos = centerPos.AddCopy(x, y, z);
                        Block block = api.World.BlockAccessor.GetBlock(targetPos);
                        
                        // Block id 0 is air, so empty cells are neither broken nor counted toward
                        // wear.
                        if (block.Id != 0 && block.RequiredMiningTier < 99 && api.World.Claims.TryAccess(player, targetPos, EnumBlockAccessFlags.BuildOrBreak))
                        {
                            SpawnPurpleParticles(targetPos);
                            api.World.BlockAccessor.BreakBlock(targetPos, player);
                            blocksBroken++;
                        }
                    }
                }
            }
            
            if (blocksBroken > 0)
            {
                // Wear equals the count: clearing all 27 cells costs 27 durability, while a cube
                // of only air costs none.
                DamageItem(api.World, entity, toolSlot, blocksBroken);
            }
            
            // Marked dirty even when nothing was broken.
            toolSlot.MarkDirty();
        }
        private void SpawnPurpleParticles(BlockPos pos)
        {
            SimpleParticleProperties particles = new SimpleParticleProperties(
                8f, 15f,
                ColorUtil.ToRgba(200, 120, 60, 200),
                pos.ToVec3d().Add(0.2, 0.2, 0.2),
                pos.ToVec3d().Add(0.8, 0.8, 0.8),
                new Vec3f(-0.2f, 0.1f, -0.2f),
                new Vec3f(0.2f, 0.3f, 0.2f),
                0.8f,
                -0.1f,
                0.2f,
                0.5f,
                EnumParticleModel.Quad
            );
            
            // Replaces the spread set through the constructor, so particles start in a 0.3-block
            // cube that begins 0.2 into the block.
            particles.AddPos.Set(0.3, 0.3, 0.3);
            particles.ShouldDieInLiquid = false;
            particles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -200);
            particles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f);
            
            api.World.SpawnParticles(particles);
        }

        /// <summary>
        /// On the server, a normal break triggers the area break and returns true without calling
        /// the base. With Ctrl held, no player or no selection, the base handles it. The client
        /// returns true at once.
        /// </summary>
        public override bool OnBlockBrokenWith(IWorldAccessor world, Entity byEntity, ItemSlot itemslot, BlockSelection blockSel, float dropQuantityMultiplier = 1f)
        {
            if (world.Side != EnumAppSide.Server) return true;
            
            IPlayer player = (byEntity as EntityPlayer)?.Player;
            if (player != null && blockSel != null && !player.Entity.Controls.CtrlKey)
            {
                BreakAreaOfBlocks(player, blockSel.Position, itemslot);
                return true;
            }
            
            return base.OnBlockBrokenWith(world, byEntity, itemslot, blockSel, dropQuantityMultiplier);
        }
    }
}
