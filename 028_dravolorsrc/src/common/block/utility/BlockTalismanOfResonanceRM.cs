/*
 * A talisman block with the same logic as the grace talisman: it defers to the base Block except
 * for drops and particles. Breaking a -permanent- variant gives the standard drops, and any other
 * variant gives none. On client particle ticks, -active variants spawn stabilizer particles only
 * while the BlockEntityUtilityStabilityStabilizerRM at their position exists and reports it is not
 * paused. OnLoaded initialises the block's private ParticleSystemRM before any tick can use it.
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

    public class BlockTalismanOfResonanceRM : Block
    {
        public static string NAME {
            get;
        } = "BlockTalismanOfResonanceRM";

        /// <summary>
        /// A particle helper private to this block type, initialised in OnLoaded.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        public BlockTalismanOfResonanceRM() { }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            this.ParticleSystem.InitEntityParticles();
        }

        /// <summary>
        /// The overrides from here through the interaction help add nothing beyond calling the base
        /// implementation.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Only variants whose code contains -permanent- are recoverable; every other variant
        /// disappears without dropping items.
        /// </summary>
        public override ItemStack[]? GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            if (Code.Path.Contains("-permanent-"))
            {
                return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            }
            else
            {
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
            // The checks are ordered so that a missing or differently typed block entity skips
            // everything; a paused stabilizer or a non-active variant also spawns nothing, and the
            // base particle tick is never called.
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityStabilityStabilizerRM behaviorStabilizer)
            {
                if (!behaviorStabilizer.IsUtilityBlockPaused)
                {
                    if (Code.Path.Contains("-active"))
                    {
                        this.ParticleSystem.SpawnParticleStabilityStabilizer(manager, this.api.World, pos, true, "onrequiresessenceneutral");
                    }
                }
            }
        }
    }
}
