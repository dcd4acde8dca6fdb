/*
 * Light variant of the mana lantern that overrides the map color and particle handling of its base
 * class. Unless its code contains "-inert", it tries to spawn a sphere of particles below the
 * block on each client particle tick.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.lightsource
{
    public class BlockLightManaLanternRM : BlockManaLanternRM
    {
        public static string NAME { get; } = "BlockLightManaLanternRM";
        public BlockLightManaLanternRM() : base()
        {
        }

        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            int ColorIn = 9895935;
            if (DravoLor.config.COLORBLIND_MODE)
            {
                ColorIn = 990141;
            }

            return ColorIn;
        }

        /// <summary>
        /// Always receives client particle ticks with wind effects off, without consulting the base
        /// class.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;

            return true;
        }
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            if (Code.Path.Contains("-inert"))
            {
                return;
            }
            // The particle origin is horizontally centred on the block and a quarter block below
            // its lower face.
            Vec3d posS = pos.ToVec3d().AddCopy(0.5f, -0.25f, 0.5f);
            TrySpawnParticlesEntitySelectionSphere(manager, api.World, 4, true, 10f, posS, 150, 150, 150, 135,
                50, 50, 50, 35, 0.25f);

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
