/*
 * Finds nearby dynamic light sources around the player in the Vintage Story client and returns
 * them ranked by intensity divided by distance. DetectLightSources returns an empty list when the
 * player's block is already bright enough. Otherwise it prunes caches, computes the camera's
 * forward direction and a view-cone threshold, and runs two collectors that append to one shared
 * list: nearby entities, and ground storage block entities in the surrounding chunks. Intensity
 * comes from a fallback chain: an entity's own light, then items a player holds or a dropped
 * itemstack, then the block's light or items in a ground storage inventory reached by reflection.
 * Intensities for dropped items and ground storage positions are cached with timestamps, and stale
 * entries are swept at most every few seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace DarkVision;

public class DynamicLightDetector
{
    private readonly ICoreClientAPI capi;
    /// <summary>
    /// Not readonly because UpdateConfig replaces it; later calls read the new settings, while
    /// cached intensities keep their old values until they expire.
    /// </summary>
    private DarkVisionConfig config;
    private DebugSystem debugSystem;
    
    /// <summary>
    /// Keyed by entity ID, holding the last computed intensity and the nowMs it was computed at.
    /// Only EntityItem entities are cached here; every other entity is re-evaluated on each call.
    /// </summary>
    private Dictionary<long, (float intensity, long timestamp)> entityItemLightCache = new();
    /// <summary>
    /// Keyed by block position. On a miss, a new BlockPos is built from the coordinates and stored
    /// as the key, so the key is not the block entity's own Pos instance.
    /// </summary>
    private Dictionary<BlockPos, (float intensity, long timestamp)> groundStorageLightCache = new();
    
    /// <summary>
    /// Cache entries are reused while younger than their lifetime and swept once older than three
    /// times it. For example, a dropped item computed at t=0 is reused until t=999, recomputed at
    /// t=1000, and if it stops being seen it is removed at the first sweep after t=3000.
    /// </summary>
    private const long GROUND_STORAGE_CACHE_MS = 2000;
    private const long ENTITY_ITEM_CACHE_MS = 1000;
    private const long CACHE_CLEANUP_INTERVAL = 5000;
    /// <summary>
    /// Chunk edge length in blocks, used to turn block coordinates into chunk indexes.
    /// </summary>
    private const int CHUNK_SIZE = 32;
    /// <summary>
    /// If block light is at least 12, or compensated sunlight is at least 6, the player is
    /// considered lit and no sources are returned.
    /// </summary>
    private const int EARLY_EXIT_BLOCK_LIGHT = 12;
    private const int EARLY_EXIT_SUN_LIGHT = 6;
    
    /// <summary>
    /// Starts at 0, so the first sweep runs once nowMs reaches the cleanup interval.
    /// </summary>
    private long lastCacheCleanupMs;
    
    /// <summary>
    /// Scratch vectors reused across loop iterations to avoid allocations. tempStoragePos is cloned
    /// before it goes into a LightSource, because the next iteration overwrites it.
    /// </summary>
    private readonly Vec3d tempStoragePos = new();
    private readonly Vec3d tempDirectionVec = new();
    
    /// <summary>
    /// Static, so the reflection lookup runs once for all instances. The flag is set even when the
    /// lookup finds nothing, so it is never retried.
    /// </summary>
    private static FieldInfo groundStorageInventoryField;
    private static bool reflectionInitialized = false;
    
    public DynamicLightDetector(ICoreClientAPI api, DarkVisionConfig config, DebugSystem debug)
    {
        capi = api;
        this.config = config;
        debugSystem = debug;
        
        if (!reflectionInitialized)
        {
            InitializeReflection();
            reflectionInitialized = true;
        }
    }
    
    public void UpdateConfig(DarkVisionConfig newConfig)
    {
        config = newConfig;
    }
    
    /// <summary>
    /// Priority is Intensity / max(1, Distance) and decides the order and cap of results. DebugName
    /// is null unless debugging is enabled.
    /// </summary>
    public struct LightSource
    {
        public Vec3d Position;
        public float Intensity;
        public float Distance;
        public float Priority;
        public string DebugName;
    }
    
    /// <summary>
    /// playerPos measures distances and vertical offsets, while playerEye is the origin for
    /// view-cone directions. The result is sorted by descending priority and holds at most
    /// DynamicLightsMaxSources entries.
    /// </summary>
    public List<LightSource> DetectLightSources(EntityPlayer player, Vec3d playerPos, Vec3d playerEye, long nowMs)
    {
        var pos = player.Pos.AsBlockPos;
        
        int localBlockLight = capi.World.BlockAccessor.GetLightLevel(pos, EnumLightLevelType.OnlyBlockLight);
        // Sunlight is reduced by SunLightCompensation before the early-exit test, so a higher
        // compensation keeps the scan running in brighter daylight.
        int localSunLight = capi.World.BlockAccessor.GetLightLevel(pos, EnumLightLevelType.TimeOfDaySunLight) - (int)config.SunLightCompensation;
        
        if (localBlockLight >= EARLY_EXIT_BLOCK_LIGHT || localSunLight >= EARLY_EXIT_SUN_LIGHT)
        {
            return new List<LightSource>();
        }
        
        CleanupCachesIfNeeded(nowMs);
        
        var cameraMatrix = capi.Render.CameraMatrixOriginf;
        // Elements 2, 6 and 10 of the camera matrix, negated and normalised, give the direction
        // the camera faces.
        var cameraFrontVec = new Vec3d(-cameraMatrix[2], -cameraMatrix[6], -cameraMatrix[10]).Normalize();
        // Cosine of half the cone angle. A source is inside the cone when the dot product of the
        // forward vector and its unit direction is at least this value; for a 90° cone that is cos
        // 45° ≈ 0.707.
        float viewConeThreshold = (float)Math.Cos(config.DynamicLightsViewConeFov / 2f * GameMath.PI / 180f);
        
        var lightSources = new List<LightSource>();
        
        CollectEntityLights(player, playerPos, playerEye, cameraFrontVec, viewConeThreshold, lightSources, nowMs);
        CollectGroundStorageLights(player, playerPos, playerEye, cameraFrontVec, viewConeThreshold, lightSources, nowMs);
        
        // Both branches yield descending priority. The LINQ path also trims the list to the
        // configured maximum.
        if (lightSources.Count > config.DynamicLightsMaxSources)
        {
            lightSources = lightSources
                .OrderByDescending(s => s.Priority)
                .Take(config.DynamicLightsMaxSources)
                .ToList();
        }
        else
        {
            lightSources.Sort((a, b) => b.Priority.CompareTo(a.Priority));
        }
        
        return lightSources;
    }
    
    private void CleanupCachesIfNeeded(long nowMs)
    {
        // Throttles sweeps to one per CACHE_CLEANUP_INTERVAL. Keys are gathered into a list first
        // because a dictionary cannot be modified while it is being enumerated.
        if (nowMs - lastCacheCleanupMs < CACHE_CLEANUP_INTERVAL)
            return;
        
        lastCacheCleanupMs = nowMs;
        
        var entityItemKeysToRemove = entityItemLightCache
            .Where(kvp => nowMs - kvp.Value.timestamp > ENTITY_ITEM_CACHE_MS * 3)
            .Select(kvp => kvp.Key)
            .ToList();
        
        foreach (var key in entityItemKeysToRemove)
        {
            entityItemLightCache.Remove(key);
        }
        
        var groundStorageKeysToRemove = groundStorageLightCache
            .Where(kvp => nowMs - kvp.Value.timestamp > GROUND_STORAGE_CACHE_MS * 3)
            .Select(kvp => kvp.Key)
            .ToList();
        
        foreach (var key in groundStorageKeysToRemove)
        {
            groundStorageLightCache.Remove(key);
        }
    }
    
    private void CollectEntityLights(EntityPlayer player, Vec3d playerPos, Vec3d playerEye, 
        Vec3d viewDirection, float viewConeThreshold, List<LightSource> lightSources, long nowMs)
    {
        // The horizontal radius is passed for both search extents. The loop then applies the true
        // 3D distance and the separate vertical limit.
        var nearbyEntities = capi.World.GetEntitiesAround(playerPos, config.DynamicLightsScanHorizontalRadius, 
            config.DynamicLightsScanHorizontalRadius, e => e != null && e.EntityId != player.EntityId);
        
        foreach (var entity in nearbyEntities)
        {
            if (entity?.Pos == null)
                continue;
            
            var entityPos = entity.Pos.XYZ;
            // This is the full 3D distance from the feet position, so a source
            // far above the player can fail here even when it is close on the ground.
            float distanceToEntity = (float)playerPos.DistanceTo(entityPos);
            
            if (distanceToEntity > config.DynamicLightsScanHorizontalRadius)
                continue;
            
            // Checked after the 3D distance test, so it only tightens the vertical limit when it
            // is smaller than the horizontal radius.
            float verticalDiff = Math.Abs((float)(entityPos.Y - playerPos.Y));
            if (verticalDiff > config.DynamicLightsScanVerticalRadius)
                continue;
            
            bool headingVectorIsWithinViewDistance = true;
            
            // Sources within DynamicLightsFullFovDistance count in any direction. Farther ones
            // must lie inside the view cone, measured from the eye rather than the feet.
            if (distanceToEntity > config.DynamicLightsFullFovDistance)
            {
                tempDirectionVec.Set(
                    entityPos.X - playerEye.X,
                    entityPos.Y - playerEye.Y,
                    entityPos.Z - playerEye.Z
                );
                tempDirectionVec.Normalize();
                
                headingVectorIsWithinViewDistance = (float)viewDirection.Dot(tempDirectionVec) >= viewConeThreshold;
            }
            
            if (!headingVectorIsWithinViewDistance)
                continue;
            
            float intensity;
            
            // Only dropped items use the cache. Player and other entity light is read fresh, since
            // held items and entity light can change at any moment.
            if (entity is EntityItem)
            {
                if (entityItemLightCache.TryGetValue(entity.EntityId, out var cached) && 
                    nowMs - cached.timestamp < ENTITY_ITEM_CACHE_MS)
                {
                    intensity = cached.intensity;
                }
                else
                {
                    intensity = GetEntityLightIntensity(entity);
                    entityItemLightCache[entity.EntityId] = (intensity, nowMs);
                }
            }
            else
            {
                intensity = GetEntityLightIntensity(entity);
            }
            
            if (intensity <= 0)
                continue;
            
            // Dividing by at least 1 stops very close sources from getting huge priorities.
            // Intensity 14 at distance 7 gives 2, while at distance 0.4 it gives 14.
            float priority = intensity / Math.Max(1, distanceToEntity);
            
            // The name string is only built when debugging is enabled, which avoids string work on
            // every scan.
            string debugName = debugSystem.IsDebugEnabled 
                ? (entity is EntityPlayer p ? $"Player:{p.GetName()}" : $"Entity:{entity.Code?.ToString() ?? "Unknown"}")
                : null;
            
            lightSources.Add(new LightSource
            {
                Position = entityPos,
                Intensity = intensity,
                Distance = distanceToEntity,
                Priority = priority,
                DebugName = debugName
            });
        }
    }
    
    private void CollectGroundStorageLights(EntityPlayer player, Vec3d playerPos, Vec3d playerEye,
        Vec3d viewDirection, float viewConeThreshold, List<LightSource> lightSources, long nowMs)
    {
        var playerBlockPos = player.Pos.AsBlockPos;
        
        // The horizontal radius is rounded up for the chunk range, the vertical radius is
        // truncated, and the squared radius drives a spherical cutoff without a square root.
        int scanRadiusBlocks = (int)Math.Ceiling(config.DynamicLightsScanHorizontalRadius);
        int scanRadiusYSigned = (int)config.DynamicLightsScanVerticalRadius;
        float scanRadiusSquared = config.DynamicLightsScanHorizontalRadius * config.DynamicLightsScanHorizontalRadius;
        
        // Block coordinates divided by 32 give chunk indexes; for example, X=100 with radius 10
        // spans chunks 2 through 3. The minimum Y chunk is clamped at 0.
        int minChunkX = (playerBlockPos.X - scanRadiusBlocks) / CHUNK_SIZE;
        int maxChunkX = (playerBlockPos.X + scanRadiusBlocks) / CHUNK_SIZE;
        int minChunkY = Math.Max(0, (playerBlockPos.Y - scanRadiusYSigned) / CHUNK_SIZE);
        int maxChunkY = (playerBlockPos.Y + scanRadiusYSigned) / CHUNK_SIZE;
        int minChunkZ = (playerBlockPos.Z - scanRadiusBlocks) / CHUNK_SIZE;
        int maxChunkZ = (playerBlockPos.Z + scanRadiusBlocks) / CHUNK_SIZE;
        
        for (int cx = minChunkX; cx <= maxChunkX; cx++)
        {
            for (int cy = minChunkY; cy <= maxChunkY; cy++)
            {
                for (int cz = minChunkZ; cz <= maxChunkZ; cz++)
                {
                    // Chunks that are not loaded come back null and are skipped.
                    var chunk = capi.World.BlockAccessor.GetChunk(cx, cy, cz);
                    if (chunk?.BlockEntities == null)
                        continue;
                    
                    foreach (var kvp in chunk.BlockEntities)
                    {
                        var blockEntity = kvp.Value;
                        // The type is matched by its simple name, so no compile-time reference to
                        // the ground storage class is needed.
                        if (blockEntity == null || blockEntity.GetType().Name != "BlockEntityGroundStorage")
                            continue;
                        
                        var blockPos = blockEntity.Pos;
                        
                        int dx = blockPos.X - playerBlockPos.X;
                        int dy = blockPos.Y - playerBlockPos.Y;
                        int dz = blockPos.Z - playerBlockPos.Z;
                        
                        if (Math.Abs(dy) > scanRadiusYSigned)
                            continue;
                        
                        // Offsets are taken from block corners in whole numbers. The spherical
                        // test runs only after the cheaper vertical check.
                        float distSquared = dx * dx + dy * dy + dz * dz;
                        if (distSquared > scanRadiusSquared)
                            continue;
                        
                        float intensity;
                        
                        if (groundStorageLightCache.TryGetValue(blockPos, out var cached) && 
                            nowMs - cached.timestamp < GROUND_STORAGE_CACHE_MS)
                        {
                            intensity = cached.intensity;
                        }
                        else
                        {
                            // Zero intensities are cached too, so unlit storage is not re-read
                            // through reflection for the next 2000 ms.
                            intensity = GetGroundStorageLight(blockEntity, nowMs);
                            var key = new BlockPos(blockPos.X, blockPos.Y, blockPos.Z);
                            groundStorageLightCache[key] = (intensity, nowMs);
                        }
                        
                        if (intensity <= 0)
                            continue;
                        
                        // The block centre serves as the source position and the view-cone target,
                        // while the distance still comes from the integer corner offsets.
                        tempStoragePos.Set(blockPos.X + 0.5, blockPos.Y + 0.5, blockPos.Z + 0.5);
                        
                        float distance = (float)Math.Sqrt(distSquared);
                        
                        bool headingVectorIsWithinViewDistance = true;
                        
                        if (distance > config.DynamicLightsFullFovDistance)
                        {
                            tempDirectionVec.Set(
                                tempStoragePos.X - playerEye.X,
                                tempStoragePos.Y - playerEye.Y,
                                tempStoragePos.Z - playerEye.Z
                            );
                            tempDirectionVec.Normalize();
                            
                            headingVectorIsWithinViewDistance = (float)viewDirection.Dot(tempDirectionVec) >= viewConeThreshold;
                        }
                        
                        if (!headingVectorIsWithinViewDistance)
                            continue;
                        
                        float priority = intensity / Math.Max(1, distance);
                        
                        string debugName = debugSystem.IsDebugEnabled ? $"GroundStorage:{blockPos}" : null;
                        
                        lightSources.Add(new LightSource
                        {
                            Position = tempStoragePos.Clone(),
                            Intensity = intensity,
                            Distance = distance,
                            Priority = priority,
                            DebugName = debugName
                        });
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Scans every loaded assembly for a type named BlockEntityGroundStorage; assemblies whose
    /// GetTypes throws contribute nothing. It takes the field named "inventory", or else the first
    /// instance field whose type name contains "Inventory" or whose name contains "inv". Any
    /// failure leaves the field null, and ground storage then only reports block light.
    /// </summary>
    private void InitializeReflection()
    {
        try
        {
            var groundStorageType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return Array.Empty<Type>(); } })
                .FirstOrDefault(t => t.Name == "BlockEntityGroundStorage");
            
            if (groundStorageType != null)
            {
                groundStorageInventoryField = groundStorageType.GetField("inventory", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                
                if (groundStorageInventoryField == null)
                {
                    groundStorageInventoryField = groundStorageType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                        .FirstOrDefault(f => f.FieldType.Name.Contains("Inventory") || f.Name.ToLower().Contains("inv"));
                }
            }
        }
        catch
        {
        }
    }
    
    /// <summary>
    /// Returns the block's own brightness (the third HSV component) if it is positive. Otherwise it
    /// returns the light of the first inventory slot whose stack gives a positive value. A slot
    /// that throws is skipped, and any other failure gives 0.
    /// </summary>
    private float GetGroundStorageLight(BlockEntity blockEntity, long nowMs)
    {
        try
        {
            var block = capi.World.BlockAccessor.GetBlock(blockEntity.Pos);
            if (block != null && block.LightHsv[2] > 0)
            {
                return block.LightHsv[2];
            }
            
            if (groundStorageInventoryField != null)
            {
                var inventory = groundStorageInventoryField.GetValue(blockEntity) as IInventory;
                if (inventory != null)
                {
                    for (int i = 0; i < inventory.Count; i++)
                    {
                        ItemSlot slot = inventory[i];
                        if (slot?.Itemstack?.Collectible == null)
                            continue;
                        
                        try
                        {
                            float light = GetItemStackLight(slot.Itemstack);
                            if (light > 0)
                            {
                                return light;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }
        }
        catch
        {
        }
        
        return 0;
    }
    
    /// <summary>
    /// Tries the entity's own light first, then a player's held items, then a dropped item's stack,
    /// and returns the first positive value or 0.
    /// </summary>
    private float GetEntityLightIntensity(Entity entity)
    {
        if (entity == null)
            return 0f;

        float entityHsvLight = GetEntityLightHsv(entity);
        if (entityHsvLight > 0)
        {
            return entityHsvLight;
        }
        
        if (entity is EntityPlayer player)
        {
            float heldLight = CheckPlayerHeldLight(player);
            if (heldLight > 0)
            {
                return heldLight;
            }
        }
        
        if (entity is EntityItem entityItem)
        {
            float itemLight = GetEntityItemLight(entityItem);
            if (itemLight > 0)
            {
                return itemLight;
            }
        }
        
        return 0;
    }
    
    /// <summary>
    /// Errors while reading the entity's light are swallowed and count as no light.
    /// </summary>
    private float GetEntityLightHsv(Entity entity)
    {
        try
        {
            var lightHsv = entity.LightHsv;
            if (lightHsv != null && lightHsv.Length >= 3 && lightHsv[2] > 0)
            {
                return lightHsv[2];
            }
        }
        catch
        {
        }
        return 0;
    }
    
    private float GetEntityItemLight(EntityItem entityItem)
    {
        try
        {
            if (entityItem?.Itemstack == null)
                return 0;
            
            return GetItemStackLight(entityItem.Itemstack);
        }
        catch
        {
        }
        return 0;
    }
    
    /// <summary>
    /// The right hand is checked before the left, so a lit right-hand item wins even if the
    /// left-hand one is brighter.
    /// </summary>
    private float CheckPlayerHeldLight(EntityPlayer player)
    {
        try
        {
            ItemSlot rightHand = player.RightHandItemSlot;
            if (rightHand?.Itemstack != null)
            {
                float rightLight = GetItemStackLight(rightHand.Itemstack);
                if (rightLight > 0)
                {
                    return rightLight;
                }
            }
            
            ItemSlot leftHand = player.LeftHandItemSlot;
            if (leftHand?.Itemstack != null)
            {
                float leftLight = GetItemStackLight(leftHand.Itemstack);
                if (leftLight > 0)
                {
                    return leftLight;
                }
            }
        }
        catch
        {
        }
        return 0;
    }
    
    /// <summary>
    /// Three fallbacks in order: the collectible's light for this stack, a block's static light,
    /// then a case-insensitive substring match of the item code against config.LightSources. A
    /// match returns a fixed 22, so a configured entry "lantern" makes any item whose code contains
    /// "lantern" count as brightness 22.
    /// </summary>
    private float GetItemStackLight(ItemStack itemstack)
    {
        if (itemstack?.Collectible == null)
        {
            return 0;
        }
        
        try
        {
            // No block position is passed, since the stack is evaluated on its own rather than as
            // a placed block.
            var lightHsv = itemstack.Collectible.GetLightHsv(capi.World.BlockAccessor, null, itemstack);
            if (lightHsv != null && lightHsv.Length >= 3 && lightHsv[2] > 0)
            {
                return lightHsv[2];
            }
        }
        catch
        {
        }
        
        try
        {
            if (itemstack.Collectible is Block block && block.LightHsv[2] > 0)
            {
                return block.LightHsv[2];
            }
        }
        catch
        {
        }
        
        try
        {
            var itemCode = itemstack.Collectible.Code?.ToString() ?? "";
            if (!string.IsNullOrEmpty(itemCode))
            {
                foreach (var lightSource in config.LightSources)
                {
                    if (itemCode.Contains(lightSource, StringComparison.OrdinalIgnoreCase))
                    {
                        return 22f;
                    }
                }
            }
        }
        catch
        {
        }
        
        return 0;
    }
}
