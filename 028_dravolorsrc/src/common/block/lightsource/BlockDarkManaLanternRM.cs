using dravolor.src.common.particle;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.lightsource
{
    public class BlockDarkManaLanternRM : BlockManaLanternRM
    {
        public static string NAME { get; } = $"{nameof(BlockDarkManaLanternRM)}";

        public BlockDarkManaLanternRM() : base()
        {
        }

        /// <summary>
        /// The light colour is fixed, with an alternate value used when colourblind mode is set in
        /// the mod config.
        /// </summary>
        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            int color = 14056116;

            if (DravoLor.config.COLORBLIND_MODE)
            {
                color = 3381336;
            }

            return color;
        }

        /// <summary>
        /// Client Side: Check to see if this block or block entity wants to receive client particle ticks. If it wants to, then it should
        /// spawn the particles in the <see cref="M:Vintagestory.API.Common.Block.OnAsyncClientParticleTick(Vintagestory.API.Client.IAsyncParticleManager,Vintagestory.API.MathTools.BlockPos,System.Single,System.Single)" /> method. During that same method, the block or block
        /// entity can chose to unsubscribe by setting ShouldReceiveClientParticleTick to false, or setting it to true if
        /// it did not want to receive ticks anymore
        /// </summary>
        /// <param name="world">The instance of the world</param>
        /// <param name="player">Player information</param>
        /// <param name="pos">Coordinates of the block</param>
        /// <param name="isWindAffected">Client Side: Used to determine whether or not the block should spawn wind affected particle on the client thread</param>
        /// <returns></returns>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Particle ticks are never switched off here, so inert lanterns are still ticked and
            // filtered in OnAsyncClientParticleTick.
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Inert lanterns spawn no particles and also skip the base particle tick.
            if (this.Code.Path.Contains("-inert")) { } //Nothing
            else
            {
                // Particles are centred on the block horizontally and sit a quarter block below
                // its origin.
                Vec3d spawnPosition = pos.ToVec3d().AddCopy(0.5f, -0.25f, 0.5f);

                TrySpawnParticlesEntitySelectionSphere(manager, this.api.World, 4, true, 10f, spawnPosition, 150, 100, 250, 135, 50, 50, 50, 35, 0.25f);

                base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
            }
        }
    }
}
