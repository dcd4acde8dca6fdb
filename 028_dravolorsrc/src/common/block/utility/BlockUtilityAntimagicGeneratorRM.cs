/*
 * Defines an antimagic generator block that takes its tooltip, interaction help, off-state drop,
 * selection colour and meditation research from BlockUtilityGenericRM, and changes only the client
 * particles. Every override except the particle tick defers to the base class. The particle tick
 * spawns stabilizer particles through the inherited ParticleSystem. It does so only when the block
 * entity at the position is a BlockEntityUtilityStabilityStabilizerRM that is not paused and the
 * block code path contains "-active".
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
    public class BlockUtilityAntimagicGeneratorRM : BlockUtilityGenericRM
    {
        public static string NAME { get; } = "BlockUtilityAntimagicGeneratorRM";
        public BlockUtilityAntimagicGeneratorRM()
        {
        }
        /// <summary>
        /// The base call builds the shared ParticleSystem and the research trait that the particle
        /// tick and the look-at handler depend on.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        /// <summary>
        /// The base body is empty, so collisions with this block have no effect.
        /// </summary>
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
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityStabilityStabilizerRM blockEntity)
            {
                if (!blockEntity.IsUtilityBlockPaused)
                {
                    if (Code.Path.Contains("-active"))
                    {
                        ParticleSystem.SpawnParticleStabilityStabilizer(manager, api.World, pos, true, "onrequiresessenceneutral");
                    }
                }
            }
        }
    }
}
