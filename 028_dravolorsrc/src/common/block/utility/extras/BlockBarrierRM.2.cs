/*
 * Defines a block that drops nothing, adds no held-item text, ignores being looked at, and draws a
 * ward particle effect on every client particle tick. OnLoaded creates the block's own
 * ParticleSystemRM, which OnAsyncClientParticleTick then uses, so loading has to happen before any
 * particle tick arrives.
 */
using System.Text;
using dravolor.src.common.blockentity.utility.extras;
using dravolor.src.common.particle;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.common.block.utility.extras;

public class BlockBarrierRM : Block
{
    public static string NAME { get; } = "BlockBarrierRM";

    /// <summary>
    /// Null when loaded on the server, because the cast yields null for a non-client api.
    /// </summary>
    public ICoreClientAPI capi;


    public ParticleSystemRM ParticlesRM;

    public BlockBarrierRM()
    {


    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        capi = api as ICoreClientAPI;

        // Each instance of this block type gets its own particle system, created on whichever side
        // loads it.
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();
    }

    /// <summary>
    /// Empty and with no base call, so the held item shows no description lines from this method.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {

    }

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {

    }

    /// <summary>
    /// Returning null means breaking the block yields no items.
    /// </summary>
    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        return null;
    }

    public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
    {
        base.OnNeighbourBlockChange(world, pos, neibpos);
    }

    public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
    {
        return new Vec4f(0, 255, 230, 1);
    }

    public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
    {
        base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
    }

    /// <summary>
    /// Always opts in to particle ticks and turns wind off; the base call's result and wind flag
    /// are computed but not used.
    /// </summary>
    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
        //base var
        bool bvar = base.ShouldReceiveClientParticleTicks(world, player, pos, out bool bvarIWA);

        isWindAffected = false;
        return true;
    }

    /// <summary>
    /// Spawns the ward effect first and then runs the base block's particle handling.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        ParticlesRM.SpawnParticleMagicWard(manager, this.api.World, pos, true, "onrequiresessenceneutral");

        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }
}
