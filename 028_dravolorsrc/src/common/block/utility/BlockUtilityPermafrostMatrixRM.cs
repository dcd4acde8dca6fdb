/*
 * Drives the client-side frost particles of an active permafrost matrix, scaled by the runestone
 * tier attached to its block entity. On each async particle tick it checks the block entity type,
 * its paused flag and "-active" in the block code. It then asks the inherited ParticleSystem for
 * one base effect, a batch of bursts and a tier-dependent number of outer-area effects. All
 * drawing is delegated; this class only decides how many calls are made and passes the world, pos
 * and tier along.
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
public class BlockUtilityPermafrostMatrixRM : BlockUtilityGenericRM
{

    public static string NAME { get; } = "BlockUtilityPermafrostMatrixRM";
    public BlockUtilityPermafrostMatrixRM() { }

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
    /// The block entity is read through the async manager's block accessor. If the entity is not a
    /// permafrost matrix, is paused, or the block code lacks "-active", the tick ends with no
    /// particles.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        
        // New way of passive particles.....Basically its the same as the new way of two-block particles but instead of getting the entities within a range of the block's position, it gets the block's position it self(As its an entity)
        if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityPermafrostMatrixRM be)
        {

            // Only spawn particles if block is actively working/running(And not paused)
            if (!be.IsUtilityBlockPaused)
            {
                // The entity's pause flag and the block's "-active" code must both allow it before
                // anything spawns.
                if (Code.Path.Contains("-active"))
                {
                    // One base effect is spawned on every tick, whatever the tier or particle
                    // mode.
                    ParticleSystem.SpawnParticlePermafrostMatrix(manager, this.api.World, pos, true, "onrequiresessenceneutral");

                    // Bursts run ten times per tick, or once in reduced-particle mode.
                    int loops = 10;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE)
                    {
                        loops = 1;
                    }

                    // Each burst call gets the same pos and its own "onrequiresessenceanything"
                    // key, unlike the neutral key used by the other calls.
                    for (int i = 0; i < loops; i++)
                    {
                        ParticleSystem.SpawnParticlePermafrostMatrixBurst(manager, this.api.World, pos, true, "onrequiresessenceanything");
                    }

                    // Mostly all will have the very wide range determined by the radiusIn variable
                    ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                    
                    // And at least tier1 will have an additional iteration of the note particles spawned
                    if (be.CurrentAttachedRunestoneTier == 1)
                    {
                        // Outer-area calls per tick add up by tier: 1 for any tier, 3 for tier 1,
                        // 8 for tier 2, 11 for tier 3 and 12 for tier 4. Any other tier value,
                        // such as 0, gets only the first call. Reduced-particle mode does not
                        // lower these counts.
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                    }
                    
                    
                    // All tiers above will have an increasing number of spawned particles, compared to the default area of effect of a block without any attached runestone
                    if (be.CurrentAttachedRunestoneTier == 2)
                    {
                        // Tier 2 adds seven calls, for eight in total.
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                    }
                    if (be.CurrentAttachedRunestoneTier == 3)
                    {
                        // Tier 3 adds ten calls, for eleven in total.
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                    }
                    if (be.CurrentAttachedRunestoneTier == 4)
                    {
                        // Tier 4 adds eleven calls, for twelve in total. The tier checks are
                        // separate ifs, but only one can match a given value.
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                        ParticleSystem.SpawnParticlePermafrostMatrixOuterArea(manager, this.api.World, pos, true, "onrequiresessenceneutral", be.CurrentAttachedRunestoneTier);
                    }

                }
            }
        }
    }

}
