/*
 * Keeps a walkable surface over liquid only while a BlockEntityWaterWalkingSurfaceRM exists at its
 * position. On the server, every collision and neighbour change checks for that entity. If it is
 * missing, the block is cleared and the base handling is skipped. On the client, the particle
 * ticks read the fluid layer at the same position and show a lava effect over lava, or a water
 * effect otherwise. Like the elevator, it drops nothing and shows no held-item info.
 */
using dravolor.src.common.blockentity.utility.extras;
using dravolor.src.common.particle;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.utility.extras
{
    public class BlockWaterWalkingSurfaceRM : Block
    {
        public ICoreClientAPI capi;

        // Particles
        private readonly ParticleSystemRM ParticleSystem = new();

        // Identification
        public static string NAME { get; } = "BlockWaterWalkingSurfaceRM";

        public BlockWaterWalkingSurfaceRM() : base()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            ParticleSystem.InitEntityParticles();
        }

        public override void GetHeldItemInfo(
        ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            return;
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {

        }

        public override ItemStack[] GetDrops(
        IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return null;
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            return new Vec4f(0, 255, 230,1);
        }

        public override void OnEntityCollide(IWorldAccessor world, Vintagestory.API.Common.Entities.Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            // Returning here keeps the base collision logic from running on a block that has just
            // been removed.
            if (RemoveIfBlockEntityMissing(world, pos))
            {
                return;
            }
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            // The same check runs on neighbour changes, so the block is also cleaned up when
            // nothing touches it.
            if (RemoveIfBlockEntityMissing(world, pos))
            {
                return;
            }
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            base.ShouldReceiveClientParticleTicks(world, player, pos, out bool _);
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // This reads the fluid layer, not the solid layer this block sits in, so it finds the
            // liquid sharing this position.
            Block liquid = api.World.BlockAccessor.GetBlock(pos, BlockLayersAccess.Fluid);
            if (IsLavaBlock(liquid))
            {
                ParticleSystem.SpawnParticleLavaWalkingPlatform(manager, api.World, pos, true);
            }
            else
            {
                ParticleSystem.SpawnParticleWaterWalkingPlatform(manager, api.World, pos, true);
            }
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }

        protected bool IsLavaBlock(Block block)
        {
            // A missing fluid or block id 0 counts as not lava, so an empty fluid layer gets the
            // water effect.
            if (block == null || block.Id == 0)
            {
                return false;
            }
            // The match is exact, so only a liquid code of exactly "lava" picks the lava
            // particles.
            return block.LiquidCode == "lava";
        }

        protected bool RemoveIfBlockEntityMissing(IWorldAccessor world, BlockPos pos)
        {
            // On the client this always returns false, so client-side calls always fall through to
            // the base handlers.
            if (world == null || world.Side != EnumAppSide.Server)
            {
                return false;
            }

            BlockEntity entity = world.BlockAccessor.GetBlockEntity(pos);
            // The `is` test is also false when no block entity exists, so a null result leads to
            // removal.
            if (entity is BlockEntityWaterWalkingSurfaceRM)
            {
                return false;
            }

            // Only the solid layer is set to block id 0. Any liquid in the fluid layer at pos is
            // left in place.
            world.BlockAccessor.SetBlock(0, pos, BlockLayersAccess.SolidBlocks);
            return true;
        }
    }
}
