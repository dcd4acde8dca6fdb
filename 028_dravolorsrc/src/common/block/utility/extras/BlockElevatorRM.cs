/*
 * Turns any player standing inside this block into a flier and records the block as that player's
 * last safe spot. Nothing is dropped on breaking and no held-item info is shown. On the client,
 * this block asks for a particle tick every time and spawns a manastream effect on each one.
 * OnLoaded has to run first, because it sets up the particle helper that those ticks use.
 */
using dravolor.src.common.particle;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.utility.extras
{
    public class BlockElevatorRM : Block
    {
        public ICoreClientAPI capi;

        // Particles
        private readonly ParticleSystemRM ParticleSystem = new();

        // Identification
        public static string NAME { get; } = "BlockElevatorRM";

        public BlockElevatorRM() : base()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // The `as` cast leaves capi null on the server. The client-only code below reads
            // api.World instead of capi.
            capi = api as ICoreClientAPI;
            // Sets up the particle helper at load, ahead of the particle ticks that call into it.
            ParticleSystem.InitEntityParticles();
        }

        // Stuff to do with the block's WorldInteractions Popup
        public override void GetHeldItemInfo(
        ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            return;
        }

        public override ItemStack[] GetDrops(
        IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return null;
        }

        // Any entity inside
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            if (entity is EntityPlayer player)
            {
                // This runs again on every tick the player stays inside, so the recorded point
                // keeps tracking the block's corner coordinates. For example, pos (10, 64, -3)
                // becomes (10.0, 64.0, -3.0).
                player.PositionBeforeFalling = pos.ToVec3d();
                // Flying is only switched on here, never off, so leaving the block does not reset
                // it.
                if (player.Controls.IsFlying == false)
                {
                    player.Controls.IsFlying = true;
                }
            }
        }

        // Any entity collides (run every tick)
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {

            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {

        }

        // Do something when any block nearby changes
        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // This color is fixed and does not depend on pos.
            return new Vec4f(0, 255, 230, 1);
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base result and its wind flag are discarded. Returning true with no wind makes
            // every client particle tick spawn an effect.
            base.ShouldReceiveClientParticleTicks(world, player, pos, out bool _);
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // api.World comes from the base Block, which is set in base.OnLoaded.
            ParticleSystem.SpawnParticleManastreamGenerator(manager, api.World, pos, true, "onrequiresessenceneutral", false);
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
