/*
 * A barrier block that drops nothing, uses a fixed selection colour and emits ward particles on
 * every client particle tick. When an active magic ward block sits directly below it, the
 * placed-block help shows a sneak + right-click hint, and that action sets the ward's block entity
 * to "off". Each block type owns its own ParticleSystemRM, set up in OnLoaded before any particle
 * tick uses it.
 */
using Vintagestory.API.Client;
using dravolor.src.common.blockentity.utility;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using System.Text;
using dravolor.src.common.particle;

namespace dravolor.src.common.block.utility.extras;

public class BlockBarrierRM : Block
{
    /// <summary>
    /// Null on the server, because the as cast only succeeds with a client API.
    /// </summary>
    public ICoreClientAPI capi;
    
    private readonly ParticleSystemRM ParticleSystem = new();

    public static string NAME { get; } = "BlockBarrierRM";
    public BlockBarrierRM() {}

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        this.capi = api as ICoreClientAPI;
        
        ParticleSystem.InitEntityParticles();
    }

    /// <summary>
    /// Does not call base, so no held-item text is added to dsc.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // Needed to change the name and description for in-game recipe/help system
    }

    /// <summary>
    /// Only checks the block directly below the selected one; RunWorldInteraction repeats that
    /// check and also requires the ward's block entity.
    /// </summary>
    public override WorldInteraction[]? GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        BlockPos pos = selection.Position.DownCopy();
        Block block = world.BlockAccessor.GetBlock(pos);
        if (block.Code.Path.Contains("utilityblockmagicward-active"))
        {
            return RunWorldInteraction(world, selection);
        }
        return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
    }

    /// <summary>
    /// Returns the single sneak + right-click hint only when the block below is an active magic
    /// ward with a BlockEntityUtilityMagicWardRM. In every other case it returns an empty array,
    /// never null.
    /// </summary>
    protected WorldInteraction[] RunWorldInteraction(IWorldAccessor world, BlockSelection selection)
    {
        BlockPos pos = selection.Position.DownCopy();
        Block block = world.BlockAccessor.GetBlock(pos);
        if (block.Code.Path.Contains("utilityblockmagicward-active"))
        {
            if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityUtilityMagicWardRM be)
            {
                return new WorldInteraction[1]
                {
                    new WorldInteraction
                    {
                        ActionLangCode = "dravolor:blockhelp-utilityblock-turnoff",
                        HotKeyCode = "sneak",
                        MouseButton = EnumMouseButton.Right,
                    }
                };
            }
        }
        return Array.Empty<WorldInteraction>();
    }
    
    // For some reason I still got regular block placement because I was using BlockSelection which does something in the inventory for some reason, got into a rabbit hole and eventually got to this while playing with how to get world interaction/block instance interaction to work. This did ultimately work
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        // Only a sneaking player can switch the ward. The block below must still be an active ward
        // with its block entity, or nothing changes.
        if (byPlayer.Entity.Controls.Sneak == true)
        {
            BlockPos pos = blockSel.Position.DownCopy();
            Block block = world.BlockAccessor.GetBlock(pos);
            if (block.Code.Path.Contains("utilityblockmagicward-active"))
            {
                if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityUtilityMagicWardRM be)
                {
                    be.setBlockState("off");
                }
            }
        }
        // Returns true on every path, including when the player is not sneaking or no ward sits
        // below.
        return true;
    }
    
    
    /// <summary>
    /// Empty and does not call base.
    /// </summary>
    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        
    }
    
    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
    {
        return null; // So that block cannot drop items
    }
    
    public override void OnNeighbourBlockChange(Vintagestory.API.Common.IWorldAccessor world, BlockPos pos, BlockPos neibpos)
    {
        base.OnNeighbourBlockChange(world, pos, neibpos);
    }

    /// <summary>
    /// Returns the same colour for every position.
    /// </summary>
    public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
    {
        return new(0f, 255f, 230f, 1.0f);
    }

    public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
    {
        base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
    }
    
    /// <summary>
    /// The base call runs only to assign the out parameter. The result is then overridden, so this
    /// block always gets particle ticks and is never wind-affected.
    /// </summary>
    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
        bool b = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
        isWindAffected = false;
        return true;
    }
    
    /// <summary>
    /// Ward particles spawn on every tick with no state check, then the base tick runs.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        ParticleSystem.SpawnParticleMagicWard(manager, this.api.World, pos, true, "onrequiresessenceneutral");
        
        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }
    
}
