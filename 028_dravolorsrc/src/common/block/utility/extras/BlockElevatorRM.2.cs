/*
 * Makes a Vintage Story block that works as a lift field. Any player inside it is switched into
 * flying mode, and its fall origin is moved to the block. On the client, the block keeps emitting
 * a particle effect. When broken it drops nothing, and its held-item info and look-at hooks do
 * nothing. OnLoaded has to run before any particle tick, because it builds the particle system
 * that the tick uses.
 */
using dravolor.src.common.particle;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.utility.extras
{
    public class BlockElevatorRM : Block
    {
        public static string NAME { get; } = "BlockElevatorRM";

        public ICoreClientAPI capi;
        public ParticleSystemRM ParticlesRM;
        public BlockElevatorRM()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // On the server this cast yields null, so capi is only set on the client.
            this.capi = api as ICoreClientAPI;
            ParticlesRM = new();
            ParticlesRM.InitEntityParticles();
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Returning null means breaking the block gives no items.
            return null;
        }

        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            if (entity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)entity;
                // Moving the fall origin to this block on every tick means any later fall counts
                // from here.
                player.PositionBeforeFalling = pos.ToVec3d();

                // Flying is only switched on here, and nothing in this class turns it off.
                if (!player.Controls.IsFlying)
                {
                    player.Controls.IsFlying = true;
                }
            }
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
            
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            return new Vec4f(0f, 255f, 230f, 1f);
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base result and wind flag are overwritten, so particles tick for every player
            // and ignore wind.
            bool receive = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Uses the ParticlesRM instance created in OnLoaded, and runs on the async client
            // particle tick.
            ParticlesRM.SpawnParticleManastreamGenerator(manager, api.World, pos, true, "onrequiresessenceneutral");
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
