/*
 * Sets up a particle system and a caching block accessor when the block entity initializes, and
 * disposes the accessor when the block is removed or unloaded. No fields of its own are saved or
 * loaded; the tree-attribute overrides only pass through to the base. Particle spawning is handed
 * to RenderParticleTick, which callers supply with ready-made particle properties.
 */
using dravolor.src.common.particle;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityBarrierRM : BlockEntity
    {
        public static string NAME { get; } = "BlockEntityBarrierRM";

        #region Declarations
        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }

        /// <summary>
        /// Created in Initialize with both flags false, so it must not be used before Initialize
        /// runs or after either disposal point.
        /// </summary>
        private ICachingBlockAccessor BlockAccess;

        public ParticleSystemRM ParticlesRM;
        #endregion

        public BlockEntityBarrierRM()
        {
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);


            // A fresh particle system is built on every Initialize, on both server and client, and
            // then prepared for entity particles.
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            // The caching accessor is owned here and released in OnBlockRemoved or OnBlockUnloaded.
            BlockAccess = api.World.GetCachingBlockAccessor(false, false);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
        }

        public override void OnBlockRemoved()
        {
            // Disposed before base removal. An unload disposes it as well.
            BlockAccess?.Dispose();

            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken();
        }

        public override void OnBlockUnloaded()
        {
            BlockAccess?.Dispose();
            base.OnBlockUnloaded();
        }

        //Do Render
        public virtual void RenderParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking, SimpleParticleProperties particles)
        {
            // Only the particles argument decides what is spawned; being virtual, subclasses can
            // use the position, wind and timing values.
            manager.Spawn(particles);
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Returning false leaves the block's own mesh to the normal tesselator instead of
            // adding a custom one.
            return false;
        }
    }
}
