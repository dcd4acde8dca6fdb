/*
 * A bridge block that drops nothing, uses a fixed selection colour and spawns bridge particles on
 * every client particle tick. It has its own ParticleSystemRM, initialised in OnLoaded, and unlike
 * the barrier it offers no interaction.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using System.Text;
using dravolor.src.common.particle;

namespace dravolor.src.common.block.utility.extras;

public class BlockBridgeRM : Block
{
    /// <summary>
    /// Null on the server, because the as cast only succeeds with a client API.
    /// </summary>
    public ICoreClientAPI capi;
    
    private readonly ParticleSystemRM ParticleSystem = new();

    public static string NAME { get; } = "BlockBridgeRM";
    public BlockBridgeRM() {}

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        this.capi = api as ICoreClientAPI;
        
        ParticleSystem.InitEntityParticles();
    }

    /// <summary>
    /// Does not call base, so no held-item text is added.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // Needed to change the name and description for in-game recipe/help system
    }

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        
    }
    
    /// <summary>
    /// Returns null rather than an empty array.
    /// </summary>
    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
    {
        return null; // So that block cannot drop items
    }

    public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
    {
        base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
    }
    
    public override void OnNeighbourBlockChange(Vintagestory.API.Common.IWorldAccessor world, BlockPos pos, BlockPos neibpos)
    {
        base.OnNeighbourBlockChange(world, pos, neibpos);

    }

    /// <summary>
    /// Returns the same colour at every position, matching the barrier.
    /// </summary>
    public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
    {
        return new(0f, 255f, 230f, 1.0f);
    }
    
    /// <summary>
    /// The base result is discarded. Ticks are always requested, with wind effects always off.
    /// </summary>
    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
        bool b = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
        isWindAffected = false;
        return true;
    }
    
    /// <summary>
    /// Bridge particles spawn on every tick without checking any block entity, then the base tick
    /// runs.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        ParticleSystem.SpawnParticleMagicBridge(manager, this.api.World, pos, true, "onrequiresessenceneutral");
        
        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }
    
}
