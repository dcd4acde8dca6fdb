/*
 * Spawns the portcullis particle effect on the client while the gate is running. The block entity,
 * its paused flag and the "-active" block code together decide whether the inherited
 * ParticleSystem is called.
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
public class BlockUtilityPortcullisRM : BlockUtilityGenericRM
{

    public static string NAME { get; } = "BlockUtilityPortcullisRM";
    public BlockUtilityPortcullisRM() { }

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
    /// Reads the block entity through the async manager, since this runs off the main thread. A
    /// different or missing entity means no particles.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        
        // New way of passive particles.....Basically its the same as the new way of two-block particles but instead of getting the entities within a range of the block's position, it gets the block's position it self(As its an entity)
        if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityPortcullisRM be)
        {
            
            // Only spawn particles if block is actively working/running(And not paused)
            if (!be.IsUtilityBlockPaused)
            {
                if (Code.Path.Contains("-active"))
                {
                    // One effect per tick. Unlike the generator and matrix, there is no loop and
                    // no reduced-particle branch here.
                    ParticleSystem.SpawnParticlePortcullis(manager, this.api.World, pos, true, "onrequiresessenceneutral");
                }
            }
        }
    }

}
