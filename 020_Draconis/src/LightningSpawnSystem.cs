/*
 * Counts lightning strikes reported by the server weather system and, on every fourth strike,
 * rolls a configurable chance to spawn the entity type looked up at startup just above the impact
 * point. StartServerSide stores the API, loads the chance from a JSON asset, subscribes to the
 * weather system's lightning event and resolves the entity type, while Dispose unsubscribes. Once
 * the counter reaches four it resets whatever the roll's outcome.
 */
using Newtonsoft.Json.Linq;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

public class LightningSpawnSystem : ModSystem
{
    private ICoreServerAPI sapi;
    /// <summary>
    /// Default kept when the config asset is absent or fails to parse; 0.06 means roughly 6 percent
    /// of rolls spawn an entity.
    /// </summary>
    private double nestSpawnChance = 0.06;
    private WeatherSystemServer weatherSys;
    /// <summary>
    /// Strikes since the last reset; it never passes 4, because reaching 4 triggers a reset.
    /// </summary>
    private int lightningHitCount;
    private EntityProperties EntityWeaverType;


    public override void StartServerSide(ICoreServerAPI api)
    {
        this.sapi = api;
        this.weatherSys = api.ModLoader.GetModSystem<WeatherSystemServer>();

        LoadConfig(api);

        weatherSys.OnLightningImpactEnd += OnLightningImpactEnd;

        EntityWeaverType = sapi.World.GetEntityType(new AssetLocation("draconis:dragon-nest-weaver"));
    }

    private void LoadConfig(ICoreAPI api)
    {
        try
        {
            var configAsset = api.Assets.TryGet("draconis:config/weaverspawn-config.json", true);
            if (configAsset != null)
            {
                var configText = configAsset.ToText();
                var configJson = JObject.Parse(configText);
                // Clamping keeps the value a probability, so a configured 1.5 becomes 1.0 and
                // every roll succeeds; a missing or non-numeric key throws, and the catch leaves
                // the earlier value in place.
                nestSpawnChance = Math.Clamp((double)configJson["nestSpawnChance"], 0.0, 1.0);
                api.Logger.Debug($"[Draconis] Loaded weaver nest spawn chance: {nestSpawnChance}");
            }

        }
        catch (Exception ex)
        {
            api.Logger.Warning("[Draconis] Failed to load weaverspawn config: " + ex.Message);
        }
    }

    public override void Dispose()
    {
        if (weatherSys != null)
        {
            weatherSys.OnLightningImpactEnd -= OnLightningImpactEnd;
        }
        base.Dispose();
    }

    private void OnLightningImpactEnd(ref Vec3d impactPos, ref EnumHandling handling)
    {
        lightningHitCount++;

        // Strikes one to three only count; the fourth reaches the roll.
        if (lightningHitCount >= 4)
        {
            if (sapi.World.Rand.NextDouble() < nestSpawnChance)
            {
                int x = (int)impactPos.X;
                int z = (int)impactPos.Z;
                int y = (int)impactPos.Y;

                var chunk = sapi.World.BlockAccessor.GetChunkAtBlockPos(new BlockPos(x, y, z));
                // Resetting before the chunk check means an unloaded chunk still ends this
                // four-strike cycle.
                lightningHitCount = 0;

                if (chunk == null)
                {
                    return; // Chunk not loaded, so we can't modify it.
                }

                // Create a new entity instance from its type.
                Entity entity = sapi.World.ClassRegistry.CreateEntity(EntityWeaverType);

                // Set the entity's position just above the lightning impact.
                // Adding 0.5 to center it within the block.
                entity.ServerPos.SetPos(new Vec3d(x + 0.5, y + 1, z + 0.5));

                // Spawn the entity in the world.
                sapi.World.SpawnEntity(entity);
            }

            // Covers a failed roll, so the next roll again needs four new strikes.
            lightningHitCount = 0;
        }
    }

}
