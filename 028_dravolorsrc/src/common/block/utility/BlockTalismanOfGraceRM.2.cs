/*
 * Defines a talisman block that mostly defers to the base Block, adding its own particle system
 * and a drop rule. OnLoaded creates and initialises the particle system. The client particle tick
 * then uses it to emit particles, but only when the block entity at the position is a stabilizer
 * utility entity that is not paused and the code path contains "-active". Only variants whose path
 * contains "-permanent-" drop items through the base logic, and all others return null from
 * GetDrops. The held-info, look-at, collision and interaction-help overrides just call the base.
 */
using dravolor.src.common.blockentity.utility;
using dravolor.src.common.particle;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.utility
{
    public class BlockTalismanOfGraceRM : Block
    {
        public static string NAME { get; } = "BlockTalismanOfGraceRM";

        public ParticleSystemRM ParticlesRM;

        public BlockTalismanOfGraceRM() : base()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // A new particle system is created and initialised whenever the block is loaded. It
            // must exist before the first particle tick uses it.
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }

        // Handle_Item Information
        // If you're holding the block.
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // The substring test decides drops. A path without "-permanent-" returns null.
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
            // The block entity is fetched through the particle manager's block access. If the
            // entity is of another type, or the position has none, the tick emits nothing.
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityStabilityStabilizerRM bewantnotwobby)
            {
                if (!bewantnotwobby.IsUtilityBlockPaused)
                {
                    if (Code.Path.Contains("-active"))
                    {
                        // Particles appear only while the stabilizer is unpaused and the block is
                        // an "-active" variant. The base particle tick is not called.
                        ParticlesRM.SpawnParticleStabilityStabilizer(manager, api.World, pos, true, "onrequiresessenceneutral");
                    }
                }
            }
        }
    }
}
