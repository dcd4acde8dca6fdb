/*
 * Defines a magic ward block that inherits all shared utility-block behaviour from
 * BlockUtilityGenericRM and adds only its own client particles. Every override except the particle
 * tick defers to the base class. When the block entity at the position is a
 * BlockEntityUtilityMagicWardRM that is not paused and the block code path contains "-active",
 * each client particle tick spawns the magic ward effect through the inherited ParticleSystem.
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
    public class BlockUtilityMagicWardRM : BlockUtilityGenericRM
    {
        public static string NAME { get; } = "BlockUtilityMagicWardRM";
        public BlockUtilityMagicWardRM()
        {
        }
        /// <summary>
        /// The base call prepares the ParticleSystem used in the particle tick and the meditation
        /// research state.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            base.OnBeingLookedAt(byPlayer, blockSel, firstTick);
        }
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Spawns nothing if the entity is missing or of another type, if it is paused, or if
            // the code path lacks "-active".
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityMagicWardRM blockEntity)
            {
                if (!blockEntity.IsUtilityBlockPaused)
                {
                    if (Code.Path.Contains("-active"))
                    {
                        ParticleSystem.SpawnParticleMagicWard(manager, api.World, pos, true, "onrequiresessenceneutral");
                    }
                }
            }
        }
    }
}
