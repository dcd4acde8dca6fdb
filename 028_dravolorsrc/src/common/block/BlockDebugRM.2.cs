/*
 * Defines a debug block that drops nothing when broken and restores players who stand in or bump
 * into it. Both entity hooks send the work to ApplyDebuffs only on the server, so the changes are
 * made there. Those changes raise body temperature, temporal stability, health, saturation and
 * mana. On the client it requests particle ticks with no wind effect. OnLoaded keeps a client API
 * handle and prepares a particle system.
 */
using System.Collections.Generic;
using System.Text;
using dravolor.src.common.particle;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block;

/// <summary>
/// Block of Debug.
/// </summary>
public class BlockDebugRM : Vintagestory.API.Common.Block
{
    public static string NAME { get; } = "BlockDebugRM";

    //Specific client side variables
    public ICoreClientAPI capi;
    public ParticleSystemRM ParticlesRM;

    public BlockDebugRM() { }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // The cast yields null on the server, so only client-side code may use capi.
        capi = api as ICoreClientAPI;
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();
    }

    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo
    )
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override ItemStack[] GetDrops(
        IWorldAccessor world,
        BlockPos pos,
        IPlayer byPlayer,
        float dropQuantityMultiplier = 1
    )
    {
        // The list stays empty, so breaking this block yields no items.
        List<ItemStack> itemStackList = new();

        return itemStackList.ToArray();
    }

    public override void OnEntityInside(
        IWorldAccessor world,
        Entity entity,
        BlockPos pos
    )
    {
        // Effects are applied only on the server; the client still runs the base behaviour below.
        if (world.Side == EnumAppSide.Server)
        {
            ApplyDebuffs(world, entity, pos);
        }

        base.OnEntityInside(
            world,
            entity,
            pos
        );
    }

    public override void OnEntityCollide(
        IWorldAccessor world,
        Entity entity,
        BlockPos pos,
        BlockFacing facing,
        Vintagestory.API.MathTools.Vec3d collideSpeed,
        bool isImpact
    )
    {
        // Colliding gives the same effects as standing inside, again only on the server.
        if (world.Side == EnumAppSide.Server)
        {
            ApplyDebuffs(world, entity, pos);
        }

        base.OnEntityCollide(
            world,
            entity,
            pos,
            facing,
            collideSpeed,
            isImpact
        );
    }

    public override bool ShouldReceiveClientParticleTicks(
        IWorldAccessor world,
        IPlayer player,
        BlockPos pos,
        out bool isWindAffected
    )
    {
        bool baseReceives = base.ShouldReceiveClientParticleTicks(
            world,
            player,
            pos,
            out _
        );
        isWindAffected = false;

        // Always true, so particle ticks are requested for every placed debug block, without wind.
        return true;
    }

    public override void OnAsyncClientParticleTick(
        IAsyncParticleManager manager,
        BlockPos pos,
        float windAffectednessAtPos,
        float secondsTicking
    )
    {
    }

    /// <summary>
    /// Acts only on players; for any other entity the method does nothing.
    /// </summary>
    private void ApplyDebuffs(IWorldAccessor world, Entity entity, BlockPos pos)
    {
        // NextDouble returns values in [0, 1), so values above 0.05 pass about 95% of the time.
        if (world.Rand.NextDouble() > 0.05)
        {
            if (entity is EntityPlayer)
            {
                EntityPlayer entityPlayer = entity as EntityPlayer;

                float curTemp = entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature;
                // Adds 1 degree per call only while below normal, e.g. 35.5 with a normal of 37
                // becomes 36.5.
                if (curTemp < entity.GetBehavior<EntityBehaviorBodyTemperature>().NormalBodyTemperature)
                {
                    entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature = curTemp + 1.0f;
                }

                // Temporal stability changes only when the world config has temporalStability
                // present and turned on.
                if (entityPlayer.Api.World.Config.HasAttribute("temporalStability") && entityPlayer.Api.World.Config.GetBool("temporalStability"))
                {
                    // Adds 0.005 per call while below 1, e.g. 0.990 becomes 0.995.
                    if (entityPlayer.WatchedAttributes.GetDouble("temporalStability") < 1)
                    {
                        entityPlayer.WatchedAttributes.SetDouble("temporalStability", entityPlayer.WatchedAttributes.GetDouble("temporalStability") + 0.005f);
                    }
                }

                var mobHealth = entity.GetBehavior<EntityBehaviorHealth>();
                // Heals 0.5 per call while below maximum, e.g. 12 of 15 becomes 12.5.
                if (mobHealth.Health < mobHealth.MaxHealth)
                {
                    mobHealth.Health += 0.5f;
                }

                var mobBehavHunger = entityPlayer.GetBehavior<EntityBehaviorHunger>();
                // Saturation is given on every passing call, without the below-maximum test used
                // for the other effects.
                mobBehavHunger.OnEntityReceiveSaturation(10f, (EnumFoodCategory)(-1), 10f, 1.0f);

                // Mana changes only for players that carry the mod's mana attribute, rising by 1
                // per call while under the total maximum.
                if (entityPlayer.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
                {
                    if (entityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") < entityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm"))
                    {
                        entityPlayer.WatchedAttributes.SetInt(
                            "entitybehavior-resource-currentmana_rm",
                            entityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") + 1
                        );
                    }
                }
            }
        }
    }
}
