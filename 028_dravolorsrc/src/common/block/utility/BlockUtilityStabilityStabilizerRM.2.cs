/*
 * Shows a stability stabilizer utility block's particle effect on the client while it is running;
 * the other overridden hooks only defer to BlockUtilityGenericRM. Each async particle tick fetches
 * the matching block entity. If the entity is not paused and the block code contains "-active", it
 * makes one SpawnParticleStabilityStabilizer call for the block's position.
 */
using System.Text;
using dravolor.src.common.blockentity.utility;
using dravolor.src.common.particle;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.utility;

public class BlockUtilityStabilityStabilizerRM : BlockUtilityGenericRM
{
    public static string NAME { get; } = "BlockUtilityStabilityStabilizerRM";

    public BlockUtilityStabilityStabilizerRM()
    {


    }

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

    /// <summary>
    /// Uses the shared RunWorldInteraction help only for a stabilizer block entity; for any other
    /// or missing entity it returns the default help.
    /// </summary>
    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (world.BlockAccessor.GetBlockEntity(selection.Position) is BlockEntityUtilityStabilityStabilizerRM rbm)
        {
            return RunWorldInteraction(rbm, world);
        }

        return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
    }

    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        // If the block entity is missing or of another type, nothing is drawn.
        if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityStabilityStabilizerRM rbm)
        {
            // A paused entity draws nothing, whatever the block variant.
            if (rbm.IsUtilityBlockPaused == true)
            {
            }
            else
            {
                // The active state comes from the block code; no config setting changes this
                // single call.
                if (Code.Path.Contains("-active"))
                {
                    ParticlesRM.SpawnParticleStabilityStabilizer(manager, this.api.World, pos, true, "onrequiresessenceneutral");
                }
                else
                {
                }
            }
        }
    }
}
