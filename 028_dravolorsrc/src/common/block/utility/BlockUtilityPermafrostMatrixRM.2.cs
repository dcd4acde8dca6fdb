/*
 * Drives the client-side particle display of a permafrost matrix utility block; the other
 * overridden hooks defer to BlockUtilityGenericRM. On each async particle tick it fetches the
 * matching block entity and skips it if it is paused or if its block code lacks "-active". It then
 * asks the ParticlesRM helper for a core effect, a run of burst effects, and a number of
 * outer-area effects that grows with the entity's CurrentAttachedRunestoneTier. The
 * reduced-particles setting from the mod config only trims the burst count; the core and
 * outer-area calls stay the same.
 */
using System.Text;
using dravolor.src.common.blockentity.utility;
using dravolor.src.common.particle;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.utility;

/// <summary>
/// Utility block whose particle intensity on the client follows the tier of the runestone attached
/// to its block entity.
/// </summary>
public class BlockUtilityPermafrostMatrixRM : BlockUtilityGenericRM
{
    /// <summary>
    /// Static name string, the same as the class identifier.
    /// </summary>
    public static string NAME { get; } = "BlockUtilityPermafrostMatrixRM";

    public BlockUtilityPermafrostMatrixRM()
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
    /// Returns the shared RunWorldInteraction help only when a permafrost matrix block entity is at
    /// the selected position; any other or missing entity falls back to the default block help.
    /// </summary>
    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (world.BlockAccessor.GetBlockEntity(selection.Position) is BlockEntityUtilityPermafrostMatrixRM rbm)
        {
            return RunWorldInteraction(rbm, world);
        }

        return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
    }

    /// <summary>
    /// Client particle-thread hook; if the block entity is missing or of another type, nothing is
    /// drawn.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityPermafrostMatrixRM TileEntity)
        {
            // Pausing the entity suppresses every effect below, even on an active variant.
            if (TileEntity.IsUtilityBlockPaused == true)
            {
            }
            else
            {
                // Activity is read from the block code, not from the entity: only variants whose
                // path contains "-active" emit anything.
                if (Code.Path.Contains("-active"))
                {
                    // One core effect per tick, regardless of tier and of the reduced-particles
                    // setting.
                    ParticlesRM.SpawnParticlePermafrostMatrix(manager, api.World, pos, true, "onrequiresessenceneutral");

                    // Burst count per tick: 10 separate calls normally, 1 with
                    // REDUCEDPARTICLES_MODE.
                    int AmountParticles = 10;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                    {
                        AmountParticles = 1;
                    }
                    for (int i = 0; i < AmountParticles; i++)
                    {
                        ParticlesRM.SpawnParticlePermafrostMatrixBurst(manager, api.World, pos, true, "onrequiresessenceanything");
                    }

                    // First outer-area effect, drawn for every tier value including 0. Every
                    // outer-area call also receives the tier. For example, tier 2 in normal mode
                    // makes 1 core + 10 burst + 8 outer-area = 19 helper calls per tick; with
                    // reduced particles it is 1 + 1 + 8 = 10.
                    ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                    // Tier 1 adds two more outer-area calls, three in total.
                    if (TileEntity.CurrentAttachedRunestoneTier == 1)
                    {
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                    }
                    // Tier 2 adds seven more, eight in total.
                    if (TileEntity.CurrentAttachedRunestoneTier == 2)
                    {
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                    }
                    // Tier 3 adds eleven more, twelve in total.
                    if (TileEntity.CurrentAttachedRunestoneTier == 3)
                    {
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                    }
                    // Tier 4 also adds eleven more, so it totals twelve, the same as tier 3; any
                    // tier value not matched here gets only the first call.
                    if (TileEntity.CurrentAttachedRunestoneTier == 4)
                    {
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                        ParticlesRM.SpawnParticlePermafrostMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", TileEntity.CurrentAttachedRunestoneTier);
                    }
                }
                else
                {
                }
            }
        }
    }
}
