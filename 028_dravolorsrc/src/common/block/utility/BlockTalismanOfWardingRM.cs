/*
 * Defines a block that derives straight from Block rather than the shared utility base. It keeps
 * its own particle helper, drops itself only when its code path marks it permanent, and draws
 * stabilizer particles on the client while running. OnLoaded prepares the particle helper before
 * any client particle tick uses it. The particle tick reads the block entity at the position and
 * spawns effects only when that entity is a BlockEntityUtilityStabilityStabilizerRM that is not
 * paused and this block's code path contains "-active". All other overrides pass straight through
 * to Block.
 */
using dravolor.src.common.blockentity.utility;
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.utility
{
    public class BlockTalismanOfWardingRM : Block
    {
        public static string NAME { get; } = "BlockTalismanOfWardingRM";
        /// <summary>
        /// Particle helper owned by this block type; Block objects exist once per block code, so
        /// every placed instance of this variant shares it.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();
        public BlockTalismanOfWardingRM()
        {
        }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Prepares the helper once at load, ahead of the client particle ticks that spawn
            // through it.
            ParticleSystem.InitEntityParticles();
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Only variants whose code path contains "-permanent-" drop anything; every other
            // variant returns null, so breaking it yields no item.
            if (Code.Path.Contains("-permanent-"))
            {
                return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            }
            else
            {
                return null;
            }
        }
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            base.OnBeingLookedAt(byPlayer, blockSel, firstTick);
        }
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityStabilityStabilizerRM blockEntity)
            {
                if (!blockEntity.IsUtilityBlockPaused)
                {
                    // Three gates in order: an entity of the expected type, not paused, and an
                    // active variant; failing any one spawns nothing this tick.
                    if (Code.Path.Contains("-active"))
                    {
                        ParticleSystem.SpawnParticleStabilityStabilizer(manager, api.World, pos, true, "onrequiresessenceneutral");
                    }
                }
            }
        }
    }
}
