/*
 * A talisman block that mostly defers to the base Block, adding two behaviors keyed on its variant
 * code. Only -permanent- variants drop anything when broken. Variants marked -active emit
 * stabilizer particles on client ticks while the BlockEntityUtilityStabilityStabilizerRM at their
 * position exists and is not paused. The block's own ParticleSystemRM instance is prepared when
 * the block loads.
 */
namespace dravolor.src.common.block.utility
{
    using dravolor.src.common.blockentity.utility;
    using dravolor.src.common.particle;
    using Vintagestory.API.Client;
    using Vintagestory.API.Common;
    using Vintagestory.API.Common.Entities;
    using Vintagestory.API.MathTools;
    using System.Text;

    public class BlockTalismanOfGraceRM : Block
    {
        public static string NAME {
            get;
        } = "BlockTalismanOfGraceRM";

        /// <summary>
        /// Each block type owns its particle helper; InitEntityParticles in OnLoaded has to run
        /// before the particle tick uses it.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        public BlockTalismanOfGraceRM() { }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            this.ParticleSystem.InitEntityParticles();
        }

        /// <summary>
        /// This override and the tooltip, look-at, collision and interaction-help overrides below
        /// only forward to the base implementation.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Non-permanent variants return null, so breaking them yields nothing; permanent ones keep
        /// the standard drops.
        /// </summary>
        public override ItemStack[]? GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            if (Code.Path.Contains("-permanent-")) {
                return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            } else {
                return null;
            }
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            base.OnBeingLookedAt(byPlayer, blockSel, firstTick);
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Particles need all three conditions: a stabilizer block entity here, that entity not
            // paused, and an -active variant. A missing block entity or one of another type skips
            // spawning, and the base tick is never called.
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityStabilityStabilizerRM behaviorStabilizer) {
                if (!behaviorStabilizer.IsUtilityBlockPaused) {
                    if (Code.Path.Contains("-active")) {
                        this.ParticleSystem.SpawnParticleStabilityStabilizer(manager, this.api.World, pos, true, "onrequiresessenceneutral");
                    }
                }
            }
        }
    }
}
