/*
 * Runs on the server and raises several stats of a player who stands inside the block or bumps
 * into it. On most contact ticks, body temperature, temporal stability, health, saturation and
 * mana each move up toward their limit. Breaking the block drops nothing. The block asks for
 * client particle ticks, but its tick handler spawns nothing.
 */
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.particle;

namespace dravolor.src.common.block;

public class BlockDebugRM : Block
{
    public static string NAME { get; } = "BlockDebugRM";

    /// <summary>
    /// Holds the api only when it is a client api; the as-cast leaves it null on the server.
    /// </summary>
    public ICoreClientAPI capi;
    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    public BlockDebugRM()
    {
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        capi = api as ICoreClientAPI;

        ParticleSystem.InitEntityParticles();
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer,
        float dropQuantityMultiplier = 1)
    {
        // Returning an empty array means breaking this block yields no items.
        var blockdrops = new List<ItemStack>();
        return blockdrops.ToArray();
    }

    public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
    {
        // Stats are changed on the server only; the client runs just the base handling.
        if (world.Side == EnumAppSide.Server) ApplyDebuffs(world, entity, pos);
        base.OnEntityInside(world, entity, pos);
    }

    public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing,
        Vec3d collideSpeed, bool isImpact)
    {
        // Collisions take the same server-only path as standing inside, so either kind of contact
        // triggers the top-up.
        if (world.Side == EnumAppSide.Server) ApplyDebuffs(world, entity, pos);

        base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
    }

    //Client-side methods
    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos,
        out bool isWindAffected)
    {
        var cldparticles = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
        // Always opts into particle ticks without wind, whatever the base call returned.
        isWindAffected = false;
        return true;
    }

    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos,
        float windAffectednessAtPos, float secondsTicking)
    {
    }

    private void ApplyDebuffs(IWorldAccessor world, Entity entity, BlockPos pos)
    {
        // NextDouble lies in [0,1), so the top-up runs on about 95% of calls, and entities that
        // are not players are skipped.
        if (world.Rand.NextDouble() > 0.05)
            if (entity is EntityPlayer)
            {
                var byEntityPlayer = entity as EntityPlayer;

                //BODY TEMPERATURE - the higher the better
                var TempDir = entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature;
                // Adds 1 per call while below normal, so the temperature can end up to nearly 1
                // above normal; for example 36.5 becomes 37.5 when normal is 37.
                if (TempDir < entity.GetBehavior<EntityBehaviorBodyTemperature>().NormalBodyTemperature)
                    entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature = TempDir + 1;

                //TEMPORAL STABILITY - the higher the better
                if (byEntityPlayer.Api.World.Config.HasAttribute("temporalStability") &&
                    byEntityPlayer.Api.World.Config.GetBool("temporalStability") == true)
                    if (byEntityPlayer.WatchedAttributes.GetDouble("temporalStability") < 1.0)
                        byEntityPlayer.WatchedAttributes.SetDouble("temporalStability",
                            byEntityPlayer.WatchedAttributes.GetDouble("temporalStability") + 0.004999999888241291d);

                //HEALTH - the higher the better
                var hb_entity = entity.GetBehavior<EntityBehaviorHealth>();
                // Adds half a point per call while health is below MaxHealth.
                if (hb_entity.Health < hb_entity.MaxHealth) hb_entity.Health = hb_entity.Health + 0.5f;

                //HUNGER - the higher the better
                var hunger = byEntityPlayer.GetBehavior<EntityBehaviorHunger>();
                // Saturation is given on every call that passes the random check, with no upper
                // check here.
                hunger.OnEntityReceiveSaturation(10);

                //mana calculations
                if (byEntityPlayer.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
                    if (byEntityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") <
                        byEntityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm"))
                        byEntityPlayer.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm",
                            byEntityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") + 1);
            }
            ;
    }
}
