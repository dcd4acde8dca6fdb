/*
 * Shows the stability stabilizer's particle effect on the client while the block is working. Each
 * async tick checks that the block entity is a stabilizer, that it is not paused and that the
 * block code contains "-active", then hands drawing to the inherited ParticleSystem.
 */
using System.Text;
using dravolor.src.common.blockentity.utility;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.utility;

/// <summary>
/// Only the particle tick adds behaviour; the other overrides just forward to
/// BlockUtilityGenericRM.
/// </summary>
public class BlockUtilityStabilityStabilizerRM : BlockUtilityGenericRM
{

    public static string NAME { get; } = "BlockUtilityStabilityStabilizerRM";
    public BlockUtilityStabilityStabilizerRM() { }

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

    // Called when the block is looked at
    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        base.OnBeingLookedAt(byPlayer, blockSel, firstTick);

    }


    /// <summary>
    /// All three conditions must hold on every tick; a paused entity or an inactive block variant
    /// stops particles at once without touching state.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {

        // New way of two-block particles...We now only get the block entity and see if its working
        if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityStabilityStabilizerRM be)
        {

            // Only spawn particles if block is actively working/running
            if (!be.IsUtilityBlockPaused)
            {
                // Check if the Block's code include "-active"
                if (Code.Path.Contains("-active"))
                {
                    // A single call per tick with the neutral key; the particle count does not
                    // depend on any tier or config value.
                    ParticleSystem.SpawnParticleStabilityStabilizer(manager, this.api.World, pos, true, "onrequiresessenceneutral");
                    
                }
            }
        }
    }
}
